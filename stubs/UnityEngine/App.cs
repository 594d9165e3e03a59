// Stand-in for the Unity engine: the simulated clock, application, device input, screen,
// PlayerPrefs in a plain file, logging and local loading (WWW and folder asset bundles).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
	public static class Time
	{
		public const float step = 1f / 15f;
		static float scaledTime, realTime, scale = 1;
		static int frames;
		internal static void Reset() { scale = 1; }
		/// <summary>
		/// Each frame adds a fixed 1/15 second, so realtimeSinceStartup counts simulated frames
		/// rather than wall-clock time, and deltaTime never varies with frame rate as it does in
		/// Unity.
		/// </summary>
		internal static void Advance() { frames++; realTime += step; scaledTime += step * scale; }
		public static float time { get { return scaledTime; } }
		public static float deltaTime { get { return step * scale; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get { return realTime; } }
		public static int frameCount { get { return frames; } }
		public static float timeScale { get { return scale; } set { scale = value; } }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always WindowsPlayer, unlike Unity, which reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static string dataPath { get; } = Path.Combine(AppContext.BaseDirectory, "Data");
		public static ThreadPriority backgroundLoadingPriority { get; set; }
		public static void LoadLevel(string name) { Engine.LoadLater(name); }
		/// <summary>
		/// These three only log; Unity would call into the hosting web page or open the URL.
		/// </summary>
		public static void ExternalCall(string function, params object[] args) { Debug.Log("ExternalCall " + function + "(" + string.Join(", ", args) + ")"); }
		public static void ExternalEval(string script) { Debug.Log("ExternalEval " + script); }
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, S = 115, W = 119 }

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public float deltaTime { get; internal set; }
		public int tapCount { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		static Vector3 mouse;
		static bool held, wasHeld, right, wasRight;
		static readonly HashSet<string> keys = new HashSet<string>(), keysBefore = new HashSet<string>();

		internal static void Reset() { mouse = Vector3.zero; held = wasHeld = right = wasRight = false; keys.Clear(); keysBefore.Clear(); }

		/// <summary>The host's device: the mouse in GUI coordinates (y down), as a player moves it.</summary>
		internal static void SetMouse(float guiX, float guiY, bool down, int button)
		{
			mouse = new Vector3(guiX, UnityEngine.Screen.height - guiY, 0);
			if (button == 0) held = down; else right = down;
		}
		internal static void SetKey(string key, bool down) { if (down) keys.Add(key.ToLowerInvariant()); else keys.Remove(key.ToLowerInvariant()); }

		internal static IEnumerable<EventType> GuiEvents()
		{
			yield return EventType.Layout;
			if (held && !wasHeld) yield return EventType.MouseDown;
			else if (!held && wasHeld) yield return EventType.MouseUp;
			else if (held && GUI.mouseMoved) yield return EventType.MouseDrag;
			yield return EventType.Repaint;
		}

		internal static void EndFrame()
		{
			wasHeld = held;
			wasRight = right;
			GUI.lastMouse = mouse;
			keysBefore.Clear();
			keysBefore.UnionWith(keys);
		}

		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButton(int button) { return button == 0 ? held : right; }
		public static bool GetMouseButtonDown(int button) { return button == 0 ? held && !wasHeld : right && !wasRight; }
		public static bool GetMouseButtonUp(int button) { return button == 0 ? !held && wasHeld : !right && wasRight; }
		/// <summary>The host's device has no scroll wheel: zoom comes from the W/S keys.</summary>
		public static float GetAxis(string axis) { return 0; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key.ToString().ToLowerInvariant()); }
		public static bool GetKeyDown(string key) { return keys.Contains(key) && !keysBefore.Contains(key); }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen
	{
		public static int width { get; internal set; } = 960;
		public static int height { get; internal set; } = 640;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath
		{
			get
			{
				return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-playerprefs");
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = new Dictionary<string, string>();
					loadedFrom = path;
					if (File.Exists(path))
						foreach (string line in File.ReadAllLines(path))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
		static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

		static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string fallback) { string v; return Values.TryGetValue(key, out v) ? v : fallback; }
		public static int GetInt(string key, int fallback) { int v; return int.TryParse(GetString(key, null), out v) ? v : fallback; }
		/// <summary>
		/// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// PlayerPrefs.Save or quitting.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
	}

	public static class Resources
	{
		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindAll(type, false); }
		/// <summary>
		/// Unloads nothing, unlike Unity, which frees assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
		static string lastLine;
		/// <summary>Logs the line (there is no scene view); the same line drawn again is not logged again.</summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
			string line = "DrawLine " + start + " -> " + end + " " + color;
			if (line != lastLine) Log(line);
			lastLine = line;
		}
	}

	/// <summary>Reads a local path or file:// URL; done the frame after it was made.</summary>
	public sealed class WWW
	{
		readonly string path;
		readonly int readyFrame = Time.frameCount;
		public WWW(string url) { path = url.StartsWith("file://") ? url.Substring(7) : url; }
		public bool isDone { get { return Time.frameCount > readyFrame; } }
		public AssetBundle assetBundle { get { return Directory.Exists(path) ? new AssetBundle(path) : null; } }
	}

	/// <summary>A folder bundle: each file is an asset named by its file name without extension.</summary>
	public sealed class AssetBundle : Object
	{
		readonly string folder;
		internal AssetBundle(string folder) { this.folder = folder; }
		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			bool exists = Directory.Exists(folder) && Directory.GetFiles(folder).Any(f => Path.GetFileNameWithoutExtension(f) == name);
			Object asset = null;
			// A blank Texture2D or a 60-second AudioClip stands in for the file whatever it holds,
			// and any other type gives a null asset, where Unity would load it.
			if (exists && type == typeof(Texture2D)) asset = new Texture2D(name);
			else if (exists && type == typeof(AudioClip)) asset = new AudioClip(name, 60);
			return new AssetBundleRequest { loaded = asset };
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset { get { return isDone ? loaded : null; } }
	}
}
