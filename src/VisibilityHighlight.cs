/*
 * Maintains a visibility mask and radar blips. A hidden camera is copied from the main camera in
 * each LateUpdate and renders only the VisibilityHighlight layer into a 512x512 render texture.
 * AddViewArea queues quads scaled by radius onto that layer. The texture and a projection matrix
 * are published as shader globals so other materials can sample the mask. Radar blips are drawn on
 * the main camera, with an alpha taken from a sweep value that advances along x and wraps around.
 * All static entry points go through the most recently awakened instance.
 */
using UnityEngine;


/// <summary>
/// Plain data for a countdown marker: its placement, size, phase and two colours.
/// </summary>
public struct TimerCountdown
{
	public Vector3 position;
	public float size;
	public float phase;
	public Color frontColor;
	public Color backColor;
	
	public TimerCountdown(Vector3 position, float size, float phase, Color frontColor, Color backColor)
	{
		this.position = position;
		this.size = size;
		this.phase = phase;
		this.frontColor = frontColor;
		this.backColor = backColor;
	}
}

public class VisibilityHighlight : MonoBehaviour
{

	public RenderTexture highlightTex;
	Camera tempCamera;
	public Material viewCircleMaterial;
	public Material radarBlipMaterial;
	public Material powerUpRadarBlipMaterial;
	


	private Mesh simpleMesh;
	
	
	
	private Transform myTransform;
	private static VisibilityHighlight _instance;
	/// <summary>
	/// Shared sweep position along world x. It is static so GetRadarBlipForPos can read it without
	/// an instance.
	/// </summary>
	static float radarSweep = -10;

	public float radarSweepStart = -5;
	public float radarSweepEnd = 20;
    public float radarSweepSpeed = 3;
	public float blipScale = 1;
	
	private int defaultLayer;
	private int visibilityLayer;
	private Camera mainCam;
	private Color radarBlipColor = Color.white;
	private Color powerUpRadarBlipColor = Color.white;

	private int colorID; 
	
	// Use this for initialization
	void Awake()
	{
		_instance = this;
		myTransform = transform;
		
		
		PrepareSimpleMesh();
		
		defaultLayer = LayerMask.NameToLayer("Default");
		visibilityLayer = LayerMask.NameToLayer("VisibilityHighlight");
		
		mainCam = Camera.main;
		colorID = Shader.PropertyToID("_Color");
		CreateHighlightTex();
		CreateTempCamera();
	}
	
	void Start()
	{
		UpdateTempCamera();
	}
	
	void OnDisable()
	{
		if(tempCamera != null)
		{
			Destroy(tempCamera.gameObject);
			tempCamera = null;
		}
		
		if(simpleMesh != null)
		{
			Destroy(simpleMesh);
			simpleMesh = null;
		}
		
		if(highlightTex != null)
		{
			Destroy(highlightTex);
			highlightTex = null;
		}	
	}
	
	
	public static void AddViewArea(Vector3 pos, float radius)
	{
		// Graphics.DrawMesh queues the quad for this frame only, so view areas have to be added
		// again every frame.
		_instance.AddViewAreaImpl(pos, radius);
	}
	
	void AddViewAreaImpl(Vector3 pos, float radius)
	{
		Matrix4x4 m = Matrix4x4.TRS(pos, Quaternion.identity, 
		                            new Vector3(radius, radius, radius));
		
		Graphics.DrawMesh(simpleMesh, m, viewCircleMaterial, visibilityLayer, tempCamera);
	}
	
	public static void AddPowerUpRadarBlip(Vector3 pos, float radius) 
	{
		Color col = _instance.powerUpRadarBlipColor;
		// The blip colour comes from the material and is refreshed in each LateUpdate; only its
		// alpha follows the sweep.
		col.a = GetRadarBlipForPos(pos);
		_instance.AddPowerUpRadarBlipImpl(pos, radius, col);
	}
	public static void AddRadarBlip(Vector3 pos, float radius) 
	{
		Color col = _instance.radarBlipColor;
		col.a = GetRadarBlipForPos(pos);
		_instance.AddRadarBlipImpl(pos, radius, col); 
	}
	
	void AddPowerUpRadarBlipImpl(Vector3 pos, float radius, Color col)
	{
		radius *= blipScale;
		// The blip is lifted one unit along y above the given position.
		Matrix4x4 m = Matrix4x4.TRS(pos + Vector3.up, Quaternion.identity, 
		                            new Vector3(radius, radius, radius));
		
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		mpb.AddColor(colorID,  col);
		Graphics.DrawMesh(simpleMesh, m, powerUpRadarBlipMaterial, 
		                  defaultLayer, mainCam, 0, mpb);
	}
	void AddRadarBlipImpl(Vector3 pos, float radius, Color col)
	{
		radius *= blipScale; 
		Matrix4x4 m = Matrix4x4.TRS(pos + Vector3.up, Quaternion.identity, 
		                            new Vector3(radius, radius, radius));
		
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		mpb.AddColor(colorID,  col);
		
		Graphics.DrawMesh(simpleMesh, m, radarBlipMaterial, 
		                  defaultLayer, mainCam, 0, mpb);
	}
	
		
	void PrepareSimpleMesh()
	{
		simpleMesh = new Mesh();
		
		// A 2x2 quad in the xz plane centred on the origin, so scaling by radius gives a square of
		// side 2*radius.
		simpleMesh.vertices = new Vector3[] {new Vector3(-1, 0, -1), 
			new Vector3(-1, 0, 1), 
			new Vector3(1, 0, 1), 
			new Vector3(1, 0, -1)};
		simpleMesh.uv = new Vector2[] {new Vector2(0, 0), 
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0)}; 
		simpleMesh.triangles = new int[] {0 ,1, 2, 0, 2, 3};
		simpleMesh.RecalculateNormals();
		simpleMesh.RecalculateBounds();
		
    }


	void CreateHighlightTex()
	{
		if(highlightTex == null) {      
			highlightTex = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32);
			highlightTex.Create();

			if( !highlightTex.IsCreated() ){
				Debug.Log("Failed to create rendertexture ");
			}
		
			highlightTex.wrapMode = TextureWrapMode.Clamp;
			highlightTex.filterMode = FilterMode.Bilinear;
			
			highlightTex.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	void CreateTempCamera()
	{
		if(tempCamera == null)
		{
			GameObject go = new GameObject("ViewAreaHighlightTempCam", typeof(Camera)); 
			tempCamera = go.camera;
		}
	}
	
	void UpdateTempCamera()
	{
		tempCamera.CopyFrom(mainCam);
		tempCamera.transform.position = myTransform.position;
        tempCamera.enabled = true;
        // Renders only the VisibilityHighlight layer onto transparent black. Depth -3 makes it
        // render before cameras with a higher depth.
        tempCamera.cullingMask = 1 << visibilityLayer;
        tempCamera.backgroundColor = new Color(0, 0, 0, 0);
        tempCamera.clearFlags = CameraClearFlags.SolidColor;
        tempCamera.targetTexture = highlightTex;
		tempCamera.depth = -3;
        tempCamera.aspect = (float)mainCam.pixelWidth/mainCam.pixelHeight;
	}
	
	void LateUpdate()
	{
		radarBlipColor = radarBlipMaterial.color;
		powerUpRadarBlipColor = powerUpRadarBlipMaterial.color;
		
		MoveRadar();
		UpdateTempCamera();
		Shader.SetGlobalTexture("_VisibilityMask", highlightTex);
		Shader.SetGlobalTexGenMode("_VisibilityMask", TexGenMode.EyeLinear);
		// This matrix maps eye-space positions to mask UVs. The factor 0.5/orthographicSize turns
		// half the view height into 0.5, and the 0.5 offset centres the result. X is further
		// scaled by the ratio of pixel height to width.
		float smallScale = 0.5f/tempCamera.orthographicSize;
		float bigScale = smallScale * ((float)mainCam.pixelHeight/Screen.realWidth); 
		Matrix4x4 mat4 = Matrix4x4.TRS(new Vector3(0.5f + tempCamera.rect.xMin, 0.5f, 0), 
		                               Quaternion.identity, 
		                           new Vector3(bigScale, smallScale, 1));
		Shader.SetGlobalMatrix("_VisibilityMaskMat", mat4);
			
		GridZoomer.Draw(1, mainCam.transform.position, 1 - CameraController.gridSmallBigLerp, Vector3.zero);
		GridZoomer.Draw(4, mainCam.transform.position, CameraController.gridSmallBigLerp, Vector3.zero);
	}
	
	void OnPostRender()
	{
		
	}
	
	void MoveRadar()
	{
		radarSweep += radarSweepSpeed * Time.deltaTime;
		// The sweep wraps by its full length. For example, with start -5 and end 20, a value of 21
		// becomes -4. The loop also handles steps longer than one period.
		while(radarSweep > radarSweepEnd)
		{
			radarSweep -= (radarSweepEnd - radarSweepStart);
		}
	}
	
	public static float GetRadarBlipForPos(Vector3 pos)
	{
		// A position the sweep has not yet reached gets 0. Behind the sweep, alpha falls with
		// distance: dist 1 gives 1/0.31 - 0.2 ≈ 3.0, clamped to 1. Dist 5 gives about 0.46, and
		// dist 10 gives about 0.13. Alpha reaches 0 near dist 16.6.
		float dist = radarSweep - pos.x;
		if(dist < 0)
			return 0;
		
		float alpha = Mathf.Clamp01(1/(dist * 0.3f + 0.01f) - 0.2f);
		
		return alpha;		
	}  
    
}
