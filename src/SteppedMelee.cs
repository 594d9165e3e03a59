/*
 * Deals full damage with a sound on each trigger pull and spends no ammo.
 */
using UnityEngine;

public class SteppedMelee : Weapon
{
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		SoundManager.Play(sound, myTransform.position);
		victim.ApplyDamage(damage, damageType, aggressor); 		
	}	
}
