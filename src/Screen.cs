/*
 * Wraps UnityEngine.Screen with a virtual GUI resolution equal to the real pixel size divided by
 * zoomScale. GetNeededScale picks a factor from the longer screen side and sets isHD and isIPad as
 * a side effect. The Scale methods then apply that factor either as a zoom on GUI.matrix or, when
 * GUIUtil supplies a pre-scaled skin, through styleScale with no zoom. The conversion helpers map
 * between world, screen, GUI and ground-plane coordinates using the current scale.
 */
using UnityEngine;

public static class Screen
{
    public const float leftBorder = 0.1f; 
	public static bool isHD = false; 
	
    public static float zoomScale = 1.0f; 
    public static float styleScale = 1.0f; 
	
	public static bool isIPad = false; 

	/// <summary>
	/// Ratio of real to virtual size; because height is rounded, it is close to zoomScale but not
	/// always exactly equal. Inside this class an unqualified Screen means the class itself, so the
	/// engine's Screen is named in full.
	/// </summary>
	public static float heightScale
	{
		get{ return UnityEngine.Screen.height / (float)height; }
	}

	public static float widthScale
	{
		get{ return UnityEngine.Screen.width / (float)width; }
	}
	
	public static int realWidth 
	{
		get{ return UnityEngine.Screen.width; }
	}
	
	public static int realHeight
	{
		get{ return UnityEngine.Screen.height; }
	}
	
	public static int width
	{
		// A screen 2048 pixels wide with zoomScale 4 reports 512 here.
		get{ return Mathf.RoundToInt(UnityEngine.Screen.width / zoomScale); }
	}
	
	public static int height
	{
		get{ return Mathf.RoundToInt(UnityEngine.Screen.height / zoomScale); }
	}

	public static Rect ToPixels(this Rect r)
	{
		return new Rect(r.x * widthScale, r.y * heightScale, r.width * widthScale, r.height * heightScale);
	}
	
	public static Vector2 ToVector2(this Rect r)
	{
		return new Vector2(r.x + r.width * .5f, r.y + r.height * .5f);
	}
	
	public static void Scale(bool menuMode)
	{
		float s = GetNeededScale(menuMode);

		zoomScale = s;
		styleScale = 1.0f;
	}
	
	public static float GetNeededScale(bool menuMode)
	{
		// h is the longer side, so the choice holds in both orientations; sizes not listed keep
		// scale 1 and isHD false.
		int h = UnityEngine.Screen.width > UnityEngine.Screen.height ? UnityEngine.Screen.width : UnityEngine.Screen.height;
		isIPad = h == 1024 || h == 2048; 

		float s = 1.0f; 
		isHD = false; 
		
		if(menuMode)
		{
			switch(h)
			{
			case 2048:
				s = 4.0f; 
				isHD = true; 
				break; 
			case 1024:
				s = 2.0f; 
				break; 
			case 960:
				s = 2.0f; 
				isHD = true; 
				break; 
			case 800:
				s = 1.66667f; 
				break; 
			}
		}
		else
		{
			switch(h)
			{
			case 960:
			case 2048:
				s = 2.0f; 
				isHD = true; 
				break; 
			}
		}
		
		return s;

	}
	
	public static void ScaleGUI(bool menuMode)
	{
		Scale(menuMode); 
		GUI.matrix = Matrix4x4.identity; 
		GUIUtility.ScaleAroundPivot(new Vector2(zoomScale, zoomScale), Vector2.zero); 
	}
	
	public static GUISkin ScaleScreenOrSkinGUI(bool menuMode, GUISkin baseSkin)
	{
		GUISkin scaledSkin = null; 
		
		// A scaled skin is requested only when an earlier ScaleScreenOrSkin call has left
		// styleScale away from 1; otherwise only the zoom is applied.
		if(styleScale != 1.0)
		{
			scaledSkin = ScaleScreenOrSkin(menuMode, baseSkin); 
		}
		
		GUI.skin = scaledSkin ? scaledSkin : baseSkin; 
		GUI.matrix = Matrix4x4.identity; 
		GUIUtility.ScaleAroundPivot(new Vector2(zoomScale, zoomScale), Vector2.zero); 
	
		// Null means the base skin is in use.
		return scaledSkin; 
	}
	
	public static GUISkin ScaleScreenOrSkin(bool menuMode, GUISkin baseSkin)
	{
		float s = GetNeededScale(menuMode); 
		GUISkin scaledSkin = GUIUtil.GetScaledSkin(baseSkin, s); 
		
		// With a scaled skin, sizing lives in the skin and zoom is turned off; without one, the
		// same factor falls back to zooming.
		if(scaledSkin != null)
		{
			zoomScale = 1.0f; 
			styleScale = s; 
			
			return scaledSkin; 
		}
		
		zoomScale = s; 
		styleScale = 1.0f; 
		
		return null; 
	}
	
	public static void ScaleOff()
	{
		GUI.matrix = Matrix4x4.identity; 
		zoomScale = 1.0f; 
		styleScale = 1.0f; 
		GUIUtility.ScaleAroundPivot(new Vector2(1.0f, 1.0f), Vector2.zero);
	}
	
    public static Vector2 MapToGUI(Vector3 pos)
    {
        Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);

        // Flip them and scale
        Vector2 result = new Vector2(screenPos.x / widthScale, screenPos.y / heightScale);
        // Screen y grows upward and GUI y grows downward, so the value is mirrored against the
        // virtual height.
        result.y = height - result.y;

        return result;
    }

    public static Vector3 ScreenToGUI(Vector3 screenPos)
    {
        Vector3 result = new Vector3(screenPos.x / widthScale, screenPos.y / heightScale, screenPos.z);

        return result;
    }

    public static Vector3 ScreenToMap(Vector3 pScreenPosition)
    {
        // Intersect the view ray with the ground plane
        Ray ray = Camera.main.ScreenPointToRay(pScreenPosition);
        // Moves back along the ray by origin.y / direction.y to reach the y = 0 plane; an origin
        // at height 10 with direction.y -0.5 travels 20 units.
        Vector3 result = ray.origin - ray.direction * ray.origin.y / ray.direction.y;

        return result;
    }

    public static Vector3 MapToScreen(Vector3 pMapPos)
    {
        return Camera.main.WorldToScreenPoint(pMapPos);
    }

}
