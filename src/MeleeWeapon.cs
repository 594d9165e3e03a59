/*
 * Plays a sound on the trigger pull and deals damage only in ContinuousFire, scaled by myDeltaTime
 * and without spending ammo.
 */
using UnityEngine;

public class MeleeWeapon : Weapon
{
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		SoundManager.Play(sound, myTransform.position);
	}
	
	public override void ContinuousFire(Actor victim, Actor aggressor)
	{
		victim.ApplyDamage(damage * myDeltaTime, damageType, aggressor); 		
	}	
}
