// Stand-in for the Unity engine: the runtime that Unity's player would be. It runs the messages,
// coroutines, destroys and scene loads of one frame at a time; the host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	public static class Engine
	{
		static readonly ConditionalWeakTable<Object, object> registry = new ConditionalWeakTable<Object, object>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Component> pendingStart = new List<Component>();
		static readonly List<Component> pendingAwake = new List<Component>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string pendingLevel;
		static bool building;

		/// <summary>Exceptions that the game's messages and coroutines threw, as Unity logs them.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>The controls that the last Repaint drew.</summary>
		public static IReadOnlyList<Drawn> Drawn { get { return GUI.drawn; } }

		/// <summary>The device: mouse in GUI coordinates (y down) with its button (0 left, 1 right), keys; the screen size.</summary>
		public static void Mouse(float x, float y, bool down, int button = 0) { Input.SetMouse(x, y, down, button); }
		public static void Key(string key, bool down) { Input.SetKey(key, down); }
		public static void SetScreen(int width, int height) { UnityEngine.Screen.width = width; UnityEngine.Screen.height = height; }

		/// <summary>Blank placeholder art and sound, as an imported asset would be.</summary>
		public static Texture2D Texture(string name) { return new Texture2D(name); }
		public static AudioClip Clip(string name, float seconds) { return new AudioClip(name, seconds); }
		public static object ShaderGlobal(string name) { object v; return Shader.globals.TryGetValue(name, out v) ? v : null; }

		/// <summary>What Unity's SendMessage does: calls that method with the argument on each script of the object.</summary>
		public static void SendMessage(GameObject go, string method, object argument)
		{
			// Scripts without the method are skipped silently, unlike Unity's default SendMessage,
			// which logs an error when no receiver is found.
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && FindMethod(c.GetType(), method) != null) Send(c, method, argument);
		}

		internal static void Register(Object o) { registry.AddOrUpdate(o, null); }

		/// <summary>Registers what a Unity scene file would hold: a builder that creates its objects.</summary>
		public static void AddScene(string name, Action builder) { scenes[name] = builder; }

		/// <summary>Forgets every object, scene and clock value: a fresh player.</summary>
		public static void Reset(int seed)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null) DestroyNow(go);
			objects.Clear(); components.Clear(); pendingStart.Clear(); pendingAwake.Clear();
			pendingDestroy.Clear(); coroutines.Clear(); scenes.Clear(); Errors.Clear();
			pendingLevel = null;
			Time.Reset();
			Input.Reset();
			UnityEngine.Random.rng = new System.Random(seed);
			Application.loadedLevelName = "";
		}

		/// <summary>A GameObject that is in no scene: never woken, never found.</summary>
		public static GameObject Prefab(string name)
		{
			GameObject go = new GameObject(name);
			go.prefab = true;
			return go;
		}

		public static void SetTag(GameObject go, string tag) { go.tag = tag; }

		internal static bool InScene(GameObject go) { return !go.destroyed && !go.transform.root.gameObject.prefab; }

		internal static Component Attach(GameObject go, Type t)
		{
			Component c = (Component)Activator.CreateInstance(t);
			c.owner = go;
			if (c is Transform) objects.Add(go);
			go.components.Add(c);
			components.Add(c);
			if (c is MonoBehaviour) Serialization.ApplyDefaults(c);
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in r.types)
					if (go.GetComponent(needed) == null) Attach(go, needed);
			Wake(c);
			return c;
		}

		static void Wake(Component c)
		{
			if (building) { pendingAwake.Add(c); return; }
			if (!InScene(c.gameObject)) return;
			c.awoken = true;
			pendingStart.Add(c);
			// Only Awake is sent; Unity follows it with OnEnable for an enabled script on an
			// active object, which this stub never sends.
			Send(c, "Awake");
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(m => m.Name == name).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return methods[key] = found;
		}

		internal static object Send(Component c, string message, params object[] args)
		{
			if (!(c is MonoBehaviour)) return null;
			MethodInfo m = FindMethod(c.GetType(), message);
			if (m == null) return null;
			try
			{
				return m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
				return null;
			}
		}

		static void LogException(Exception e)
		{
			Errors.Add(e);
			Console.Error.WriteLine(e);
		}

		static bool Runs(Component c)
		{
			Behaviour b = c as Behaviour;
			return c.awoken && c.started && !c.destroyed && (b == null || b.enabled) && c.gameObject.activeInHierarchy;
		}

		static void Broadcast(string message)
		{
			foreach (Component c in components.ToArray())
				if (Runs(c)) Send(c, message);
		}

		/// <summary>Runs one frame in Unity's order.</summary>
		public static void Frame()
		{
			Time.Advance();
			while (pendingStart.Count > 0)
			{
				Component[] starting = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (Component c in starting)
				{
					if (c.destroyed || c.started) continue;
					if (c is Behaviour && !((Behaviour)c).enabled) { pendingStart.Add(c); continue; }
					c.started = true;
					IEnumerator routine = Send(c, "Start") as IEnumerator;
					if (routine != null) StartCoroutine((MonoBehaviour)c, routine, null);
				}
				if (starting.All(c => !c.started)) break;
			}
			// FixedUpdate runs exactly once per frame, whereas Unity runs it zero or more times
			// per frame to keep a fixed physics step.
			Broadcast("FixedUpdate");
			Broadcast("Update");
			RunCoroutines();
			foreach (Component c in components.ToArray())
				if (c is ParticleEmitter && c.awoken && !c.destroyed) ((ParticleEmitter)c).Tick();
			Broadcast("LateUpdate");
			foreach (EventType type in Input.GuiEvents())
			{
				GUI.BeginEvent(type);
				foreach (Component c in components.ToArray())
					if (Runs(c)) { GUI.BeginCall(); Send(c, "OnGUI"); }
				GUI.EndEvent();
			}
			Input.EndFrame();
			FlushDestroys();
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				Load(level);
			}
		}

		static void FlushDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] dying = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in dying) DestroyNow(o);
			}
		}

		internal static void LoadLater(string name)
		{
			// An unknown name throws here, while Unity's LoadLevel logs an error instead.
			if (!scenes.ContainsKey(name)) throw new ArgumentException("Unknown scene '" + name + "'");
			pendingLevel = name;
		}

		/// <summary>Carries out a scene load now: the first scene at start, later ones at the end of a frame.</summary>
		public static void Load(string name)
		{
			Action builder;
			if (!scenes.TryGetValue(name, out builder)) throw new ArgumentException("Unknown scene '" + name + "'");
			bool first = string.IsNullOrEmpty(Application.loadedLevelName);
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null && !go.keep && !go.prefab) DestroyNow(go);
			Application.loadedLevelName = name;
			Build(builder);
			if (!first)
				foreach (Component c in components.ToArray())
					if (c.awoken && !c.destroyed) Send(c, "OnLevelWasLoaded", 0);
			// What the new scene's Awake destroyed is gone before its first frame.
			FlushDestroys();
		}

		/// <summary>Creates objects as a scene file would: all are woken after the builder has set them up.</summary>
		public static void Build(Action builder)
		{
			bool outer = !building;
			building = true;
			try { builder(); }
			finally { if (outer) building = false; }
			if (!outer) return;
			Component[] waking = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (Component c in waking)
				if (!c.destroyed) Wake(c);
		}

		internal static void Destroy(Object o, bool now)
		{
			if (o == null) return;
			if (now) DestroyNow(o);
			else if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
		}

		static void DestroyNow(Object o)
		{
			if (o == null) return;
			GameObject go = o as GameObject;
			Component c = o as Component;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component part in go.components.ToArray()) DestroyComponent(part);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (c != null && !(c is Transform))
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c.awoken)
			{
				// OnDisable goes to every awoken script, even one already disabled, whereas Unity
				// sends it only to a script that is enabled on an active object.
				Send(c, "OnDisable");
				Send(c, "OnDestroy");
			}
			c.destroyed = true;
			components.Remove(c);
		}

		internal static Object[] FindAll(Type type, bool sceneOnly)
		{
			IEnumerable<Object> found;
			if (type == typeof(GameObject))
				found = objects.Where(go => !sceneOnly || InScene(go)).Cast<Object>();
			else if (typeof(Component).IsAssignableFrom(type))
				found = components.Where(c => type.IsInstanceOfType(c) && !c.destroyed && (!sceneOnly || InScene(c.gameObject))).Cast<Object>();
			else
				found = registry.Select(p => p.Key).Where(o => type.IsInstanceOfType(o) && !o.destroyed).OrderBy(o => o.GetInstanceID());
			Object[] list = found.ToArray();
			Array typed = Array.CreateInstance(type, list.Length);
			Array.Copy(list, typed, list.Length);
			return (Object[])typed;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<Object, Object>();
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = CopyHierarchy(source, map, null);
			copy.name = source.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) Serialization.CopyFields((Component)pair.Key, (Component)pair.Value, map);
			foreach (var pair in map.ToArray())
				if (pair.Value is Component && !(pair.Value is Transform)) Wake((Component)pair.Value);
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map, Transform parent)
		{
			GameObject go = new GameObject(source.name);
			go.activeSelf = source.activeSelf;
			go.tag = source.tag;
			map[source] = go;
			Transform t = go.transform, s = source.transform;
			map[s] = t;
			if (parent != null) { parent.children.Add(t); SetParentRaw(t, parent); }
			t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType());
				n.owner = go;
				go.components.Add(n);
				components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in s.children) CopyHierarchy(child.gameObject, map, t);
			return go;
		}

		static readonly FieldInfo parentField = typeof(Transform).GetField("parentTransform", BindingFlags.Instance | BindingFlags.NonPublic);
		static void SetParentRaw(Transform t, Transform parent) { parentField.SetValue(t, parent); }

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine, methodName = name };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.lastStep = Time.frameCount;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { LogException(e); more = false; }
			if (!more) { Finish(co); return; }
			co.waitingFor = co.routine.Current;
			WaitForSeconds wait = co.waitingFor as WaitForSeconds;
			if (wait != null) co.resumeAt = Time.time + wait.seconds;
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			co.endFrame = Time.frameCount;
			coroutines.Remove(co);
		}

		static bool Ready(Coroutine co)
		{
			object w = co.waitingFor;
			if (w is WaitForSeconds) return Time.time >= co.resumeAt;
			if (w is Coroutine) return ((Coroutine)w).done && ((Coroutine)w).endFrame < Time.frameCount;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.lastStep == Time.frameCount) continue;
				// Only a null owner ends a coroutine here; Unity also stops a script's coroutines
				// when its GameObject is deactivated.
				if (co.owner == null) { Finish(co); continue; }
				if (Ready(co)) Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.owner == (object)owner && (name == null || co.methodName == name)) Finish(co);
		}
	}
}
