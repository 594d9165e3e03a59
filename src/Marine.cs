/*
 * Implements the marine actor on team 1: while Standing it picks the best visible creep and
 * switches to Attack, it moves on orders passed to SetTargetFromGUI, and it uses deployable items
 * held in inventorySize container slots. Deploy orders either place an item at once, for
 * line-of-sight items or targets already in range, or walk a shortened path and finish in
 * PathCompleteThink or ResolveCollision. CanDeploy gates each step, and specialCooldown spaces
 * successful deploys. It also fades a directional arrow in and plays a pain sound when health
 * crosses a threshold.
 */
using UnityEngine;

public class Marine : Actor, HasDirectionalArrow {
	private enum Mode {
		Standing,
		Moving,
		Attack,
		Deploy,
	}
	private Mode mode;

	public Color specialColor=Color.white;
	public Color coolColor=Color.white;
	public Color uncoolColor=Color.gray;
	[HideInInspector] public Color selectedColor=Color.clear;
	private bool _specialActive=false;
	public bool specialActive {
		get { return _specialActive; }
		set {
			// Hooks run only on a real change, so setting the same value twice does not
			// re-activate the special.
			if(value!=_specialActive) {
				if(value==true) {
					ActivateSpecial();
				}
				else {
					DeactivateSpecial();
				}
			}
			_specialActive=value;
		}
	}

	public SoundSet soundSelected;
	public SoundSet soundSelectedStealth;
	public SoundSet soundMoveAcknowledge;
	public SoundSet soundMoveAcknowledgeStealth;
	public SoundSet soundSpecialStartWalk;
	public SoundSet soundSpecialDeploy;
	public SoundSet soundSpecialDeployStealth;
	public SoundSet soundSpecialDeploy2;
	public SoundSet soundPain;
	public Texture2D normalGUIIcon;
	public Texture2D specialGUIIcon;
	public float specialCooldown;
	[HideInInspector] public float specialCooldownEnds;
	public bool CooldownDone() {
		return specialCooldownEnds<Time.time;
	}
	private Critter victim;
	public const int inventorySize=2; // only for guns and charges -- armor is separate
	private Actor deployVictim;
	[HideInInspector] CompactTile deployTile;
	/// <summary>
	/// Stays -1 until DeployTowards stores the slot that a walking deploy will use.
	/// </summary>
	private int deployContainerIndex=-1;
	private InGameGUI _inGameGUI;
	public InGameGUI inGameGUI {
		get {
			// Unity's null check also treats a destroyed component as missing, so the lookup on
			// the main camera repeats on each access until one is found.
			if(!_inGameGUI) {
				_inGameGUI=Camera.main.GetComponent<InGameGUI>();
			}
			return _inGameGUI;
		}
	}

	public ConsumeableContainer[] availableContainers;

	protected override void InitOnPosition() {
		base.InitOnPosition();
		// Unplaced marines are not added to the marines list.
		if(!succesfullyPlaced) {
			return;
		}
		marines.Add(this);
		victim=null;
		mode=Mode.Standing;
	}
	protected void Awake() {
		base.Awake();
		if(!succesfullyPlaced) {
			return;
		}
		team=1;
		// Every slot starts null, which GetFreeContainer and GetDeployable read as empty.
		ConsumeableContainer[] emptyConsumeables=new ConsumeableContainer[Marine.inventorySize];
		for(int i=0;i<Marine.inventorySize;i++) {
			emptyConsumeables[i]=null;
		}
		this.SetConsumeables(emptyConsumeables);
	}
	public void Start() {
		ProgressManager.ApplyAllBonuses(this);
	}
	protected override void FrameThink() {
		if(mode==Mode.Attack) {
			// When no target can be attacked, the marine resumes walking; the mode then reflects a
			// pending deploy goal, a plain move, or no path at all.
			if(!TryToAttack()) {
				StartWalking();
				if(myPath!=null) {
					if(deployVictim!=null || deployTile!=null) {
						mode=Mode.Deploy;
					}
					else {
						mode=Mode.Moving;
					}
				}
				else {
					mode=Mode.Standing;
				}
			}
		}
		else if(mode==Mode.Standing) {
			LookForATarget();
		}
	}
	protected virtual Critter GetBestTarget(float viewRange) {
		return GetNearestVisibleCreep(viewRange);
	}
	private bool LookForATarget() {
		victim=GetBestTarget(viewRange);
		if(victim!=null) {
			StopWalking();
			mode=Mode.Attack;
			return true;
		}
		return false;
	}
	private bool TryToAttack() {
		// A stun weapon gains nothing from a victim that is already stunned, so that victim is
		// dropped and another is looked for.
		if(victim!=null && weapon!=null && (weapon.damageType==DamageType.Stun) && victim.IsStunned()) {
			victim=null;
		}
		if(victim==null) {
			victim=GetBestTarget(viewRange);
		}
		if(victim==null) {
			return false;
		}
		return FaceAndAttack(victim);
	}
	protected override void ResolveCollision(CompactTile blockedTile) {
		// Reaching the exact actor being deployed on triggers the deploy from here.
		if(mode==Mode.Deploy && deployVictim!=null && blockedTile.occupiesMe==deployVictim) { // deploy on victim in particular
			Debug.Log("ResolveCollsion Deploy on victim directly here");
			DeployTowards(deployVictim.GetTile(),deployContainerIndex);
			return;
		}
		// Any visible enemy takes precedence over resuming a move or deploy.
		if(!LookForATarget()) {
			if(mode==Mode.Deploy) {
				if(deployVictim!=null) {
					Debug.Log("ResolveCollision Deploy toward victim");
					DeployTowards(deployVictim.GetTile(),deployContainerIndex);
				}
				else {
					Debug.Log("ResolveCollision Deploy toward tile");
					DeployTowards(deployTile,deployContainerIndex);
				}
			}
			else {
				SetTarget(targetTile,false,leader);
			}
		}
	}
	protected override void PathCompleteThink() {
		if(mode==Mode.Deploy) {
			// A victim can move, so the deploy is planned again from the current tile; returning
			// skips the reset to Standing below.
			if(deployVictim!=null) {
				DeployTowards(deployVictim.GetTile(),deployContainerIndex);
				return;
			}
			else { // targeted deploy on empty tile
				DeployNow(deployTile,deployContainerIndex);
			}
		}
		mode=Mode.Standing;
	}
	public virtual bool SetTargetFromGUI(CompactTile targetTile, int priority, Actor newLeader) {
		// Clicking its own tile while no target is set is refused and returns false.
		if(targetTile==myTile && this.targetTile==null) {
			return false;
		}
		mode=Mode.Moving;
		EndStepSoon();
		deployTile=null;
		deployVictim=null;
		SetTargetWithPriority(targetTile,priority,false,newLeader);
		return true;
	}
	protected override void GetRidOfAllPointersToActor(Actor deadGuy) {
		base.GetRidOfAllPointersToActor(deadGuy);
		if(deadGuy==victim) {
			victim=null;
		}
		if(deadGuy==deployVictim) {
			deployVictim=null;
		}
		inGameGUI.RemoveReferencesToActor(deadGuy);
	}
	public void SetConsumeables(ConsumeableContainer[] pContainers) {
		availableContainers=pContainers;
	}
	public void PickupNewConsumeable(ConsumeableContainer consumeable) {
		int useIndex=GetFreeContainer();
		// When every slot is full the item is not stored.
		if(useIndex>=0) {
			availableContainers[useIndex]=consumeable;
		}
	}
	private int GetFreeContainer() {
		for(int c=0;c<availableContainers.Length;c++) {
			if(availableContainers[c]==null) {
				return c;
			}
		}
		return -1;
	}
	public void PickupNewWeapon(Weapon w) {
		SetWeapon(w.gameObject,false);
	}
	public virtual void DeployContainerFromGUI(Actor actor, Vector3 targetPos, int containerIndex, int priority) {
		deployVictim=actor;
		pathPriority=priority;
		leader=null;
		DeployableObject deployable=GetDeployable(containerIndex);
		if(deployable==null) {
			return;
		}
		if(deployable.needsLineOfSight) {
			// Line-of-sight items are placed at targetPos immediately or not at all; no walking is
			// started.
			if(deployable.alwaysLegal || CanDeployLine(containerIndex,targetPos)) {
				DeployNowAt(containerIndex,targetPos);
			}
		}
		else {
			CompactTile lastTile=worldMap.GetTileFromPos(targetPos);
			if(actor!=null) {
				// A target actor overrides the clicked tile; otherwise an occupant the item can go
				// on becomes deployVictim.
				lastTile=actor.GetTile();
			}
			else if(lastTile.occupiesMe!=null && deployable.CanDeployOnActor(lastTile.occupiesMe)) {
				deployVictim=lastTile.occupiesMe;
			}
			DeployTowards(lastTile,containerIndex);
		}
	}
	private bool DeployTowards(CompactTile targetTile, int containerIndex)
	{
		if(Time.time<specialCooldownEnds) {
			return false;
		}
		this.targetTile=targetTile;
		CompactTile[] path=worldMap.FindShortestPath(myTile,targetTile,false);
		if(path==null) {
			Debug.Log("No deploy path");
			return false;
		}
		DeployableObject deployable=GetDeployable(containerIndex);
		// Returning false here means no walk was started, even though DeployNow may have placed
		// the item.
		if(deployable.needsLineOfSight || IsWithinDeployRange(deployable,myTile,targetTile)) {
			DeployNow(targetTile,containerIndex);
			return false;
		}
		if(!CanDeploy(containerIndex,targetTile)) {
			return false;
		}
		deployContainerIndex=containerIndex;
		deployTile=targetTile;
		// Path and goal are stored before Deploy mode is set, so PathCompleteThink and
		// ResolveCollision can finish the deploy.
		path=ShortenDeployPath(deployable,path,deployTile);
		isReturnPath=false;
		SetTarget(path,null);
		mode=Mode.Deploy;
		return true;
	}
	public bool CanDeployLine(int containerIndex, Vector3 mapPos) {
		if(Time.time<specialCooldownEnds) {
			return false;
		}
		DeployableObject deployable=GetDeployable(containerIndex);
		if(deployable!=null) {
			CompactTile targetTile=worldMap.GetTileFromPos(mapPos);
			if(!deployable.CanDeployOnTile(targetTile)) {
				return false;
			}
			Vector3 startMapPos=GetVisualPosition();
			// Unlike CanDeploy, this checks from the visual position to an exact map point, with
			// range in world units.
			if(!worldMap.LOS(startMapPos,mapPos,0.1f)) {
				return false;
			}
			if(Vector3.Distance(startMapPos,mapPos)>deployable.GetMaxDeployRange()) {
				return false;
			}
		}
		else {
			return false;
		}
		return true;
	}
	public bool CanDeploy(int containerIndex, Vector3 mapPos) {
		return CanDeploy(containerIndex,worldMap.GetTileFromPos(mapPos));
	}
	public Vector3 GetSnappedTargetPos(Vector3 mapPos) {
		CompactTile tile=worldMap.GetTileFromPos(mapPos);
		if(tile==null) {
			return mapPos;
		}
		if(tile.occupiesMe!=null) {
			mapPos=tile.occupiesMe.GetVisualPosition();
			return mapPos;
		}
		// Tile x and y map to world x and z; tile (3,7) snaps to (3.5, y, 7.5).
		mapPos.x=tile.x+0.5f; // probably set already to exact tile anway (exact click box)
		mapPos.z=tile.y+0.5f;
		Debug.Log("Tile pos "+mapPos);
		return mapPos;
	}
	public bool CanDeploy(int containerIndex, CompactTile targetTile) {
		if(Time.time<specialCooldownEnds) {
			return false;
		}
		DeployableObject deployable=GetDeployable(containerIndex);
		// alwaysLegal passes before the null-tile check, so such items need no tile at all.
		if(deployable!=null && deployable.alwaysLegal) {
			return true;
		}
		if(targetTile==null) {
			return false;
		}
		if(deployable!=null) {
			if(!deployable.CanDeployOnTile(targetTile)) {
				return false;
			}
			if(deployable.needsLineOfSight) {
				if(!worldMap.LOS(myTile,targetTile)) {
					return false;
				}
				if(Vector3.Distance(worldMap.TileToPos(myTile), worldMap.TileToPos(targetTile))>deployable.GetMaxDeployRange()) {
					return false;
				}
			}
		}
		else { // targeted deployment onto a tile -- must be empty
			if(targetTile.occupiesMe!=null) {
				Debug.Log("No room for non-co object");
				return false;
			}
		}
		return true;
	}
	private CompactTile[] ShortenDeployPath(DeployableObject deployable, CompactTile[] deployPath, CompactTile deployTile) {
		int deployRange=Mathf.CeilToInt(deployable.GetMaxDeployRange());
		// Tries ranges from ceil(max range) down to 2, keeping the largest for which the tile that
		// many steps before the end can reach deployTile.
		for(;deployRange>1;deployRange--) { // don't deploy from the very center just for coding simplicity
			if(deployRange>deployPath.Length-1) {
				continue;
			}
			if(IsWithinDeployRange(deployable,deployPath[deployPath.Length-deployRange-1],deployTile)) { // range>1 implies a valid +1 index
				break;
			}
		}
		// Example: with 10 tiles and max range 3.2 the search starts at 4; if path[5] qualifies,
		// the copy keeps 6 tiles and the marine stops on path[5]. Without a match the range ends
		// at 1 and only the target tile is cut.
		CompactTile[] copyPath=new CompactTile[deployPath.Length-deployRange];
		System.Array.Copy(deployPath,copyPath,deployPath.Length-deployRange);
		return copyPath;
	}
	private bool IsWithinDeployRange(DeployableObject deployable, CompactTile startTile, CompactTile endTile) {
		// Straight-line distance in tile units, then line of sight; both must pass.
		float deployDistance=new Vector2(startTile.x-endTile.x,startTile.y-endTile.y).magnitude;
		if(deployDistance>deployable.GetMaxDeployRange()) {
			return false;
		}
		return worldMap.LOS(startTile,endTile);
	}
	private DeployableObject GetDeployable(int containerIndex) {
		if(containerIndex<0 || containerIndex>=availableContainers.Length) {
			Debug.LogError("Illegal index");
			return null;
		}
		ConsumeableContainer container=availableContainers[containerIndex];
		if(container==null) {
			return null;
		}
		return container.GetDeployableObject();
	}
	public void DeployNow(CompactTile targetTile, int containerIndex)
	{
		// Legality is checked again here, since DeployNow runs after a walk as well as directly.
		if(!CanDeploy(containerIndex,targetTile)) {
			ResetAfterDeploy();
			return;
		}
		Vector3 mapPos=worldMap.TileToPos(targetTile);
		DeployNowAt(containerIndex,mapPos);
	}
	private void ResetAfterDeploy() {
		targetTile=null;
		SetPath(null,null);
		leader=null;
		deployTile=null;
		deployVictim=null;
		mode=Mode.Standing;
	}
	private void DeployNowAt(int containerIndex, Vector3 placePos) {
		if(stealthed) {
			SoundManager.Play(soundSpecialDeployStealth,GetVisualPosition());
		}
		else {
			SoundManager.Play(soundSpecialDeploy,GetVisualPosition());
		}
		SoundManager.Play(soundSpecialDeploy2);
		// State is cleared before spawning so the marine is Standing whatever the deploy does.
		ResetAfterDeploy();
		ConsumeableContainer container=availableContainers[containerIndex];
		DeployableObject newObject=null;
		if(container.liveObject!=null) { // simply re-use the deployed instance for reusable containers... we don't clone it
			newObject=container.liveObject;
			StaticMarine newMarine=newObject.GetComponent<StaticMarine>();
			Transform newTransform=newObject.transform;
			newTransform.position=placePos;
			newTransform.rotation=Quaternion.identity;
			// Reuse expects a StaticMarine component on the live object; it is moved to placePos
			// and reactivated.
			newMarine.ReActivate();
			container.liveObject=null; // clear it now so deployable knows it's free for another instance
		}
		else {
			GameObject newObjectObj=Instantiate(container.prefab,placePos,Quaternion.identity) as GameObject;
			newObject=newObjectObj.GetComponent<DeployableObject>();
		}
		// Cooldown starts only if Deploy reports success; uses are spent either way.
		if(newObject.Deploy(this,GetVisualPosition(),placePos)) {
			specialCooldownEnds=Time.time+specialCooldown;
		}
		// Negative uses never count down, so such containers stay; a slot that reaches 0, for
		// example from 1, is emptied.
		if(container.uses>0) {
			container.uses--;
		}
		if(container.uses==0) {
			availableContainers[containerIndex]=null;
		}
	}
	private float lastAlpha;
	private bool isShowingArrow;
	private float arrowFadeSpeed=2.0f;
	public float GetArrowAlpha() {
		return lastAlpha;
	}
	public void SetArrowAlpha(float alpha) {
		lastAlpha=alpha;
	}
	public Color ShowDirectionalArrow() {
		if(!isShowingArrow) {
			lastAlpha=0;
			isShowingArrow=true;
		}
		// Alpha restarts at 0 on each new showing and climbs at 2 per second, reaching full after
		// half a second.
		lastAlpha+=Time.deltaTime*arrowFadeSpeed;
		if(lastAlpha>1.0f) {
			lastAlpha=1.0f;
		}
		return new Color(1,1,1,lastAlpha);
	}
	public void StopShowingDirectionalArrow() {
		isShowingArrow=false;
	}
	protected virtual void ActivateSpecial() {
	}
	protected virtual void DeactivateSpecial() {
	}
	protected override void ReactToDamage(bool death, float oldHealth, float newHealth) {
		if(soundPain!=null) {
			// Plays only when a hit crosses below threshold times health, not on every hit already
			// under it.
			float aThresh=soundPain.threshold*health;
			if(newHealth<aThresh && oldHealth>=aThresh) {
				SoundManager.Play(soundPain,GetVisualPosition());
			}
		}
	}
}
