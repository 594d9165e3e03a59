/*
 * A singleton component kept across scene loads that plays shared UI sounds, centres menu layouts,
 * draws drag-scrolled views and builds scaled copies of GUI skins. Awake keeps the first instance
 * and destroys any later one, and the static sound and skin methods go through that stored
 * instance. BeginTouchScrollView and EndTouchScrollView must be called in pairs: the begin call
 * opens two GUI groups and pushes marker state onto a stack, and the end call pops it and closes
 * them. GetScaledSkin returns null until the BuildSkin coroutine has put the finished skin into a
 * cache keyed by the base skin's name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIUtil : MonoBehaviour
{
	public SoundSet soundGenericButton;
	public SoundSet soundZoomInMenu, soundZoomOutMenu;

	/// <summary>
	/// Searched by name in ScaleStyle for the font whose trailing size matches the scaled size.
	/// </summary>
	public Font[] loadedFonts = new Font[0];

	/// <summary>
	/// Set by the first Awake; the static Play methods and GetScaledSkin dereference it, so a
	/// GUIUtil must exist before they are called.
	/// </summary>
	static GUIUtil instance = null;
	
	/// <summary>
	/// Marker rects recorded on Repaint and drawn by EndTouchScrollView; a zero-width rect means
	/// that marker is not drawn.
	/// </summary>
	struct ScrollViewState	{
		public Rect topMarker;
		public Rect bottomMarker;
		public GUIStyle markerStyle;
	}
	
	void Awake()
	{
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(gameObject);
		// A portrait orientation at startup is forced to LandscapeLeft.
		if(UnityEngine.Screen.orientation == ScreenOrientation.PortraitUpsideDown || UnityEngine.Screen.orientation == ScreenOrientation.Portrait)
		{
			 UnityEngine.Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
	}
	
	void Update()
	{
		// workaround for LandscapeLeft issues
		if(Time.frameCount > 1)
		{
			// From the second frame on, a LandscapeLeft screen is switched to auto-rotation with
			// both portrait options turned off.
			if(UnityEngine.Screen.orientation == ScreenOrientation.LandscapeLeft)
			{
				UnityEngine.Screen.autorotateToPortrait = false;
		        UnityEngine.Screen.autorotateToPortraitUpsideDown = false;
				UnityEngine.Screen.orientation = ScreenOrientation.AutoRotation;
			}
		}
	}

	/// <summary>
	/// The rect's size is replaced by the label's measured size in this style, so only r.x and r.y
	/// from the caller matter.
	/// </summary>
	public static bool Button(Rect r, string label, GUIStyle style)
	{
		Vector2 size = style.CalcSize(new GUIContent(label));
		r.width = size.x;
		r.height = size.y;
		if(GUI.Button(r, label, style))
		{
			return true;
		}
		return false;
	}

	public static void PlayGenericButton()
	{
		SoundManager.Play(instance.soundGenericButton);
	}

	public static void PlayZoomOutMenu()
	{
		SoundManager.Play(instance.soundZoomOutMenu);
	}

	public static void PlayZoomInMenu()
	{
		SoundManager.Play(instance.soundZoomInMenu);
	}

	public static void PlayTutPopup()
	{
	}

	public static void BeginMenuGroup()
	{
		Vector2 extra = GetExtraSpace();
		// The extra space is split evenly on both sides, e.g. a 1024x768 screen falls in the 960
		// band, extra is (64,128) and the group is (32,64,960,640).
		Rect r = new Rect(extra.x*0.5f, extra.y*0.5f, Screen.width - extra.x, Screen.height - extra.y);
		GUI.BeginGroup(r);
	}
	
	/// <summary>
	/// Bands are picked by width alone, and the height part can be negative on a screen shorter
	/// than the band's layout height.
	/// </summary>
	public static Vector2 GetExtraSpace()
	{
		if(Screen.width >= 1920)
			return new Vector2(Screen.width - 1920, Screen.height - 1280);
	
		if(Screen.width >= 960)
			return new Vector2(Screen.width - 960, Screen.height - 640);
	
		if(Screen.width >= 800)
			return new Vector2(Screen.width - 800, Screen.height - 320*Screen.styleScale);
		
		return new Vector2(Screen.width - 480, Screen.height - 320);
	}
	
	public static float BeginTouchScrollView(Rect outerRect, Rect innerRect, Rect scrollbarRect, float offset, GUIStyle outerStyle, GUIStyle markerStyle)
	{
		// Content can scroll by sizeDiff, so offset runs from -sizeDiff (bottom) to 0 (top).
		float sizeDiff = innerRect.height - outerRect.height;
		if (sizeDiff <= 0f)
		{
			offset = innerRect.y = 0f;
		}
		else
		{
			offset = Mathf.Clamp(offset, -sizeDiff, 0f);
			innerRect.y = offset;
		}

		ScrollViewState state = new ScrollViewState();

		// Dragging and momentum are updated only on Repaint, so they advance once per frame and
		// not once per GUI event.
		if (Event.current.type == EventType.Repaint)
		{
			// Dragging support
			PTouch touch = new PTouch();
			if (MultiPlatformInput.GetInput(out touch))
			{
				Vector2 p = touch.position;
				// Touch y counts up from the screen bottom, while GUI y counts down from the top,
				// so it is flipped before being mapped into the current group.
				p.y = Screen.realHeight - p.y;
				p = GUIUtility.ScreenToGUIPoint(p);
				
				if (dragging)
				{
					if (touch.phase == TouchPhase.Ended)
					{
						dragging = false;
						
					}
					else if (touch.phase == TouchPhase.Moved && outerRect.Contains(p))
					{
						// dragSpeed averages the previous speed with this frame's delta and is
						// used as momentum after release.
						float d = p.y - lastDragPos.y;
						offset += d;
						dragSpeed = (dragSpeed + d) * 0.5f;
					}
					
					lastDragPos = p;
				}
				else
				{
					// A drag can start anywhere, but movement only scrolls while the point is
					// inside outerRect.
					if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
					{
						dragging = true;
						lastDragPos = p;
						dragSpeed = 0;
					}
				}
			}
			else
			{
				// With no input the view coasts by dragSpeed, which Lerp pulls toward zero by a
				// deltaTime fraction each frame.
				offset += dragSpeed;
				dragSpeed = Mathf.Lerp(dragSpeed, 0f, Time.deltaTime);
			}
			
			// The Max collapses the range to 0 when the content fits.
			offset = Mathf.Clamp(offset, -Mathf.Max(sizeDiff, 0f), 0f);
			
			if (sizeDiff > 0f)
			{
				state.topMarker = new Rect();
				state.bottomMarker = new Rect();
				
				// With no scrollbar, a centred top marker shows while scrolled away from the top
				// and a bottom marker while more content lies below.
				if (scrollbarRect.width == 0)
				{
					state.markerStyle = markerStyle;
					Vector2 s = markerStyle.CalcSize(new GUIContent(string.Empty));
					float x = (outerRect.width - s.x) * 0.5f;
					if (offset < 0f) state.topMarker = new Rect(x, 0, s.x, s.y);
					if (offset > -sizeDiff) state.bottomMarker = new Rect(x, outerRect.height - s.y, s.x, s.y);
				}
				else
				{
					// Let's draw the scrollbar & marker
					Color origCol = GUI.color;
					GUI.color = origCol*markerStyle.normal.textColor;
					GUI.DrawTexture(scrollbarRect, markerStyle.normal.background);
					GUI.color = origCol*markerStyle.active.textColor;

					Rect r = scrollbarRect;
					// The thumb takes the visible fraction of the bar, e.g. outer 100, inner 400,
					// bar height 100 and offset -150 give scale 0.25, a thumb 37.5 lower and 25
					// tall.
					float scrollholder_heightScale = outerRect.height / innerRect.height;
					r.y -= offset * scrollholder_heightScale * r.height / outerRect.height;
					r.height *= scrollholder_heightScale;
					GUI.DrawTexture(r, markerStyle.active.background);
					GUI.color = origCol;
				}
			}
		}
		
		// The groups and the push happen on every event so that End always has something to close
		// and pop; on other events the pushed markers have zero width.
		GUI.BeginGroup(outerRect, outerStyle);
		GUI.BeginGroup(innerRect);

		scrollViewMarkers.Push(state);

		// The caller keeps the clamped offset and passes it back on the next call.
		return offset;
	}
	
	public static void EndTouchScrollView()
	{
		// Nested scroll views unwind in LIFO order, matching their Begin calls.
		ScrollViewState state = scrollViewMarkers.Pop();
		
		// Closing the inner group first draws the markers in outer-group coordinates, on top of
		// the content.
		GUI.EndGroup();
		
		if (state.topMarker.width > 0) GUI.Box(state.topMarker, string.Empty, state.markerStyle);
		if (state.bottomMarker.width > 0) 
		{
			Rect r = state.bottomMarker;
			r.y += r.height;
			// A negative height draws the bottom marker with the same style mirrored vertically.
			r.height = -r.height;
			GUI.Box(r, string.Empty, state.markerStyle);
		}
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Drag state shared by every touch scroll view.
	/// </summary>
	static bool dragging = false;
	static Vector2 lastDragPos = Vector2.zero;
	static float dragSpeed = 0f;
	
	static Stack<ScrollViewState> scrollViewMarkers = new Stack<ScrollViewState>();
	
	/// <summary>
	/// A null value marks a skin still being built; scale is not in the key, so a later request
	/// with another scale gets the first skin built.
	/// </summary>
	static Dictionary<string,GUISkin> buildingOrReadySkins = new Dictionary<string,GUISkin>();
	
	public static GUISkin GetScaledSkin(GUISkin baseSkin, float scale)
	{
		GUISkin skin = null;
		if(buildingOrReadySkins.TryGetValue(baseSkin.name, out skin))
		{
			return skin; // null is valid, since we have not finished building the skin
		}
		else
		{
			buildingOrReadySkins.Add(baseSkin.name, null);
			instance.StartCoroutine(instance.BuildSkin(baseSkin, scale));
		}
		
		return null;
	}
	
	IEnumerator BuildSkin(GUISkin baseSkin, float scale)
	{
		GUISkin scaledSkin = ScriptableObject.CreateInstance(typeof(GUISkin)) as GUISkin;
		// The copy's name records the scale, e.g. "Menu_x1.5".
		scaledSkin.name = baseSkin.name + "_x" + scale;
		
		IEnumerator waiter = null;
		
		GUIStyle[] newCustomStyles = new GUIStyle[baseSkin.customStyles.Length];
		for(int i = 0; i < baseSkin.customStyles.Length; i++)
		{
			// A non-null waiter suspends the coroutine before the next style; ScaleStyle here
			// returns null, so the loop runs in one frame.
			waiter = ScaleStyle(baseSkin.customStyles[i], out newCustomStyles[i], scale);
			if(waiter != null)
				yield return waiter;
		}
		scaledSkin.customStyles = newCustomStyles;
		
		// Filling the entry only after every style is copied keeps GetScaledSkin returning null
		// until the skin is complete.
		buildingOrReadySkins[baseSkin.name] = scaledSkin;
		yield return null;
	}
	
	IEnumerator ScaleStyle(GUIStyle baseStyle, out GUIStyle targetStyle, float scale)
	{
		targetStyle = new GUIStyle(baseStyle);
		targetStyle.name = baseStyle.name;
		targetStyle.margin = ScaleRectOffset(targetStyle.margin, scale);
		targetStyle.padding = ScaleRectOffset(targetStyle.padding, scale);
		targetStyle.overflow = ScaleRectOffset(targetStyle.overflow, scale);
		targetStyle.contentOffset *= scale;
		targetStyle.fixedWidth *= scale;
		targetStyle.fixedHeight *= scale;
		
		targetStyle.fontSize = Mathf.RoundToInt(targetStyle.fontSize * scale);
		if(targetStyle.font != null)
		{
			string font = targetStyle.font.name;
			// Font names are read as ending in _<size>, e.g. "Body_12" at scale 1.5 becomes
			// "Body_18"; a name with no underscore is parsed whole, and a non-numeric suffix makes
			// int.Parse throw.
			int sizeIndex = font.LastIndexOf('_')+1;
			int size = int.Parse(font.Substring(sizeIndex));
			string scaledFont = font.Substring(0, sizeIndex) + Mathf.RoundToInt(size * scale);
			Font newFont = null;
			for(int i = 0; i < loadedFonts.Length; i++)
			{
				Font f = loadedFonts[i];
				if(f && f.name == scaledFont)
				{
					newFont = f;
					break;
				}
			}
			// With no matching loaded font, the style gets a null font.
			targetStyle.font = newFont; // may be null ATM, but should not happen when baked
		}

		return null;
	}
	
	public static Rect ScaleRect(Rect r)
	{
		return ScaleRect(r, Screen.styleScale);
	}
	
	public static Rect ScaleRect(Rect r, float scale)
	{
		return new Rect(r.x*scale, r.y*scale, r.width*scale, r.height*scale);
	}
	
	public static RectOffset ScaleRectOffset(RectOffset roff, float scale)
	{
		// Each side is rounded separately, e.g. left 3 at scale 1.5 gives 4.5, which
		// Mathf.RoundToInt rounds to the even value 4.
		return new RectOffset(Mathf.RoundToInt(roff.left*scale), Mathf.RoundToInt(roff.right*scale), Mathf.RoundToInt(roff.top*scale), Mathf.RoundToInt(roff.bottom*scale));
	}
}
