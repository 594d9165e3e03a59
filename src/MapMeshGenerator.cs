/*
 * Builds a flat mesh for a tile map in three submeshes: floor quads, wall quads and corner edge
 * quads textured from a 4 by 4 atlas. It first stores, in each tile's floorDistance, the distance
 * to the nearest floor, which later sets the wall vertex alpha. All geometry goes into shared
 * lists; AddSubMesh closes off the triangles gathered so far, and ListsToMesh copies everything
 * into the Unity mesh. Tiles outside the map count as walls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class MapMeshGenerator {
	
	const float wallOffset = 0.24f;
	const float fadeDistance = 1.5f;
	/// <summary>
	/// The number of tiles beyond each map edge that the wall mesh extends.
	/// </summary>
	const int maxFloorDistance = 3;
	
	List<Vector3> vertices = new List<Vector3>();
	List<Vector2> uv = new List<Vector2>();
	List<int> triangles = new List<int>();
	List<Color> colors = new List<Color>();
	List<List<int>> subMeshes = new List<List<int>>();
	
	Color normalWallColor = new Color(1f,1f,1f,1f);
	Color fadeOutWallColor = new Color(1f,1f,1f,0f);
	
	public static void BuildMesh(TileMapEditorData tmed, Mesh mesh)
	{
		MapMeshGenerator instance = new MapMeshGenerator();
		
		instance.GenerateMesh(tmed, mesh);
	}
	
	void GenerateMesh(TileMapEditorData tmed, Mesh mesh)
	{
		ClearLists();
		
		// Must run before the wall pass, which reads these distances as vertex alpha.
		MarkFloorDistances(tmed);
		
		GenerateFloorMesh(tmed);
		AddSubMesh();
		
		GenerateWallMesh(tmed);
		AddSubMesh();
		
		// There is no AddSubMesh call here, because ListsToMesh writes the still-open triangle
		// list as the last submesh.
		GenerateEdgeMesh(tmed);
		
		ListsToMesh(mesh);
	}
	
	void MarkFloorDistances(TileMapEditorData tmed)
	{
		for(int y = 0; y < tmed.height; y++)
		{
			for(int x = 0; x < tmed.width; x++)
			{
				// Floor starts at 0 and walls at a large sentinel, so only the sweeps below lower
				// wall values.
				SetFloorDistance(tmed, x, y, IsWall(tmed, x, y) ? 100000 : 0);
			}
		}
		
		// Each in-place sweep gives a tile the smallest neighbour value plus the step length: 1
		// straight, about 1.414 diagonal, 0 for itself. A wall beside floor gets 1, one diagonal
		// to it gets 1.414, and values never rise.
		for(int offset = 0; offset < 6; offset++)
		{
			for(int y = 0; y < tmed.height; y++)
			{
				for(int x = 0; x < tmed.width; x++)
				{
					float bestDistance = 100000;
					for(int oy = -1; oy < 2; oy++)
					{
						for(int ox = -1; ox < 2; ox++)
						{
							UpdateNearestDistance(tmed, x, y, ox, oy, ref bestDistance);
						}
					}
					SetFloorDistance(tmed, x, y, bestDistance);
				}
			}
		}
	}
	
	void UpdateNearestDistance(TileMapEditorData tmed, int x, int y, int offx, int offy, ref float bestDistance)
	{
		float other = GetFloorDistance(tmed, x + offx, y + offy);
		float dist = Mathf.Sqrt(offx * offx + offy * offy);
		float proximity = other + dist;
		if(proximity < bestDistance)
		{
			bestDistance = proximity;
		}
	}
	
	void GenerateFloorMesh(TileMapEditorData tmed)
	{
		for(int y = 0; y < tmed.height; y++)
		{
			for(int x = 0; x < tmed.width; x++)
			{
				if(IsWall(tmed, x, y))
				{
					continue;
				}
				Vector3 lowerLeft = new Vector3(x, -0.1f, y);
				Vector3 upperRight = new Vector3(x + 1, -0.1f, y + 1);
				// Floor reaches wallOffset into each neighbouring wall tile, exactly where the
				// wall quad, inset by the same amount, begins. Floor sits at -0.1, below walls at
				// -0.05.
				if(IsWall(tmed, x-1, y))
				{
					lowerLeft = lowerLeft - new Vector3(wallOffset, 0, 0);
				}
				if(IsWall(tmed, x+1, y))
				{
					upperRight = upperRight + new Vector3(wallOffset, 0, 0);
				}
				if(IsWall(tmed, x, y-1))
				{
					lowerLeft = lowerLeft - new Vector3(0, 0, wallOffset);
				}
				if(IsWall(tmed, x, y+1))
				{
					upperRight = upperRight + new Vector3(0, 0, wallOffset);
				}
				AddSquare(lowerLeft, upperRight);
				AddFourDummyColors();
			}
		}
	}
	
	void AddFourDummyColors()
	{
		colors.Add(Color.white);
		colors.Add(Color.red);
		colors.Add(Color.green);
		colors.Add(Color.blue);
	}
	
	void GenerateWallMesh(TileMapEditorData tmed)
	{
		// Scanning past the edges covers the off-map ring that IsWall reports as wall, so walls
		// continue beyond the map and fade out there.
		for(int y = -maxFloorDistance; y < tmed.height + maxFloorDistance; y++)
		{
			for(int x = -maxFloorDistance; x < tmed.width + maxFloorDistance; x++)
			{
				if(!IsWall(tmed, x, y))
				{
					continue;
				}
				Vector3 lowerLeft = new Vector3(x, -0.05f, y);
				Vector3 upperRight = new Vector3(x + 1, -0.05f, y + 1);
				if(!IsWall(tmed, x-1, y))
				{
					lowerLeft = lowerLeft + new Vector3(wallOffset, 0, 0);
				}
				if(!IsWall(tmed, x+1, y))
				{
					upperRight = upperRight - new Vector3(wallOffset, 0, 0);
				}
				if(!IsWall(tmed, x, y-1))
				{
					lowerLeft = lowerLeft + new Vector3(0, 0, wallOffset);
				}
				if(!IsWall(tmed, x, y+1))
				{
					upperRight = upperRight - new Vector3(0, 0, wallOffset);
				}
				AddSquare(lowerLeft, upperRight);
				// Colours follow AddSquare's vertex order: lower-left takes tile (x-1, y-1),
				// lower-right (x, y-1), upper-left (x-1, y) and upper-right (x, y).
				AddFloorDistanceColor(tmed, x - 1, y - 1);
				AddFloorDistanceColor(tmed, x, y - 1);
				AddFloorDistanceColor(tmed, x - 1, y);
				AddFloorDistanceColor(tmed, x, y);
			}
		}
	}
	
	void AddSquare(Vector3 lowerLeft, Vector3 upperRight)
	{
		int p1 = AddPoint(lowerLeft, new Vector2(lowerLeft.x,lowerLeft.z));
		int p2 = AddPoint(new Vector3(upperRight.x, lowerLeft.y, lowerLeft.z), new Vector2(upperRight.x,lowerLeft.z));
		int p3 = AddPoint(new Vector3(lowerLeft.x, lowerLeft.y, upperRight.z), new Vector2(lowerLeft.x,upperRight.z));
		int p4 = AddPoint(new Vector3(upperRight.x, lowerLeft.y, upperRight.z), new Vector2(upperRight.x,upperRight.z));
		
		// The corners go lower-left, upper-left, lower-right, which is clockwise seen from above,
		// so the quad faces up.
		AddTriangle(p1, p3, p2);
		AddTriangle(p2, p3, p4);
	}
	
	void AddFloorDistanceColor(TileMapEditorData tmed, int lowerX, int lowerY)
	{
		float distance = GetFloorDistance(tmed, lowerX, lowerY);
		// Distances up to 1.5 give opaque white and 3 or more give fully transparent; for example,
		// 2.25 gives lerp 0.5 and alpha 0.5.
		float lerp = Mathf.Clamp01((distance - fadeDistance) / fadeDistance);
		colors.Add(Color.Lerp(normalWallColor, fadeOutWallColor, lerp));
	}
	
	void GenerateEdgeMesh(TileMapEditorData tmed)
	{
		for(int y = -1; y < tmed.height; y++)
		{
			for(int x = -1; x < tmed.width; x++)
			{
				// A mask of the 2 by 2 block whose lower-left tile is (x, y): 1 for that tile, 2
				// for the one to its right, 4 above, 8 above-right.
				int bits = 0;
				bits += IsWall(tmed, x,   y  ) ? 1 : 0;
				bits += IsWall(tmed, x+1, y  ) ? 2 : 0;
				bits += IsWall(tmed, x,   y+1) ? 4 : 0;
				bits += IsWall(tmed, x+1, y+1) ? 8 : 0;
				
				if(bits != 0 && bits != 15)
				{
					// The mask picks an atlas cell counted from the top row; for example, mask 6
					// gives column 2, row 1, and a uv corner of (0.5, 0.5).
					int xi = bits % 4;
					int yi = bits / 4;
					Vector2 uvPos = new Vector2(xi * 0.25f, 0.75f - yi * 0.25f);
					
					// The quad joins the centres of the four tiles, and its uvs stay between 0.01
					// and 0.24 inside the 0.25-wide cell.
					Vector3 origin = new Vector3(x + 0.5f, 0, y + 0.5f);
					int p1 = AddPoint(origin, uvPos+new Vector2(0.01f, 0.01f));
					int p2 = AddPoint(origin+new Vector3(1,0,0), uvPos+new Vector2(wallOffset, 0.01f));
					int p3 = AddPoint(origin+new Vector3(0,0,1), uvPos+new Vector2(0.01f, wallOffset));
					int p4 = AddPoint(origin+new Vector3(1,0,1), uvPos+new Vector2(wallOffset, wallOffset));
					
					AddFourDummyColors();
					
					AddTriangle(p1, p3, p2);
					AddTriangle(p2, p3, p4);
				}
			}
		}
	}
	
	bool IsWall(TileMapEditorData tmed, int x, int y)
	{
		if(x < 0 || y < 0 || x >= tmed.width || y >= tmed.height)
		{
			return true;
		}
		return tmed.tiles[y*tmed.width + x].type == TileType.SolidWall;
	}
	
	float GetFloorDistance(TileMapEditorData tmed, int x, int y)
	{
		// Off-map cells store nothing, so the value comes from the nearby clamped in-map tiles
		// plus the straight-line step. For example, (-1, 2) checks (0, 1), (0, 2) and (0, 3),
		// giving tile (0, 2)'s value plus 1 if that is smallest.
		if(x < 0 || y < 0 || x >= tmed.width || y >= tmed.height)
		{
			float best = 100000;
			for(int x2 = x - 1; x2 < x + 2; x2++)
			{
				for(int y2 = y - 1; y2 < y + 2; y2++)
				{
					int x3 = Mathf.Clamp(x2, 0, tmed.width-1);
					int y3 = Mathf.Clamp(y2, 0, tmed.height-1);
					int dx = x - x3;
					int dy = y - y3;
					float distance = tmed.tiles[y3*tmed.width + x3].floorDistance + Mathf.Sqrt(dx*dx + dy*dy);
					if(distance < best)
					{
						best = distance;
					}
				}
			}
			return best;
		}
		return tmed.tiles[y*tmed.width + x].floorDistance;
	}
	
	void SetFloorDistance(TileMapEditorData tmed, int x, int y, float distance)
	{
		if(x < 0 || y < 0 || x >= tmed.width || y >= tmed.height)
		{
			return;
		}
		tmed.tiles[y*tmed.width + x].floorDistance = distance;
	}
	
	int AddPoint(Vector3 a_pos, Vector3 a_uv)
	{
		// Returns the new vertex's index for AddTriangle.
		int toReturn = vertices.Count;
		vertices.Add(a_pos);
		uv.Add(a_uv);
		
		return toReturn;
	}
	
	void AddTriangle(int p1, int p2, int p3)
	{
		triangles.Add(p1);
		triangles.Add(p2);
		triangles.Add(p3);
	}
	
	void ClearLists()
	{
		vertices.Clear();
		uv.Clear();
		triangles.Clear();
		subMeshes.Clear();
		colors.Clear();
	}
	
	void AddSubMesh()
	{
		// Keeps the finished list and starts a new one, so floor becomes submesh 0 and walls
		// submesh 1.
		subMeshes.Add(triangles);
		triangles = new List<int>();
	}
	
	void ListsToMesh(Mesh mesh)
	{
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		// Every quad here adds four colours with its four vertices, so the counts agree.
		if(colors.Count == vertices.Count)
		{
			mesh.colors = colors.ToArray();
		}
		int count = 0;
		// One more than the closed lists, for the edge triangles still held in triangles.
		mesh.subMeshCount = subMeshes.Count + 1;
		for(int i = 0; i < subMeshes.Count; i++)
		{
			mesh.SetTriangles(subMeshes[i].ToArray(), count++);
		}
		mesh.SetTriangles(triangles.ToArray(), count++);
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
}
