/*
 * A projectile drawn as one emitted particle that swells and shrinks over its flight; on impact it
 * damages every actor within damageRange, spawns the optional explosion and destroys itself.
 */
using UnityEngine;

public class Grenade : Projectile
{
	ParticleEmitter myParticleEmitter;
	MeshRenderer myMeshRenderer;
	public float throwRange = 10.0f;
	public float damageRange = 2.0f;
	public float damageAtCenter = 100.0f;
	public float damageAtEdge = 50.0f;
	public GameObject explosionPrefab;
	
	float angle;
	
	public override void OnLaunch()
	{
		myParticleEmitter = particleEmitter;
		myParticleEmitter.emit = false;
		Vector3 flyDir = targetPosition - startPosition;
		flyDir.y = 0;
		flyDir.Normalize();
		// Flat flight angle in degrees, negated and offset by 45 for the particle's rotation;
		// flying along +z gives -90 + 45 = -45.
		angle = -Mathf.Atan2(flyDir.z, flyDir.x) * Mathf.Rad2Deg + 45;
		myParticleEmitter.Emit(Vector3.zero, Vector3.zero, myParticleEmitter.minSize, Mathf.Infinity, Color.white, angle, 0.0f);
	}
	
	public override void DuringTravel(float lerp)
	{
		Particle[] particles = myParticleEmitter.particles;
		Particle particle = particles[0];
		float sizeLerp = 0.5f - lerp;
		// Parabola over the flight: lerp 0 or 1 gives 0 (minSize), 0.25 gives 0.75, and 0.5 gives
		// 1 (maxSize).
		sizeLerp = -4.0f * sizeLerp * sizeLerp + 1;
		particle.size = Mathf.Lerp(myParticleEmitter.minSize, myParticleEmitter.maxSize, sizeLerp);
		particle.energy = myParticleEmitter.maxEnergy;
		float timeSinceLaunch = Time.time - startTime;
        particle.startEnergy = particle.energy / (1.01f - timeSinceLaunch);
		
		particle.rotation = angle;
		// Particle is a struct, so the changed copy goes back into the array and the array goes
		// back to the emitter.
		particles[0] = particle;
		myParticleEmitter.particles = particles;
	}
	
	public override void OnImpact()
	{
		Actor[] hits = Actor.GetAllActorsInRange(myTransform.position, damageRange).ToArray();
		for(int i = 0; i < hits.Length; i++)
		{
			hits[i].RangedBlockedDamage(myTransform.position, damageRange, damageAtCenter, damageAtEdge, startPosition);
		}
		
		if(explosionPrefab != null)
		{
			Object.Instantiate(explosionPrefab, transform.position, transform.rotation);
		}
		Destroy(gameObject);
	}
}
