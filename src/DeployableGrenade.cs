/*
 * A thrown deployable, legal on an empty tile or one held by a Critter, whose range is the Grenade
 * component's throwRange.
 */
using UnityEngine;

public class DeployableGrenade : DeployableObject
{
	public override bool CanDeployOnTile(CompactTile tile)
	{
		if(tile == null)
			return false;
		Actor actor = tile.occupiesMe;
		if(actor == null)
			return true;
		if(actor is Critter)
			return true;
		return false;
	}
	
	public override bool CanDeployOnActor(Actor actor)
	{
		if(actor is Critter)
			return true;
		return false;
	}
	
	public override float GetMaxDeployRange()
	{
		return GetComponent<Grenade>().throwRange;
	}
	
	public override bool Deploy(Marine deployer, Vector3 fromPos, Vector3 toPos)
	{
		Vector3 actualPos = fromPos;
		// The throw starts at the deployer's position lifted to a fixed height of 1.5, and
		// Grenade.Launch flies it toward the target.
		actualPos.y = 0.5f * 3.0f;
		transform.position = actualPos;
		GetComponent<Grenade>().Launch(toPos);
		
		return true;
	}
}
