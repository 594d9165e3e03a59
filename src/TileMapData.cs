/*
 * Asset that bundles a tile map's mesh, palette and materials. SetAtlas and SetEdgeTexture change
 * the texture on the existing material assets, while SetFloorMaterial and SetWallMaterial replace
 * the material references themselves.
 */
using UnityEngine;

public class TileMapData : ScriptableObject
{
    public Mesh mesh;
    public MapPaletteData palette;
    public Material material;
    public Material edgeMaterial;
    public Material floorMaterial;
    public Material wallMaterial;

    public void SetAtlas(Texture2D atlas)
    {
        material.mainTexture = atlas;
    }

    public void SetFloorMaterial(Material floor)
    {
        floorMaterial = floor;
    }

    public void SetWallMaterial(Material wall)
    {
        wallMaterial = wall;
    }

    public void SetEdgeTexture(Texture2D edge)
    {
        edgeMaterial.mainTexture = edge;
    }
}
