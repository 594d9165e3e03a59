/*
 * Base class for weapons: holds the stats that subclasses read and defines WarmUp, PullTrigger and
 * ContinuousFire as empty hooks. Awake caches the transform and the particle emitter, turns off
 * automatic emission and, for weapons that are not ranged, raises attackRange to at least
 * meleeRange.
 */
using UnityEngine;

[System.Serializable()]
public enum DamageType
{
	Normal, Fire, Stun, Squash, SpentAmmo
}

public class Weapon : MonoBehaviour 
{
	public const float meleeRange = 1.5f; // generic melee weapon range
	
	public string description;
	public float damage;
	public DamageType damageType;
	public float attackRange;
	public float warmUp;
	public float coolDown;
	public SoundSet sound;
	
	public float projectileSpeed = 5f; 
	
	public bool isRanged = true; 
	public float recoil = 0.1f;
	
	[HideInInspector]
	public float lastAttackTime = 0f;

	protected ParticleEmitter myEffect = null;
	protected Transform myTransform = null;
	
	public float noiseRange = 5f; 
	
	/// <summary>
	/// Hidden from the inspector; subclasses multiply continuous damage and ammo drain by it, so
	/// those act as per-second rates.
	/// </summary>
	[HideInInspector]
	public float myDeltaTime = 1f; 
	[HideInInspector]
	public float mySecondLength = 1f; 
	
	public void Awake()
	{
		if(!isRanged)
		{
			attackRange = Mathf.Max(meleeRange, attackRange); 
		}
		
		myTransform = transform; 
		myEffect = particleEmitter; 
		if(myEffect != null)
		{
			myEffect.emit = false; 
		}
	}
	
	/// <summary>
	/// The comparison is strict, so a target at exactly attackRange is out of range.
	/// </summary>
	public bool InRange(float distance)
	{
		return distance < attackRange; 
	}
	
	public virtual void WarmUp()
	{
	}

	public virtual void PullTrigger(Actor victim, Actor aggressor)
	{
	}
	
	public virtual void ContinuousFire(Actor victim, Actor aggressor)
	{
	}
}
