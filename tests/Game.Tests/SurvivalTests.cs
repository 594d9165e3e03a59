/*
 * Tests for survival mode that drive a simulated player by booting, pressing named controls and
 * advancing frames, then checking game singletons such as Scoring, InGameState and
 * GUIStateManager. Map and Arena build the two common starting points: the survival map, and a
 * running Arena mission with its intro popup dismissed. NextWave and NextPowerUp poll frame by
 * frame until the on-screen button or a pickup appears, so tests wait on game events rather than
 * on fixed delays. Each test starts from Play.Boot or a helper that calls it, and then relies on
 * the static game state that the boot sets up.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class SurvivalTests
{
	/// <summary>
	/// Looks up a mission by its label, so the tests can read its lock state and saved best score.
	/// </summary>
	static Mission Survival(string label) { return Play.Mission(label); }

	/// <summary>
	/// Opens the survival map from the boot menu; the five frames let the map GUI draw before
	/// callers query its controls.
	/// </summary>
	static Player Map()
	{
		Player player = Play.Boot();
		player.Press("SURVIVAL");
		player.Frames(5);
		return player;
	}

	/// <summary>Starts the Arena from the survival map and dismisses its intro popup.</summary>
	static Player Arena()
	{
		Player player = Map();
		player.Press("ARENA");
		player.Frames(5);
		// The Arena opens paused behind its intro popup; this check confirms that before
		// Sortie.Tap dismisses it.
		Assert.True(InGameState.instance.IsPaused);
		Sortie.Tap(player);
		return player;
	}

	/// <summary>
	/// Clicks the next-wave button at the centre of its drawn rectangle once the button has been
	/// drawn.
	/// </summary>
	static void NextWave(Player player)
	{
		Func<Drawn> find = () => Engine.Drawn.LastOrDefault(d => d.Kind == "Button" && d.Text == "" && d.Style == "");
		// Polls for up to 100 frames; if the button never appears, button stays null and the click
		// throws, which fails the test.
		for (int i = 0; i < 100 && find() == null; i++) player.Frames(1);
		Drawn button = find();
		player.Click(button.Rect.center.x, button.Rect.center.y);
	}

	[Fact]
	public void TheSurvivalMapShowsEachMissionWithItsBestScoreAndOnlyOpenOnesLoad()
	{
		Player player = Map();
		// On a fresh save only the Arena is open, so it alone gets the active button style.
		Assert.Equal(GUIStateManager.sceneState.SurvivalMap, GUIStateManager.CurrentSceneState);
		Assert.Equal("SurvivalButton", Play.Control("ARENA").Style);
		Assert.Equal("SurvivalButtonInactive", Play.Control("DEPOT").Style);
		Assert.Equal("SurvivalButtonInactive", Play.Control("BUNKER").Style);
		Assert.NotNull(Play.Control("Highscore"));

		// Pressing a locked mission opens its shop panel (showShop 1) in place of the map buttons,
		// and BackButton sets it back to -1.
		player.Press("DEPOT");
		player.Frames(3);
		SurvivalMap map = UnityEngine.Object.FindObjectOfType(typeof(SurvivalMap)) as SurvivalMap;
		Assert.Equal(1, map.showShop);
		Assert.Null(Play.Control("ARENA"));
		player.Press("BackButton");
		player.Frames(3);
		Assert.Equal(-1, map.showShop);
		Assert.Equal(GUIStateManager.sceneState.SurvivalMap, GUIStateManager.CurrentSceneState);

		player.Press("ARENA");
		player.Frames(3);
		// An open mission loads its scene directly.
		Assert.Equal("Survival1", Application.loadedLevelName);
	}

	[Fact]
	public void WithoutTheStoreTheSurvivalButtonLoadsTheFirstSurvivalMission()
	{
		Player player = Play.Boot();
		// With the store text off, the SURVIVAL button skips the map and loads the first survival
		// scene.
		LevelManager.Instance.showAppStoreText = false;
		player.Frames(2);
		player.Press("SURVIVAL");
		player.Frames(3);
		Assert.Equal("Survival1", Application.loadedLevelName);
	}

	[Fact]
	public void ASurvivalMissionOpensWhenFreeSociallyUnlockedOrBought()
	{
		Player player = Map();
		Assert.False(Survival("Arena").isLocked);
		Assert.True(Survival("Depot").isLocked);
		Assert.True(Survival("Bunker").isLocked);

		// Depot opens through the social unlock and Bunker through the product purchase; leaving
		// and re-entering the map makes it read the lock state again.
		SaveManager.SetSocialUnlockedSurvival();
		SaveManager.SetProductBuyState("com.example.bunker", true);
		player.Press("BackButton"); player.Frames(5);
		player.Press("SURVIVAL"); player.Frames(5);
		Assert.False(Survival("Depot").isLocked);
		Assert.False(Survival("Bunker").isLocked);
		Assert.Equal("SurvivalButton", Play.Control("BUNKER").Style);
	}

	[Fact]
	public void WavesComeOnTheTimerTheButtonCallsTheNextAtOnceAndKillsScoreWithTheMultiplier()
	{
		Player player = Map();
		player.Press("ARENA");
		// Waits up to 20 frames for the first creep and records the time of that spawn.
		for (int i = 0; i < 20 && Actor.GetCreeps().Count == 0; i++) player.Frames(1);
		float firstSpawn = Time.time;
		Sortie.Tap(player);
		Assert.False(InGameState.instance.IsPaused);
		WaveTimeObjective timer = (WaveTimeObjective)UnityEngine.Object.FindObjectOfType(typeof(WaveTimeObjective));
		// Waits up to 200 frames for the wave counter to reach 1.
		for (int i = 0; i < 200 && timer.currentWave < 1; i++) player.Frames(1);
		Assert.Equal(1, timer.currentWave);
		// The wave's second soldier waited for the first to leave the spawn tile; the next wave is
		// timed from the first.
		Assert.True(Time.time > firstSpawn + 0.5f);
		// The next wave is due 10 seconds after the first spawn, checked to 3 decimal places.
		Assert.Equal(firstSpawn + 10, timer.referenceSpawnPoint.spawnTime, 3);
		player.Frames(1);
		Assert.NotNull(Play.Control("Wave 1"));
		// The announcement stays for its five seconds.
		player.Frames(50);
		Assert.NotNull(Play.Control("Wave 1"));

		// Calling a wave early sets the multiplier to 2, and within 12 frames the counter rises
		// and new creeps spawn.
		int wave = timer.currentWave, creeps = Actor.GetCreeps().Count;
		NextWave(player);
		Assert.Equal(2, Scoring.CurrentMultiplier);
		player.Frames(12);
		Assert.Equal(wave + 1, timer.currentWave);
		Assert.True(Actor.GetCreeps().Count > creeps);

		Critter creep = Actor.GetCreeps().First();
		int before = Scoring.survivalScore;
		int worth = creep.survivalScore;
		// The kill is scored with the multiplier: a creep worth 5 adds 10.
		creep.ApplyDamage(10000, DamageType.Normal, Vector3.zero);
		Assert.Equal(before + worth * 2, Scoring.survivalScore);
		Play.NoErrors();
	}

	[Fact]
	public void AfterTheLastWaveTheWavesLoopStrongerAndTheMultipliersRunOut()
	{
		Player player = Arena();
		SpawnPoint reference = ((WaveTimeObjective)UnityEngine.Object.FindObjectOfType(typeof(WaveTimeObjective))).referenceSpawnPoint;
		// The creep type that the waves loop back to once the last wave has passed.
		Actor looped = reference.spawnWaves[reference.survivalLoopFrom].creepPrefab;
		Func<bool> stronger = () => Actor.GetCreeps().Any(c => c.name == looped.name && c.health > looped.health);
		// Calls four waves early, then waits up to 900 frames for a creep of the looped type whose
		// health is above its prefab's.
		for (int i = 0; i < 4; i++) { player.Frames(3); NextWave(player); }
		for (int i = 0; i < 900 && !stronger(); i++) player.Frames(1);
		Assert.True(stronger());

		Assert.Equal(2, Scoring.CurrentMultiplier);
		// Once no more waves are called early, the multiplier runs down to 0 within 400 frames.
		for (int i = 0; i < 400 && Scoring.CurrentMultiplier > 0; i++) player.Frames(1);
		Assert.Equal(0, Scoring.CurrentMultiplier);
	}

	/// <summary>Plays until a power-up lies on the map (at most 20 s) and returns it.</summary>
	static UnlockConsumeable NextPowerUp(Player player)
	{
		for (int i = 0; i < 300 && UnityEngine.Object.FindObjectOfType(typeof(UnlockConsumeable)) == null; i++) player.Frames(1);
		return (UnlockConsumeable)UnityEngine.Object.FindObjectOfType(typeof(UnlockConsumeable));
	}

	[Fact]
	public void PowerUpsAppearAMarineTakesThemTheyExpireAndTheNextWaveButtonClearsThem()
	{
		Player player = Arena();
		Sortie.ZoomOut(player);
		UnlockConsumeable powerUp = NextPowerUp(player);
		Assert.NotNull(powerUp);
		// Only a multiplier power-up changes CurrentMultiplier, so the later check depends on the
		// kind of pickup.
		bool multiplier = powerUp.consumeable.GetDeployableObject() is ScoreMultiplier;
		Sortie.Centre(player);
		Marine healer = Sortie.Marine("Healer");
		Assert.True(Sortie.WalkTo(player, healer, powerUp.x_pos, powerUp.y_pos));
		player.Frames(2);
		// Unity's overloaded == reports a destroyed object as null; Assert.Null would still see
		// the live reference.
		Assert.True(powerUp == null);
		if (multiplier) Assert.Equal(2, Scoring.CurrentMultiplier);

		// A power-up that nobody picks up is still there after 140 frames and gone by 155.
		UnlockConsumeable unused = NextPowerUp(player);
		player.Frames(140);
		Assert.True(unused != null);
		player.Frames(15);
		Assert.True(unused == null);

		Assert.NotNull(NextPowerUp(player));
		// Calling the next wave removes every power-up lying on the map.
		NextWave(player);
		player.Frames(2);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(UnlockConsumeable)));
	}

	[Fact]
	public void WhenTheSquadFallsTheRunIsScoredSavedAndShownOnTheSurvivalMap()
	{
		Player player = Arena();
		player.Frames(100);
		int creepScore = Scoring.survivalScore;
		// Loops over a copy, so changes to the marine list caused by the kills do not affect the
		// loop.
		foreach (Marine m in Actor.GetMarines().ToArray()) m.ApplyDamage(10000, DamageType.Normal, Vector3.zero);
		for (int i = 0; i < 60 && !InGameState.instance.defeat; i++) player.Frames(1);
		Assert.True(InGameState.instance.defeat);
		// The final score equals the creep score reached before the squad fell, and it is saved as
		// the Arena's best score.
		Assert.Equal(creepScore, Scoring.score);
		Assert.Equal(creepScore, Survival("Arena").score);
		player.Frames(2);
		Assert.NotNull(Play.Control("SURVIVAL"));

		// Completing the mission returns to the survival map, which shows the saved score as a
		// control.
		player.Press("COMPLETE MISSION");
		player.Frames(8);
		Assert.Equal(GUIStateManager.sceneState.SurvivalMap, GUIStateManager.CurrentSceneState);
		Assert.NotNull(Play.Control("" + creepScore));

		// A later, lower result does not replace the best score.
		Play.Win("Arena", creepScore - 1);
		Assert.Equal(creepScore, Survival("Arena").score);
		Play.NoErrors();
	}
}
