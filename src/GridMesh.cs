/*
 * Builds a grid from one quad per line: xGrids lines at integer x running along z, then yGrids
 * lines at integer z running along x, made by swapping X and Z. Each quad stands one unit high in
 * y, and its width is zero since w is 0. Build clears earlier geometry first, then uploads the
 * mesh and recalculates bounds.
 */
using UnityEngine;

public class GridMesh : SpriteMesh {
	public GridMesh() : base("grid")
	{
	}

	public void Build(int xGrids, int yGrids)
	{
		Clear();
		
		for(int i = 0; i < xGrids; i++)
		{
			AddQuadLine(i, yGrids, false);
		}
		
		for(int i = 0; i < yGrids; i++)
		{
			AddQuadLine(i, xGrids, true);
		}

		UpdateMesh();
		mesh.RecalculateBounds();
	}
	
	private void AddQuadLine(int xCenter, float zMax, bool flip)
	{
		float w = 0.0f;
		Vector3 p0 = new Vector3(xCenter - w*0.5f, 0, 0);
		
		Vector3 p1 = p0 + new Vector3(w, 1, 0);
		
		Vector3 p2 = p0 + new Vector3(0, 0, zMax);
		
		Vector3 p3 = p1 + new Vector3(0, 0, zMax);

		if(flip)
		{
			// The X/Z swap also trades p0 with p1 and p2 with p3.
			Vector3 swap = XZSwap(p0);p0=XZSwap(p1);p1=swap;
			         swap = XZSwap(p2);p2=XZSwap(p3);p3=swap;
		}
		
		var quad0 = AddPoint(p0, new Vector2(0,0.5f));
		var quad1 = AddPoint(p1, new Vector2(1,0.5f));
		// V runs from 0.5 to zMax+0.5, so a texture repeats once per grid unit along the line.
		var quad2 = AddPoint(p2, new Vector2(0,zMax + 0.5f));
		var quad3 = AddPoint(p3, new Vector2(1,zMax + 0.5f));
		
		AddTriangle(quad0, quad2, quad3);
		AddTriangle(quad0, quad3, quad1);
	}
	Vector3 XZSwap(Vector3 v)
	{
		return new Vector3(v.z, v.y, v.x);
	}
}
