/*
 * Draws a screen-wide speckle of random noise triangles in front of the main camera whenever the
 * static Draw is called, through a single surviving instance. Awake keeps the first instance
 * across scene loads and clones its material. GetNoiseMesh builds the point mesh once and caches
 * it. DrawImpl places it again on each call with a random depth offset and random flips on both
 * axes, so the speckle changes from frame to frame. OnDestroy frees the mesh and the material
 * copy.
 */
using UnityEngine;

public class NoiseScreen : MonoBehaviour
{
	
	private static NoiseScreen _instance = null;
	
	public Material effectMeshMaterial;
	private SpriteMesh effectMesh;
	public Mesh inspectMesh;
	private Material _effectMeshMaterial;
	
	public int totalNoisePoints = 500;
	
	private bool noiseOn = true;
	
	void Awake()
	{
		if(_instance != null)
		{
			Destroy(gameObject);
			return	;
		}
		_instance = this;
		DontDestroyOnLoad(this);
		if(effectMeshMaterial != null)
		{
			// A private copy leaves the assigned material asset untouched and can be destroyed in
			// OnDestroy.
			_effectMeshMaterial = new Material(effectMeshMaterial.shader);
			_effectMeshMaterial.CopyPropertiesFromMaterial(effectMeshMaterial);
		}
	}
	
	public static void Draw()
	{
		if(_instance != null)
		{
			_instance.DrawImpl();
		}
	}
	
	void DrawImpl()
	{
		if(!noiseOn)
			return;
		GetNoiseMesh();
		inspectMesh = effectMesh.mesh;
		int layer = LayerMask.NameToLayer("Default");
		float height = Camera.main.orthographicSize*2;
		
		// World units per screen pixel, so the mesh's pixel-sized coordinates map onto the camera
		// view.
		float adjust = (height / Screen.realHeight);
		Matrix4x4 m = Matrix4x4.TRS(Camera.main.transform.position + Camera.main.transform.forward + new Vector3(0, 0, Random.value * height * 0.1f), Quaternion.identity, new Vector3((Random.value > 0.5f?1:-1) * adjust, 1f, (Random.value > 0.5f?1:-1) * adjust));
		
		if(_effectMeshMaterial != null)
		{
			Graphics.DrawMesh(effectMesh.mesh, m, _effectMeshMaterial, layer, Camera.main);
		}
	}
	
	SpriteMesh GetNoiseMesh()
	{
		if(effectMesh != null)
			return effectMesh;
		effectMesh = new SpriteMesh("noise");
		
		effectMesh.Clear();
		for(int i = 0; i < totalNoisePoints; i++)
		{
			int x = Random.Range(-Screen.realWidth / 2, Screen.realWidth / 2);
			int y = Random.Range(-Screen.realWidth / 2, Screen.realWidth / 2);
			
			Vector3 noisePoint = new Vector3(x, 0, y);
			int a = effectMesh.AddPoint(noisePoint, Vector2.zero);
			int b = effectMesh.AddPoint(noisePoint + new Vector3(1.5f, 0, 0), Vector2.zero);
			int c = effectMesh.AddPoint(noisePoint + new Vector3(0, 0, 1.5f), Vector2.zero);
			effectMesh.AddTriangle(a, b, c);
		}
		
		effectMesh.UpdateMesh();
		effectMesh.mesh.RecalculateNormals();
		effectMesh.mesh.RecalculateBounds();
		
		return effectMesh;
	}
	
	void OnDestroy()
	{
		if(effectMesh != null)
			effectMesh.Destroy();
		if(_effectMeshMaterial != null)
			Destroy(_effectMeshMaterial);
	}
}
