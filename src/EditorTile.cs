/*
 * Stores an editor cell's type, atlas region, placed object and floor distance; ClearObjects
 * detaches and immediately destroys that object.
 */
using System;
using UnityEngine;

[Serializable]
public class EditorTile
{
	public TileType type;
	
	public Rect atlasRect = new Rect(); 
	
	public MapObject mapObject;
	
	public float floorDistance;
	

	public void ClearObjects()
	{
		if(mapObject != null)
		{
			mapObject.transform.parent = null;
			MonoBehaviour.DestroyImmediate(mapObject.gameObject);
			mapObject = null;
		}
	}
}
