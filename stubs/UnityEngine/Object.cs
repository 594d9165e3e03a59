// Stand-in for the Unity engine (UnityEngine): object lifetime, GameObjects, components, Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 13 }

	public class Object
	{
		static int nextId = 1;
		readonly int id = nextId++;
		internal bool destroyed;
		string objectName = "";

		public Object() { Engine.Register(this); }

		public string name { get { return NameOf(); } set { SetName(value); } }
		internal virtual string NameOf() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return id; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return this == o as Object; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object o) { Engine.Destroy(o, false); }
		public static void DestroyImmediate(Object o) { Engine.Destroy(o, true); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type) { return Engine.FindAll(type, true); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool prefab, keep, activeSelf = true;
		internal string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.Attach(this, typeof(Transform));
			foreach (Type t in components) Engine.Attach(this, t);
		}

		public bool active { get { return activeSelf; } set { activeSelf = value; } }
		internal bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public Transform transform { get { return (Transform)components[0]; } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		internal Component GetComponent(Type t)
		{
			foreach (Component c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T AddComponent<T>() where T : Component { return (T)Engine.Attach(this, typeof(T)); }
		/// <summary>
		/// The whole name is compared, so a name containing slashes is looked for literally, while
		/// Unity reads slashes as a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.FindAll(typeof(GameObject), true))
				if (go.name == name) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken, started;
		internal override string NameOf() { return owner != null ? owner.name : base.NameOf(); }
		internal override void SetName(string value) { if (owner != null) owner.name = value; else base.SetName(value); }
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public Renderer renderer { get { return owner.renderer; } }
		public Camera camera { get { return owner.camera; } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleEmitter particleEmitter { get { return owner.particleEmitter; } }
		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// This is a plain flag here: setting it calls no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName);
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, args), methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPosition, localScale = Vector3.one;
		internal Quaternion localRotation = Quaternion.identity;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return parentTransform; }
			// World position and rotation are kept across the change, as in Unity. However,
			// localScale is left alone, so the world scale follows the new parent, whereas Unity
			// adjusts the local scale to keep the world scale.
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
			}
		}
		internal Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		internal Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 target) { rotation = Quaternion.LookRotation(target - position, Vector3.up); }
		public Transform FindChild(string name)
		{
			foreach (Transform c in children) if (c.name == name) return c;
			return null;
		}
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal object waitingFor;
		internal float resumeAt;
		internal int lastStep, endFrame = -1;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return Time.frameCount > readyFrame; } }
		internal int readyFrame = Time.frameCount;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type[] types;
		public RequireComponent(Type a) { types = new[] { a }; }
		public RequireComponent(Type a, Type b) { types = new[] { a, b }; }
	}
}
