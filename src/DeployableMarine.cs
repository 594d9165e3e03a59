/*
 * Places a StaticMarine through a Mech, within one and a half tile widths, on an empty tile or one
 * held by a Critter.
 */
using UnityEngine;

public class DeployableMarine : DeployableObject
{
		
	public override bool CanDeployOnTile(CompactTile tile)
	{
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
		return TileMap.tileWidth * 1.5f;
	}
	
	public override bool Deploy(Marine deployer, Vector3 from, Vector3 to)
	{
		// The deployer must be a Mech; the object faces along the flat direction to the target,
		// and DeployThis accepts it only if its placement succeeded.
		Mech mech = deployer as Mech;
		Vector3 deployDir = to - from;
		deployDir.y = 0;
		transform.rotation = Quaternion.LookRotation(deployDir, Vector3.up);
		return mech.DeployThis(GetComponent<StaticMarine>());
	}
	
	
}
