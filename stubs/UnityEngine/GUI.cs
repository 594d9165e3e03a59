// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is drawn; every control drawn on
// Repaint is recorded (for the host's "show"), and buttons answer the device's mouse.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseDrag = 3, Repaint = 7, Layout = 8, Used = 12,
		mouseDown = 0, mouseUp = 1, mouseDrag = 3,
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public sealed class Event
	{
		public static Event current { get; internal set; } = new Event();
		public EventType type { get; internal set; }
		/// <summary>The mouse in the current group's coordinates.</summary>
		public Vector2 mousePosition { get { return GUIUtility.ScreenToGUIPoint(GUI.ScreenMouse); } }
		public Vector2 delta { get { return GUI.ScreenMouse - GUI.LastScreenMouse; } }
		public void Use() { type = EventType.Used; }
	}

	public static class GUI
	{
		internal static Vector3 lastMouse;
		static readonly Stack<Vector2> groups = new Stack<Vector2>();
		static Vector2 offset;
		static int controlIndex, hotControl = -1;
		static EventType eventType;
		static GUISkin defaultSkin, currentSkin;
		internal static readonly List<Drawn> drawn = new List<Drawn>();

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static GUISkin skin
		{
			get { if (currentSkin == null) currentSkin = defaultSkin ?? (defaultSkin = ScriptableObject.CreateInstance(typeof(GUISkin)) as GUISkin); return currentSkin; }
			set { currentSkin = value; }
		}

		internal static Vector2 ScreenMouse { get { return new Vector2(Input.mousePosition.x, UnityEngine.Screen.height - Input.mousePosition.y); } }
		internal static Vector2 LastScreenMouse { get { return new Vector2(lastMouse.x, UnityEngine.Screen.height - lastMouse.y); } }
		internal static bool mouseMoved { get { return Input.mousePosition != lastMouse; } }
		internal static Vector2 Offset { get { return offset; } }

		internal static void BeginEvent(EventType type)
		{
			Event.current = new Event { type = type };
			eventType = type;
			controlIndex = 0;
			if (type == EventType.Repaint) drawn.Clear();
		}

		internal static void BeginCall()
		{
			matrix = Matrix4x4.identity;
			color = Color.white;
			enabled = true;
			currentSkin = null;
			groups.Clear();
			offset = Vector2.zero;
		}

		internal static void EndEvent()
		{
			if (eventType == EventType.MouseUp) hotControl = -1;
		}

		static Rect ToScreen(Rect r)
		{
			Vector3 a = matrix.MultiplyPoint(new Vector3(offset.x + r.x, offset.y + r.y, 0));
			Vector3 b = matrix.MultiplyPoint(new Vector3(offset.x + r.x + r.width, offset.y + r.y + r.height, 0));
			return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
		}

		static void Record(string kind, Rect r, string text, GUIStyle style, Texture image)
		{
			if (Event.current.type != EventType.Repaint) return;
			drawn.Add(new Drawn(kind, ToScreen(r), text ?? "", style != null ? style.name : "", image != null ? image.name : "", enabled, color.a));
		}

		/// <summary>One pressable control: true on the mouse-up inside it after a mouse-down inside it.</summary>
		static bool Press(Rect r, bool repeat)
		{
			int id = controlIndex++;
			if (!enabled) return false;
			bool inside = ToScreen(r).Contains(ScreenMouse);
			Event e = Event.current;
			if (e.type == EventType.MouseDown && inside) { hotControl = id; e.Use(); }
			else if (e.type == EventType.MouseUp && hotControl == id) { hotControl = -1; if (inside) { e.Use(); return !repeat; } }
			return repeat && e.type == EventType.Repaint && hotControl == id && inside && Input.GetMouseButton(0);
		}

		public static bool Button(Rect r, Texture image) { Record("Button", r, "", null, image); return Press(r, false); }
		public static bool Button(Rect r, string text) { return Button(r, text, skin.GetStyle("button")); }
		public static bool Button(Rect r, string text, GUIStyle style) { Record("Button", r, text, style, null); return Press(r, false); }
		public static bool RepeatButton(Rect r, Texture image, GUIStyle style) { Record("RepeatButton", r, "", style, image); return Press(r, true); }
		public static bool RepeatButton(Rect r, string text, GUIStyle style) { Record("RepeatButton", r, text, style, null); return Press(r, true); }
		public static bool Toggle(Rect r, bool value, Texture image) { return Toggle(r, value, image, skin.GetStyle("toggle")); }
		public static bool Toggle(Rect r, bool value, Texture image, GUIStyle style)
		{
			Record(value ? "Toggle(on)" : "Toggle", r, "", style, image);
			return Press(r, false) ? !value : value;
		}
		public static void Label(Rect r, string text) { Label(r, text, skin.GetStyle("label")); }
		public static void Label(Rect r, string text, GUIStyle style) { Record("Label", r, text, style, null); }
		public static void Box(Rect r, string text, GUIStyle style) { Record("Box", r, text, style, null); }
		public static void DrawTexture(Rect r, Texture image) { Record("Texture", r, "", null, image); }

		/// <summary>
		/// Only shifts the origin; Unity also clips the group's controls to its rectangle, which
		/// this stub does not.
		/// </summary>
		public static void BeginGroup(Rect r) { groups.Push(offset); offset += new Vector2(r.x, r.y); }
		public static void BeginGroup(Rect r, GUIStyle style) { BeginGroup(r); }
		public static void BeginGroup(Rect r, string text, GUIStyle style) { BeginGroup(r); }
		public static void EndGroup() { offset = groups.Count > 0 ? groups.Pop() : Vector2.zero; }
	}

	public static class GUIUtility
	{
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivot)
		{
			Vector3 p = pivot + GUI.Offset;
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.identity, Vector3.one) * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale.x, scale.y, 1))
				* Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}

		/// <summary>A screen point (GUI orientation, y down) in the current group's coordinates.</summary>
		public static Vector2 ScreenToGUIPoint(Vector2 p)
		{
			Matrix4x4 m = GUI.matrix;
			float a = m[0, 0], b = m[0, 1], c = m[1, 0], d = m[1, 1], det = a * d - b * c;
			float x = p.x - m[0, 3], y = p.y - m[1, 3];
			return new Vector2((d * x - b * y) / det, (a * y - c * x) / det) - GUI.Offset;
		}
	}

	public sealed class GUIContent
	{
		internal string text;
		public GUIContent(string text) { this.text = text ?? ""; }
	}

	public sealed class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public sealed class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.white;
	}

	public sealed class Font : Object
	{
	}

	public sealed class GUIStyle
	{
		public string name { get; set; } = "";
		public GUIStyleState normal { get; private set; } = new GUIStyleState();
		public GUIStyleState active { get; private set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public Font font { get; set; }
		public RectOffset margin { get; set; } = new RectOffset();
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset overflow { get; set; } = new RectOffset();
		public Vector2 contentOffset { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
			alignment = other.alignment; fontSize = other.fontSize; font = other.font;
			// The RectOffset objects are shared with the source style, so changing the copy's
			// padding changes the source too; in Unity the copy gets its own.
			margin = other.margin; padding = other.padding; overflow = other.overflow;
			contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
		}

		float CharWidth { get { return (fontSize > 0 ? fontSize : 12) * 0.6f; } }
		float LineHeight { get { return Mathf.Round((fontSize > 0 ? fontSize : 12) * 1.25f); } }

		/// <summary>
		/// Size is estimated from character counts rather than from the font's glyphs as Unity
		/// does: with fontSize 0, "ab\ncde" measures 3 × 7.2 = 21.6 wide and 2 × 15 = 30 high
		/// before padding.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = content.text.Split('\n');
			float w = lines.Max(l => l.Length) * CharWidth + padding.left + padding.right;
			float h = lines.Length * LineHeight + padding.top + padding.bottom;
			return new Vector2(fixedWidth > 0 ? fixedWidth : w, fixedHeight > 0 ? fixedHeight : h);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			float inner = Math.Max(CharWidth, width - padding.left - padding.right);
			int lines = content.text.Split('\n').Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * CharWidth / inner)));
			return fixedHeight > 0 ? fixedHeight : lines * LineHeight + padding.top + padding.bottom;
		}

		public static implicit operator GUIStyle(string name) { return name == "" ? new GUIStyle() : GUI.skin.GetStyle(name); }
	}

	public sealed class GUISkin : ScriptableObject
	{
		static readonly string[] builtIn = { "box", "button", "toggle", "label", "textfield", "textarea", "window" };
		readonly Dictionary<string, GUIStyle> builtInStyles = new Dictionary<string, GUIStyle>();
		readonly HashSet<string> reported = new HashSet<string>();
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in customStyles)
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			string key = styleName.ToLowerInvariant();
			if (builtIn.Contains(key))
			{
				GUIStyle s;
				// Built-in names get a blank style with default settings, unlike Unity's default
				// skin, whose styles carry real fonts, backgrounds and padding.
				if (!builtInStyles.TryGetValue(key, out s)) builtInStyles[key] = s = new GUIStyle { name = styleName };
				return s;
			}
			if (reported.Add(styleName)) Debug.Log("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle();
		}
	}
}

namespace StandIn
{
	/// <summary>One control as the last Repaint drew it, in screen coordinates (y down).</summary>
	public sealed class Drawn
	{
		public readonly string Kind, Text, Style, Texture;
		public readonly UnityEngine.Rect Rect;
		public readonly bool Enabled;
		public readonly float Alpha;
		public Drawn(string kind, UnityEngine.Rect rect, string text, string style, string texture, bool enabled, float alpha)
		{
			Kind = kind; Rect = rect; Text = text; Style = style; Texture = texture; Enabled = enabled; Alpha = alpha;
		}
		public override string ToString()
		{
			return Kind + " " + Rect + (Text != "" ? " \"" + Text.Replace("\n", "\\n") + "\"" : "") + (Style != "" ? " style=" + Style : "")
				+ (Texture != "" ? " texture=" + Texture : "") + (Enabled ? "" : " disabled");
		}
	}
}
