/*
 * Wraps Playtomic analytics calls in one persistent component. Outside the editor, Awake
 * initializes the service, logs a view, starts a GeoIP lookup and reports a link opening stored by
 * the previous session. Each static logging helper sends its event at once with ForceSend. In the
 * editor the helpers only write to the Unity console.
 */
using UnityEngine;
using System.Collections;

public class PlaytomicManager : MonoBehaviour {
	
	public int gameID;
	public string uniqueID;
	public string apiKey;
	
	private static PlaytomicManager instance = null;
	
	private const string pushedLinkKey = "++++SPACE_SQUAD_PUSHED_LINK++++";
	
	void Awake () {
		if (instance != null) {
			Destroy(gameObject);
			return;
		}
		
		DontDestroyOnLoad(this);
		instance = this;
		
		// In the editor nothing is sent; only the IDs are logged.
		if (Application.isEditor == false) {
			Playtomic.Initialize (gameID, uniqueID, apiKey);
			
			Playtomic.SetSSL();
			
			// Track a play immediately
			Playtomic.Log.View();
			
			// Flush any pending play log events
			Playtomic.Log.ForceSend();
			
			StartCoroutine (LoadGeoIP());

			if (PlayerPrefs.HasKey (pushedLinkKey)) {
				string lastLink = PlayerPrefs.GetString (pushedLinkKey);
				// OpenURL writes the stored value as url|name|group, so the three parts come back
				// in that order.
				string[] linkParams = lastLink.Split(new string[] {"|"}, System.StringSplitOptions.None);
				Playtomic.Link.Open(linkParams[0], linkParams[1], linkParams[2]);
				Playtomic.Log.ForceSend();
				// Deleting the key afterwards means each stored link is reported once.
				PlayerPrefs.DeleteKey (pushedLinkKey);
			}
		} else {
			Debug.Log ("Playtomice init - gameID: " + gameID + " guid: " + uniqueID);
		}
	}
	
	IEnumerator LoadGeoIP () {
		if (!Application.isEditor) {
			yield return StartCoroutine (Playtomic.GeoIP.Lookup());
		}
	}

	public static void OpenURL (string url, string name, string group) {
		if (!Application.isEditor) {
			// The link is saved before the URL opens, so the next Awake reports it.
			PlayerPrefs.SetString (pushedLinkKey, url + "|" + name + "|" + group);
			Application.OpenURL (url);
		} else {
			Debug.Log ("Playtomic.Link.Open - url: " + url + " name: " + name + " group: " + group);
		}
	}
	
	public static void LogPlay () {
		if (!Application.isEditor) {
			Playtomic.Log.Play();
			Playtomic.Log.ForceSend();
		} else {
			Debug.Log ("LogPlay");
		}
	}

	public static void LogMetric (string metricName) {
		if (!Application.isEditor) {
			Playtomic.Log.CustomMetric (metricName);
			Playtomic.Log.ForceSend();
		} else {
			Debug.Log ("LogMetric: " + metricName);
		}
	}
	
	public static void LogMetric (string metricName, string group) {
		if (!Application.isEditor) {
			Playtomic.Log.CustomMetric (metricName, group);
			Playtomic.Log.ForceSend();
		} else {
			Debug.Log ("LogMetric: " + metricName + " group: " + group);
		}
	}

	/// <summary>
	/// levelName comes first here but is passed second to Playtomic.
	/// </summary>
	public static void LogLevelMetric (string levelName, string metricName) {
		if (!Application.isEditor) {
			Playtomic.Log.LevelCounterMetric (metricName, levelName);
			Playtomic.Log.ForceSend();
		} else {
			Debug.Log ("LogLevelMetric: " + metricName + " level: " + levelName);
		}
	}

	public static void LogLevelMetric (string levelName, string metricName, float valueToAverage) {
		if (!Application.isEditor) {
			Playtomic.Log.LevelAverageMetric(metricName, levelName, valueToAverage);
			Playtomic.Log.ForceSend();
		} else {
			Debug.Log ("LogLevelMetric: " + metricName + " level: " + levelName + " value: " + valueToAverage);
		}
	}
	
}
