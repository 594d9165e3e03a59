using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A helper (UNITY) - This class is used to detect editing mode and flag common components that needs to react to them.
/// </summary>
[ExecuteInEditMode]
public class GUIEditing : MonoBehaviour
{
    /// <summary>
    /// Flag that is checked by hosting objects to render editor components or normal objects.
    /// </summary>
    public bool editingOn = false;

    /// <summary>
    /// Static copy of editingOn from the most recent Update. With ExecuteInEditMode this also runs
    /// in the editor, and if there are several instances the last one updated wins.
    /// </summary>
    public static bool on = false;

    static List<Object> dirtyList = new List<Object>();

    void Update()
    {

        on = editingOn;
    }

    public static void AddToDirtyList(Object obj)
    {
        // Repeated objects are ignored. Contains is a linear scan.
        if (!dirtyList.Contains(obj))
        {
            dirtyList.Add(obj);
        }
    }

    /// <summary>
    /// Each collected object is returned once, because the list is emptied after the copy.
    /// </summary>
    public static Object[] GetDirtyListAndClear()
    {
        Object[] returnValues = dirtyList.ToArray();
        dirtyList.Clear();
        return returnValues;
    }
}
