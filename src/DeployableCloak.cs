/*
 * A deployable that accepts any tile or actor within 100 units and, on deploy, flips the
 * deployer's specialActive flag instead of placing anything.
 */
using UnityEngine;

public class DeployableCloak : DeployableObject
{
	public override bool CanDeployOnTile(CompactTile tile)
	{
		return true;
	}
	
	public override bool CanDeployOnActor(Actor actor)
	{
		return true;
	}
	
	public override float GetMaxDeployRange()
	{
		return 100.0f;
	}
	
	protected override void Awake()
	{	
		base.Awake();
	}
	
	public override bool Deploy(Marine deployer, Vector3 from, Vector3 to)
	{
		deployer.specialActive = !deployer.specialActive;
		return true;
	}
}
