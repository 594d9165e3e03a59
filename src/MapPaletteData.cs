/*
 * ScriptableObject asset holding a single texture atlas reference.
 */
using UnityEngine;

public class MapPaletteData : ScriptableObject
{
    public Texture2D atlas;
}
