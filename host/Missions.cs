// The mission scenes, as a Unity mission scene and its prefabs would hold them: a map built from
// a few lines of text with the game's own map code, the camera with its scripts, the squad's start
// points, creep spawns and objectives, and the prefabs they use. Art is blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// '#' wall, '.' floor; H T N X marine start points (Healer, Tank, Sniper, Mech); S spawn point, n a spawn
	/// point "north" that starts off, W the trigger that switches it on; R and r a chain of rally points;
	/// C and c map cameras (c first); K kill all, Q kill all named Shooter, V survive, F survive or fail,
	/// A take and hold, O timed, t the Tank at half health, Z visit, Y healthy marines; D and E doors "a-1" and "b-boss", k a key
	/// for "a-*, *-boss", j a key that fits no door; P an info popup; U a sniper rifle, B a bomb, h a
	/// health pack to pick up; G survival spawn points (the first one times the waves), w the wave timer,
	/// p power-up spawn points.
	/// </summary>
	public static readonly Dictionary<string, string[]> Maps = new Dictionary<string, string[]> {
		{ "Mission1", new[] {
			"############",
			"#C........K#",
			"#H.....#...#",
			"#T.....#..S#",
			"#N.....#...#",
			"#X.....#...#",
			"############" } },
		{ "Mission2", new[] {
			"##############",
			"#C....#.....V#",
			"#H....#...A..#",
			"#T..P.D...O..#",
			"#N..k.E...Z..#",
			"#X...j#.....A#",
			"##############" } },
		{ "Mission3", new[] {
			"###############",
			"#C............#",
			"#H..U.....W...#",
			"#T..B...#.....#",
			"#N..h...#.r..n#",
			"#X......#.R..S#",
			"#Q...........Z#",
			"###############" } },
		{ "Mission4", new[] {
			"############",
			"#c.........#",
			"#H.....#...#",
			"#t.....#..S#",
			"#N.....#...#",
			"#X.....#..R#",
			"#C..Y..F..K#",
			"############" } },
		{ "Mission5", new[] {
			"############",
			"#C.........#",
			"#H.....#..S#",
			"#T.....#...#",
			"#N.........#",
			"#X.....#.KR#",
			"############" } },
		{ "Survival1", new[] {
			"##############",
			"#C....p......#",
			"#H...........#",
			"#T.....w..G..#",
			"#N...........#",
			"#X....p...G..#",
			"##############" } },
		{ "Survival2", new[] {
			"############",
			"#C...p.....#",
			"#H.....#.G.#",
			"#T..w..#...#",
			"#N.....#.G.#",
			"#X...p.....#",
			"############" } },
		{ "Survival3", new[] {
			"##########",
			"#C..p...G#",
			"#H.w.....#",
			"#T.....#G#",
			"#N..p....#",
			"##########" } },
		{ "Expansion1", new[] {
			"##########",
			"#C.......#",
			"#H....#.S#",
			"#T......K#",
			"##########" } },
	};

	/// <summary>Blank placeholder art for every material and texture field the inspector would fill.</summary>
	public static T Art<T>(T c) where T : class
	{
		// Walks only the public instance fields of the object's runtime type, so private and
		// static fields keep whatever they hold. The same object is returned, so a call to Art can
		// wrap an Add call.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object value = f.GetValue(c);
			// A non-null field whose type is a class marked [Serializable] is filled recursively,
			// so nested settings objects also get placeholder art. Any other non-null field is
			// left as set. Only null Material or Texture2D fields are filled, and each placeholder
			// is named after its field: a null field named "icon" gets a texture named "icon".
			if (value != null && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.IsClass) Art(value);
			else if (value != null) continue;
			else if (f.FieldType == typeof(Material)) f.SetValue(c, new Material(Shader.Find("Placeholder")) { name = f.Name });
			else if (f.FieldType == typeof(Texture2D)) f.SetValue(c, Engine.Texture(f.Name));
		}
		return c;
	}

	static T Weapon<T>(string name, float damage, float range, float coolDown) where T : Weapon
	{
		GameObject prefab = Engine.Prefab(name);
		Add<ParticleEmitter>(prefab);
		// Only beam weapons get a particle renderer, with a material from the "Beam" shader; every
		// other weapon carries just the emitter.
		if (typeof(BeamWeapon).IsAssignableFrom(typeof(T))) Add<ParticleRenderer>(prefab, r => r.sharedMaterial = new Material(Shader.Find("Beam")));
		// The shot sound is named after the weapon, so "Rifle" uses "RifleShot". A weapon counts
		// as ranged unless it is a MeleeWeapon or SteppedMelee, so here only Claws and Cleaver are
		// melee.
		return Art(Add<T>(prefab, w => { w.damage = damage; w.attackRange = range; w.coolDown = coolDown; w.sound = Sound(name + "Shot"); w.isRanged = !(w is MeleeWeapon || w is SteppedMelee); }));
	}

	static GameObject Renderable(string name) { return Renderable(Engine.Prefab(name)); }

	/// <summary>Gives the object a mesh and a renderer with a placeholder material named after it.</summary>
	static GameObject Renderable(GameObject go)
	{
		Add<MeshFilter>(go);
		// The shader is looked up by the object's own name, so each placeholder material shows
		// which prefab it belongs to.
		Add<MeshRenderer>(go, r => r.sharedMaterial = new Material(Shader.Find(go.name)));
		return go;
	}

	/// <summary>The arc effect: one particle kept alive by SpawnArc.</summary>
	static GameObject Arc(GameObject go)
	{
		Add<ParticleEmitter>(go, e => { e.minEnergy = 0.5f; e.maxEnergy = 1; });
		Add<SpawnArc>(go);
		return go;
	}

	static T Unit<T>(string name, float health, Weapon weapon, Action<T> setup = null) where T : Actor
	{
		GameObject prefab = Renderable(name);
		return Add<T>(prefab, a => {
			// Art runs before the fixed values, and setup runs last, so a unit's setup can
			// override these defaults. The Brute does this, with speed 1 in place of 2.
			Art(a);
			a.health = health;
			a.speed = 2;
			a.weaponPrefab = weapon;
			a.deathSound = Sound(name + "Death");
			// The corpse is its own renderable prefab, named after the unit plus "Corpse", for
			// example "SoldierCorpse".
			a.corpsePrefab = Add<Corpse>(Renderable(name + "Corpse"));
			if (setup != null) setup(a);
		});
	}

	/// <summary>What a marine carries: a deployable prefab and its uses (negative: unlimited).</summary>
	static ConsumeableContainer Item<T>(string name, int uses, Action<T> setup = null) where T : DeployableObject
	{
		GameObject prefab = Renderable(name);
		Add<ParticleEmitter>(prefab);
		// itemName is set before setup runs, so setup can read it or overwrite it.
		Art(Add<T>(prefab, d => { d.itemName = name; if (setup != null) setup(d); }));
		// The container pairs the prefab with its use count: the Healer's HealthPack gets 2 and
		// the Sniper's Cloak gets -1.
		return new ConsumeableContainer { prefab = prefab, uses = uses };
	}

	static Marine MarinePrefab<T>(string name, Weapon weapon, ConsumeableContainer item) where T : Marine
	{
		// Every marine starts with 100 health and an empty list of extra containers. All speech
		// sounds share the Marine category, and the pain line has priority 2, above the selected
		// and moving lines at 1.
		Marine m = Unit<T>(name, 100, weapon, x => {
			x.turnToNewTargetTime = 0.5f;
			x.availableContainers = new ConsumeableContainer[0];
			x.specialCooldown = 2;
			x.soundSelected = Sound(name + "Selected", 1, SpeechCategory.Marine, 1);
			x.soundMoveAcknowledge = Sound(name + "Moving", 1, SpeechCategory.Marine, 1);
			x.soundPain = Sound(name + "Pain", 1, SpeechCategory.Marine, 2);
		});
		// The item is stored by reflection only when the marine type T has a public field named
		// "ammoBox". For any other type, the container built for it is not attached to the prefab.
		FieldInfo box = typeof(T).GetField("ammoBox");
		if (box != null) box.SetValue(m, item);
		Add<DraggableMarine>(m.gameObject);
		return m;
	}

	static void BuildMission(string scene)
	{
		// Looks up the scene's rows in Maps, so an unknown scene name throws KeyNotFoundException
		// from the dictionary indexer.
		BuildMission(scene, Maps[scene]);
	}

	public static TileMap BuildMission(string scene, string[] rows)
	{
		// fonts must be set before Skin is called, because Skin gives every style fonts[0].
		fonts = new[] { new Font { name = "Menu_12" }, new Font { name = "Menu_24" } };
		GUISkin skin = Skin("InGameSkin");
		// Weapons are created once per mission build and then shared. The rifle serves the Healer,
		// the turret and the default weapon. The sniper rifle serves both the Sniper and the 'U'
		// pickup. The claws serve both the Soldier and the Stalker.
		Weapon rifle = Weapon<ProjectileWeapon>("Rifle", 5, 4, 0.5f);
		Weapon sniperRifle = Weapon<SniperRifle>("SniperRifle", 12, 7, 1.5f);
		Weapon claws = Weapon<MeleeWeapon>("Claws", 4, 1, 0.5f);
		Weapon spitter = Weapon<ProjectileWeapon>("Spitter", 2, 3, 1);
		// The turret is the Mech's deployable item with unlimited uses. It is a renderable prefab
		// with a renderable "base" child that holds the ArmedSprite, plus a DeployableMarine. Its
		// StaticMarine has 60 health and speed 0, so it fights in place with the rifle.
		GameObject turret = Renderable("Turret");
		Add<ArmedSprite>(Renderable(Object("base", turret.transform)));
		Art(Add<DeployableMarine>(turret));
		Add<StaticMarine>(turret, t => { Art(t); t.health = 60; t.speed = 0; t.weaponPrefab = rifle; t.availableContainers = new ConsumeableContainer[0]; });
		// The keys are the map letters for start points. The placement callback tests ContainsKey
		// first, so H, T, N and X never reach the switch below.
		var marines = new Dictionary<char, Marine> {
			{ 'H', MarinePrefab<Healer>("Healer", rifle, Item<HealthPack>("HealthPack", 2)) },
			{ 'T', MarinePrefab<Tank>("Tank", Weapon<AoeWeapon>("Flamer", 6, 2.5f, 0.5f), Item<DeployableGrenade>("Grenade", 3, g => {
				// The grenade deals 100 damage at its centre and 50 at the edge of a 1.5 radius.
				// It is thrown up to 6 units at speed 8, and needs line of sight.
				g.needsLineOfSight = true;
				Add<Grenade>(g.gameObject, n => { n.speed = 8; n.throwRange = 6; n.damageRange = 1.5f; n.damageAtCenter = 100; n.damageAtEdge = 50; });
			})) },
			{ 'N', MarinePrefab<Sniper>("Sniper", sniperRifle, Item<DeployableCloak>("Cloak", -1, c => c.alwaysLegal = true)) },
			{ 'X', MarinePrefab<Mech>("Mech", Weapon<ContinuousBeamRifle>("BeamRifle", 3, 5, 0), new ConsumeableContainer { prefab = turret, uses = -1 }) },
		};
		// Survival scores rise with toughness: Soldier 100, Shooter, Stunner and Slower 150,
		// Stalker 200 and Brute 250.
		Critter soldier = Unit<SoldierCreep>("Soldier", 60, claws, c => c.survivalScore = 100);
		Critter shooter = Unit<ShooterCreep>("Shooter", 40, spitter, c => c.survivalScore = 150);
		Critter stalker = Unit<StealthCreep>("Stalker", 40, claws, c => c.survivalScore = 200);
		// The Stunner is a ShooterCreep whose gun deals Stun damage with a 5-second cooldown and
		// draws its hit with the arc effect.
		StunGun stunGun = Weapon<StunGun>("StunGun", 1.5f, 4, 5);
		stunGun.damageType = DamageType.Stun;
		stunGun.arcPrefab = Arc(Engine.Prefab("StunArc"));
		Critter stunner = Unit<ShooterCreep>("Stunner", 40, stunGun, c => c.survivalScore = 150);
		// This gun deals 0 damage. Its bullet carries the "Slowed" victim effect, which is given
		// its own emitter only after the bullet's setup has assigned it.
		SlowDownGun slowGun = Weapon<SlowDownGun>("SlowDownGun", 0, 4, 3);
		slowGun.bulletPrefab = Add<SlowDownBullet>(Engine.Prefab("SlowDownBullet"), b => { Add<ParticleEmitter>(b.gameObject); b.speed = 6; b.victimEffect = Engine.Prefab("Slowed"); });
		Add<ParticleEmitter>(slowGun.bulletPrefab.victimEffect);
		Critter slower = Unit<ShooterCreep>("Slower", 40, slowGun, c => c.survivalScore = 150);
		Critter brute = Unit<SoldierCreep>("Brute", 80, Weapon<SteppedMelee>("Cleaver", 5, 1, 0), c => { c.survivalScore = 250; c.speed = 1; c.attackAnimSpeed = 1; });
		// One array of two waves is shared by every 'S' spawn point: three creeps, then two, each
		// followed by an 8-second pause. The creep type depends on the scene. For example,
		// Mission4 sends three Stunners and then two Shooters, and Mission5 sends Stalkers and
		// then Slowers.
		SpawnPoint.SpawnWave[] waves = {
			new SpawnPoint.SpawnWave { creepPrefab = scene == "Mission3" ? brute : scene == "Mission4" ? stunner : scene == "Mission5" ? stalker : soldier, numberOfCreeps = 3, pauseAfterWave = 8 },
			new SpawnPoint.SpawnWave { creepPrefab = scene == "Mission5" ? slower : shooter, numberOfCreeps = 2, pauseAfterWave = 8 } };

		// The callback gets each tile's letter and coordinates and returns the MapObject to place
		// there. It returns null for walls, floor and unhandled letters, and that tile then gets
		// no object.
		TileMap map = BuildMap(rows, (c, x, y, parent) => {
			if (marines.ContainsKey(c)) return Add<MarineStartPoint>(Object("Start" + c, parent), s => s.customPrefab = marines[c]);
			// 't' reuses the Tank prefab but starts it at half health.
			if (c == 't') return Add<MarineStartPoint>(Object("StartHurtTank", parent), s => { s.customPrefab = marines['T']; s.initialHealth = 0.5f; });
			switch (c)
			{
				case 'S': return Add<SpawnPoint>(Object("SpawnPoint", parent), s => s.spawnWaves = waves);
				case 'G': return Add<SpawnPoint>(Object("SurvivalSpawn", parent), s => {
					s.isSurvival = true; s.survivalLoopFrom = 1; s.survivalHealthMultiplier = s.survivalDamageMultiplier = s.survivalScoreMultiplier = 0.5f;
					s.spawnWaves = new[] {
						new SpawnPoint.SpawnWave { creepPrefab = soldier, numberOfCreeps = 2, pauseAfterWave = 10 },
						new SpawnPoint.SpawnWave { creepPrefab = shooter, numberOfCreeps = 1, pauseAfterWave = 10 },
						new SpawnPoint.SpawnWave { creepPrefab = soldier, numberOfCreeps = 3, pauseAfterWave = 10 } }; });
				// Building from {3, 2, 1} gives three timed sounds, with secondsLeft 3, 2 and 1
				// and the sounds "Countdown3", "Countdown2" and "Countdown1".
				case 'w': return Objective<WaveTimeObjective>("WaveTimer", parent, "Survive the waves", o => o.timedSounds = Array.ConvertAll(new[] { 3, 2, 1 },
					n => new SurviveObjective.TimedSound { secondsLeft = n, sound = Sound("Countdown" + n, 1, SpeechCategory.Computer, 1) }));
				// Each 'p' tile builds its own two candidates: a score multiplier with spawning
				// chance 0.6 and a one-use heal with chance 0.4.
				case 'p': return Add<PowerUpSpawnPoint>(Object("PowerUpSpawn", parent), p => p.powerups = new[] {
					new PowerUpSpawnPoint.PowerUp { consumeable = PowerUp("ScoreMultiplierPickup", Item<ScoreMultiplier>("ScoreMultiplier", 1)), spawningChance = 0.6f },
					new PowerUpSpawnPoint.PowerUp { consumeable = PowerUp("HealPickup", Item<HealthPack>("HealthPackPowerUp", 1)), spawningChance = 0.4f } });
				case 'n': return Add<SpawnPoint>(Object("SpawnPointNorth", parent), s => {
					// This spawn point starts with spawning off and carries the identifier
					// "north", which the 'W' trigger names when it switches spawn points on.
					s.identifier = "north"; s.spawningOn = false;
					s.spawnWaves = new[] { new SpawnPoint.SpawnWave { creepPrefab = shooter, numberOfCreeps = 2, pauseAfterWave = 5 } }; });
				// The trigger has radius 1.5 and passes the identifier patterns "north" (switch
				// on) and "Spawn*" (switch off) to the game's spawn logic.
				case 'W': return Add<SpawnPointTrigger>(Object("SpawnTrigger", parent), t => { t.radius = 1.5f; t.switchOnIdentifier = "north"; t.switchOffIdentifier = "Spawn*"; });
				// 'R' can hold 1 creep and 'r' can hold 5. After the map is built, the two are
				// linked as a chain.
				case 'R': return Add<RallyPoint>(Object("RallyPoint", parent), r => r.canHoldCreeps = 1);
				case 'r': return Add<RallyPoint>(Object("RallyPoint2", parent), r => r.canHoldCreeps = 5);
				// Map cameras are numbered: 'C' gets 2 and 'c' gets 1, so in Mission4 the 'c'
				// camera comes first. Only Mission2's camera carries an info text.
				case 'C': return Add<MapCamera>(Object("MapCamera", parent), m => { m.sequenceNumber = 2; if (scene == "Mission2") m.infoText = "Hold the line."; });
				case 'c': return Add<MapCamera>(Object("MapCamera1", parent), m => m.sequenceNumber = 1);
				case 'K': return Objective<KillAllObjective>("KillAll", parent, "Kill all creeps");
				case 'Q': return Objective<KillAllObjective>("KillShooters", parent, "Kill the shooters", k => k.killCreepsNamed = "Shooter");
				case 'V': return Objective<SurviveObjective>("Survive", parent, "Survive", o => {
					o.surviveForSeconds = 30;
					o.timedSounds = new[] { new SurviveObjective.TimedSound { secondsLeft = 10, sound = Sound("TenSecondsLeft", 1, SpeechCategory.Computer, 1) } }; });
				// Unlike 'V', this countdown gives the Fail result when its 60 seconds run out.
				case 'F': return Objective<SurviveObjective>("Deadline", parent, "Win before the time runs out", o => { o.surviveForSeconds = 60; o.result = SurviveObjective.ResultAtCountdown.Fail; });
				case 'A': return Objective<TakeAndHoldObjective>("TakeAndHold", parent, "Hold this spot", o => { o.enterSound = Sound("Enter"); o.leaveSound = Sound("Leave"); });
				case 'O': return Objective<TimedObjective>("Timed", parent, "Hold for 3 seconds", o => { o.holdForSeconds = 3; o.finishedSound = Sound("Finished"); o.tickSound = Sound("Tick"); });
				case 'Z': return Objective<VisitObjective>("Visit", parent, "Visit this spot", o => o.visitSound = Sound("Visited"));
				case 'Y': return Objective<healthyMarinesObjective>("Healthy", parent, "Keep everyone healthy");
				case 'D': return Add<Door>(Object("DoorA", parent), d => { Art(d); d.doorIdentifier = "a-1"; d.soundOpen = Sound("DoorOpen"); });
				case 'E': return Add<Door>(Object("DoorBoss", parent), d => { Art(d); d.doorIdentifier = "b-boss"; d.upDown = true; });
				case 'k': return Add<Key>(Object("Key", parent), k => { k.doorIdentifier = "a-*, *-boss"; k.closeDoorIdentifier = ""; k.infoText = "Doors opened"; });
				case 'j': return Add<Key>(Object("OddKey", parent), k => { k.doorIdentifier = "zzz-*"; k.closeDoorIdentifier = ""; });
				case 'P': return Add<PopupTrigger>(Object("Popup", parent), t => { t.radius = 1.5f; t.infoTitle = "INTEL"; t.infoText = "Creeps ahead."; t.infoTexture = Engine.Texture("IntelImage"); });
				// The pickup unlocks the same sniperRifle instance that the Sniper carries.
				case 'U': return Add<UnlockWeapon>(Object("RiflePickup", parent), u => u.weaponPrefab = sniperRifle);
				case 'B': return Add<UnlockConsumeable>(Object("BombPickup", parent), u => { u.consumeable = Item<Bomb>("Bomb", 1); u.powerUpsound = Sound("PowerUp"); });
				case 'h': return Add<UnlockConsumeable>(Object("HealthPickup", parent), u => { u.consumeable = Item<HealthPack>("HealthPackPickup", 1); u.powerUpsound = Sound("PowerUp"); });
			}
			return null;
		});
		// Only the 'w' letter creates a WaveTimeObjective, so only maps that contain it get a
		// reference spawn point and the power-up manager.
		WaveTimeObjective waveTimer = (WaveTimeObjective)UnityEngine.Object.FindObjectOfType(typeof(WaveTimeObjective));
		if (waveTimer != null)
		{
			// First throws InvalidOperationException if the map has a 'w' but no 'G', because then
			// no spawn point has isSurvival set. With several 'G' tiles, the first one in
			// FindObjectsOfType's order is used.
			waveTimer.referenceSpawnPoint = ((SpawnPoint[])UnityEngine.Object.FindObjectsOfType(typeof(SpawnPoint))).First(p => p.isSurvival);
			Add<PowerUpMananger>(Object("PowerUps"));
		}
		// Every spawn point, survival ones included, gets the object named "RallyPoint" (the 'R'
		// tile), or null when the map has none.
		foreach (SpawnPoint s in UnityEngine.Object.FindObjectsOfType(typeof(SpawnPoint)))
			s.rallyPoint = GameObject.Find("RallyPoint") != null ? GameObject.Find("RallyPoint").GetComponent<RallyPoint>() : null;
		// When the map has an 'r', the 'R' rally point chains on to it, as in Mission3.
		if (GameObject.Find("RallyPoint2") != null) GameObject.Find("RallyPoint").GetComponent<RallyPoint>().nextRallyPoint = GameObject.Find("RallyPoint2").GetComponent<RallyPoint>();

		// The InGameState prefab carries scoring, the Healer as its marine prefab and the rifle as
		// its default weapon. The GameManager on the camera receives it below.
		GameObject ingame = Engine.Prefab("InGameState");
		Add<Scoring>(ingame);
		Add<InGameState>(ingame, s => {
			s.marinePrefab = marines['H'].gameObject;
			s.defaultWeapon = rifle;
			GameObject path = Engine.Prefab("PathHighlighter");
			Add<MeshFilter>(path);
			Add<MeshRenderer>(path);
			// The path highlighter gets a mesh and a renderer but no Art call, unlike the screen
			// side marker and the health bars.
			s.pathHighlighterPrefab = Add<PathHighlighter>(path);
			s.screenSideMarkerPrefab = Art(Add<ScreenSideMarker>(Engine.Prefab("ScreenSideMarker")));
			GameObject bars = Engine.Prefab("HealthBars");
			Add<ParticleEmitter>(bars);
			s.healthBarsPrefab = Art(Add<HealthBars>(bars));
			s.soundGameStart = Sound("GameStart");
			s.soundGameVictory = Sound("Victory");
			s.soundGameFail = Sound("Fail");
		});

		// At height 10 and turned 90 degrees about x, the camera looks straight down onto the map
		// plane.
		GameObject camera = Object("Main Camera");
		Engine.SetTag(camera, "MainCamera");
		camera.transform.position = new Vector3(0, 10, 0);
		camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		Add<Camera>(camera);
		// Both GUI skins are the one in-game skin. For the progress-bonus sub-rectangles only y is
		// set, so their other values stay at their defaults.
		Add<InGameGUI>(camera, g => { Art(g); g.skin = g.popupSkin = skin; g.soundPause = Sound("Pause"); g.menuRect = g.popupRect = new Rect(0, 0, 420, 200);
			g.progressBonusRect = new Rect(0, 0, 300, 150); g.progressBonusCongratRect.y = 8; g.progressBonusEarnedRect.y = 34; g.progressBonusTitleRect.y = 50;
			g.progressBonusDescRect.y = 70; g.progressBonusOKButtonRect.y = 104;
			g.survivalScoreRect = new Rect(60, 4, 100, 20); g.survivalMultiplierRect = new Rect(60, 22, 40, 20); g.survivalMultiplierTimerRect = new Rect(100, 24, 15, 15); });
		Art(Add<CameraController>(camera));
		Art(Add<VisibilityHighlight>(camera));
		// GameManager is handed the InGameState component of the prefab built above, not a scene
		// instance.
		Add<GameManager>(camera, g => g.ingamePrefab = ingame.GetComponent<InGameState>());
		Add<AutoLoader>(Object("AutoLoader", map.transform));
		return map;
	}

	/// <summary>A power-up as its prefab: the pickup with its ring, holding what it gives.</summary>
	static UnlockConsumeable PowerUp(string name, ConsumeableContainer gives)
	{
		GameObject prefab = Renderable(name);
		return Add<UnlockConsumeable>(prefab, u => {
			u.consumeable = gives;
			u.powerUpsound = Sound("PowerUp");
			u.powerUpRingPrefab = Add<PowerUpRing>(Renderable(name + "Ring"));
		});
	}

	static MapObjective Objective<T>(string name, Transform parent, string text, Action<T> setup = null) where T : MapObjective
	{
		// Every objective is a renderable object under the given parent. Art runs first, then the
		// text, then setup, so setup can overwrite either.
		return Add<T>(Renderable(Object(name, parent)), o => { Art(o); o.objectiveText = text; if (setup != null) setup(o); });
	}

	/// <summary>A map made with the editor's own steps; place() puts an object on a letter's tile.</summary>
	public static TileMap BuildMap(string[] rows, Func<char, int, int, Transform, MapObject> place)
	{
		// Width comes from the first row. An empty rows array throws here, and a row shorter than
		// the first throws IndexOutOfRangeException when the loop reads it.
		int width = rows[0].Length, height = rows.Length;
		GameObject go = Object("TileMap");
		TileMap map = Add<TileMap>(go);
		GameObject editorData = Object("EditorData", go.transform);
		// Palette entry 0 is a default tile used as floor and entry 1 is a solid wall. The loop
		// picks between them by '#'.
		MapPaletteEditorData palette = Add<MapPaletteEditorData>(editorData, p => p.tilePalette = new List<EditorTile> { new EditorTile(), new EditorTile { type = TileType.SolidWall } });
		TileMapEditorData editor = Add<TileMapEditorData>(editorData);
		// The editor is bound to the map and resized to width by height, filled with the floor
		// entry, before any GetField call reads a tile.
		editor.Init(map);
		editor.Resize(width, height, palette.tilePalette[0]);
		// The map data is a fresh ScriptableObject with an empty mesh, which MapMeshGenerator
		// fills after all tiles are set.
		map.data = ScriptableObject.CreateInstance(typeof(TileMapData)) as TileMapData;
		map.data.mesh = new Mesh();
		map.data.edgeMaterial = new Material(Shader.Find("Edge"));
		editor.floorMaterial = new Material(Shader.Find("Floor"));
		editor.wallMaterial = new Material(Shader.Find("Wall"));
		editor.tileset = Engine.Texture("Tileset");
		editor.UpdateTilesets();
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
			{
				// Rows are read bottom-up, so the first text row lies at the highest y. In
				// Mission1's seven rows, y = 0 reads rows[6], and the camera row "#C........K#" is
				// y = 5.
				char c = rows[height - 1 - y][x];
				EditorTile tile = editor.GetField(x, y);
				// Every character other than '#', letters for objects included, makes a floor
				// tile.
				tile.type = palette.tilePalette[c == '#' ? 1 : 0].type;
				MapObject mo = place(c, x, y, go.transform);
				if (mo == null) continue;
				// The tile's existing objects are cleared before the returned object takes it. The
				// object is placed at the floored coordinates of the tile centre (x + 0.5, 0, y +
				// 0.5) after ClampAndSnap.
				tile.ClearObjects();
				Vector3 snapped = editor.ClampAndSnap(new Vector3(x + 0.5f, 0, y + 0.5f));
				mo.Place(map, Mathf.FloorToInt(snapped.x), Mathf.FloorToInt(snapped.z));
				tile.mapObject = mo;
			}
		// The meshes are built only after every tile type is set. The wall mesh is rebuilt and
		// then hidden, and the map is validated before its compact tiles are filled.
		MapMeshGenerator.BuildMesh(editor, map.data.mesh);
		editor.UpdateWallMesh();
		editor.ShowWallMesh(false);
		map.Validate();
		map.width = width;
		map.height = height;
		// The compact copy is row-major with index y * width + x. In Mission1 (width 12), tile (3,
		// 2) lands at index 27.
		map.tiles = new CompactTile[width * height];
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
				map.tiles[y * width + x] = new CompactTile(x, y, editor.GetField(x, y));
		return map;
	}

	/// <summary>The developer's path test scene: a map, a camera, the path tester and the small tools.</summary>
	static void BuildPathTest()
	{
		// The callback always returns null, so this map has only walls and floor, and Init is
		// called on it directly.
		BuildMap(new[] {
			"##########",
			"#........#",
			"#..####..#",
			"#.....#..#",
			"#........#",
			"##########" }, (c, x, y, t) => null).Init();
		GameObject camera = Object("Main Camera");
		Engine.SetTag(camera, "MainCamera");
		// The camera sits above (5, 3), roughly the centre of the 10 by 6 test map.
		camera.transform.position = new Vector3(5, 10, 3);
		camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		Add<Camera>(camera);
		Add<TestShortestPath>(camera);
		Add<ShowScreenSize>(camera);
		Add<GUIEditing>(camera);
		Add<DummyTextureMapHighlight>(camera, d => d.whiteTex = Engine.Texture("White"));
		Add<NoiseScreen>(camera, n => n.effectMeshMaterial = new Material(Shader.Find("Noise")));
		Arc(Object("SpawnArc"));
	}
}
