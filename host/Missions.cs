// The mission scenes, as a Unity mission scene and its prefabs would hold them: a map built from
// a few lines of text with the game's own map code, the camera with its scripts, the squad's start
// points, creep spawns and objectives, and the prefabs they use. Art is blank placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>'#' wall, '.' floor, letters objects: H T N X marines (Healer, Tank, Sniper, Mech), S spawn, R rally, C camera.</summary>
	public static readonly Dictionary<string, string[]> Maps = new Dictionary<string, string[]> {
		{ "Mission1", new[] {
			"############",
			"#C.........#",
			"#H.....#...#",
			"#T.....#..S#",
			"#N.....#...#",
			"#X.....#..R#",
			"############" } },
	};

	/// <summary>Blank placeholder art for every material and texture field the inspector would fill.</summary>
	public static T Art<T>(T c) where T : class
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object value = f.GetValue(c);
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
		if (typeof(T) == typeof(BeamWeapon)) Add<ParticleRenderer>(prefab, r => r.sharedMaterial = new Material(Shader.Find("Beam")));
		return Add<T>(prefab, w => { w.damage = damage; w.attackRange = range; w.coolDown = coolDown; w.sound = Sound(name + "Shot"); });
	}

	static T Unit<T>(string name, float health, Weapon weapon, Action<T> setup = null) where T : Actor
	{
		GameObject prefab = Engine.Prefab(name);
		Add<MeshRenderer>(prefab, r => r.sharedMaterial = new Material(Shader.Find(name)));
		return Add<T>(prefab, a => {
			Art(a);
			a.health = health;
			a.speed = 2;
			a.weaponPrefab = weapon;
			a.deathSound = Sound(name + "Death");
			GameObject corpse = Engine.Prefab(name + "Corpse");
			Add<MeshRenderer>(corpse, r => r.sharedMaterial = new Material(Shader.Find(name + "Corpse")));
			a.corpsePrefab = Add<Corpse>(corpse);
			if (setup != null) setup(a);
		});
	}

	static Marine MarinePrefab<T>(string name, Weapon weapon) where T : Marine
	{
		Marine m = Unit<T>(name, 100, weapon, x => x.availableContainers = new ConsumeableContainer[0]);
		Add<DraggableMarine>(m.gameObject);
		return m;
	}

	static void BuildMission(string scene)
	{
		BuildMission(scene, Maps[scene]);
	}

	public static TileMap BuildMission(string scene, string[] rows)
	{
		fonts = new[] { new Font { name = "Menu_12" }, new Font { name = "Menu_24" } };
		GUISkin skin = Skin("InGameSkin");
		Weapon rifle = Weapon<ProjectileWeapon>("Rifle", 5, 4, 0.5f);
		Weapon claws = Weapon<MeleeWeapon>("Claws", 4, 1, 0.5f);
		Weapon spitter = Weapon<ProjectileWeapon>("Spitter", 2, 3, 1);
		var marines = new Dictionary<char, Marine> {
			{ 'H', MarinePrefab<Healer>("Healer", rifle) },
			{ 'T', MarinePrefab<Tank>("Tank", Weapon<AoeWeapon>("Flamer", 6, 2.5f, 0)) },
			{ 'N', MarinePrefab<Sniper>("Sniper", Weapon<ProjectileWeapon>("SniperRifle", 12, 7, 1.5f)) },
			{ 'X', MarinePrefab<Mech>("Mech", Weapon<BeamWeapon>("BeamRifle", 3, 5, 0)) },
		};
		Critter soldier = Unit<SoldierCreep>("Soldier", 60, claws);
		Critter shooter = Unit<ShooterCreep>("Shooter", 40, spitter);

		TileMap map = BuildMap(rows, (c, x, y, parent) => {
			if (marines.ContainsKey(c)) return Add<MarineStartPoint>(Object("Start" + c, parent), s => s.customPrefab = marines[c]);
			if (c == 'S') return Add<SpawnPoint>(Object("SpawnPoint", parent), s => s.spawnWaves = new[] {
				new SpawnPoint.SpawnWave { creepPrefab = soldier, numberOfCreeps = 3, pauseAfterWave = 8 },
				new SpawnPoint.SpawnWave { creepPrefab = shooter, numberOfCreeps = 2, pauseAfterWave = 8 } });
			if (c == 'R') return Add<RallyPoint>(Object("RallyPoint", parent), r => r.canHoldCreeps = 3);
			if (c == 'C') return Add<MapCamera>(Object("MapCamera", parent));
			return null;
		});
		Add<KillAllObjective>(Object("KillAll", map.transform), k => { Art(k); k.objectiveText = "Kill all creeps"; });

		GameObject ingame = Engine.Prefab("InGameState");
		Add<Scoring>(ingame);
		Add<InGameState>(ingame, s => {
			s.marinePrefab = marines['H'].gameObject;
			s.defaultWeapon = rifle;
			GameObject path = Engine.Prefab("PathHighlighter");
			Add<MeshFilter>(path);
			Add<MeshRenderer>(path);
			s.pathHighlighterPrefab = Add<PathHighlighter>(path);
			s.screenSideMarkerPrefab = Art(Add<ScreenSideMarker>(Engine.Prefab("ScreenSideMarker")));
			s.healthBarsPrefab = Art(Add<HealthBars>(Engine.Prefab("HealthBars")));
			s.soundGameStart = Sound("GameStart");
			s.soundGameVictory = Sound("Victory");
			s.soundGameFail = Sound("Fail");
		});

		GameObject camera = Object("Main Camera");
		Engine.SetTag(camera, "MainCamera");
		camera.transform.position = new Vector3(0, 10, 0);
		camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		Add<Camera>(camera);
		Add<InGameGUI>(camera, g => { Art(g); g.skin = g.popupSkin = skin; g.soundPause = Sound("Pause"); });
		Art(Add<CameraController>(camera));
		Art(Add<VisibilityHighlight>(camera));
		Add<GameManager>(camera, g => g.ingamePrefab = ingame.GetComponent<InGameState>());
		return map;
	}

	/// <summary>A map made with the editor's own steps; place() puts an object on a letter's tile.</summary>
	public static TileMap BuildMap(string[] rows, Func<char, int, int, Transform, MapObject> place)
	{
		int width = rows[0].Length, height = rows.Length;
		GameObject go = Object("TileMap");
		TileMap map = Add<TileMap>(go);
		TileMapEditorData editor = Add<TileMapEditorData>(go, e => { e.width = width; e.height = height; });
		editor.Init(map);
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
				char c = rows[height - 1 - y][x];
				EditorTile tile = editor.GetField(x, y);
				tile.type = c == '#' ? TileType.SolidWall : TileType.Floor;
				MapObject mo = place(c, x, y, go.transform);
				if (mo != null)
				{
					mo.Place(map, x, y);
					tile.mapObject = mo;
				}
			}
		MapMeshGenerator.BuildMesh(editor, map.data.mesh);
		map.width = width;
		map.height = height;
		map.tiles = new CompactTile[width * height];
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
				map.tiles[y * width + x] = new CompactTile(x, y, editor.GetField(x, y));
		return map;
	}
}
