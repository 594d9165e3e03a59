/*
 * A Grenadier whose special swaps in the cloaked material and stealths, then restores the material
 * captured at wake when it ends; being spotted clears specialActive.
 */
using UnityEngine;

public class Sniper : Grenadier
{
	public Material cloakedMaterial;
	
	private Material normalMaterial;
	
	protected void Awake()
	{
		base.Awake();
		normalMaterial = renderer.material;
	}
	
	protected override void ActivateSpecial()
	{
		if(cloakedMaterial != null)
		{
			spriteSetup.SetNewMaterial(renderer, cloakedMaterial);
		}
		Stealth();
	}
	
	protected override void DeactivateSpecial()
	{
		DeStealth();
		spriteSetup.SetNewMaterial(renderer, normalMaterial);
	}
	
	public override void IsSpotted()
	{
		specialActive = false;
	}
	
	protected override Critter GetBestTarget(float viewRange)
	{
		return GetMostImportantVisibleCreep(viewRange);
	}
}
