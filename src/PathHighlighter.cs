/*
 * Renders either a tile path or a straight line as one flat mesh on this object's MeshFilter and
 * MeshRenderer, rebuilding the shared SpriteMesh on each call. ShowPath and ShowLine both clear
 * that mesh first, so only the latest shape is shown. HidePath only disables the renderer. Awake
 * must run first because it creates the mesh and fetches the components.
 */
using UnityEngine;

public class PathHighlighter : MonoBehaviour
{
	MeshFilter mf;
	MeshRenderer mr;
	SpriteMesh pathMesh;

	void Awake()
	{
		pathMesh = new SpriteMesh("path");
		mf = GetComponent<MeshFilter>();
		mr = GetComponent<MeshRenderer>();
	}
	
	public void ShowPath(CompactTile[] path, GUISymbolSetup gss)
	{
		if(gss == null || gss.lineOrPathMaterial == null)
		{
			mr.enabled = false;
			return;
		}
		Mesh mesh = MakePathMesh(path, gss);
		mf.mesh = mesh;
		mr.material = gss.lineOrPathMaterial;
		mr.enabled = true;
	}
	
	public void HidePath()
	{
		mr.enabled = false;
	}

	Mesh MakePathMesh(CompactTile[] path, GUISymbolSetup gss)
	{
		pathMesh.Clear();
		if(path != null)
		{
			for(int i = 0; i < path.Length; i++)
			{
				// This inset centres a square of side stepSize inside the tile. For example,
				// stepSize 0.4 gives a corner of 0.3, so the quad spans 0.3 to 0.7. The last tile
				// uses lastStepSize instead.
				float corner = 0.5f - gss.stepSize * 0.5f;
				if(i == path.Length - 1)
				{
					corner = 0.5f - gss.lastStepSize * 0.5f;
				}
				CompactTile tile = path[i];
				Vector3 point = new Vector3(tile.x + corner, 0.25f, tile.y + corner);
				int a = pathMesh.AddPoint(point, new Vector2(0, 0));
				int b = pathMesh.AddPoint(point + new Vector3(0, 0, 1 - 2 * corner), new Vector2(0, 1));
				int c = pathMesh.AddPoint(point + new Vector3(1 - 2 * corner, 0, 1 - 2 * corner), new Vector2(1, 1));
				int d = pathMesh.AddPoint(point + new Vector3(1 - 2 * corner, 0, 0), new Vector2(1, 0));
				pathMesh.AddTriangle(a, b, c);
				pathMesh.AddTriangle(a, c, d);
			}
		}
		pathMesh.UpdateMesh();
		Mesh mesh = pathMesh.mesh;
		
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		
		return mesh;
	}
	
	void OnDestroy()
	{
		if(pathMesh != null)
			pathMesh.Destroy();
		pathMesh = null;
	}
	
	public void ShowLine(Vector3 startPos, Vector3 endPos, GUISymbolSetup gss)
	{
		if(gss.lineOrPathMaterial == null)
		{
			mr.enabled = false;
			return;
		}
		
		pathMesh.Clear();
		
		Vector3 flatDir = endPos - startPos;
		float lineLength = flatDir.magnitude;
		// The small addend avoids a division by zero when start and end coincide.
		Vector3 dir = flatDir * (1.0f / (lineLength + 0.001f));
		Vector3 side = new Vector3(-dir.z, 0, dir.x);
		side = side * gss.lineWidth * 0.5f;
		
		// Each faded end covers lineFadeInLength of the line but never more than a quarter of it.
		// For example, a fade of 1 on a line of length 10 gives 0.1.
		float fadeInPortion = Mathf.Min(gss.lineFadeInLength / lineLength, 0.25f);
		Vector3 fadeInPos = Vector3.Lerp(startPos, endPos, fadeInPortion);
		Vector3 fadeOutPos = Vector3.Lerp(startPos, endPos, 1 - fadeInPortion);
		
		// The three quads take the U ranges 0 to 0.25, 0.25 to 0.75 and 0.75 to 1, so the ends of
		// the texture land on the fade zones whatever the line's length.
		AddSegment(startPos, fadeInPos, side, 0, 0.25f);
		AddSegment(fadeInPos, fadeOutPos, side, 0.25f, 0.75f);
		AddSegment(fadeOutPos, endPos, side, 0.75f, 1);
		
		pathMesh.UpdateMesh();
		Mesh mesh = pathMesh.mesh;
		
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mf.mesh = mesh;
		mr.material = gss.lineOrPathMaterial;
		mr.enabled = true;
	}
	
	void AddSegment(Vector3 startPos, Vector3 endPos, Vector3 side, float startU, float endU)
	{
		int a = pathMesh.AddPoint(startPos - side, new Vector2(startU, 0));
		int b = pathMesh.AddPoint(startPos + side, new Vector2(startU, 1));
		int c = pathMesh.AddPoint(endPos + side, new Vector2(endU, 1));
		int d = pathMesh.AddPoint(endPos - side, new Vector2(endU, 0));
		pathMesh.AddTriangle(a, b, c);
		pathMesh.AddTriangle(a, c, d);
	}
}
