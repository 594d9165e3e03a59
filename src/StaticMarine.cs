/*
 * A Marine that stays where it is placed, keeps its base child unrotated, and dies on an occupied
 * tile or when its ammo runs out.
 */
using UnityEngine;

public class StaticMarine : Marine
{
	private Transform staticFeet;
	
	protected void Awake()
	{
		base.Awake();
		// The child named base, whose sprite is set to picture 4 in Start.
		staticFeet = transform.FindChild("base");
	}
	
	protected void Start()
	{
		base.Start();
		staticFeet.GetComponent<ArmedSprite>().spriteSetup.SetPicture(4);
	}
	
	//We want the feet to remain unchanged
	private void LateUpdate()
	{
		staticFeet.rotation = Quaternion.identity;
	}
	
	public void DeActivate()
	{
		// Drops itself through RemoveThisFromMemory before switching off the weapon and the
		// object; ReActivate switches both back on and calls InitOnPosition.
		RemoveThisFromMemory();
		weapon.gameObject.active = false;
		gameObject.active = false;

	}
	
	public void ReActivate()
	{
		gameObject.active = true;
		weapon.gameObject.active = true;
		InitOnPosition();
	}
	
	protected override bool TryToPlaceOnTile(CompactTile tile)
	{
		Actor collideWith = tile.occupiesMe;
		if(collideWith != null)
		{
			Death(DamageType.Squash);
			return false;
		}
		return base.TryToPlaceOnTile(tile);
	}
	
	protected override void FrameThink()
	{
		if(ammo <= 0)
		{
			Death(DamageType.SpentAmmo);
		}
		
		else
		{
			base.FrameThink();
		}
	}
}
