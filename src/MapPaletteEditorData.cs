/*
 * Component that holds map-editing state: an atlas, a tool mode, tile and object palette lists,
 * their scroll positions, and selection indices that start at -1.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapPaletteEditorData : MonoBehaviour
{
    public Texture2D atlas;

    public MapToolState toolState = MapToolState.Tile;

    public List<EditorTile> tilePalette = new List<EditorTile>();
    public Vector2 paletteScrollPos = Vector2.zero;
    public int selectedPaletteIndex = -1;

    public List<MapObject> objectPalette = new List<MapObject>();
    public int selectedObjectIndex = -1;
    public Vector2 objectScrollPos = Vector2.zero;

}
