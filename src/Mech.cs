/*
 * A Marine that starts with its ammo box consumable and holds at most one deployed StaticMarine,
 * shown by swapping its body texture. DeployThis records a successfully placed StaticMarine and
 * switches to mechWithoutTurret; PickupStatic, run before every container deploy, restores the
 * wake texture and destroys the one deployed. Its special only toggles a GUI flag.
 */
using UnityEngine;

public class Mech : Marine 
{
	public ConsumeableContainer ammoBox;
	
	public Texture2D mechWithoutTurret;
	
	private Texture2D mechWithTurret;
	
	public StaticMarine currentlyDeployed;
	
	protected void Awake()
	{
		base.Awake();
		
		PickupNewConsumeable(ammoBox);
		
		// The texture present at wake is kept so PickupStatic can restore it.
		mechWithTurret = renderer.material.mainTexture as Texture2D;
	}
	
	protected override void ActivateSpecial()
	{
		InGameGUI.showSpecial = true;
	}
	
	protected override void DeactivateSpecial()
	{
		InGameGUI.showSpecial = false;
	}
	
	public override void IsSpotted()
	{
		
	}
	
	protected override void GetRidOfAllPointersToActor(Actor deadGuy)
	{
		base.GetRidOfAllPointersToActor(deadGuy);
		// Clearing the reference when the deployed StaticMarine dies keeps PickupStatic from
		// destroying an object already gone.
		if(deadGuy == currentlyDeployed)
			currentlyDeployed = null;
	}
	
	public void PickupStatic()
	{
		if(mechWithTurret != null)
		{
			renderer.material.mainTexture = mechWithTurret;
		}
		if(currentlyDeployed == null)
			return;
		GameObject obj = currentlyDeployed.gameObject;
		currentlyDeployed.RemoveThisFromMemory();
		Destroy(obj);
		currentlyDeployed = null;
	}
	
	public override bool SetTargetFromGUI(CompactTile targetTile, int priority, Actor newLeader)
	{
		if(base.SetTargetFromGUI(targetTile, priority, newLeader))
			return true;

		return false;
	}
	
	public override void DeployContainerFromGUI(Actor actor, Vector3 targetPos, int containerIndex, int priority)
	{
		PickupStatic();

		base.DeployContainerFromGUI(actor, targetPos, containerIndex, priority);
	}
	
	public bool DeployThis(StaticMarine sm)
	{
		if(sm.succesfullyPlaced == true)
		{
			// The deployed StaticMarine takes this Mech's health colour.
			sm.healthColor = healthColor;
			currentlyDeployed = sm;
			if(mechWithoutTurret != null)
				renderer.material.mainTexture = mechWithoutTurret;
			return true;
		}
		return false;
	}
	
	protected override Critter GetBestTarget(float viewRange)
	{
		return GetMostImportantVisibleCreep(viewRange);
	}
	
}
