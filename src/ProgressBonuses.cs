/*
 * Star-unlocked bonuses that each change a stat on one game object passed to them. The base class
 * holds the unlock threshold and display text, and IsActive compares that threshold to
 * LevelManager.totalStars. Each subclass's ApplyToObject casts the object to its target type and
 * silently does nothing on a mismatch. A percentage becomes a multiplier (10 gives 1.1 or 0.9),
 * and two shared helpers do this for weapon damage and weapon timing.
 */
using UnityEngine;

/// Superclass providing some basic parameters:
/// starsRequired - how many stars do you need to unlock this bonus.
/// name - human-readable name of the bonus
/// description - human-readable description of the bonus
/// gameCenterID - ID of the bonus in GameCenter.
public abstract class ProgressBonus : MonoBehaviour
{
	public int starsRequired;
	public string bonusName = string.Empty;
	public string description = string.Empty;
	public string gameCenterID = string.Empty;
	
	/// <summary>
	/// The threshold is inclusive: with starsRequired 12, a total of exactly 12 stars activates the
	/// bonus.
	/// </summary>
	public bool IsActive() {
		return LevelManager.totalStars >= starsRequired; 
	}
	
	/// <summary>
	/// Each call multiplies the stats again, so applying a bonus twice to the same object compounds
	/// it (5% twice gives 1.05 * 1.05 = 1.1025).
	/// </summary>
	public abstract void ApplyToObject(MonoBehaviour mob);
	
	/// <summary>
	/// Acts only when mob is a MarineClass and reads its weapon without a null check. For example,
	/// 10 percent gives a multiplier of 1.1, so damage 20 becomes 22.
	/// </summary>
	protected void ExtraDamageOneMarine<MarineClass>(MonoBehaviour mob, float damageIncreasePercent) where MarineClass : Marine
	{
		MarineClass marine = mob as MarineClass;
		if (marine == null)
			return;
		
		Weapon weapon = marine.weapon;
		float multiplier = 1.0f + damageIncreasePercent * 0.01f;
		weapon.damage *= multiplier;
	}
	
	/// <summary>
	/// Cooldown and warm-up use the same factor of 1 - p/100. For example, 10 percent gives 0.9, so
	/// a 2 s cooldown becomes 1.8 s. Percentages from 0 to 100 keep both times non-negative.
	/// </summary>
	protected void ReduceCooldownOneMarine<MarineClass>(MonoBehaviour mob, float cooldownReductionPercent) where MarineClass : Marine
	{
		MarineClass marine = mob as MarineClass;
		if (marine == null)
			return;
		
		Weapon weapon = marine.weapon;
		float multiplier = 1.0f - cooldownReductionPercent * 0.01f;
		weapon.coolDown *= multiplier;
		weapon.warmUp *= multiplier;
	}
}

public class AimBonus : ProgressBonus
{
	public float aimIncreasePercent = 5.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		Marine marine = mob as Marine;
		if (marine == null)
			return;
		
		float multiplier = 1.0f + aimIncreasePercent * 0.01f;
		// Divides rather than multiplies, so a higher percentage shortens the turn time: 1.0 s
		// divided by 1.05 is about 0.952 s.
		marine.turnToNewTargetTime /= multiplier;
	}
}

public class ArmorBonus : ProgressBonus
{
	public float damageReductionPercent = 5.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		Marine marine = mob as Marine;
		if (marine == null)
			return;
		
		// Normal and fire damage taken share one factor; 5 percent gives 0.95, so a 1.0 factor
		// becomes 0.95.
		float multiplier = 1.0f - damageReductionPercent * 0.01f;
		marine.damageFromNormal *= multiplier;
		marine.damageFromFire *= multiplier;
	}
}

public class GrenadeBonus : ProgressBonus
{
	public float damageIncreasePercent = 10.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		DeployableGrenade deployable = mob as DeployableGrenade;
		if (deployable == null)
			return;
		// The Grenade is fetched from the same GameObject and is used without a null check, so
		// that object must carry one.
		Grenade grenade = deployable.GetComponent<Grenade>();
		float multiplier = 1.0f + damageIncreasePercent * 0.01f;
		grenade.damageAtCenter *= multiplier;
	}
}

public class HealBonus : ProgressBonus
{
	public float healIncreasePercent = 5.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		HealthPack healthPack = mob as HealthPack;
		if (healthPack == null)
			return;
		
		float multiplier = 1.0f + healIncreasePercent * 0.01f;
		healthPack.healPoints *= multiplier;
	}
}

public class HealerRifleBonus : ProgressBonus
{
	public float damageIncreasePercent = 10.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		ExtraDamageOneMarine<Healer>(mob, damageIncreasePercent);
	}
}

public class MechWeaponBonus : ProgressBonus
{
	public float damageIncreasePercent = 10.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		ExtraDamageOneMarine<Mech>(mob, damageIncreasePercent);
	}
}

public class SniperReloadBonus : ProgressBonus
{
	public float reducedCooldownPercent = 10.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		ReduceCooldownOneMarine<Sniper>(mob, reducedCooldownPercent);
	}
}

public class SpeedBonus : ProgressBonus
{
	public float speedIncreasePercent = 5.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		Marine marine = mob as Marine;
		if (marine == null)
			return;
		
		float multiplier = 1.0f + speedIncreasePercent * 0.01f;
		// All three speed fields are scaled together, so the current speed stays in proportion to
		// both movement modes.
		marine.speed *= multiplier;
		marine.stealthSpeed *= multiplier;
		marine.normalSpeed *= multiplier;
	}
}

public class StealthBonus : ProgressBonus
{
	public float stealthSpeedIncreasePercent = 5.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		Sniper marine = mob as Sniper;
		if (marine == null)
			return;
		
		float multiplier = 1.0f + stealthSpeedIncreasePercent * 0.01f;
		// Only the Sniper's stealth speed changes; its current speed and normal speed are left as
		// they are.
		marine.stealthSpeed *= multiplier;
	}
}

public class TankWeaponBonus : ProgressBonus
{
	public float reducedCooldownPercent = 10.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		ReduceCooldownOneMarine<Tank>(mob, reducedCooldownPercent);
	}
}

public class TurretBonus : ProgressBonus
{
	public float damageIncreasePercent = 10.0f;
	
	public override void ApplyToObject(MonoBehaviour mob)
	{
		// Only StaticMarine objects gain weapon damage from this bonus.
		ExtraDamageOneMarine<StaticMarine>(mob, damageIncreasePercent);
	}
}
