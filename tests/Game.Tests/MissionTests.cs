/*
 * Plays the First Contact mission end to end through the helpers in Play.cs, and each test starts
 * from a fresh save and engine. Sortie.Engage reaches the map through the menus. The tests then
 * send simulated drags, keys and button presses, advance a set number of frames, and check scene,
 * actor, camera, score and GUI state. Play.NoErrors closes most tests, so any error the engine
 * logged during play fails them. Two tests work differently: the path test builds a small text map
 * directly, and the scene test loads every story mission in LevelManager's select-then-load order.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class MissionTests
{
	[Fact]
	public void EngageLoadsTheMissionWithTheSquadAndReadyCamera()
	{
		Sortie.Engage();

		Assert.Equal("Mission1", Application.loadedLevelName);
		Assert.Equal("First Contact", LevelManager.lastPlayedMission.container.label);
		Assert.NotNull(InGameState.instance);
		Assert.Equal(4, InGameState.instance.initialMarines);
		// Spawned marines carry a "(Clone)" suffix, so it is stripped and the names are sorted to
		// compare the squad whatever the spawn order.
		Assert.Equal(new[] { "Healer", "Mech", "Sniper", "Tank" }, Actor.GetMarines().Select(m => m.name.Replace("(Clone)", "")).OrderBy(n => n));
		Assert.All(Actor.GetMarines(), m => Assert.NotNull(m.weapon));
		Assert.False(InGameState.instance.IsPaused);
		Assert.True(Camera.main.GetComponent<CameraController>().enabled);
		Play.NoErrors();
	}

	[Fact]
	public void DraggingAMarineSendsItAroundTheWallAndAnOrderOntoAWallIsRefused()
	{
		Player player = Sortie.Engage();
		Marine healer = Sortie.Marine("Healer");
		// The healer starts in column 1, so the later x checks show that it really moved.
		Assert.Equal(1, healer.GetTile().x);

		// Starting the drag on the marine makes it a move order rather than a scroll; 60 frames
		// give it time to reach tile (4,4).
		Sortie.Drag(player, Sortie.OnScreen(healer.transform.position), Sortie.OnScreen(4, 4));
		player.Frames(60);
		Assert.Equal(4, healer.GetTile().x);
		Assert.Equal(4, healer.GetTile().y);

		// A one-step drag onto (7,4) leaves the healer in column 4 after 20 frames, so the order
		// onto the wall was refused.
		Sortie.Drag(player, Sortie.OnScreen(healer.transform.position), Sortie.OnScreen(7, 4), 1);
		player.Frames(20);
		Assert.Equal(4, healer.GetTile().x);

		Sortie.Drag(player, Sortie.OnScreen(healer.transform.position), Sortie.OnScreen(9, 4), 1);
		bool wentAround = false;
		// The loop advances one frame at a time, up to 120, so every tile the healer passes is
		// checked: it must never stand on a wall, and must use row 5 at some point to get round
		// it.
		for (int i = 0; i < 120 && healer.GetTile().x != 9; i++)
		{
			player.Frames(1);
			Assert.NotEqual(TileType.SolidWall, healer.GetTile().type);
			wentAround |= healer.GetTile().y == 5;
		}
		Assert.Equal(9, healer.GetTile().x);
		Assert.True(wentAround);
		Play.NoErrors();
	}
}

public class MissionPlayTests
{
	static CameraController Controller { get { return Camera.main.GetComponent<CameraController>(); } }

	[Fact]
	public void DraggingEmptyMapScrollsWithinTheMapAndTheWheelKeysZoomWithinLimits()
	{
		Player player = Sortie.Engage();
		Vector3 start = Camera.main.transform.position;
		// Dragging the empty map three tiles to the left must move the camera more than half a
		// tile to the right.
		Sortie.Drag(player, Sortie.OnScreen(5, 2), Sortie.OnScreen(2, 2));
		player.Frames(2);
		Assert.True(Camera.main.transform.position.x > start.x + 0.5f);

		// Thirty full-width drags push far past the edge, yet the camera x must still end within 0
		// to 13.
		for (int i = 0; i < 30; i++) Sortie.Drag(player, new Vector2(800, 300), new Vector2(200, 300));
		player.Frames(60);
		Assert.InRange(Camera.main.transform.position.x, 0, 13);

		float size = Camera.main.orthographicSize;
		Vector2 empty = Sortie.OnScreen(5, 2);
		// Zoom keys act while the pointer is held on an empty tile: S raises orthographicSize, and
		// 200 presses of W must stop at 3, with 0.01 allowed for float error.
		player.Down(empty.x, empty.y);
		for (int i = 0; i < 10; i++) player.Key("s");
		player.Up(empty.x, empty.y);
		Assert.True(Camera.main.orthographicSize > size);

		player.Down(empty.x, empty.y);
		for (int i = 0; i < 200; i++) player.Key("w");
		player.Up(empty.x, empty.y);
		player.Frames(30);
		Assert.True(Camera.main.orthographicSize >= 3 - 0.01f);
		Play.NoErrors();
	}

	[Fact]
	public void CreepsComeInWavesTheSquadFightsThemAndTheMissionIsWon()
	{
		Player player = Sortie.Engage();
		player.Frames(10);
		Assert.NotEmpty(Actor.GetCreeps());
		Assert.All(Actor.GetCreeps(), c => Assert.Equal("Soldier", c.name));

		// The loop stops as soon as victory is set, and the 900-frame cap makes a stalled fight
		// fail the assert rather than hang.
		for (int i = 0; i < 900 && !InGameState.instance.victory; i++) player.Frames(1);

		Assert.True(InGameState.instance.victory);
		Assert.Empty(Actor.GetCreeps());
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType(typeof(Corpse)));
		Assert.Contains(Actor.GetMarines(), m => m.currentHealth < m.health);
		// The saved record must hold the score the Scoring statics show, with stars matching
		// ScoreToStars for that score.
		Mission won = Play.Mission("First Contact");
		Assert.True(won.isCompleted);
		Assert.Equal(Scoring.score, won.score);
		Assert.Equal(Scoring.ScoreToStars(won.container, Scoring.score), Scoring.stars);
		player.Frames(2);
		// A popup may cover the result screen, so OK is pressed only if it is drawn visibly.
		if (Play.Control("OK") != null) { player.Press("OK"); player.Frames(2); }
		Assert.NotNull(Play.Control("VICTORY"));
		Assert.Equal(Scoring.stars, Engine.Drawn.Count(d => d.Texture == "starTexture"));
		Assert.Equal(3, Scoring.stars);
		// Rescoring at 1.5 times par time with the full squad must cost at least one star.
		InGameState.instance.GetComponent<Scoring>().CalculateScore(won.container.parTime * 1.5f, InGameState.instance.initialMarines);
		Assert.True(Scoring.stars < 3);

		// Completing returns to the chapter map of Main, where the next mission is unlocked and
		// drawn as a button.
		player.Press("COMPLETE MISSION");
		player.Frames(8);
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(GUIStateManager.sceneState.ChapterMap, GUIStateManager.CurrentSceneState);
		Assert.False(Play.Mission("Hold the Line").isLocked);
		Assert.Equal("Button", Play.Control("HOLD THE LINE").Kind);
		Play.NoErrors();
	}

	[Fact]
	public void AFallenSquadFailsTheMissionAndRestartOrQuitFollow()
	{
		Player player = Sortie.Engage();
		InGameState state = InGameState.instance;
		// ToArray takes a snapshot, so the loop does not walk the marine list while deaths empty
		// it.
		foreach (Marine m in Actor.GetMarines().ToArray()) m.ApplyDamage(1000, DamageType.Normal, Vector3.zero);
		player.Frames(5);
		Assert.Empty(Actor.GetMarines());
		// Defeat is not set at once: the squad is gone by 5 frames, but defeat is only set by 45.
		Assert.False(state.defeat);
		player.Frames(40);
		Assert.True(state.defeat);
		Assert.Equal("Your entire squad has been killed", state.defeatReason);
		Assert.NotNull(Play.Control("MISSION FAILED"));

		player.Press("RESTART");
		player.Frames(4);
		Assert.Equal("Mission1", Application.loadedLevelName);
		// Restart must build a new InGameState with a full squad of four.
		Assert.NotSame(state, InGameState.instance);
		Assert.Equal(4, Actor.GetMarines().Count);

		foreach (Marine m in Actor.GetMarines().ToArray()) m.ApplyDamage(1000, DamageType.Normal, Vector3.zero);
		player.Frames(45);
		player.Press("QUIT");
		player.Frames(8);
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.False(Play.Mission("First Contact").isCompleted);
		Play.NoErrors();
	}

	[Fact]
	public void PauseStopsTimeAndContinueRestartQuitDoWhatTheySay()
	{
		Player player = Sortie.Engage();
		// RetreatButton pauses with Time.timeScale at 0, so timeSpent must not grow over 10 paused
		// frames.
		player.Press("RetreatButton");
		player.Frames(2);
		Assert.Equal(0, Time.timeScale);
		Assert.NotNull(Play.Control("GAME PAUSED"));
		float spent = InGameState.instance.timeSpent;
		player.Frames(10);
		Assert.Equal(spent, InGameState.instance.timeSpent);

		player.Press("CONTINUE");
		player.Frames(10);
		Assert.Equal(1, Time.timeScale);
		Assert.True(InGameState.instance.timeSpent > spent);

		InGameState first = InGameState.instance;
		player.Press("RetreatButton"); player.Frames(2);
		player.Press("RESTART"); player.Frames(4);
		Assert.NotSame(first, InGameState.instance);
		Assert.Equal("Mission1", Application.loadedLevelName);

		player.Press("RetreatButton"); player.Frames(2);
		player.Press("QUIT"); player.Frames(8);
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(GUIStateManager.sceneState.ChapterMap, GUIStateManager.CurrentSceneState);
		Play.NoErrors();
	}

	[Fact]
	public void TheFlamethrowerBurnsEveryCreepInItsCone()
	{
		Player player = Sortie.Engage();
		Marine tank = Sortie.Marine("Tank");
		Actor soldier = (Actor)UnityEngine.Object.FindObjectsOfType(typeof(SpawnPoint)).Cast<SpawnPoint>().First().spawnWaves[0].creepPrefab;
		Vector3 at = tank.transform.position;
		// Two copies of the first wave's creep are placed 1 and 2 units along +x, and the weapon
		// is turned to face +x. A single shot aimed at the nearer copy must hurt both.
		Actor[] targets = new[] { 1, 2 }.Select(d => (Actor)UnityEngine.Object.Instantiate(soldier, at + new Vector3(d, 0, 0), Quaternion.identity)).ToArray();
		tank.weapon.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);

		tank.weapon.ContinuousFire(targets[0], tank);

		Assert.All(targets, t => Assert.True(t.currentHealth < t.health));
	}

	[Fact]
	public void PathsGoAroundWallsWithoutCuttingCornersAndSightStopsAtWalls()
	{
		Play.Boot();
		TileMap map = null;
		// The rows read with the top line as the highest y, so (2,2) is the middle wall and (3,3)
		// the wall in the second line.
		Engine.Build(() => map = Scenes.BuildMap(new[] {
			"#####",
			"#..##",
			"#.#.#",
			"#...#",
			"#####" }, (c, x, y, t) => null));
		map.Init();

		// From (1,3), the shorter way through (2,3) needs a diagonal step between walls (2,2) and
		// (3,3). The path must therefore go down column 1 and along row 1 instead.
		CompactTile[] path = map.FindShortestPath(map.GetTile(1, 3), map.GetTile(3, 2), false);
		Assert.Equal(new[] { "1,3", "1,2", "1,1", "2,1", "3,1", "3,2" }, path.Select(t => t.x + "," + t.y));
		Assert.Null(map.FindShortestPath(map.GetTile(1, 1), map.GetTile(2, 2), false));
		// The diagonal from (1,1) to (3,3) crosses the wall at (2,2), while column 1 is open
		// floor.
		Assert.False(map.LOS(map.GetTile(1, 1), map.GetTile(3, 3)));
		Assert.True(map.LOS(map.GetTile(1, 1), map.GetTile(1, 3)));
	}
}

public class MissionSceneTests
{
	[Fact]
	public void EveryMissionOfTheCampaignsLoadsAndPlaysWithoutErrors()
	{
		Player player = Play.Boot();
		// Survival campaigns are skipped; each mission is selected as campaign, chapter, then
		// mission before LoadMission, and then given 60 frames.
		foreach (Campaign campaign in LevelManager.Campaigns.Where(c => !c.isSurvival))
			foreach (Chapter chapter in campaign.chapters)
				foreach (Mission mission in chapter.missions)
				{
					LevelManager.SelectCampaign(campaign);
					LevelManager.SelectChapter(chapter);
					LevelManager.SelectMission(mission);
					LevelManager.LoadMission();
					player.Frames(60);
					Assert.Equal(mission.sceneName, Application.loadedLevelName);
					Assert.NotEmpty(Actor.GetMarines());
				}
		Play.NoErrors();
	}
}

public class OverlayTests
{
	[Fact]
	public void HealthBarsMarkersAndTheRadarMaskAreKeptUpWhileTheFightGoesOn()
	{
		Player player = Sortie.Engage();
		player.Frames(60);
		VisibilityHighlight radar = Camera.main.GetComponent<VisibilityHighlight>();
		Assert.True(radar.highlightTex.IsCreated());
		// The radar's render texture must exist and be the texture bound as the _VisibilityMask
		// shader global.
		Assert.Same(radar.highlightTex, Engine.ShaderGlobal("_VisibilityMask"));
		// The mask is rendered and mapped at the screen's 960x640 aspect.
		Assert.Equal(1.5f, GameObject.Find("ViewAreaHighlightTempCam").camera.aspect);
		Matrix4x4 mask = (Matrix4x4)Engine.ShaderGlobal("_VisibilityMaskMat matrix");
		// The mask matrix's x scale must equal its y scale divided by the 1.5 aspect, to five
		// decimal places.
		Assert.Equal(mask[1, 1] / 1.5f, mask[0, 0], 5);
		GridMesh grid = new GridMesh();
		grid.Build(2, 2);
		Assert.All(grid.mesh.vertices, v => Assert.InRange(v.y, 0f, 1f));

		HealthBars bars = (HealthBars)UnityEngine.Object.FindObjectOfType(typeof(HealthBars));
		// One bar request gives three particles on the next frame and none on the frame after, so
		// a bar lasts only for the frame it is requested in.
		HealthBars.RequestBar(Vector3.zero, 0.5f, Color.green, Color.red);
		player.Frames(1);
		Assert.Equal(3, bars.particleEmitter.particles.Length);
		player.Frames(1);
		Assert.Empty(bars.particleEmitter.particles);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(ScreenSideMarker)));
		Assert.NotEmpty(Actor.GetCreeps());
		Play.NoErrors();
	}
}
