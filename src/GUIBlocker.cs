/*
 * Records the screen-space area of every GUI control drawn through its static wrappers. This lets
 * code outside OnGUI test whether a pointer position lies on a control or inside a tagged area.
 * Each wrapper adds its rect only during the Repaint event, then calls the matching
 * UnityEngine.GUI method and returns its result. The recorded rects accumulate until Clear is
 * called. They are converted to pixel space with a bottom-left origin, the same space as
 * Input.mousePosition.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A helper (UNITY) - This class is used to detect if a position in screen space is "blocked" by a GUI control
/// This class duplicates all the GUI control callbakcs that a GUI blockable object would need.
/// Instead of ussing GUI use GUIBlocker[all static calls] to cerate your GUI controllers and consider if a particular position [Input.mousePosition] is "blocked" or not.
/// </summary>
public class GUIBlocker
{
    /// <summary>
    /// Screen-space rects of drawn controls. No duplicate check is made, so the same rect can
    /// appear several times.
    /// </summary>
    static List<Rect> blockedRects = new List<Rect>();
    /// <summary>
    /// Keyed by the converted rect, so registering the same rect again replaces its index instead
    /// of adding an entry.
    /// </summary>
    static Dictionary<Rect, int> areaRects = new Dictionary<Rect, int>();
    public static void Clear()
    {
        blockedRects.Clear();
        areaRects.Clear();
    }
    public static void BeginGroup(Rect r)
    {
        // Only Repaint adds a rect. OnGUI runs for several events per frame, and recording on each
        // event would add the same control repeatedly.
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        GUI.BeginGroup(r);
    }

    public static void BeginGroup(Rect r, GUIStyle style)
    {
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        GUI.BeginGroup(r, style);
    }

    public static bool Button(Rect r, string s)
    {
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        return GUI.Button(r, s);
    }

	public static bool Toggle(Rect r, bool oldValue, Texture2D image)
	{
		if (Event.current.type == EventType.Repaint)
		{
			blockedRects.Add(GUIToScreenRect(r));
		}
		return GUI.Toggle(r, oldValue, image);
	}

    public static bool Toggle(Rect r, bool oldValue, Texture2D image, GUIStyle style)
    {
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        return GUI.Toggle(r, oldValue, image, style);
    }

    public static bool Button(Rect r, Texture2D image)
    {
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        return GUI.Button(r, image);
    }

    public static bool Button(Rect r, string s, GUIStyle style)
    {
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        return GUI.Button(r, s, style);
    }
    public static bool RepeatButton(Rect r, Texture2D image, GUIStyle style)
    {
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        return GUI.RepeatButton(r, image, style);
    }
    public static bool RepeatButton(Rect r, string s, GUIStyle style)
    {
        if (Event.current.type == EventType.Repaint)
        {
            blockedRects.Add(GUIToScreenRect(r));
        }
        return GUI.RepeatButton(r, s, style);
    }

    /// <summary>
    /// Unlike the control wrappers, this records on every event, but the dictionary key keeps one
    /// entry per rect.
    /// </summary>
    public static void AddIndexedArea(Rect r, int index)
    {
        areaRects[GUIToScreenRect(r)] = index;
    }

    public static void EndGroup()
    {
        GUI.EndGroup();
    }

    /// <summary>
    /// A linear scan that returns true at the first rect containing pos, and false when no rect was
    /// recorded or none matches.
    /// </summary>
    public static bool IsPositionBlocked(Vector2 pos)
    {
        for (int rectIndex = 0; rectIndex < blockedRects.Count; rectIndex++)
        {
            if (blockedRects[rectIndex].Contains(pos))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the index of the first matching area in dictionary enumeration order, so with
    /// overlapping areas the winner is not defined. The result is -1 when no area contains pos.
    /// </summary>
    public static int GetIndexArea(Vector2 pos)
    {
        foreach (KeyValuePair<Rect, int> indexRect in areaRects)
        {
            Rect r = indexRect.Key;
            if (r.Contains(pos))
            {
                return indexRect.Value;
            }
        }
        return -1;
    }

    /// <summary>
    /// The y axis is flipped because GUI coordinates grow downward from the top while screen
    /// positions grow upward from the bottom. Example: with both scales at 1 and realHeight 320,
    /// rect (10, 20, 30, 40) has yMax 60 and becomes (10, 260, 30, 40).
    /// </summary>
    private static Rect GUIToScreenRect(Rect r)
    {
        Vector2 pos = new Vector2(r.xMin * Screen.widthScale, Screen.realHeight - (r.yMax * Screen.heightScale));
        Rect result = new Rect(pos.x, pos.y, r.width * Screen.widthScale, r.height * Screen.heightScale);
        return result;
    }
}
