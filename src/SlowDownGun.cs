/*
 * On each trigger pull, spawns a slowing bullet at the muzzle aimed at the victim's visual
 * position and spends one ammo; it deals no direct damage.
 */
using UnityEngine;

public class SlowDownGun : Weapon
{
	public SlowDownBullet bulletPrefab; 

	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		SoundManager.Play(sound, myTransform.position);

		Vector3 victimPosition = victim.GetVisualPosition(); 
		
		SlowDownBullet bullet = Instantiate(bulletPrefab, myTransform.position, myTransform.rotation) as SlowDownBullet;
		bullet.Launch(victimPosition); 

		aggressor.ammo--; 
	}
}
