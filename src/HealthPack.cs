/*
 * A deployable for non-static Marines within 1.5 units: on waking it heals the Marine on its tile
 * and lifts itself to height 1.5. Consuming it restores every Marine to full health and spawns a
 * copy at each one.
 */
using UnityEngine;

public class HealthPack : DeployableObject
{
	public float healPoints = 50.0f;
	public override bool CanDeployOnTile(CompactTile tile)
	{
		if(tile == null)
			return false;
		Actor actor = tile.occupiesMe;
		if(actor != null && actor is Marine && !(actor is StaticMarine))
			return true;
		return false;
	}
	
	public override bool CanDeployOnActor(Actor actor)
	{
		if(actor is Marine && !(actor is StaticMarine))
			return true;
		return false;
	}
	
	public override float GetMaxDeployRange()
	{
		return 0.5f * 3.0f;
	}
	
	protected override void Awake()
	{	
		base.Awake();
		TileMap tileMap = FindObjectOfType(typeof(TileMap)) as TileMap;
		CompactTile tile = tileMap.GetTileFromPos(transform.position);
		if(tile != null)
		{
			Actor occupant = tile.occupiesMe;
			if(occupant != null && occupant is Marine && !(occupant is StaticMarine))
			{
				occupant.Heal(healPoints);
			}
		}
		Vector3 pos = transform.position;
		pos.y = 0.5f * 3.0f;
		transform.position = pos;
	}
	
	public override void Consume()
	{
		particleEmitter.enabled = false;
		foreach(Marine marine in Actor.GetMarines())
		{
			marine.currentHealth = marine.health;
			// Each copy runs Awake again and heals whoever holds its tile; it inherits the
			// original's disabled emitter, so that emitter is switched back on.
			HealthPack healsplosion = Instantiate(this, marine.transform.position, Quaternion.identity) as HealthPack;
			healsplosion.particleEmitter.enabled = true;	
		}
	}
}
