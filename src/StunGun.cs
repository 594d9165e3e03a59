/*
 * On each trigger pull, plays a sound, damages the victim, spends one ammo and builds a flat beam
 * mesh from the muzzle to the victim; if arcPrefab is set, it also gives the victim a new arc
 * object above it. LateUpdate draws the beam every frame with Graphics.DrawMesh for beamLifeTime
 * seconds, stepping the texture through tilePics frames, and keeps the glow particles topped up.
 * WarmUp only raises a flag that LateUpdate clears. Particle sizes grow by enlargeBallFactor while
 * the beam runs and are restored by WarmUp.
 */
using UnityEngine;

public class StunGun : Weapon
{
	public float beamLifeTime = 4.0f;
	public float beamWidth = 0.5f; 
	public float narrowWidth = 0.01f;
	public float centerWidth = 0.3f;
	public float beamSegmentLength = 2f; 
	public int tilePics = 4; 
	public Material beamMaterial; 
	public float animSpeed = 20f; 
	public GameObject arcPrefab; 
	public float enlargeBallFactor = 2f; 

	SpriteMesh beamMesh = new SpriteMesh("stungun"); 

	private float minSize = 1f; 
	private float maxSize = 1f; 

	float beamStartTime; 
	float beamEndTime; 
	bool beamRunning;
	Mesh drawBeamMesh;
	int defaultLayer; 
	
	bool glowWarmUp; 
	
	/// <summary>
	/// Shared by every StunGun and copied from the first beamMaterial seen, so a texture offset set
	/// by one gun applies to all of them.
	/// </summary>
	private static Material _beamMaterial = null; 
	
	public void Awake()
	{
		base.Awake(); 

		// Starts with no particles; the sizes stored here are what WarmUp restores after a beam
		// has enlarged them.
		myEffect.emit = false; 
		myEffect.particles = new Particle[0]; 
		minSize = myEffect.minSize; 
		maxSize = myEffect.maxSize; 
	}		
	
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		SoundManager.Play(sound, myTransform.position);

		Vector3 victimPosition = victim.GetVisualPosition(); 
		StartBeam(myTransform.position, victimPosition);
		victim.ApplyDamage(damage, damageType, aggressor); 
		aggressor.ammo--; 
		
		defaultLayer = LayerMask.NameToLayer("Default"); 
		
		// Possibly instantiate the arc game object
		if(arcPrefab != null)
		{
			GameObject stunObj = Instantiate(arcPrefab, victim.GetVisualPosition() + 2 * Vector3.up, victim.transform.rotation) as GameObject; 
			victim.SetStunObject(stunObj); 
		}
	}
	
	void StartBeam(Vector3 startPosition, Vector3 targetPosition)
	{
		if(beamMaterial == null)
		{
			return; 
		}
		
		if(_beamMaterial == null)
		{
			_beamMaterial = new Material(beamMaterial.shader);
			_beamMaterial.CopyPropertiesFromMaterial(beamMaterial);
		}
		
		beamStartTime = Time.time; 
		beamEndTime = beamStartTime + beamLifeTime; 
		beamRunning = true; 

		myEffect.minSize = minSize * enlargeBallFactor;
		myEffect.maxSize = maxSize * enlargeBallFactor; 
		
		Particle[] parts = myEffect.particles; 
		// Particles already alive grow as well, not only new ones.
		for(int i = 0; i < parts.Length; i++)
		{
			parts[i].size *= enlargeBallFactor; 
		}
		
		myEffect.particles = parts; 
			
		// Each tile is 1/tilePics of the texture width, so one animation frame shows at a time.
		_beamMaterial.mainTextureScale = new Vector2(1f / tilePics, 1f); 
		
		beamMesh.Clear();
		// The beam starts at narrowWidth at the gun and widens to centerWidth at the target.
		AddBeamSegment(beamMesh, narrowWidth, centerWidth, startPosition, targetPosition, 0, 1 ); 
		
		drawBeamMesh = beamMesh.UpdateMesh();
		drawBeamMesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Builds the stretch of the line between fractions rangeStart and rangeEnd, flattened to XZ,
	/// from three vertices across each end (edge, centre, edge) and four triangles. binormal is
	/// half a unit long, so the width arguments are full widths. V runs at dist /
	/// beamSegmentLength, so the texture repeats every beamSegmentLength units: 6 units with length
	/// 2 gives V from 0 to 3.
	/// </summary>
	void AddBeamSegment(SpriteMesh beamMesh, float startWidth, float endWidth, Vector3 start, Vector3 end, float rangeStart, float rangeEnd)
	{
		Vector3 diff = end - start; 
		diff.y = 0; 
		float dist = diff.magnitude; 
		diff /= dist; 
		
		// Binormal
		Vector3 binormal = new Vector3(-diff.z, 0f, diff.x) * 0.5f; 
		
		float uvSideCoord = dist / beamSegmentLength; 
		
		Vector3 startPos = start + diff * dist * rangeStart; 
		Vector3 endPos = start + diff * dist * rangeEnd; 

		int a = beamMesh.AddPoint(startPos + binormal * startWidth, new Vector2(0f, rangeStart * uvSideCoord));
		int b = beamMesh.AddPoint(startPos, new Vector2(0.5f, rangeStart * uvSideCoord));
		int c = beamMesh.AddPoint(startPos - binormal * startWidth, new Vector2(1f, rangeStart * uvSideCoord));

		int d = beamMesh.AddPoint(endPos + binormal * endWidth, new Vector2(0f, rangeEnd * uvSideCoord));
		int e = beamMesh.AddPoint(endPos, new Vector2(0.5f, rangeEnd * uvSideCoord));
		int f = beamMesh.AddPoint(endPos - binormal * endWidth, new Vector2(1f, rangeEnd * uvSideCoord));

		beamMesh.AddTriangle(a, d, b);
		beamMesh.AddTriangle(b, d, e);
		beamMesh.AddTriangle(b, e, f);
		beamMesh.AddTriangle(b, f, c);

	}
	
	public override void WarmUp()
	{
		if(glowWarmUp == false)
		{
			glowWarmUp = true; 
			
			myEffect.minSize = minSize; 
			myEffect.maxSize = maxSize; 
			if(myEffect.particles.Length < 2)
			{
				myEffect.Emit(1); 
			}
		}
	}
	
	void LateUpdate()
	{
		if(glowWarmUp)
		{
			// Tops the glow up to at least two particles while warm-up was requested this frame.
			if(myEffect.particles.Length < 2)
			{
				myEffect.Emit(1); 
			}
		}
		// Cleared every frame, so the warm-up glow lasts only while WarmUp keeps being called.
		glowWarmUp = false; 
		
		if(!beamRunning)
		{
			return; 
		}
		
		if(myEffect.particles.Length == 0)
		{
			myEffect.Emit(1); 
		}

		// Frame index comes from elapsed time; 0.3 s at animSpeed 20 gives tile 6, which with four
		// tiles is an offset of 1.5.
		int tile = Mathf.FloorToInt((Time.time - beamStartTime) * animSpeed); 
		
		_beamMaterial.mainTextureOffset = new Vector2(1.0f * tile / tilePics, 0f);
			
		// The mesh is drawn one unit above its own coordinates and only for the main camera.
		Graphics.DrawMesh(
			drawBeamMesh, 
			Vector3.up,
			Quaternion.identity,
	       	 _beamMaterial, 
			defaultLayer, // uses default layer
			Camera.main
			);
		// After beamLifeTime the beam stops drawing and all particles are cleared.
		if(Time.time > beamEndTime)
		{
			beamRunning = false; 
			myEffect.emit = false; 
			myEffect.particles = new Particle[0]; 
		}
			
	}
	
	void OnDestroy()
	{
		beamMesh.Destroy(); 
	}
}
