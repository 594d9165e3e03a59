/*
 * Damages every actor inside a horizontal cone in front of the weapon while it fires continuously,
 * using two edge vectors worked out in advance. A trigger pull only sends a visual particle toward
 * the victim and plays a sound. Start computes the edges once from coneAngle and attackRange.
 * ContinuousFire turns the emitter on at each call and FixedUpdate turns it off again, so the
 * effect keeps running only while ContinuousFire keeps being called.
 */
using UnityEngine;
using System.Collections.Generic;

public class AoeWeapon : Weapon
{
	public float coneAngle = 35f; 

	Vector3 localLeft = Vector3.zero; 
	Vector3 localRight = Vector3.zero; 
	
	void Start()
	{
		CalculateLeftAndRight(); 
	}
	
	/// <summary>
	/// coneAngle is a half-angle: each edge sits coneAngle degrees off local forward in the XZ
	/// plane, scaled to attackRange; 35 degrees with range 4 gives localLeft of about (-2.29, 0,
	/// 3.28).
	/// </summary>
	void CalculateLeftAndRight()
	{
		float mid = Mathf.Deg2Rad * coneAngle; 
		localLeft = attackRange * new Vector3(-Mathf.Sin(mid), 0f, Mathf.Cos(mid)); 
		localRight = attackRange * new Vector3(Mathf.Sin(mid), 0f, Mathf.Cos(mid));
	}
	
	public override void PullTrigger(Actor victim, Actor aggressor)
	{
		Vector3 victimPosition = victim.GetVisualPosition(); 
		
		if(myEffect != null)
		{
			Vector3 fromPos = myTransform.position; 
			Vector3 vel = victimPosition - fromPos; 
			float range = vel.magnitude; 
			// Particle lifetime equals travel time and vel ends up as direction times
			// projectileSpeed, so the particle expires at the victim; range 10 at speed 5 gives 2
			// s at 5 units per second.
			float dur = range / projectileSpeed; 
			vel /= dur; 
			
			myEffect.Emit(myTransform.position, vel, myEffect.maxSize, dur, Color.white);
		}
		
		SoundManager.Play(sound, myTransform.position); 
	}

	void FixedUpdate()
	{
		if(myEffect != null)
		{
			myEffect.emit = false; 
		}
	}

	public override void ContinuousFire(Actor victim, Actor aggressor)
	{
		Vector3 left = myTransform.TransformDirection(localLeft); 
		Vector3 right = myTransform.TransformDirection(localRight);

		// Damage and ammo are both scaled by myDeltaTime, so damage and ammo drain act as
		// per-second rates.
		float damageApplied = damage * myDeltaTime; 		
		aggressor.ammo -= myDeltaTime; 
		
		if(myEffect != null)
		{
			myEffect.emit = true; 
		}

		// Copied first: the list is shared, and a hit creep shouting to its peers runs another range query.
		Actor[] victims = Actor.GetAllActorsWithinCone(myTransform.position, left, right, 0.1f, attackRange).ToArray();
		
		for(int i = 0; i < victims.Length; i++)
		{	
			victims[i].ApplyDamage(damageApplied, damageType, aggressor); 
		}
	}	
	
	void OnDrawGizmosSelected()
	{		
		Gizmos.color = Color.blue; 
		float mid = Mathf.Deg2Rad * coneAngle; 
		
		// Recomputed here so that editor changes to coneAngle or attackRange show up without Start
		// having run.
		CalculateLeftAndRight(); 
		
		Vector3 posLeft = transform.TransformPoint(localLeft);
		Vector3 posRight = transform.TransformPoint(localRight);
		
		Gizmos.DrawLine(transform.position, posLeft);
		Gizmos.DrawLine(transform.position, posRight);
		
		Vector3 lastPoint = posRight; 
		
		// Eleven points sweep from -coneAngle to +coneAngle in steps of coneAngle/5, drawing the
		// arc that closes the cone outline.
		for(int i = 0; i < 11; i++)
		{
			float fi = mid * i / 5.0f - mid; 
			Vector3 point = transform.TransformPoint(attackRange * new Vector3(-Mathf.Sin(fi), 0f, Mathf.Cos(fi)));
			
			Gizmos.DrawLine(lastPoint, point); 
			
			lastPoint = point; 
		}
	}
}
