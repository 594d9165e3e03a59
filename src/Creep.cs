/*
 * Drives enemy AI as a mode state machine. StepThink finds targets and moves between searching,
 * rallying, tracking and chasing, and FrameThink attacks and handles flight. ResolveCollision and
 * PathCompleteThink react when walking is blocked or ends. Each mode change goes through the mode
 * property, which also sets path priority. Damage and death alert nearby critters through
 * GetReactionsToEvent, and StealthCreep adds a stealth timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShooterCreep : Critter {
}
public class SoldierCreep : Critter {
}
public class StealthCreep : Critter {
	private float nextStealthTime=0;
	/// <summary>
	/// Fraction added to the weapon prefab's damage when spotted; 0.5 makes damage 150% of the
	/// prefab's.
	/// </summary>
	[HideInInspector] public float damageModifier=0;

	private void Awake() {
		base.Awake();
		Stealth();
	}
	public override void IsSpotted() {
		DeStealth();
		// The modifier is applied to the prefab's damage, so repeated spotting never compounds it.
		weapon.damage=weaponPrefab.damage+weaponPrefab.damage*damageModifier;
		// Stays visible for at least one second after being spotted.
		nextStealthTime=Time.time+1.0f;
	}
	protected override void StepThink() {
		base.StepThink();
		// Only Idle, Search, Rally and Track sit below Chase, so an engaged critter does not
		// re-stealth here.
		if(mode<Mode.Chase && Time.time>nextStealthTime) {
			Stealth();
		}
	}
	protected override void ReactToDamage(bool death, float oldHealth, float newHealth) {
		DeStealth();
		// A hit delays re-stealth by two seconds, longer than a spotting does.
		nextStealthTime=Time.time+2.0f;
		base.ReactToDamage(death,oldHealth,newHealth);
	}
}
public class Critter : Actor {
	/// <summary>
	/// Order matters: the int value becomes path priority, and comparisons such as mode&lt;Chase or
	/// c.mode&gt;=shoutMode rank modes from Idle (lowest) to Flight (highest).
	/// </summary>
	public enum Mode {
		Idle, // inaction after reaching a rallying point
		Search,
		Rally, // move towards a rallying point
		Track,
		Chase,
		Attack,
		Flight,
	}
	private Mode _mode=Mode.Search;
	protected Mode mode { // setting this changes pathfinding priority
		get { return _mode; }
		set {
			_mode=value;
			SetPathPriority((int)value);
		}
	}
	/// <summary>
	/// Set once in Awake; flight picks the perpendicular side facing this point.
	/// </summary>
	private Vector3 homePos=Vector3.zero;
	public float shoutRange=4.0f;

	// target
	private Marine victim;
	private RallyPoint rallyPoint;

	public float sniperPriority=1.0f;
	public float fleeThreshold; // health where an AI flees in panic if nearby marines are hurting it
	public float reengageThreshold; // health where it feels healthy enough to fight more marines

	public SoundSet soundSpawn;
	public SoundSet soundInvestigate;
	public SoundSet soundCharge;
	public SoundSet soundPain;

	public int survivalScore=0;

	protected void Awake() {
		base.Awake();
		team=2;
		homePos=GetVisualPosition();
		mode=Mode.Search;
	}
	public void SetMode(Mode mode) {
		this.mode=mode;
	}
	protected override void InitOnPosition() {
		base.InitOnPosition();
		creeps.Add(this);
		SoundManager.Play(soundSpawn,transform.position);
	}
	protected override void GetRidOfAllPointersToActor(Actor deadGuy) {
		base.GetRidOfAllPointersToActor(deadGuy);
		if(deadGuy==victim) {
			victim=null;
			mode=Mode.Search;
		}
		if(deadGuy as Critter==this && rallyPoint!=null) {
			rallyPoint.Remove(this);
		}
	}
	protected override void FrameThink() {
		// Called first so a critter that has just entered Flight takes the Flight branch below
		// instead of attacking.
		CheckForRunAway();
		switch(mode) {
		case Mode.Attack: {
			if(weapon==null || victim==null) {
				mode=Mode.Search;
				break;
			}
			bool attacking=FaceAndAttack(victim);
			if(!attacking) {
				mode=Mode.Chase;
				victim.IsSpotted();
				SetTarget(victim.GetTile(),false,null);
			}
			break;
		}
		case Mode.Flight: {
			// FrameThink ends Flight here once health rises above reengageThreshold.
			if(currentHealth>reengageThreshold) {
				mode=Mode.Search;
			}
			break;
		}
		default: {
			break;
		}
		}
	}
	// flee if hurt
	private bool CheckForRunAway() {
		if(mode==Mode.Flight) {
			return true;
		}
		// If no flee tile is found the critter keeps its current mode.
		if(currentHealth<fleeThreshold) {
			CompactTile fleeTile=PickTargetAwayFrom(lastAttackedFrom);
			if(fleeTile!=null) {
				mode=Mode.Flight;
				SetTarget(fleeTile,false,null);
				return true;
			}
		}
		return false;
	}
	protected override void StepThink() {
		switch(mode) {
		case Mode.Search: {
			if(LookForVisibleTarget()) {
				// fine here
			}
			else if(rallyPoint!=null) {
				mode=Mode.Rally;
				SetTarget(rallyPoint.GetTile(),false,null);
			}
			else {
				Marine searchTarget=GetNearestMarine();
				if(searchTarget!=null) {
					SetTarget(searchTarget.GetTile(),false,null);
				}
				else {
					PickRandomTarget(false);
				}
				mode=Mode.Track;
			}
			break;
		}
		case Mode.Track: {
			// this variant is just like search, but has a fixed target instead of finding one
			LookForVisibleTarget();
			break;
		}
		case Mode.Idle:
		case Mode.Rally: {
			// Seeing a marine pulls a rallying or idle critter out of its group.
			if(LookForVisibleTarget() && rallyPoint!=null) {
				rallyPoint.Remove(this);
			}
			break;
		}
		case Mode.Chase: {
			if(victim==null) {
				LookForVisibleTarget();
				break;
			}
			if(CanAttack(victim)) {
				mode=Mode.Attack;
				StopWalking();
			}
			break;
		}
		case Mode.Attack: {
			// nothing
			break;
		}
		case Mode.Flight: {
			// nothing
			break;
		}
		default: {
			Debug.Log("Unsupported mode "+mode);
			break;
		}
		}
	}
	private bool LookForVisibleTarget() {
		Marine target=GetNearestVisibleMarine(viewRange);
		if(target!=null) {
			victim=target;
			SetTarget(victim.GetTile(),false,null);
			victim.IsSpotted();
			mode=Mode.Chase;
			SoundManager.Play(soundCharge,GetVisualPosition());
			return true;
		}
		return false;
	}
	protected override void ResolveCollision(CompactTile blockedTile) {
		// A marine blocking the way is attacked on the spot instead of being pathed around.
		if(blockedTile.occupiesMe is Marine) {
			mode=Mode.Attack;
			victim=(Marine)blockedTile.occupiesMe;
			victim.IsSpotted();
		}
		else if(blockedTile.type==TileType.SolidWall) {
			mode=Mode.Search;
		}
		else {
			switch(mode) {
			case Mode.Flight: {
				CompactTile fleeTile=PickTargetAwayFrom(lastAttackedFrom);
				if(fleeTile!=null) {
					SetTarget(fleeTile,true,null);
					return;
				}
				break;
			}
			case Mode.Chase: {
				break;
			}
			case Mode.Idle: {
				break;
			}
			case Mode.Rally: {
				CheckForRallyArrival(blockedTile);
				return;
			}
			default: {
				break;
			}
			}
			SetTarget(targetTile,true,null);
		}
	}
	protected override void ReactToDamage(bool death, float oldHealth, float newHealth) {
		base.ReactToDamage(death,oldHealth,newHealth);
		CompactTile posTile=worldMap.GetTileFromPos(lastAttackedFrom);
		if(death) {
			// On death, peers within shoutRange are sent to Track toward that tile, with a null
			// shout sound set.
			ShoutToPeers(this,GetVisualPosition(),posTile,Mode.Track,null);
			return;
		}
		else if(mode!=Mode.Attack && mode!=Mode.Chase && mode!=Mode.Flight) {
			SetTarget(posTile,false,null);
			// Shouting only on the transition into Track keeps repeated hits from re-alerting
			// peers.
			if(mode!=Mode.Track) {
				mode=Mode.Track;
				ShoutToPeers(this,GetVisualPosition(),posTile,Mode.Track,soundCharge);
			}
		}
		if(soundPain!=null) // play once for low health
		{
			// With threshold 0.3 and health 100, aThresh is 30: a hit from 35 to 25 plays the
			// sound, a later 25 to 15 does not.
			float aThresh=soundPain.threshold*health;
			if(newHealth<aThresh && oldHealth>=aThresh) {
				SoundManager.Play(soundPain,GetVisualPosition());
			}
		}
	}
	protected void ShoutToPeers(Critter myself, Vector3 shoutPos, CompactTile enemyTile, Mode shoutMode,SoundSet shout) {
		SoundManager.Play(shout,transform.position);
		GetReactionsToEvent(myself,shoutPos,enemyTile,shoutMode,shoutRange);
	}
	/// <summary>
	/// Peers in range below shoutMode are lifted to it, voiced, sent to eventTile and set walking.
	/// </summary>
	public static void GetReactionsToEvent(Critter myself, Vector3 shoutPos, CompactTile eventTile, Mode shoutMode, float range) {
		List<Actor> allCreeps=Actor.GetCreepsInRange(shoutPos,range);
		for(int aC=0;aC<allCreeps.Count;aC++) {
			Critter c=allCreeps[aC] as Critter;
			if(c==null || c==myself) {
				continue;
			}
			// With shoutMode Track, Idle, Search and Rally critters respond; Track, Chase, Attack
			// and Flight ones are left alone.
			if(c.mode>=shoutMode) {
				continue; // c is already focused on a closer target
			}
			c.mode=shoutMode;
			if(shoutMode==Mode.Track) {
				SoundManager.Play(c.soundInvestigate,c.GetVisualPosition());
			}
			else if(shoutMode==Mode.Chase) {
				SoundManager.Play(c.soundCharge,c.GetVisualPosition());
			}
			c.SetTarget(eventTile,true,null);
			c.StartWalking();
		}
	}
	private void CheckForRallyArrival(CompactTile blockedTile) {
		Critter occupant=blockedTile.occupiesMe as Critter;
		if(occupant!=null && rallyPoint.HasCreep(occupant)) {
			CompactTile rallyTile=worldMap.FindNearestVacantFor(rallyPoint.GetTile(),this);
			// If the nearest vacant tile is where this critter already stands, it joins the group
			// here.
			if(rallyTile!=myTile) {
				SetTarget(rallyTile,true,null);
			}
			else {
				mode=Mode.Idle;
				rallyPoint.Join(this);
				SetPath(null,null);
			}
		}
		else {
			SetTarget(targetTile,true,null);
		}
	}
	public void SetNextRallyPoint(RallyPoint r) {
		rallyPoint=r;
		if(r==null) {
			mode=Mode.Search;
		}
		else {
			mode=Mode.Rally;
			SetTarget(rallyPoint.GetTile(),false,null);
		}
	}
	protected override void PathCompleteThink() {
		switch(mode) {
		case Mode.Flight: {
			// Reaching a flee tile immediately picks the next one, so flight keeps moving away
			// from lastAttackedFrom.
			CompactTile fleeTile=PickTargetAwayFrom(lastAttackedFrom);
			if(fleeTile!=null) {
				SetTarget(fleeTile,false,null);
			}
			break;
		}
		case Mode.Rally: {
			mode=Mode.Idle;
			rallyPoint.Join(this);
			SetPath(null,null);
			break;
		}
		case Mode.Idle: {
			break;
		}
		default: {
			if(victim!=null) {
				SetTarget(victim.GetTile(),false,null);
			}
			else {
				SetPath(null,null);
				mode=Mode.Search;
			}
			break;
		}
		}
	}
	// BUG - any scheme that results in two critters heading to the same smart tile causes deadlock, at least given the way random variety split is done
	// (can also be escaped by SetTarget, but that's not going to happen with flight targets)
	private CompactTile PickTargetAwayFrom(Vector3 enemyPosition) {
		// oppTile mirrors the enemy through this critter; the result is jittered forward by up to
		// fleeDir and sideways by up to perpDir toward homePos's side.
		Vector3 myPosition=GetVisualPosition();
		Vector3 fleeDir=myPosition-enemyPosition;
		Vector3 oppTile=myPosition+fleeDir;
		Vector3 perpDir=new Vector3(fleeDir.z,0,-fleeDir.x); // rotate CW 90
		float perpSign=Vector3.Dot(homePos-oppTile,perpDir);
		if(perpSign<0) // rotate CCW?
		{
			perpDir=-perpDir;
		}
		Vector3 backPos=worldMap.ClampToMap(oppTile+Random.value*fleeDir+Random.value*perpDir);
		// Unclamped, a candidate is at least twice as far from the enemy as now, so this test only
		// fails where ClampToMap pulled it back; with the enemy 2 tiles away it needs over
		// sqrt(8), about 2.83.
		if((backPos-enemyPosition).sqrMagnitude>2*fleeDir.sqrMagnitude) {
			return worldMap.GetTileFromPos(backPos);
		}
		// The second try uses the other sideways direction; an enemy at this critter's own
		// position gives fleeDir zero, both tests fail and null is returned.
		backPos=worldMap.ClampToMap(oppTile+Random.value*fleeDir-Random.value*perpDir);
		if((backPos-enemyPosition).sqrMagnitude>2*fleeDir.sqrMagnitude) {
			return worldMap.GetTileFromPos(backPos);
		}
		return null;
	}
	public override void Death(DamageType damageType) {
		if(LevelManager.currCampaign.isSurvival) {
			Scoring.AddSurvivalScore(survivalScore); // for surviving the level, instead of scoring.cs
		}
		base.Death(damageType);
	}
}
