/*
 * Holds editor-side state for a width-by-height tile map: a row-major EditorTile array, palettes,
 * selections and the tool state. Init allocates blank tiles and builds a flat quad mesh on this
 * GameObject that colors floor fields apart from other types. Resize copies tile types and atlas
 * rects into a new array. UpdateTilesets pushes the chosen tileset and materials into
 * tileMap.data.
 */
using UnityEngine;
using System.Collections.Generic;


public class TileMapEditorData : MonoBehaviour {
	public int width = 12;
	public int height = 9;
	
	/// <summary>
	/// Row-major: field (x, y) is at y*width+x, and the length must match width*height.
	/// </summary>
	public EditorTile[] tiles;
	
	/// <summary>
	/// NonSerialized palettes are not saved with the component and start empty each time it loads.
	/// </summary>
	[System.NonSerialized]
	public List<Texture2D> tilesetPalette = new List<Texture2D>();
	[System.NonSerialized]
	public List<Material> floorPalette = new List<Material>();
	[System.NonSerialized]
	public List<Material> wallPalette = new List<Material>();

	public TileMap tileMap;
	public Texture2D tileset;
	public Material floorMaterial;
	public Material wallMaterial;
	public int selectedX = -1;
	public int selectedY = -1;
	public int selectedField = -1;
	
	public MapToolState toolState = MapToolState.Tile;
	
	[System.NonSerialized]
	public List<EditorTile> tilePalette = new List<EditorTile>();
	[System.NonSerialized]
	public List<MapObject> objectPalette = new List<MapObject>();
	public int selectedObjectIndex = -1;
	
	Material wallMeshMaterial;
	Shader wallMeshShader;
	Mesh wallMesh;
	MeshRenderer wallMeshRenderer;
	
	//
	// Initial data
	// 
	
	public void Init (TileMap tileMap) {
		this.tileMap = tileMap;

    	int size = (width*height);
		tiles = new EditorTile[size];
		for (int i=0; i<size; i++) {
			tiles[i] = new EditorTile();
		}

		// The overlay mesh is built right away from the blank tiles.
		UpdateWallMesh();
	}
	
	//
	// Data storage
	// 

	public EditorTile FindNearestVacantField (Vector3 basePos) {
		// Scans squares of growing radius around basePos, rechecking inner cells each time.
		// Returns the first in-bounds tile without a mapObject, or null. Example: a 12x9 map tries
		// radii 0 to 11.
		int maxDist = Mathf.Max(width, height);
		for (int dist = 0; dist<maxDist; dist++) {
			for (int x = -dist; x <= dist; x++) {
				for (int z = -dist; z <= dist; z++) {
					EditorTile tile = GetField(basePos + new Vector3(x, 0, z));
					if (tile != null && tile.mapObject == null) {
						return tile;
					}
				}
			}
		}
		return null;
	}

	public Vector3 ClampAndSnap (Vector3 pos, float yHeight) {
		pos = ClampAndSnap(pos);
		pos.y = yHeight;
		return pos;
	}
	
	public Vector3 ClampAndSnap (Vector3 pos) {
		// Clamps into [0.1, width-0.1], floors, then adds 0.5 to land on a field center. Example:
		// x = -3 gives 0.5, and x = 12.7 with width 12 gives 11.5.
		pos.x = Mathf.Floor(Mathf.Clamp(pos.x, 0.1f, width-0.1f))+0.5f;
		pos.z = Mathf.Floor(Mathf.Clamp(pos.z, 0.1f, height-0.1f))+0.5f;
		return pos;
	}
	    
    public EditorTile GetField(int x, int y) {
    	if (x<0 || x>=width || y<0 || y>=height) {
    		return null;
    	}
    	int idx = y*width+x;
    	return tiles[idx];
    }
    
    public EditorTile GetField(Vector3 pos) {
    	return GetField(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.z));
    }
    
    public void FieldToPos(int field, out int x, out int y) {
    	// Inverts y*width+x. Example: field 27 with width 12 gives y = 2, x = 3.
    	y = field / width;
    	x = field - y*width;
    }
    
    //
    // Resize
    // 
	public void Resize (int newWidth, int newHeight, EditorTile blankTile) {
		if (newWidth<1 || newHeight<1) {
			return;
		}
		
    	int size = (newWidth*newHeight);
    	EditorTile[] newTiles = new EditorTile[size];
		for (int i=0; i<size; i++) {
			newTiles[i] = new EditorTile();
		}
    	
    	// Copy old data, if possible
    	for (int y=0; y<newHeight; y++) {
    		for (int x=0; x<newWidth; x++) {
    			EditorTile newField = newTiles[y*newWidth+x];
    			EditorTile oldField;
    			// && binds tighter than ||, so with no blankTile every new field copies from the
    			// old map, wrapping by modulo. Example: with old width 12, x = 14 reads x = 2.
    			// Only type and atlasRect reach the new tiles.
    			if (x<width && y<height || blankTile == null) {
    				// Still on old field values
    				oldField = GetField(x % width, y % height);
    			} else {
    				// Out of bounds of the old data. Use the blank tile.
    				oldField = blankTile;
    			}
    			newField.type = oldField.type;
    			newField.atlasRect = oldField.atlasRect;
    		}
    	}
    	
    	// Remove objects on deleted fields
    	for (int y=0; y<height; y++) {
    		for (int x=0; x<width; x++) {
    			if (x>=newWidth || y>=newHeight) {
    				EditorTile tile = GetField(x, y);
    				tile.ClearObjects();
    			}
    		}
    	}
    	
    	tiles = newTiles;
    	width = newWidth;
    	height = newHeight;
		
	}
	
	//
	// Update tilesets
	// 
	public void UpdateTilesets() {
		if (!ValidTileMapData()) {
			return;
		}
		tileMap.data.SetEdgeTexture(tileset);
		tileMap.data.SetFloorMaterial(floorMaterial);
		tileMap.data.SetWallMaterial(wallMaterial);
	
	}
	
	bool ValidTileMapData() {
		if (tileMap == null) {
			Debug.LogError("TileMap == null ");
			return false;
		}
		if (tileMap.data == null) {
			Debug.LogError("TileMap.data == null ");
			return false;
		}
		
		return true;
	}
	
	//
	// Mesh storage
	// 
	
	public void UpdateMesh(Mesh mesh, bool showWalls) {
    	// Each field gets its own four vertices so it can carry its own UVs. Example: 12x9 gives
    	// 108 fields, 432 vertices and 648 triangle indices.
    	int size = width*height;
    	// 4 vertices pr field
    	int verticeCount = size*4;
    	// 2 triangles pr field (3 values per triangle)
    	int faceCount = size*2;
		Vector3[] vertices = new Vector3[verticeCount];     		
		Vector2[] uv = new Vector2[verticeCount];     		
		Color[] colors = null;     		
		if (showWalls) {
			colors = new Color[verticeCount];     			
		}
		
		int[] triangles = new int[faceCount*3];

		/* Fill the mesh with data */
		int i=0;
		int faceIdx = 0;
		for (int y=0; y<height; y++) {
			for (int x=0; x<width; x++) {
				// Set vertices
				Vector3 basePos = TileMap.tileWidth*(Vector3.right*x+Vector3.forward*y);
				// Vertex order per field is origin, +x, +z, then +x+z. The two triangles are
				// (0,2,3) and (0,3,1).
				vertices[i] = basePos;
				vertices[i+1] = basePos+Vector3.right*TileMap.tileWidth;
				vertices[i+2] = basePos+Vector3.forward*TileMap.tileWidth;
				vertices[i+3] = vertices[i+1]+Vector3.forward*TileMap.tileWidth;
				
				// Set default uv
				uv[i] = uv[i+1] =
				uv[i+2] = uv[i+3] = Vector2.zero;
	
				// Set default colors
				if (showWalls) {
					colors[i] = new Color(0f, 0f, 0f, 0.5f);
				}
				
				triangles[faceIdx++] = i;
				triangles[faceIdx++] = i+2;
				triangles[faceIdx++] = i+3;
				triangles[faceIdx++] = i+0;
				triangles[faceIdx++] = i+3;
				triangles[faceIdx++] = i+1;
				
				i+=4;
			}
		}
		

		// A second pass overwrites the zero UVs and default colors with each tile's atlas rect and
		// type color.
		for (int x=0; x<width; x++) {
			for (int y=0; y<height; y++) {
				UpdateField(ref uv, ref colors, x, y, showWalls);
			}
		}
		
		// Clearing first lets the vertex count change without old triangles indexing missing
		// vertices.
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.uv = uv;
		if (showWalls) {
			mesh.colors = colors;
		}
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
	}
	
	void UpdateField (ref Vector2[] uv, ref Color[] colors, int x, int y, bool showWalls) {
		int i = (y*width+x)*4;
		EditorTile tile = GetField(x, y);
		Rect atlasRect = tile.atlasRect;
		uv[i] = new Vector2(atlasRect.xMin, atlasRect.yMin);
		uv[i+1] = new Vector2(atlasRect.xMax, atlasRect.yMin);
		uv[i+2] = new Vector2(atlasRect.xMin, atlasRect.yMax);
		uv[i+3] = new Vector3(atlasRect.xMax, atlasRect.yMax);

		if (showWalls) {
			Color color = new Color(1f, 1f, 1f, 0.5f);
			// Floor fields get translucent white; every other type gets opaque black.
			if (tile.type != TileType.Floor) {
				color = new Color(0f, 0f, 0f, 1f);
			}
			colors[i] = colors[i+1] =
			colors[i+2] = colors[i+3] = color;
		}
	}
	
	
	public void UpdateWallMesh() {
		if (wallMeshShader == null) {
			wallMeshShader = Shader.Find("Custom/VertexColorOnly");
			// Shader.Find returns null when the shader is not available; then no mesh is built.
			if (wallMeshShader == null) {
				Debug.LogError("Could not find wallMeshShader");
				return;
			}
			wallMeshShader.hideFlags = HideFlags.HideAndDontSave;
		}
		if (wallMeshMaterial == null) {
			wallMeshMaterial = new Material(wallMeshShader);
			wallMeshMaterial.hideFlags = HideFlags.HideAndDontSave;
		}
		wallMeshMaterial.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		
		if (wallMesh == null) {
			wallMesh = new Mesh();
			wallMesh.name = "wallMesh";
			wallMesh.hideFlags = HideFlags.HideAndDontSave;
		}
		UpdateMesh(wallMesh, true);
		
		// Filter and renderer are hooked up once. Later calls rebuild wallMesh in place, and the
		// filter already references it.
		if (wallMeshRenderer == null) {
			MeshFilter mf = gameObject.GetComponent<MeshFilter>();
			if (mf == null) {
				mf = gameObject.AddComponent<MeshFilter>();
			}
			mf.mesh = wallMesh;
			wallMeshRenderer = gameObject.GetComponent<MeshRenderer>();
			if (wallMeshRenderer == null) {
				wallMeshRenderer = gameObject.AddComponent<MeshRenderer>();
			}
			wallMeshRenderer.material = wallMeshMaterial;
		}
	}
	
	public void ShowWallMesh (bool show) {
		if (wallMeshRenderer != null) {
			wallMeshRenderer.enabled = show;
		}
	}
}
