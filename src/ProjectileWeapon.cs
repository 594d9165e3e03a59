/*
 * Sends a visual particle to the victim on each trigger pull. With a warm-up or cool-down it also
 * deals full damage and spends one ammo per pull; otherwise damage and ammo are applied per
 * myDeltaTime in ContinuousFire.
 */
using UnityEngine;

public class ProjectileWeapon : Weapon
{
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		Vector3 victimPosition = victim.GetVisualPosition(); 
		
		if(myEffect != null)
		{
			Vector3 fromPos = myTransform.position; 
			Vector3 vel = victimPosition - fromPos; 
			float range = vel.magnitude; 
			// Lifetime equals flight time and vel ends up as direction times projectileSpeed, so
			// the particle expires at the victim.
			float dur = range / projectileSpeed; 
			vel /= dur; 
			
			myEffect.Emit(myTransform.position, vel, myEffect.maxSize, dur, Color.white);
		}
		
		SoundManager.Play(sound, myTransform.position); 

		if(coolDown > 0f || warmUp > 0f)
		{
			victim.ApplyDamage(damage, damageType, aggressor); 
			aggressor.ammo--; 
		}
	}
	
	public override void ContinuousFire(Actor victim, Actor aggressor)
	{
		if(coolDown > 0f || warmUp > 0f)
		{
			return; 
		}
		
		victim.ApplyDamage(damage * myDeltaTime, damageType, aggressor); 
		aggressor.ammo -= myDeltaTime; 
	}
}
