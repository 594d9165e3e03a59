/*
 * Moves, fights, reveals and removes the actors on a tile map, with one shared set of rules for
 * the Marine and Critter subclasses. Each tick, UpdateActors calls ActorUpdate on every registered
 * actor. That call works out the actor's scaled frame time, heals it, lets the subclass think and
 * then advances a tile-to-tile step in UpdatePulse. When a step ends, StepToNextTile picks,
 * reserves or swaps into the next path tile. Tiles carry occupiesMe, reservedBy and leader fields
 * that this code sets and clears, and the static marines and creeps lists are shared by every
 * instance. SceneInit must run when a scene starts, and RemoveThisFromMemory must run before an
 * actor is destroyed so that no tile or other actor keeps pointing at it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for both sides. GetNearestActor&lt;Marine&gt; and GetNearestActor&lt;Critter&gt; are
/// constrained to Actor, so Marine and Critter both derive from it.
/// </summary>
public class Actor : ArmedSprite {
	/// <summary>
	/// Per-second decay of recentBlocker. It also sets how fast midOffset shrinks back after a
	/// swap. With one second of myDeltaTime, a recentBlocker of 1 falls to 0.8.
	/// </summary>
	private const float blockDecay = 0.2f;
	/// <summary>
	/// Each marine runs its costly visibility scan once every this many ticks, and SeenRecently
	/// widens its window by the same amount.
	/// </summary>
	private const int spacedMarineUpdates = 5;
	public float speed = 1;
	public float health = 10;
	public Color healthColor = Color.green;
	public float damageFromNormal = 1;
	public float damageFromFire = 1;
	/// <summary>
	/// Squared distances to this actor are multiplied by stealthiness squared in every sight test.
	/// With a value of 3, an actor 2 units away counts as 6 units away.
	/// </summary>
	protected float stealthiness = 1;
	public float healRate;
	public Weapon weaponPrefab;
	public float viewRange = 5;
	public float walkAnimSpeed = 1;
	public int attackAnimSpeed = 2;
	public float lungeAnimFactor = 1;
	public float jumpiness = 1;
	public float turnToNewTargetTime;
	public bool unMovingAnimator;

	[HideInInspector]
	public bool succesfullyPlaced;

	/// <summary>
	/// Counter handed out by GetPathPriority. SceneInit resets it to 1.
	/// </summary>
	private static int nextPathPriority = 1;
	/// <summary>
	/// The static lists outlive scene objects. UpdateActors and every range query walk them,
	/// RemoveThisFromMemory takes entries out and SceneInit empties them.
	/// </summary>
	protected static List<Critter> creeps = new List<Critter>();
	protected static List<Marine> marines = new List<Marine>();
	/// <summary>
	/// One list is shared by every range and cone query, and each query clears it first. A caller
	/// holding a result loses it at the next query, AnyMarinesInRange included.
	/// </summary>
	private static List<Actor> reusedActorList = new List<Actor>();
	/// <summary>
	/// Time.time until which the actor is stunned. A stun hit only ever moves it later.
	/// </summary>
	private float stunnedUntil;
	private float slowedUntil;
	/// <summary>
	/// Multiplies myDeltaTime while Time.time is before slowedUntil.
	/// </summary>
	private float slowFactor = 1;
	private float walkPhase;

	/// <summary>
	/// Per-actor frame time, shrunk while slowed. mySecondLength is its inverse scale, so cooldowns
	/// and warm-ups stretch by the same factor.
	/// </summary>
	protected float myDeltaTime = 1;
	protected float myDeltaPower = 1;
	protected float mySecondLength = 1;

	/// <summary>
	/// The swap logic in StepToNextTile only lets actors with equal team values trade tiles.
	/// </summary>
	protected int team;

	public SoundSet deathSound;
	/// <summary>
	/// Value of marineUpdateTick when a marine last saw this actor. The -10 start keeps
	/// SeenRecently false at the first ticks.
	/// </summary>
	private int lastSeenTick = -10;
	/// <summary>
	/// Raised once per UpdateActors call. It staggers the marine scans and dates the sightings.
	/// </summary>
	private static int marineUpdateTick = 0;

	public float ammo = 1000000000f;

	/// <summary>
	/// Rebuilt from scratch by each ExpensiveMarineUpdate, and pruned when an actor dies.
	/// </summary>
	private List<Actor> visibleEnemies = new List<Actor>();

	/// <summary>
	/// Radius revealed around this actor by UpdateVisibility. It is also the minimum sight range in
	/// CanSee.
	/// </summary>
	public float visibilityRange;
	public float radarBlipRadius;

	public float currentHealth;

	public Corpse corpsePrefab;

	private GameObject stunObject;
	private GameObject slowObject;

	private Weapon _weapon;
	/// <summary>
	/// Holds the instantiated copy parented to this actor, not the prefab. SetWeapon destroys the
	/// previous copy.
	/// </summary>
	public Weapon weapon {
		get {
			return _weapon;
		}
		private set {
			_weapon = value;
		}
	}

	/// <summary>
	/// viewRange as set in the inspector, captured in Awake. SetWeapon resets viewRange to it
	/// before widening it to the weapon's reach.
	/// </summary>
	private float baseViewRange;

	/// <summary>
	/// Drawn position, including the swap wobble and attack lunges. All distance, sight and range
	/// checks use it rather than the tile centre.
	/// </summary>
	private Vector3 visualPosition = Vector3.zero;
	private Actor lastVictim;

	//Pathfinding variables
	private bool walking;
	/// <summary>
	/// Tiles to walk. pathIndex points at the tile to step into next.
	/// </summary>
	private CompactTile[] _myPath;
	private int pathIndex;
	/// <summary>
	/// Destination that ResolveCollision re-plans towards when the path is blocked.
	/// </summary>
	protected CompactTile targetTile;

	[HideInInspector]
	public float recentBlocker;

	/// <summary>
	/// Two same-team actors point at each other while they trade tiles. It is cleared when the step
	/// ends.
	/// </summary>
	private Actor swapPartner;
	private Vector3 startTurnDirection = Vector3.zero;
	/// <summary>
	/// Compared in the swap test: a blocker with a smaller number than the mover gets swapped.
	/// </summary>
	protected int pathPriority;
	/// <summary>
	/// While set, marine reservations do not block this actor and it never starts a swap. It is set
	/// on a blocker that is pushed off its tile.
	/// </summary>
	protected bool isReturnPath;

	/// <summary>
	/// A follower's leader. Tiles marked with that leader are treated as blocked, so followers do
	/// not walk into the leader's path ahead.
	/// </summary>
	protected Actor leader;
	protected bool isLeader;

	private bool warmUpStarted;

	protected CompactTile[] myPath {
		get {
			return _myPath;
		}
	}

	/// <summary>
	/// Moves the leader marks along with the path. A leader first erases its marks from the old
	/// path. When newLeader is this actor, every new path tile except the current one is marked,
	/// and leader becomes null while isLeader becomes true. Any other newLeader is stored as this
	/// actor's leader, and a null path just clears everything.
	/// </summary>
	protected void SetPath(CompactTile[] path, Actor newLeader) {
		if (isLeader && _myPath != null) {
			for(int i = 0; i < _myPath.Length; i++) {
				if(_myPath[i].leader == this) {
					_myPath[i].leader = null;
				}
			}
		}
		_myPath = path;
		pathIndex = 0;
		leader = newLeader;
		isLeader = false;
		if(path != null && newLeader == this) {
			for(int i = 0; i < _myPath.Length; i++) {
				if(myPath[i] != myTile) {
					_myPath[i].leader = this;
				}
			}
			leader = null;
			isLeader = true;
		}
	}

	private CompactTile _myTile;
	/// <summary>
	/// Entering a tile erases this actor's own leader mark from it, so marks remain only on path
	/// tiles that are still ahead.
	/// </summary>
	protected CompactTile myTile {
		get {
			return _myTile;
		}
		set {
			_myTile = value;
			if(_myTile != null) {
				if(_myTile.leader == this) {
					_myTile.leader = null;
				}
			}
		}
	}

	/// <summary>
	/// Tile being stepped into. It equals myTile when the actor is standing still or after the
	/// midpoint handoff in UpdatePulse.
	/// </summary>
	protected CompactTile nextTile;
	/// <summary>
	/// Turn duration and end time for FaceTowards, worked out once per new victim.
	/// </summary>
	private float timeToTurn;
	private float finishTurning;
	/// <summary>
	/// Start and end of the current step. The drawn position is Lerp(oldPosition, nextPosition,
	/// lerpPos) plus midOffset.
	/// </summary>
	private Vector3 oldPosition = Vector3.zero;
	private Vector3 nextPosition = Vector3.zero;
	private Vector3 midOffset = Vector3.zero;
	private Vector3 lastPosition = Vector3.zero;
	/// <summary>
	/// Step progress. UpdatePulse clamps it to 0..2, and a value of 1 or more completes the step.
	/// </summary>
	private float lerpPos;
	/// <summary>
	/// Set by FaceAndAttack so that ActorUpdate skips one UpdatePosition, which keeps the attack
	/// pose that DoAttackAnim has just placed.
	/// </summary>
	private bool noPosUpdate;
	protected TileMap worldMap;

	//Attack animation variables
	protected CompactTile lastAttackedAt;
	protected Actor lastAttacker;
	protected Vector3 lastAttackedFrom = Vector3.zero;
	/// <summary>
	/// Progress of the attack animation. Below 1 it makes UpdatePosition show the shooting frame
	/// instead of walking.
	/// </summary>
	private float lastAttackLerp = 1;
	/// <summary>
	/// Time.time from which the weapon may fire, covering both warm-up and cooldown.
	/// </summary>
	private float canFireNextTime;

	//Stealth system
	public float stealthinessFactor = 3;
	public float stealthSpeed = 1;
	protected bool stealthed;
	private Material currentMat;
	public Color stealthColorMax = Color.gray;
	public Color stealthColorMin = new Color(0, 0, 0, 0);
	[HideInInspector]
	public float normalSpeed = 1;
	private Color normalColor = Color.white;

	[ExecuteInEditMode]
	public Color currentStealthColor = Color.white;
	private float normalBlipRadius = 1;


	//====================================================================//
	//==============================Init==================================//
	//====================================================================//

	public static int RealMarineCount() {
		// Counts the entries in marines that are not StaticMarine.
		int count = 0;
		for(int i = 0; i < marines.Count; i++) {
			if( marines[i] is StaticMarine) {
				continue;
			}
			count++;
		}
		return count;
	}

	public static List<Marine> GetMarines() {
		return marines;
	}

	public static List<Critter> GetCreeps() {
		return creeps;
	}

	/// <summary>
	/// Actors with unMovingAnimator always report stunned. As a side effect, the stun effect object
	/// is destroyed on the first check after the stun runs out.
	/// </summary>
	public bool IsStunned() {
		if(unMovingAnimator) {
			return true;
		}
		bool stunned = stunnedUntil > Time.time;
		if(!stunned && stunObject != null) {
			Destroy(stunObject);
			stunObject = null;
		}
		return stunned;
	}

	public Vector3 GetVisualPosition() {
		return visualPosition;
	}

	public CompactTile GetTile() {
		return myTile;
	}

	public bool HasPath() {
		return myPath != null;
	}

	/// <summary>
	/// Ends the step early when the sprite is within about 0.03 units of its target and no swap is
	/// under way. Setting lerpPos to 1 makes the next UpdatePulse call StepComplete.
	/// </summary>
	public void EndStepSoon() {
		if(swapPartner == null) {
			Vector3 d = (myTransform.position - 
						(nextPosition + midOffset));
			if(d.sqrMagnitude < 0.001f) {
				visualPosition = lastPosition = 
					myTransform.position = nextPosition + midOffset; 
				lerpPos = 1;
			}
		}
	}

	protected void Awake() {
		// The order matters. baseViewRange is saved before SetWeapon, which resets viewRange to
		// it. worldMap is found before InitOnPosition, which needs it. StealthInit records speed
		// before anything stealths.
		base.Awake();
		recentBlocker = 0;
		baseViewRange = viewRange;
		currentHealth = health;

		//Find the world map
		worldMap = FindObjectOfType(typeof(TileMap)) as TileMap;

		//Get my weapon
		if(weaponPrefab != null) {
			SetWeapon(weaponPrefab, true);
		}

		StealthInit();
		InitOnPosition();
	}

	/// <summary>
	/// If the tile already holds an actor, this actor logs an error, destroys its own GameObject
	/// and reports failure.
	/// </summary>
	protected virtual bool TryToPlaceOnTile(CompactTile tile) {
		if(tile.occupiesMe != null) {
			Debug.LogError("Tried to start object " + 
							gameObject.name + 
							" on occupied tile. Destroying object instead");
			Destroy(gameObject);
			return false;
		}
		myTile.occupiesMe = this;
		return true;
	}

	/// <summary>
	/// Replaces any current weapon with a new instance at the weapon pivot. viewRange becomes the
	/// base range, widened to the weapon's attackRange. With a base of 5, a range-8 weapon gives 8;
	/// switching to a range-3 weapon gives 5 again. A null prefab leaves the actor unarmed at its
	/// base range.
	/// </summary>
	public void SetWeapon(Weapon pWeapon, bool keepLook) {
		if(weapon != null) {
			weapon.transform.parent = null;
			Destroy(weapon.gameObject);
		}

		viewRange = baseViewRange;

		if(pWeapon != null) {
			weapon = Instantiate(pWeapon, transform.position, 
								transform.rotation) as Weapon;
			weapon.transform.parent = myTransform;
			weapon.transform.position  = GetWeaponPivot();
			if(weapon.attackRange > viewRange) {
				viewRange = weapon.attackRange;
			}
		}else {
			weapon = null;
		}
	}

	public void SetWeapon(GameObject pPrefab, bool keepLook) {
		SetWeapon(pPrefab.GetComponent<Weapon>(), keepLook);
	}

	public static void SceneInit() {
		// The lists are static, so without this call they would keep actors from the previous
		// scene.
		creeps.Clear();
		marines.Clear();
		nextPathPriority = 1;
	}

	protected virtual void InitOnPosition() {
		// With no tile under the actor, the component disables itself and nothing is placed.
		myTile = nextTile = worldMap.GetTileFromPos(myTransform.position);
		if(myTile == null) {
			Debug.LogError("Could not find a tile for " + 
							gameObject.name + " to start on ");
			enabled = false;
			return;
		}
		walking = false;
		lerpPos = 0;
		targetTile = null;
		swapPartner = null;
		isReturnPath = false;
		midOffset = Vector3.zero;

		//Set my transform to the correct position
		myTransform.position = visualPosition = 
			lastPosition = oldPosition = nextPosition
							= worldMap.TileToPos(myTile);

		succesfullyPlaced = TryToPlaceOnTile(myTile);
	}

	public static void UpdateActorVisibility() {
		// Marines register their view areas first, then creeps.
		for(int i = 0; i < marines.Count; i++) {
			marines[i].UpdateVisibility();
		}
		for(int i = 0; i < creeps.Count; i++) {
			creeps[i].UpdateVisibility();
		}
	}

	public static void UpdateActors() {
		// Spreads the marine scans over ticks: marine i scans when (i + tick) is divisible by 5.
		// At tick 3 that is marines 2, 7, 12 and so on. Marines update before creeps, so creeps
		// act on this tick's sightings.
		marineUpdateTick++;
		for(int i = 0; i < marines.Count; i++) {
			if((i + marineUpdateTick) % spacedMarineUpdates == 0) {
				marines[i].ExpensiveMarineUpdate();
			}
			marines[i].ActorUpdate();
		}
		for(int i = 0; i < creeps.Count; i++) {
			creeps[i].ActorUpdate();
		}
	}

	private void ExpensiveMarineUpdate() {
		// Every creep a marine can see gets IsSpotted and is stamped with the current tick, which
		// SeenRecently reads later.
		visibleEnemies.Clear();
		for(int j = 0; j < creeps.Count; j++) {
			if(CanSee(creeps[j])) {
				Critter critter = creeps[j];
				critter.IsSpotted();
				visibleEnemies.Add(critter);
				critter.lastSeenTick = marineUpdateTick;
			}
		}
	}

	private bool SeenRecently() {
		// True for 7 ticks after a sighting (5 plus 2), so a critter stays shown between scans. At
		// tick 20 it needs a lastSeenTick above 13.
		if(lastSeenTick > marineUpdateTick - spacedMarineUpdates - 2) {
			return true;
		}
		return false;
	}

	public void ListMarines() {
		Debug.Log("Marine List");
		for(int i = 0; i < marines.Count; i++) {
			Debug.Log("Marine " + i + " : " + 
						marines[i].GetInstanceID() +
						" name : " + 
						marines[i].gameObject.name);
		}
	}

	protected void UpdateVisibility() {
		// Actors with their own visibility range reveal that radius. Others only show a 0.75
		// circle while a marine has seen them recently. A radar blip is added separately.
		if(visibilityRange > 0) {
			VisibilityHighlight.AddViewArea(GetVisualPosition(), 
											visibilityRange);
		}else if(SeenRecently()) {
			VisibilityHighlight.AddViewArea(GetVisualPosition(), 0.75f);
		}

		if(radarBlipRadius > 0) {
			VisibilityHighlight.AddRadarBlip(GetVisualPosition(), 
											radarBlipRadius);
		}
	}

	protected void ActorUpdate() {
		// Actors with unMovingAnimator only animate: no healing, thinking or movement. A stunned
		// actor still gets its frame time and healing but stops before thinking or moving.
		if(unMovingAnimator) {
			UpdateSimpleAnim();
			return;
		}
		SetupDeltaTime();
		EffectsOverTime();
		if(IsStunned()) {
			return;
		}
		if(stealthed) {
			UpdateStealthPulse();
		}
		FrameThink();
		DecayBlock();
		UpdatePulse();
		if(noPosUpdate) {
			noPosUpdate = false;
		}else {
			UpdatePosition();
		}
	}

	private void SetupDeltaTime() {
		// While slowed by a factor of 0.5, myDeltaTime halves and mySecondLength becomes 2, so
		// weapon cooldowns double; both values are copied into the weapon. myDeltaPower is the
		// ratio to a 0.033 s frame, about 2 at 60 frames per second. It keeps its last value when
		// myDeltaTime is 0.
		myDeltaTime = Time.smoothDeltaTime;
		mySecondLength = 1;
		if(Time.time < slowedUntil) {
			myDeltaTime *= slowFactor;
			mySecondLength /= slowFactor;
		}else if(slowObject != null) {
			slowObject.transform.parent = null;
			Destroy(slowObject);
			slowObject = null;
		}
		if(weapon != null) {
			weapon.myDeltaTime = myDeltaTime;
			weapon.mySecondLength = mySecondLength;
		}
		if(myDeltaTime > 0) {
			myDeltaPower = 0.033f / myDeltaTime;
		}
	}

	private void EffectsOverTime() {
		// Regeneration is scaled by the slowed frame time and capped at health.
		currentHealth += healRate * myDeltaTime;
		if(currentHealth > health) {
			currentHealth = health;
		}
	}

	protected virtual void FrameThink() {

	}

	private void DecayBlock() {
		recentBlocker -= blockDecay * myDeltaTime;
		if(recentBlocker < 0) {
			recentBlocker = 0;
		}
	}

	/// <summary>
	/// Step length is floored at 1, so a short or zero step advances as if it were one unit long,
	/// and the actor keeps pulsing while it stands still. With speed 2, a frame of 0.1 and a step
	/// of length 1, lerpPos gains 0.2 per tick and a step takes 5 ticks.
	/// </summary>
	private void UpdatePulse() {
		float s = (nextPosition - oldPosition).magnitude;
		if(s < 1) {
			s = 1;
		}
		lerpPos += (myDeltaTime * speed / s);
		lerpPos = Mathf.Clamp(lerpPos, 0, 2);

		//In the middle of the step
		if(lerpPos > 0.5f && nextTile != myTile) {
			//Blocked?
			if(nextTile.occupiesMe != null) {
				//Swapping maneuver?
				if(swapPartner == nextTile.occupiesMe) {	
					//I accepted the swap. Remember stuff
					swapPartner.myTile = myTile;
					swapPartner.myTile.occupiesMe = swapPartner;
					swapPartner.myTile.reservedBy = null;

					myTile = nextTile;
					nextTile.occupiesMe = this;
					nextTile.reservedBy = null;
				}else {
					//Tile is occupied and I just didn't make it in time
					if(nextTile.reservedBy == this) {
						nextTile.reservedBy = null;
					}
					nextTile = myTile;

					//Reverse my direction
					Vector3 temp = oldPosition;
					oldPosition = nextPosition;
					nextPosition = temp;
				}
			}else {	
				//Free! 
				myTile.occupiesMe = null;
				myTile = nextTile;
				myTile.occupiesMe = this;
			}
		}
		if(lerpPos >= 1) {
			lerpPos = 0;
			// The swap link lasts exactly one step, and StepComplete rejects a step that ends
			// while it is still set.
			swapPartner = null;
			StepComplete();
		}
	}

	private void UpdatePosition() {
		//A swap with my pal is a special case
		if(swapPartner != null) {
			float factor = 0.25f;
			Vector3 diff = nextPosition - oldPosition;
			Vector3 wobbleDir = new Vector3(diff.z, 0, -diff.x) * factor;
			midOffset = Vector3.Lerp(midOffset, wobbleDir, 0.1f);
		}else if(nextPosition != oldPosition) {
			// Outside a swap, and only while moving, midOffset shrinks towards zero by speed times
			// 0.2 per second. It is zeroed outright once the next decrement would overshoot.
			Vector3 mixOffset = -midOffset.normalized
								* speed * blockDecay * myDeltaTime;
			if(midOffset.sqrMagnitude < mixOffset.sqrMagnitude) {
				midOffset = Vector3.zero;
			}else {
				midOffset += mixOffset;
			}
		}

		myTransform.position = visualPosition = Vector3.Lerp(oldPosition, 
															nextPosition, 
															lerpPos) + midOffset; 
		

		Vector3 lastFacing = Vector3.Lerp(oldPosition, 
										nextPosition, 
										lerpPos) + midOffset;
		// lookDir is the movement since the last frame. Its length drives walkPhase, so with
		// walkAnimSpeed 1 the walk cycle repeats once per unit travelled.
		Vector3 lookDir = lastFacing - lastPosition;
		lastPosition = lastFacing;
		float mag = lookDir.magnitude;
		if(mag > 0.0001f) {
			lookDir /= mag;
		}

		//Animate me!
		walkPhase += mag * walkAnimSpeed;
		walkPhase = Mathf.Repeat(walkPhase, 1);
		// A running attack animation wins over walking. The walk frame is only set when the step
		// is longer than about 0.32 units, so a standing actor keeps its last frame.
		if(lastAttackLerp < 1) {
			lastAttackLerp = Mathf.Clamp01(lastAttackLerp 
											+ myDeltaTime 
											* speed 
											* attackAnimSpeed);
			SetShootPicture(1 - lastAttackLerp);
		}else if((nextPosition - oldPosition).sqrMagnitude > 0.1f) {
			SetWalkPicture(walkPhase);

		}
		LazyLook(lookDir);
	}

	private void UpdateSimpleAnim() {
		// Cycles by wall time instead of distance, at walkAnimSpeed cycles per second.
		walkPhase += Time.deltaTime * walkAnimSpeed;
		walkPhase = Mathf.Repeat(walkPhase, 1);
		SetWalkPicture(walkPhase);
	}

	private void LazyLook(Vector3 lookDir) {
		if(lookDir.sqrMagnitude < 0.001f) {
			return; //Don't interrupt current looking if we haven't moved
		}
		if(turnToNewTargetTime > 0) {	//Without this we'd immediately face the target
			Vector3 oldDir = myTransform.forward;
			float ang = Vector3.Angle(lookDir, myTransform.forward);
			// Turning is capped at 180 degrees per turnToNewTargetTime seconds. With 0.5 s and a
			// 0.02 s frame that is 7.2 degrees per frame, so a 90 degree turn takes 12.5 frames.
			float maxTurn = 180 * myDeltaTime / turnToNewTargetTime;
			if(ang > maxTurn) {
				lookDir = LerpDirection(oldDir, lookDir, maxTurn / ang);
			}
		}
		myTransform.LookAt(GetVisualPosition() + lookDir);
	}

	/// <summary>
	/// The range test uses drawn positions. A failure clears lastVictim, so FaceTowards restarts
	/// its turn timing when the target becomes valid again.
	/// </summary>
	protected bool CanAttack(Actor victim) {
		if(weapon == null) {
			return false;
		}
		float range = Vector3.Distance(victim.GetVisualPosition(), 
										GetVisualPosition());
		if(!weapon.InRange(range) 
			|| !CanSee(victim)) {
			lastVictim = null;
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Returns true while the actor is engaged (turning, warming up, cooling down or striking) and
	/// false when it cannot attack, so the caller can pick another target or move.
	/// </summary>
	protected bool FaceAndAttack(Actor victim) {
		if(!CanAttack(victim)) {
			if(warmUpStarted) {
				// Leaving a target mid warm-up pushes canFireNextTime into the past, so the next
				// warm-up can start at once.
				canFireNextTime = Time.time - 1;
			}
			warmUpStarted = false;
			return false;
		}
		if(ammo <= 0) {
			//The actor will consider another target next update
			lastVictim = null;
			return false;
		}

		// Set even while only turning, so the actor holds still instead of continuing its step.
		noPosUpdate = true;
		//If needed, turn towards the target but do not shoot
		if(!FaceTowards(victim)) {
			return true;
		}

		float attackLerp = 0;
		//Begin windup
		if(weapon.warmUp > 0 && !warmUpStarted && canFireNextTime < Time.time) {
			// Warm-up delays the first shot by warmUp scaled by mySecondLength. A 1 s warm-up
			// while slowed by 0.5 fires 2 s later.
			warmUpStarted = true;
			canFireNextTime = Time.time + weapon.warmUp * mySecondLength;
		}
		if(warmUpStarted) {
			weapon.WarmUp();
		}
		
		//Normal ranged weapon
		if(weapon.coolDown > 0 || weapon.warmUp > 0) {
			if(canFireNextTime < Time.time) {
				attackLerp = 0;
				weapon.lastAttackTime = Time.time;
				weapon.PullTrigger(victim, this);
				if(this is Marine) {
					Critter.GetReactionsToEvent(null, visualPosition, myTile,
									Critter.Mode.Track, weapon.noiseRange);
				}
				canFireNextTime = weapon.lastAttackTime + weapon.coolDown 
									* mySecondLength;
				warmUpStarted = false;
			}else {
				attackLerp = lastAttackLerp = 
				Mathf.Clamp01(Mathf.InverseLerp(weapon.lastAttackTime,
										weapon.lastAttackTime + 1 / 
										(float)attackAnimSpeed,
										Time.time));
			}
		}else { //Melee attack
			// Melee has no timer and follows lerpPos, which keeps pulsing even while standing.
			attackLerp = Mathf.Repeat(lerpPos * attackAnimSpeed, 1);
			if(gameObject.name.Contains("printer")) {
				Debug.Log(gameObject.name + " attack lerpPos " 
						  + lerpPos + " attackLerp " + attackLerp);
			}
			//Start melee attack
			if(attackLerp < lastAttackLerp) {
				weapon.PullTrigger(victim, this);
				if(this is Marine) {
					Critter.GetReactionsToEvent(null, visualPosition, myTile,
									Critter.Mode.Track, weapon.noiseRange);
				}
			}
			lastAttackLerp = attackLerp;
		}
		DoAttackAnim(victim, attackLerp);
		// ContinuousFire runs on every engaged tick after the actor is facing the target, not only
		// on trigger pulls.
		weapon.ContinuousFire(victim, this);
		return true;
	}

	private void DoAttackAnim(Actor victim, float attackLerp) {
		if(weapon.isRanged) {
			ShootMove(victim, attackLerp);
		}else {
			MeleeMove(victim, attackLerp);
		}
	}

	private void MeleeMove(Actor victim, float attackLerp) {
		// After inversion, values in 0.25..0.5 (attackLerp above 0.5 up to 0.75) place the sprite
		// halfway towards the victim, times lungeAnimFactor. The rest of the cycle keeps it at
		// oldPosition.
		attackLerp = 1 - attackLerp;
		SetShootPicture(attackLerp);
		float ff = 0;
		if(attackLerp < 0.5f) {
			ff = 0.5f;
			if(attackLerp < 0.25f) {
				ff = 0;
			}
		}
		ff *= lungeAnimFactor;
		Vector3 movePoint = victim.GetVisualPosition();
		myTransform.position = visualPosition = Vector3.Lerp(oldPosition, 
															movePoint, 
															ff) + midOffset;
	}

	private void ShootMove(Actor victim, float attackLerp) {
		SetShootPicture(1 - attackLerp);
		Vector3 bumpDir = victim.GetVisualPosition();
		Vector3 basePos;
		Vector3 bumpOffset = (oldPosition - bumpDir).normalized 
							* 0f;
		basePos = bumpOffset + oldPosition;
		myTransform.position = visualPosition = Vector3.Lerp(basePos,
					 oldPosition, attackLerp) + midOffset;
	}

	private bool FaceTowards(Actor victim) {
		// When a new victim appears, turn time is proportional to the angle. With
		// turnToNewTargetTime 1, a 90 degree turn takes 0.5 s. angVel is the fraction of that time
		// elapsed, and the +0.001 avoids dividing by zero for a zero angle. It snaps to exactly 1
		// near the end, so the return test can compare for equality. With instant turning it is
		// always 1.
		float angVel = 1;
		Vector3 victimPos = victim.GetVisualPosition();

		Vector3 diff = GetFaceDirection(victimPos);
		
		//Non-instant turning
		if(turnToNewTargetTime > 0) {
			if(victim != lastVictim) {
				float ang = Vector3.Angle(diff, myTransform.forward);
				startTurnDirection = myTransform.forward;
				timeToTurn = turnToNewTargetTime * ang / 180;
				finishTurning = Time.time + timeToTurn;

				lastVictim = victim;
			}
			angVel = 1 - (finishTurning - Time.time) / (timeToTurn + 0.001f);
			angVel = Mathf.Clamp01(angVel);
			if(angVel > 0.9999f) {
				angVel = 1;
			}
			diff = LerpDirection(startTurnDirection, diff, angVel);
		}
		myTransform.LookAt(myTransform.position + diff);
		return angVel == 1; //If target is in sight
	}

	/// <summary>
	/// Rotates dir1 in the ground plane by a fraction of the angle to dir2, and drops Y. The dot
	/// with dir1's perpendicular picks the sign. With dir1 (1,0,0), dir2 (0,0,1) and lerp 0.5, the
	/// angle is -90, the rotation is -45 degrees and the result is (0.707,0,0.707).
	/// </summary>
	private Vector3 LerpDirection(Vector3 dir1, Vector3 dir2, float lerp) {
		float ang = Vector3.Angle(dir1, dir2);
		if(Vector3.Dot(new Vector3(-dir1.z, 0, dir1.x), dir2) > 0) {
			ang = -ang;
		}
		if(ang > 180) {
			ang -= 360;
		}
		if(ang < -180) {
			ang += 360;
		}

		float radAng = ang * Mathf.Clamp01(lerp) * Mathf.Deg2Rad;
		float cosAng = Mathf.Cos(radAng);
		float sinAng = Mathf.Sin(radAng);

		Vector3 rDir = new Vector3(cosAng * dir1.x + sinAng * dir1.z, 
										0,
										-sinAng * dir1.x + cosAng * dir1.z);
		return rDir;
	}

	private void StepComplete() {
		if(swapPartner != null) {
			Debug.LogError("StepComplete too early ");
			return;
		}
		// The next step starts where this one ended. If walking is off, nextPosition stays put and
		// the following steps have zero length.
		oldPosition = nextPosition;
		StepThink();
		if(walking) {
			StepToNextTile();
		}
		
	}

	protected virtual void StepThink() {

	}

	protected void StepToNextTile() {
		// Two attempts: a blocked first attempt calls ResolveCollision to re-plan, and the second
		// tries the new path. If both are blocked, nextTile is left unchanged and the actor waits
		// a step.
		for(int retries = 0; retries < 2; retries++) {
			if(myPath != null) {
				if(myPath[pathIndex] == myTile) {
					pathIndex++;
				}
				//Up to three tiles can be skipped if we are very close to the
				//tiles. This is meant to fix attacks that fail due to low
				//precision when a marine needs to walk a couple of meters after
				//an attack
				if(pathIndex == 0) {
					// When several of path tiles 1 to 3 are within 2 units, the loop keeps the
					// last one and jumps furthest ahead.
					for(int i = 1; i < 4 && i < myPath.Length; i++) {
						if(Vector3.Distance(oldPosition,
							worldMap.TileToPos(myPath[i])) < 2) {
							if(myPath[i-1].leader == this) {
								myPath[i-1].leader = null;
							}
							pathIndex = i;
						}	
					}
				}
			}
			
			
			// A finished or missing path is cleared and PathCompleteThink may supply a new one,
			// which the next block uses straight away.
			if(myPath == null || pathIndex >= myPath.Length) {
				SetPath(null, null);
				isReturnPath = false;
				PathCompleteThink();
			}
			
			if(myPath != null && pathIndex < myPath.Length) {
				// Skips path entries equal to the current tile. If only those remain, the path is
				// dropped and the actor stops this step.
				while(myPath[pathIndex] == myTile) {
					pathIndex++;
					if(pathIndex >= myPath.Length) {
						SetPath(null, null);
						return;
					}
				}

				//Go to next tile
				CompactTile tile = myPath[pathIndex];

				//Check if pathfinding was wrong or that a diagonal step was taken
				if(tile.type == TileType.SolidWall 	
					|| tile.occupiesMe != null
					
					//A tile is blocked if it is reserved by another marine
					//unless this is the return path of the stationary marine
					//Ofcourse, a creep does not have this loophole
					|| (tile.reservedBy != null 
						&& tile.reservedBy is Marine
						&& this is Marine
						&& tile.reservedBy != this
						&& !isReturnPath)


					//I should not walk through a friend
					|| (leader != null && tile.leader == leader)
					
					) {	//Check this after marine tiles have been blocked
					Actor blocker = tile.occupiesMe;
					// Swapping needs the same team, no return path on either side of the test, a
					// blocker with no partner that is standing still at its tile centre, and
					// either a smaller pathPriority on the blocker or a blocker whose next wanted
					// tile is this actor's tile.
					if(blocker != null && !isReturnPath && team == blocker.team) {
						//Only want to swap if it's my turn, not staying still,
						//or reset my target tile.
						if(blocker.swapPartner == null) {
							if((blocker.nextPosition + blocker.midOffset 
								- blocker.visualPosition).sqrMagnitude < 0.001f 
								&& blocker.nextTile == blocker.myTile) {
								//Someone with a lower number is more left/down
								//on the screen and have higher priority
								if(blocker.pathPriority < pathPriority
									|| blocker.GetWantedTile() == myTile) {

									swapPartner = blocker;
									blocker.swapPartner = this;
									// Copying lerpPos lets both partners reach the midpoint on the
									// same tick. Each then starts from its own tile centre and
									// heads for the other's.
									swapPartner.lerpPos = lerpPos;

									//Reset the current reservation if you have
									//one that the other guy took
									if(blocker.nextTile != null 
										&& blocker.nextTile.reservedBy 
										== blocker) {
										blocker.nextTile.reservedBy = null;
									}
									blocker.nextTile = myTile;
									blocker.nextPosition =
									worldMap.TileToPos(myTile);
	
									//Make my current targettile unavailable
									//and mine!
									if(nextTile != null 
										&& nextTile.reservedBy == this) {
										nextTile.reservedBy = null;
									}
									nextTile = tile;
									
									if(nextTile == myTile) {
										Debug.LogError("nextTile == mytile");
									}
									
									nextPosition = worldMap.TileToPos(nextTile);
									
									blocker.oldPosition = nextPosition;
									oldPosition = blocker.nextPosition;
									CompactTile dest = blocker.myTile;
									if(blocker.myPath != null 
										&& !blocker.isReturnPath) {
										//Don't interrupt an already on-going
										//return for sure
									}else {
										// A blocker with no path, or one already returning, is
										// routed back to the tile it is leaving, flagged as a
										// return path. A blocker following its own path keeps that
										// path.
										blocker.isReturnPath = true;
										blocker.SetTarget(dest, false, null);
									}
	
									// No reservation is made here; UpdatePulse hands the tiles
									// over at the midpoint.
									return;
								}
							}
						}
					}
	
					if(tile.occupiesMe != null 
						&& tile.occupiesMe is Critter) {
						//I am pushing you and you and you and my wife are
						//pushing me too.
						tile.occupiesMe.recentBlocker++;
					}
					// The default re-plans from the current tile to targetTile, avoiding creeps
					// and keeping the same leader.
					ResolveCollision(tile); //Update pathfinding target and call this function again
				}else {
					// The old reservation is released before the new tile is reserved, so an actor
					// holds at most one reservation. A clear step halves recentBlocker.
					if(nextTile != null && nextTile.reservedBy == this) {
						nextTile.reservedBy = null;
					}

//check passed
					nextTile = tile;
					nextTile.reservedBy = this;
					nextPosition = worldMap.TileToPos(nextTile);
					recentBlocker *= 0.5f;
					break;
				}
			}

		}
	}

	/// <summary>
	/// Walks the path from pathIndex past nextTile and myTile, and returns the first other tile.
	/// With myTile A, nextTile A and path [A,B,C] it returns B. If the path runs out, it returns
	/// the last tile examined, or nextTile when there is no path.
	/// </summary>
	public CompactTile GetWantedTile() {
		CompactTile wanted = nextTile;
		int testStep = pathIndex;
		while(wanted == nextTile || wanted == myTile) {
			//I want to swap at nextTile but the path has not
			//yet been updated
			if(myPath == null || testStep >= myPath.Length) {
				break;
			}
			wanted = myPath[testStep];
			testStep++;
		}
		return wanted;
	}

	protected virtual void PathCompleteThink() {
		// Default wandering: subclasses may override it; the base picks a random tile without
		// avoiding creeps.
		PickRandomTarget(false);
	}

	protected virtual void ResolveCollision(CompactTile blockedTile) {
		SetPath(worldMap.FindShortestPath(myTile, targetTile, true), leader);
		pathIndex = 0;
	}

	protected void PickRandomTarget(bool avoidCreeps) {
		// The integer Random.Range excludes its maximum, so the coordinates stay within 0..width-1
		// and 0..height-1.
		int x = Random.Range(0, worldMap.width);
		int y = Random.Range(0, worldMap.height);

		SetTarget(x, y, avoidCreeps, null);
	}

	public void SetTarget(int targetX, int targetY, 
						  bool avoidCreeps, Actor newLeader) {
		SetTarget(worldMap.GetTile(targetX, targetY), avoidCreeps, newLeader);
	}

	//For players outside this file
	public void SetTargetWithPriority(CompactTile tile, int priority, 
										bool avoidCreeps, Actor newLeader) {
		// Clearing isReturnPath makes a freshly ordered marine obey marine reservations again and
		// allows it to start swaps.
		SetPathPriority(priority);
		isReturnPath = false;
		SetTarget(tile, avoidCreeps, newLeader);
	}

	public void SetTarget(CompactTile targetTile, 
						  bool avoidCreeps, Actor newLeader) {
		// The parameter shadows the field. Clearing lastVictim makes the next FaceTowards time a
		// fresh turn.
		this.targetTile = targetTile;
		SetPath(worldMap.FindShortestPath(myTile, 
										targetTile, avoidCreeps), newLeader);
		walking = true;
		pathIndex = 0; //Cause it's what FindShortestPath returns, duh
		lastVictim = null;
	}

	public void SetTarget(CompactTile[] path, Actor newLeader) {
		SetPath(path, newLeader);
		// The path must hold at least one tile, since its last entry becomes targetTile.
		targetTile = myPath[myPath.Length - 1];
		walking = true;
		pathIndex = 0; //Cause it's what FindShortestPath returns, duh
		lastVictim = null;
	}

	public static int GetPathPriority() {
		// Post-increment: the first call after SceneInit returns 1, the next returns 2.
		return nextPathPriority++;
	}

	protected void SetPathPriority(int pri) {
		pathPriority = pri;
	}

	public void StopWalking() {
		walking = false;
	}

	public void StartWalking() {
		walking = true;
	}

	protected Marine GetNearestMarine() {
		return GetNearestActor<Marine>(marines);
	}

	public static Marine GetNearestMarine(Vector3 position, 
											bool ignoreStealth){
		return GetNearestActor<Marine>(marines, position, ignoreStealth);
	}

	protected Critter GetNearestCreep() {
		return GetNearestActor<Critter>(creeps);
	}

	public Marine GetNearestVisibleMarine(float range) {
		return GetNearestVisibleActor<Marine>(range, marines);
	}

	public Critter GetNearestVisibleCreep(float range){
		return GetNearestVisibleActor<Critter>(range, creeps);
	}

	public Critter GetMostImportantVisibleCreep(float range) {
		// Keeps creeps within range after stealth scaling, and skips stunned ones when the weapon
		// stuns. The highest sniperPriority wins, and ties go to the nearer creep. Line of sight
		// is tested only for creeps that would beat the current best. Creeps with priority 2 at
		// squared distance 4, priority 2 at 1 and priority 1 yield the second, if it is in sight.
		// The result is null when nothing qualifies.
		Vector3 ownPos = GetVisualPosition();
		float nLOSOffset = 0.1f;	//Check from marine neck
		Vector3 visibleFrom = GetVisualPosition();
		float minDist = Mathf.Infinity;
		float highestSniperPriority = Mathf.NegativeInfinity;
		float rangeSQR = range * range;
		Critter bestCandidate = null;
		bool ignoreStunned = weapon != null 
							 && weapon.damageType == DamageType.Stun;
		for(int i = 0; i < creeps.Count; i++) {
			Critter c = creeps[i];
			Vector3 cPos = c.visualPosition;
			Vector3 diff = cPos - visibleFrom;
			float cmag = diff.sqrMagnitude * c.stealthiness * c.stealthiness;
			if(cmag > rangeSQR) {
				continue;
			}
			if(ignoreStunned && c.IsStunned()) {
				continue;
			}
			float creepPrio = c.sniperPriority;
			if(creepPrio > highestSniperPriority 
				|| (creepPrio == highestSniperPriority
					&& cmag < minDist)) {

				if(worldMap.LOS(ownPos, c.GetVisualPosition(), nLOSOffset)) {
					bestCandidate = c;
					minDist = cmag;
					highestSniperPriority = creepPrio;
				}
			}
		}
		return bestCandidate;
	}

	public bool CanSee(Actor a) {
		Vector3 aPos = GetVisualPosition();
		Vector3 cPos = a.GetVisualPosition();
		Vector3 diff = cPos - aPos;
		// Sight range is the larger of visibilityRange and the weapon's attackRange, compared
		// against stealth-scaled distance. With range 6 and stealthiness 3, a target 2.5 away
		// counts as 7.5 away and is unseen. The distance test rejects first, before the LOS call.
		// Marines look from 0.1 higher.
		float cmag = diff.sqrMagnitude * a.stealthiness * a.stealthiness;
		float maxSeeRange = visibilityRange;
		if(weapon != null && weapon.attackRange > maxSeeRange) {
			maxSeeRange = weapon.attackRange;
		}
		if(cmag > maxSeeRange * maxSeeRange) {
			return false;
		}
		float offset = 0;
		if(this is Marine) {
			offset = 0.1f;	//Marine neck
		}
		return worldMap.LOS(aPos, cPos, offset);
	}


	/// <summary>
	/// Every candidate in range and in line of sight gets IsSpotted, even if it is not chosen.
	/// </summary>
	private T GetNearestVisibleActor<T>(float range, List<T> actors)
 		where T : Actor {
		Vector3 ownPos = GetVisualPosition();
		float nLOSOffset;
		if(this is Marine) {
			nLOSOffset = 0.1f;//Check from marine neck
		}else {
			nLOSOffset = 0;
		}
		Vector3 visibleFrom = GetVisualPosition();
		float minDist = Mathf.Infinity;
		float rangeSQR = range * range;
		T bestCandidate = null;
		bool ignoreStunned = weapon != null &&
							 weapon.damageType == DamageType.Stun;
		for(int i = 0; i < actors.Count; i++) {
			T c = actors[i];
			
			Vector3 cPos = c.visualPosition;
			Vector3 diff = cPos - visibleFrom;
			float cmag = diff.sqrMagnitude * c.stealthiness * c.stealthiness;			
			if(cmag > rangeSQR) {
				continue;
			}
			if(worldMap.LOS(ownPos, c.GetVisualPosition(), nLOSOffset)) {
				c.IsSpotted();	//SURPRISE!
				if(cmag < minDist) { 
					if(ignoreStunned && c.IsStunned()) {
						continue;
					}
					bestCandidate = c;
					minDist = cmag;
				}
			}
		}
		return bestCandidate;
	}

	/// <summary>
	/// The latest call replaces both the factor and the end time, even if it is weaker or shorter
	/// than a running slow.
	/// </summary>
	public void Slow(float slowFactor, float duration, GameObject victimEffect) {
		if(victimEffect != null) {
			GameObject go = Instantiate(victimEffect, 
					 transform.position, 
					 transform.rotation) as GameObject;
			SetSlowObject(go);
		}

		this.slowFactor = slowFactor;
		slowedUntil = Time.time + duration;
	}

	/// <summary>
	/// Horizontal distance with linear falloff, and walls are ignored. Range 4 and damage 10 at a
	/// distance of 1 gives 7.5.
	/// </summary>
	public void RangedDamage(Vector3 position, float range, 
							 float damageAtCenter, Vector3 attackFrom) {
		Vector3 diff = position - GetVisualPosition();
		diff.y = 0;
		float mag = diff.magnitude;
		if(mag > range) {
			return;
		}
		float dist = Mathf.Clamp01(mag / range);
		float damage = damageAtCenter * (1 - dist);

		ApplyDamage(damage, DamageType.Normal, attackFrom);
	}

	/// <summary>
	/// Needs line of sight from the blast point. Damage goes from damageAtCenter to damageAtEdge.
	/// Centre 10, edge 2, range 4 at a distance of 2 gives 6.
	/// </summary>
	public void RangedBlockedDamage(Vector3 position, float range, 
		float damageAtCenter, float damageAtEdge, Vector3 attackFrom) {
		Vector3 diff = position - GetVisualPosition();
		diff.y = 0;
		float mag = diff.magnitude;
		if(mag > range) {
			return;
		}
		if(!worldMap.LOS(GetVisualPosition(), position, 0)) {
			return;
		}
		float dist = Mathf.Clamp01(mag / range);
		float damage = Mathf.Lerp(damageAtCenter, damageAtEdge, dist);

		ApplyDamage(damage, DamageType.Normal, attackFrom);
	}

	public static List<Actor> GetAllActorsInRange(Vector3 origo, float range) {
		reusedActorList.Clear();
		// Marines are added before creeps.
		GetActorsInRange(marines, ref reusedActorList, origo, range);
		GetActorsInRange(creeps, ref reusedActorList, origo, range);
		return reusedActorList;
	}

	public static bool AnyMarinesInRange(Vector3 origo, float range) {
		reusedActorList.Clear();
		GetActorsInRange(marines, ref reusedActorList, origo, range);
		return reusedActorList.Count > 0;
	}

	public static List<Actor> GetMarinesInRange(Vector3 origo, float range) {
		reusedActorList.Clear();
		GetActorsInRange(marines, ref reusedActorList, origo, range);
		return reusedActorList;
	}

	public static List<Actor> GetCreepsInRange(Vector3 origo, float range) {
		reusedActorList.Clear();
		GetActorsInRange(creeps, ref reusedActorList, origo, range);
		return reusedActorList;
	}

	/// <summary>
	/// Horizontal distance only, and actors exactly at range are excluded.
	/// </summary>
	private static void GetActorsInRange<T>(List<T> candidates, 
						 ref List<Actor> inside, Vector3 origo, float range)
		where T : Actor {
		float rangeSQR = range * range;
		for(int i = 0; i < candidates.Count; i++) {
			T cand = candidates[i];
			Vector3 diff = cand.GetVisualPosition() - origo;
			diff.y = 0;
			if(diff.sqrMagnitude < rangeSQR) {
				inside.Add(cand);
			}
		}
	}

	public static List<Actor> GetAllActorsWithinCone(Vector3 origo, 
													Vector3 leftDirection, 
													Vector3 rightDirection, 
													float minRange, 
													float maxRange) {
		reusedActorList.Clear();
		GetActorsInCone(marines, ref reusedActorList, origo, 
						leftDirection, rightDirection, minRange, maxRange);
		GetActorsInCone(creeps, ref reusedActorList, origo, 
						leftDirection, rightDirection, minRange, maxRange);
		return reusedActorList;
	}

	private static void GetActorsInCone<T>(List<T> candidates,
		 ref List<Actor> inside, Vector3 origo, Vector3 leftDirection, 
		 Vector3 rightDirection, float minRange, float maxRange)
		where T : Actor {
		// Seen from above with +x right and +z up, kept points lie clockwise from leftDirection
		// and counterclockwise from rightDirection, at a horizontal distance from minRange to
		// maxRange inclusive. Left (-1,0,1) and right (1,0,1) give a 90 degree wedge around +z.
		Vector3 rightNormal = new Vector3(-leftDirection.z, 
											0, leftDirection.x);
		Vector3 leftNormal = new Vector3(-rightDirection.z, 
											0, rightDirection.x);
		for(int i = 0; i < candidates.Count; i++) {
			T cand = candidates[i];
			Vector3 candPos = cand.GetVisualPosition() - origo;
			candPos.y = 0;
			if(Vector3.Dot(rightNormal, candPos) > 0) {
				continue;
			}
			if(Vector3.Dot(leftNormal, candPos) < 0) {
				continue;
			}
			float hyp = candPos.magnitude;
			if(hyp < minRange || hyp > maxRange) {
				continue;
			}
			inside.Add(cand);
		}
	}

	private T GetNearestActor<T>(List<T> actors) where T : Actor {
		Vector3 position = GetVisualPosition();
		return GetNearestActor(actors, position, false);
	}
	
	/// <summary>
	/// Horizontal distance, stealth-scaled unless ignoreStealth is set, with no range or sight
	/// limit. It returns null only for an empty list.
	/// </summary>
	private static T GetNearestActor<T>(List<T> actors, 
		 Vector3 position, bool ignoreStealth) where T : Actor {
		float minDist = Mathf.Infinity;
		T bestCandidate = null;
		for(int i = 0; i < actors.Count; i++) {
			T c = actors[i];
			
			Vector3 cPos = c.visualPosition;
			Vector3 diff = cPos - position;
			diff.y = 0;
			float cmag = diff.sqrMagnitude;
			if(!ignoreStealth) {
				cmag *= c.stealthiness * c.stealthiness;
			}
			if(cmag < minDist) {
				bestCandidate = c;
				minDist = cmag;
			}
		}
		return bestCandidate;
	}

	public void ApplyDamage(float damage, DamageType damageType, 
							Actor attacker) {
		// lastAttacker is stored even when null. A null attacker only logs an error, and no damage
		// is applied.
		lastAttacker = attacker;
		if(attacker == null) {
			Debug.LogError("No attacker specified");
		}else {
			ApplyDamage(damage, damageType, attacker.GetVisualPosition());
		}
	}

	public void ApplyDamage(float damage, 
							DamageType damageType, Vector3 attackFrom) {
		
		lastAttackedAt = myTile; //Send my own tile to Critter.IsBeingAttacked()
		lastAttackedFrom = attackFrom; //Send the location of attacker to Critter.IsBeingAttacked()

		float multiplier = 1;
		switch(damageType) {
			case DamageType.Normal:
				multiplier = damageFromNormal;
				break;
			case DamageType.Squash:
				multiplier = damageFromNormal;
				break;
			case DamageType.Fire:
				multiplier = damageFromFire;
				break;
			case DamageType.Stun:
				// For stun, the damage value is seconds of stun and health is untouched. Stunned
				// until 12 and hit at t=10 for 1 second, the stun still ends at 12.
				float newStun = Time.time + damage;
				if(newStun > stunnedUntil) {
					stunnedUntil = newStun;
				}
				return;
			case DamageType.SpentAmmo:
				multiplier = damageFromNormal;
				break;
			default:
				Debug.LogError("Unknonwn and unhandled damage type " + 
								damageType);
				multiplier = 1;
				break;
		}
		
		
		float oldHealth = currentHealth;
		currentHealth -= damage * multiplier;
		// ReactToDamage sees the death before Death runs.
		if(currentHealth <= 0) {
			ReactToDamage(true, oldHealth, currentHealth);
			Death(damageType);
		}else {
			ReactToDamage(false, oldHealth, currentHealth);
		}
	}

	protected virtual void ReactToDamage(bool death, 
										 float oldHealth, float newHealth) {
		
	}

	public void Heal(float healing) {
		currentHealth += healing;
		if(currentHealth > health) {
			currentHealth = health;
		}
	}

	public virtual void Death(DamageType damageType) {
		if(corpsePrefab != null) {
			Corpse c = Instantiate(corpsePrefab, GetVisualPosition(), 
						Quaternion.identity) as Corpse;	
			c.Init(this, damageType);
		}

		SoundManager.Play(deathSound, myTransform.position);

		// Other actors drop their references before the deferred Destroy removes the object.
		RemoveThisFromMemory();
		Destroy(gameObject);
	}

	public void RemoveThisFromMemory() {
		// Both tiles the actor touches go through RemoveActor, and a partner mid-swap is unlinked.
		if(myTile != null) {
			myTile.RemoveActor(this);
			myTile = null;
		}

		if(nextTile != null) {
			nextTile.RemoveActor(this);
			nextTile = null;
		}

		if(swapPartner != null && swapPartner.swapPartner == this) {
			swapPartner.swapPartner = null;
		}

		RemoveActorFromMemory(marines, this);
		RemoveActorFromMemory(creeps, this);

		if(stunObject != null) {
			Destroy(stunObject);
			stunObject = null;
		}

		if(slowObject != null) {
			slowObject.transform.parent = null;
			Destroy(slowObject);
			slowObject = null;
		}
	}

	/// <summary>
	/// Every actor in the list, the dead one included, drops its references. Removal happens after
	/// the loop so indices stay valid, and only the last matching index is removed.
	/// </summary>
	private void RemoveActorFromMemory<T>(List<T> mourners, Actor deadGuy) 
		 where T : Actor {
		int deadIndex = -1;
		for(int i = 0; i < mourners.Count; i++) {
			if(mourners[i] == deadGuy) {
				deadIndex = i;
			}
			mourners[i].GetRidOfAllPointersToActor(deadGuy);
		}

		if(deadIndex > -1) {
			mourners.RemoveAt(deadIndex);
		}
	}

	/// <summary>
	/// Only the first matching entry in visibleEnemies is removed.
	/// </summary>
	protected virtual void GetRidOfAllPointersToActor(Actor deadGuy) {
		if(deadGuy == lastAttacker) {
			lastAttacker = null;
		}
		if(deadGuy == leader) {
			leader = null;
		}
		int i = 0;
		for(; i < visibleEnemies.Count; i++) {
			if(visibleEnemies[i] == deadGuy) {
				break;
			}
		}
		if(i < visibleEnemies.Count) {
			visibleEnemies.RemoveAt(i);
		}
	}

	void OnDrawGizmosSelected() {
		//No way there was a call before Awake which means worldMap is still null
		if(worldMap == null) {
			return;
		}
		if(myPath != null) {
			for(int i = 0; i < myPath.Length - 1; i++) {
				Vector3 a = worldMap.TileToPos(myPath[i]);
				Vector3 b = worldMap.TileToPos(myPath[i+1]);
				// The segment that ends at the next tile to enter is drawn white.
				if(pathIndex == i + 1) {
					Gizmos.color = Color.white;
				}else {
					Gizmos.color = Color.gray;
				}
				Gizmos.DrawLine(a, b);
			}
		}
	}

	public virtual void IsSpotted() {
	}

	/// <summary>
	/// Not parented, unlike the slow effect. Particle sizes are scaled to the sprite, and IsStunned
	/// destroys the object once the stun ends.
	/// </summary>
	public void SetStunObject(GameObject go) {
		if(stunObject != null) {
			Destroy(stunObject);
		}
		stunObject = go;
		ParticleEmitter pe = go.particleEmitter;
		pe.minSize *= spriteSetup.scale;
		pe.maxSize *= spriteSetup.scale;
	}

	/// <summary>
	/// Parented so the effect follows the actor. It is unparented before being destroyed, as in
	/// SetupDeltaTime.
	/// </summary>
	public void SetSlowObject(GameObject go) {
		if(slowObject != null) {
			slowObject.transform.parent = null;
			Destroy(slowObject);
		}
		slowObject = go;
		slowObject.transform.parent = transform;
		ParticleEmitter pe = go.particleEmitter;
		pe.minSize *= spriteSetup.scale;
		pe.maxSize *= spriteSetup.scale;
	}

	//==============================STEALTH CODE==============================//

	public bool IsStealthed() {
		return stealthed;
	}

	private void StealthInit() {
		// Saves the values that DeStealth restores.
		normalSpeed = speed;
		normalBlipRadius = radarBlipRadius;
	}

	/// <summary>
	/// Repeated calls do nothing. With stealthinessFactor 3, others detect the actor at a third of
	/// their usual range. Dropping the weapon also resets viewRange to its base. The radar blip is
	/// hidden.
	/// </summary>
	protected void Stealth() {
		if(stealthed) {
			return;
		}

		stealthed = true;
		stealthiness = stealthinessFactor;
		speed = stealthSpeed;

		//Can not really use the perks of being a marine
		SetWeapon((Weapon)null, true);

		currentMat = renderer.material;
		normalColor = currentMat.color;
		currentStealthColor = normalColor;
		radarBlipRadius = 0;
	}

	protected void DeStealth() {
		if(!stealthed) {
			return;
		}

		stealthed = false;
		stealthiness = 1;
		speed = normalSpeed;

		//Self defense and so on
		SetWeapon(weaponPrefab, true);
		currentMat.color = currentStealthColor = normalColor;
		radarBlipRadius = normalBlipRadius;
	}

	private void UpdateStealthPulse() {
		// Runs only while stealthed and not stunned. The colour swings between the two stealth
		// colours with a period of about 1.57 s.
		currentMat.color = currentStealthColor = 
		Color.Lerp(stealthColorMax, 
					stealthColorMin, 
					Mathf.Sin(Time.time * 4) * 0.5f + 0.5f);
	}
}
