// Stand-in for the Unity engine: cameras (real orthographic projection), meshes, materials,
// textures, legacy particles and audio. They keep their values and draw or play nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum TexGenMode { None, SphereMap, Object, EyeLinear, CubeReflect, CubeNormal }
	public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum RenderTextureFormat { ARGB32 = 0 }

	/// <summary>An orthographic camera looking along its forward axis; the viewport is the whole screen.</summary>
	public sealed class Camera : Behaviour
	{
		float? aspectSet;
		public float orthographicSize { get; set; } = 5;
		/// <summary>
		/// Fixed at 0.3 and read-only here; in Unity, 0.3 is only the default, and the near plane
		/// can be set.
		/// </summary>
		public float nearClipPlane { get { return 0.3f; } }
		public float aspect { get { return aspectSet ?? (float)pixelWidth / pixelHeight; } set { aspectSet = value; } }
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; }
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : UnityEngine.Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : UnityEngine.Screen.height; } }
		public Rect rect { get { return new Rect(0, 0, 1, 1); } }

		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType(typeof(Camera)))
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		public static Camera mainCamera { get { return main; } }

		public void CopyFrom(Camera other)
		{
			orthographicSize = other.orthographicSize; aspectSet = other.aspectSet; backgroundColor = other.backgroundColor;
			clearFlags = other.clearFlags; cullingMask = other.cullingMask; depth = other.depth;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation;
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3(l.x / (orthographicSize * aspect) * 0.5f + 0.5f, l.y / orthographicSize * 0.5f + 0.5f, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 l = new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, v.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, nearClipPlane));
			return new Ray(origin, transform.forward);
		}
	}

	public class Renderer : Component
	{
		Material instance, shared;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return shared; } set { shared = value; instance = null; } }
		public Material material
		{
			get { if (instance == null && shared != null) instance = shared = new Material(shared); return shared; }
			set { shared = instance = value; }
		}
		public Material[] materials { get; set; } = new Material[0];
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Returns the shared mesh itself, whereas Unity's mesh getter hands back a copy made on
		/// first access, so edits through this property change every user of that mesh.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object
	{
		readonly Dictionary<int, int[]> subMeshes = new Dictionary<int, int[]>();
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector3[] normals { get; private set; } = new Vector3[0];
		public Vector4[] tangents { get; private set; } = new Vector4[0];
		public int subMeshCount { get; set; } = 1;
		public Bounds bounds { get; set; }
		public int[] triangles
		{
			get { return subMeshes.OrderBy(p => p.Key).SelectMany(p => p.Value).ToArray(); }
			set { subMeshes.Clear(); subMeshes[0] = value; }
		}
		internal int[] GetTriangles(int subMesh) { int[] t; return subMeshes.TryGetValue(subMesh, out t) ? t : new int[0]; }
		public void SetTriangles(int[] tris, int subMesh) { subMeshes[subMesh] = tris; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; normals = new Vector3[0]; subMeshes.Clear(); }
		/// <summary>
		/// Every normal is set to straight up, unlike Unity, which computes normals from the
		/// triangles.
		/// </summary>
		public void RecalculateNormals() { normals = vertices.Select(v => Vector3.up).ToArray(); }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public sealed class Shader : Object
	{
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		static readonly List<string> ids = new List<string>();
		/// <summary>
		/// Makes a new shader for any name and never returns null, whereas Unity gives null for a
		/// shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { if (!ids.Contains(name)) ids.Add(name); return ids.IndexOf(name); }
		public static void SetGlobalMatrix(string name, Matrix4x4 m) { globals[name + " matrix"] = m; }
		public static void SetGlobalTexGenMode(string name, TexGenMode mode) { globals[name + " texgen"] = mode; }
		public static void SetGlobalTexture(string name, Texture t) { globals[name] = t; }
	}

	public sealed class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		internal Material(Material other) { shader = other.shader; CopyPropertiesFromMaterial(other); name = other.name; }
		public Shader shader { get; private set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);
		public int renderQueue { get; set; }
		public void CopyPropertiesFromMaterial(Material m)
		{
			foreach (var p in m.values) values[p.Key] = p.Value;
			mainTexture = m.mainTexture; mainTextureOffset = m.mainTextureOffset; mainTextureScale = m.mainTextureScale; renderQueue = m.renderQueue;
		}
		public Color GetColor(string property) { object c; return values.TryGetValue(property, out c) ? (Color)c : Color.white; }
		public void SetColor(string property, Color c) { values[property] = c; }
		public void SetFloat(string property, float f) { values[property] = f; }
		public void SetTextureOffset(string property, Vector2 offset) { values[property] = offset; }
		public bool SetPass(int pass) { return true; }
	}

	public class Texture : Object
	{
		/// <summary>
		/// Every plain texture reports a fixed 64 pixels, unlike Unity, which reports the texture's
		/// real size; RenderTexture overrides both width and height.
		/// </summary>
		public virtual int width { get { return 64; } }
		public virtual int height { get { return 64; } }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		internal Texture2D(string name) { this.name = name; }
		public TextureFormat format { get { return TextureFormat.ARGB32; } }
	}

	public sealed class RenderTexture : Texture
	{
		readonly int w, h;
		bool created;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; this.format = format; }
		public override int width { get { return w; } }
		public override int height { get { return h; } }
		public RenderTextureFormat format { get; private set; }
		public bool Create() { return created = true; }
		public bool IsCreated() { return created; }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<object, object> values = new Dictionary<object, object>();
		public void AddColor(int id, Color c) { values[id] = c; }
		public void AddColor(string name, Color c) { values[name] = c; }
		public void AddFloat(int id, float f) { values[id] = f; }
		public void Clear() { values.Clear(); }
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int subMesh, MaterialPropertyBlock properties) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int subMesh, MaterialPropertyBlock properties) { }
	}

	public static class GL
	{
		public const int QUADS = 7;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public struct Particle
	{
		public Vector3 position, velocity;
		public float energy, startEnergy, size, rotation;
		public Color color;
	}

	/// <summary>Keeps the particles it emits; each frame they lose energy and the spent ones go.</summary>
	public sealed class ParticleEmitter : Component
	{
		public bool enabled { get; set; } = true;
		public bool emit { get; set; }
		public float minEnergy { get; set; } = 1;
		public float maxEnergy { get; set; } = 1;
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		public float angularVelocity { get; set; }
		public float rndAngularVelocity { get; set; }
		public Particle[] particles { get; set; } = new Particle[0];

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				float energy = Random.Range(minEnergy, maxEnergy);
				// Each particle starts at the emitter's position with zero velocity and white
				// color; Unity's legacy emitter also applies its velocity settings.
				Emit(transform.position, Vector3.zero, Random.Range(minSize, maxSize), energy, Color.white);
			}
		}
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { Emit(pos, velocity, size, energy, color, 0, 0); }
		/// <summary>
		/// The angularVelocity argument is ignored, and Particle has no field for it, so particles
		/// keep their starting rotation; Unity stores angular velocity on each particle.
		/// </summary>
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity)
		{
			particles = particles.Concat(new[] { new Particle { position = pos, velocity = velocity, size = size, energy = energy, startEnergy = energy, color = color, rotation = rotation } }).ToArray();
		}
		internal void Tick()
		{
			Particle[] ps = particles;
			for (int i = 0; i < ps.Length; i++) { ps[i].energy -= Time.deltaTime; ps[i].position += ps[i].velocity * Time.deltaTime; }
			particles = ps.Where(p => p.energy > 0).ToArray();
		}
	}

	public sealed class ParticleRenderer : Renderer
	{
		public int uvAnimationYTile { get; set; } = 1;
	}

	public sealed class AudioClip : Object
	{
		internal float length;
		internal AudioClip(string name, float length = 1) { this.name = name; this.length = length; }
	}

	/// <summary>Plays nothing: it is "playing" until its clip's length has run out in simulated time.</summary>
	public sealed class AudioSource : Behaviour
	{
		float startedAt;
		bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public float panLevel { get; set; } = 1;
		public float time { get { return playing ? Time.realtimeSinceStartup - startedAt : 0; } }
		public bool isPlaying { get { return playing && clip != null && time * Math.Abs(pitch) < clip.length; } }
		public void Play() { playing = true; startedAt = Time.realtimeSinceStartup; }
		public void Stop() { playing = false; }
	}
}
