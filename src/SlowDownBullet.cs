/*
 * A projectile shown as one emitter particle that stays small and never expires in flight. On
 * impact it grows to maxSize with maxEnergy and slows every marine within range. All three hooks
 * read particle index 0, so the object needs a ParticleEmitter and the particle emitted in
 * OnLaunch.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlowDownBullet : Projectile
{
	public float range = 2f; 
	public float slowDownFactor = 0.7f; 
	public float slowDownDuration = 4f; 
	ParticleEmitter myParticleEmitter; 
	public GameObject victimEffect; 
	public GameObject impactPrefab; 

	public override void OnLaunch()
	{
		myParticleEmitter = particleEmitter; 
		myParticleEmitter.emit = false; 

		// Infinite energy keeps this particle alive for the whole flight, and with emission off it
		// is the only one.
		particleEmitter.Emit(
			Vector3.zero,
			Vector3.zero, 
			myParticleEmitter.minSize, 
			float.PositiveInfinity,
			Color.white
		);
	}
	
	public override void DuringTravel(float lerp)
	{
		Particle[] particles = myParticleEmitter.particles; 
		Particle part = particles[0]; 

		// Rewritten every frame to hold the particle at its travel size with unlimited life.
		part.energy = float.PositiveInfinity; 
		part.size = myParticleEmitter.minSize; 
		part.startEnergy = part.energy; 
		
		particles[0] = part; 
			
		myParticleEmitter.particles = particles; 
	}
	

	public override void OnImpact()
	{
		Particle[] particles = myParticleEmitter.particles; 
		Particle part = particles[0]; 

		part.size = myParticleEmitter.maxSize; 
		part.energy = myParticleEmitter.maxEnergy; 
		part.startEnergy = part.energy; 

		particles[0] = part; 
		myParticleEmitter.particles = particles; 
		
		
		// Slow down all marines within range and possibly spawn the impact effect.
		List<Actor> victims = Actor.GetMarinesInRange(myTransform.position, range); 
		
		for(int i = 0; i < victims.Count; i++)
		{
			victims[i].Slow(slowDownFactor, slowDownDuration, victimEffect); 
		}
		
		// With an impact prefab the bullet is destroyed at once, so its grown particle and the
		// linger phase end right away.
		if(impactPrefab != null)
		{
			Instantiate( impactPrefab, transform.position, transform.rotation); 
			Destroy(gameObject); 
		}
	}
}
