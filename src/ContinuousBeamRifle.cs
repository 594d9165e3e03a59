/*
 * Shows a beam on every trigger pull. Weapons with a warm-up or cool-down deal full damage and
 * spend one ammo per pull; the others deal damage and drain ammo per myDeltaTime in
 * ContinuousFire.
 */
using UnityEngine;

public class ContinuousBeamRifle : BeamWeapon
{
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		base.PullTrigger(victim, aggressor); 
		
		Vector3 victimPosition = victim.GetVisualPosition(); 

		ShowBeam(victimPosition);
		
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
