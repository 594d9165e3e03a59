// Stand-in for the Playtomic analytics SDK: there is no analytics service here. Each call logs
// what it was given and keeps nothing else.
using System.Collections;
using UnityEngine;

public static class Playtomic
{
	public static PLog Log { get; } = new PLog();
	public static PLink Link { get; } = new PLink();
	public static PGeoIP GeoIP { get; } = new PGeoIP();

	public static void Initialize(long gameId, string guid, string apiKey) { Debug.Log("Playtomic.Initialize " + gameId + " " + guid + " " + apiKey); }
	public static void SetSSL() { Debug.Log("Playtomic.SetSSL"); }
}

public sealed class PLog
{
	public void View() { Debug.Log("Playtomic.Log.View"); }
	public void Play() { Debug.Log("Playtomic.Log.Play"); }
	public void ForceSend() { Debug.Log("Playtomic.Log.ForceSend"); }
	public void CustomMetric(string name, string group = null) { Debug.Log("Playtomic.Log.CustomMetric " + name + (group != null ? " " + group : "")); }
	public void LevelCounterMetric(string name, string level) { Debug.Log("Playtomic.Log.LevelCounterMetric " + name + " " + level); }
	public void LevelAverageMetric(string name, string level, float value) { Debug.Log("Playtomic.Log.LevelAverageMetric " + name + " " + level + " " + value); }
}

public sealed class PLink
{
	public bool Open(string url, string name, string group) { Debug.Log("Playtomic.Link.Open " + url + " " + name + " " + group); return true; }
}

public sealed class PGeoIP
{
	/// <summary>
	/// Ends on its first step without contacting any service, so no location data is ever looked
	/// up.
	/// </summary>
	public IEnumerator Lookup() { Debug.Log("Playtomic.GeoIP.Lookup"); yield break; }
}
