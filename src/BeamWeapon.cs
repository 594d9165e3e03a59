/*
 * Draws a beam from the muzzle toward a target as two particles, then restyles the emitter's
 * particles every frame. Particles at minSize get a fixed startEnergy, while the others fade their
 * alpha with remaining energy and are ended early. Start reads the tint and tile count from the
 * ParticleRenderer, so the object needs one.
 */
using UnityEngine;

public class BeamWeapon : Weapon
{
	ParticleRenderer myParticleRenderer;
	public float muzzleFadeSpeed = 10.0f;

	float lastLimit = 0.1f; 
	float lastPicInitEnergy = 1f; 
	Color col = Color.white;

	void Start()
	{
		myParticleRenderer = renderer as ParticleRenderer;
		col = myParticleRenderer.sharedMaterial.GetColor("_TintColor");

		// Large particles are ended once their energy falls below maxEnergy / uvAnimationYTile;
		// maxEnergy 1 with 4 tiles cuts them at 0.25.
		lastLimit = myEffect.maxEnergy / myParticleRenderer.uvAnimationYTile;
		lastPicInitEnergy = myEffect.minEnergy * myParticleRenderer.uvAnimationYTile; 
	}
	
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		SoundManager.Play(sound, myTransform.position);
	}

	protected void ShowBeam(Vector3 endPos)
	{
		Vector3 startPos = transform.position; 
		Vector3 direction = endPos - startPos; 
		
		// Half particle
		if(myEffect != null)
		{
			Vector3 moveDir = direction.normalized; 
			Vector3 halfMove = moveDir * myEffect.maxSize * 0.5f; 
			
			myEffect.Emit(startPos, -halfMove, myEffect.maxSize, myEffect.maxEnergy, col);
			myEffect.Emit(startPos, -direction, myEffect.minSize, myEffect.minEnergy, col);
		}
	}

	void LateUpdate()
	{
		Particle[] particles = myEffect.particles; 

		for(int i = 0; i < particles.Length; i++)
		{
			Particle p = particles[i]; 
			
			// The two kinds are told apart by exact size, so if minSize equals maxSize every
			// particle takes this branch.
			if(p.size == myEffect.minSize)
			{
				p.energy -= Time.deltaTime; 
				p.startEnergy = lastPicInitEnergy; 
			}
			else
			{
				p.energy -= Time.deltaTime; 
				if(p.energy < lastLimit)
				{
					p.energy = -1f; 
				}
				else
				{
					p.color = new Color(col.r, col.g, col.b, col.a * p.energy / p.startEnergy); 
				}
			}	
			
			particles[i] = p; 
		}
		
		// Particle is a struct, so each edited value is stored back into the array and the array
		// is assigned back to the emitter.
		myEffect.particles = particles; 
	}
}
