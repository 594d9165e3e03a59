/*
 * Builds a mesh on the CPU from lists of vertices, UVs, colors and triangle indices, then copies
 * them into a reusable Mesh in UpdateMesh. Callers Clear, add sprites or raw points and triangles,
 * then call UpdateMesh. Destroy frees the Mesh object, and the next UpdateMesh makes a new one.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteMesh
{
	public Mesh mesh;
	private List<Vector3> vertices = new List<Vector3>();
	private List<Vector2> uv = new List<Vector2>();
	private List<int> triangles = new List<int>();
	private List<Color> colors = new List<Color>();
	private string meshName = string.Empty; 

	public SpriteMesh(string meshName)
	{
		this.meshName = meshName; 
	}
	
	public void Clear()
	{
		vertices.Clear();
		uv.Clear();
		colors.Clear(); 
		triangles.Clear();
	}

	/// <summary>
	/// Adds four colors, one per corner. Colors reach the mesh only when the list is non-empty, and
	/// then their count has to match the vertex count.
	/// </summary>
	public void AddSprite(Vector3 pos, float radius, Color color)
	{
		colors.Add(color);
		colors.Add(color); 
		colors.Add(color); 
		colors.Add(color); 
		
		AddSprite(pos, radius); 
	}

	
	/// <summary>
	/// Adds a flat square in the XZ plane, 2 * radius on a side, with UVs covering the whole
	/// texture, split into two triangles that share the first corner.
	/// </summary>
	public void AddSprite(Vector3 pos, float radius)
	{
		int triangleStartIndex = vertices.Count;
		
		AddPoint(pos + new Vector3(-radius, 0, -radius), new Vector2(0, 0));
		AddPoint(pos + new Vector3(-radius, 0, radius), new Vector2(0, 1));
		AddPoint(pos + new Vector3(radius, 0, radius), new Vector2(1, 1));
		AddPoint(pos + new Vector3(radius, 0, -radius), new Vector2(1, 0));

		AddTriangle(triangleStartIndex, triangleStartIndex + 1, triangleStartIndex + 2);
		AddTriangle(triangleStartIndex, triangleStartIndex + 2, triangleStartIndex + 3);
	}
	
	public Mesh UpdateMesh()
	{
		if (mesh == null)
		{
			mesh = new Mesh();
			mesh.name = meshName;
		}
		else
		{
			// Cleared first so that old triangle indices never point past a shorter new vertex
			// array.
			mesh.Clear();
		}

		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		
		if (colors.Count > 0) 
		{
			mesh.colors = colors.ToArray(); 
		}
		
		mesh.triangles = triangles.ToArray();
		
		// Bounds are set to a fixed box 100 units wide at the origin instead of being computed
		// from the vertices.
		mesh.bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(100f, 100f, 100f));
		
		return mesh;
	}
	
	/// <summary>
	/// Returns the new vertex's index for use in AddTriangle.
	/// </summary>
	public int AddPoint(Vector3 ptPos, Vector2 ptUv)
	{
		int result = vertices.Count; 
		vertices.Add(ptPos);
		uv.Add(ptUv);
		
		return result; 
	}
	
	public void AddTriangle(int p1, int p2, int p3)
	{
		triangles.Add(p1);
		triangles.Add(p2);
		triangles.Add(p3);
	}

	public void Destroy()
	{
		if (mesh != null)
		{
			Object.Destroy(mesh); 
			mesh = null; 
		}
	}
}
