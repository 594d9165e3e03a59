/*
 * Each trigger pull shows a beam and deals full damage at once, with no ammo cost.
 */
using UnityEngine;

public class SniperRifle : BeamWeapon
{
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		base.PullTrigger(victim, aggressor);
		Vector3 victimPosition = victim.GetVisualPosition(); 

		ShowBeam(victimPosition);
		victim.ApplyDamage(damage, damageType, aggressor); 
	}
}
