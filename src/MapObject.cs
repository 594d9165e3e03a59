/*
 * The base for objects on a tile map. It builds the sprite from animSetup on Awake and records a
 * grid cell, which GetTile looks up in the map.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class MapObject : ObjectSprite {
	
	[HideInInspector]
	public TileMap map;
	
	[HideInInspector]
	public int x_pos;

	[HideInInspector]
	public int y_pos;
	
	[HideInInspector]
	public Color iconColor = Color.red;
	
	public AnimSetup animSetup = new AnimSetup();
	
	protected override void Awake() {
		base.Awake();
		animSetup.BuildSprite(gameObject);
	}
	
	public void Place(TileMap map, int x, int y)
	{
		this.map = map;
		x_pos = x;
		y_pos = y;
		transform.rotation = map.transform.rotation;
		// Tile centre in map space: origin plus x+0.5 along the map's right and y+0.5 along its
		// forward, scaled by tileWidth. Cell (2, 0) lands 2.5 widths right and half a width
		// forward.
		transform.position = map.transform.position + (((x + 0.5f) * map.transform.right + (y + 0.5f) * map.transform.forward) * TileMap.tileWidth);
		transform.parent = map.transform;
	}
	
	public void SetPlaceInfo(TileMap map)
	{
		x_pos = Mathf.FloorToInt(transform.position.x);
		y_pos = Mathf.FloorToInt(transform.position.z);
		this.map = map;
	}
	
	public CompactTile GetTile()
	{
		return map.FastTile(x_pos, y_pos);
	}
	
	protected virtual void OnDestroy()
	{
		animSetup.OnDestroy();
	}
}
