/*
 * Base for items a Marine can deploy: subclasses override the tile and actor checks, the range and
 * Deploy, while the defaults refuse every target with zero range.
 */
using UnityEngine;

public class DeployableObject : MonoBehaviour
{
	public string itemName;
	public GUISymbolSetup legalDrag;
	public GUISymbolSetup illegalDrag;
	public bool needsLineOfSight = false;
	public bool alwaysLegal = false;
	public bool snapToActor = false;
	
	protected virtual void Awake()
	{
		// Progress bonuses are applied here, so overriding Awake methods call base.Awake first.
		ProgressManager.ApplyAllBonuses(this);
	}
	
	public virtual bool CanDeployOnTile(CompactTile tile)
	{
		return false;
	}
	
	public virtual bool CanDeployOnActor(Actor actor)
	{
		return false;
	}
	
	public virtual float GetMaxDeployRange()
	{
		return 0.0f;
	}
	
	public virtual bool Deploy(Marine deployer, Vector3 from, Vector3 to)
	{
		return true;
	}
	
	public virtual void Consume()
	{
	}
}
