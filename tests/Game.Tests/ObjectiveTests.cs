/*
 * Checks the map objectives, doors and keys, and the defeat rules. One test plays the shipped Hold
 * the Line mission through Sortie.Load. The other tests build small text-map scenes with
 * ObjectiveRuleTests.Scene. Each test orders marines with Sortie.WalkTo, which taps popups away
 * and reports whether the marine reached its tile in time. It then reads objective state after a
 * counted number of frames, or steps frame by frame up to a cap until victory or defeat is set.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class ObjectiveTests
{
	/// <summary>
	/// Returns the first objective of type T found in the loaded scene.
	/// </summary>
	static T Objective<T>() where T : MapObjective { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }

	[Fact]
	public void AKeyOpensTheDoorsItsPatternsMatchAndTheObjectivesBringVictory()
	{
		Player player = Sortie.Load("Hold the Line");
		// The mission opens paused behind a popup, and one tap resumes it.
		Assert.True(InGameState.instance.IsPaused);
		Sortie.Tap(player);
		Assert.False(InGameState.instance.IsPaused);
		Sortie.ZoomOut(player);
		TileMap map = TileMap.instance;
		Assert.Equal(TileType.SolidWall, map.GetTile(6, 3).type);
		// The wall at (6,3) first cuts (1,2) off from (8,2) completely.
		Assert.Null(map.FindShortestPath(map.GetTile(1, 2), map.GetTile(8, 2), false));

		Marine sniper = Sortie.Marine("Sniper"), tank = Sortie.Marine("Tank"), healer = Sortie.Marine("Healer");
		Assert.True(Sortie.WalkTo(player, sniper, 5, 1));
		Assert.Equal(TileType.SolidWall, map.GetTile(6, 3).type);
		// Reaching (5,1) leaves the wall in place, but reaching (4,2) turns both (6,3) and (6,2)
		// to floor within 3 frames.
		Assert.True(Sortie.WalkTo(player, sniper, 4, 2));
		player.Frames(3);
		Assert.Equal(TileType.Floor, map.GetTile(6, 3).type);
		Assert.Equal(TileType.Floor, map.GetTile(6, 2).type);

		Assert.True(Sortie.WalkTo(player, sniper, 10, 2));
		player.Frames(2);
		Assert.True(Objective<VisitObjective>().IsSatisfied());
		// Once satisfied, the visit objective stays satisfied after the sniper moves on to (11,2).
		Assert.True(Sortie.WalkTo(player, sniper, 11, 2));
		Assert.True(Objective<VisitObjective>().IsSatisfied());

		Marine mech = Sortie.Marine("Mech");
		Assert.True(Sortie.WalkTo(player, tank, 10, 4));
		Assert.True(Sortie.WalkTo(player, mech, 12, 1));
		player.Frames(2);
		Assert.All(UnityEngine.Object.FindObjectsOfType(typeof(TakeAndHoldObjective)), o => Assert.True(((MapObjective)o).IsSatisfied()));
		Assert.True(Sortie.WalkTo(player, healer, 10, 3));
		// The timed objective needs the healer to stay: it is not satisfied at once, but is after
		// 50 frames.
		Assert.False(Objective<TimedObjective>().IsSatisfied());
		player.Frames(50);
		Assert.True(Objective<TimedObjective>().IsSatisfied());

		for (int i = 0; i < 600 && !InGameState.instance.victory; i++) player.Frames(1);
		Assert.True(Objective<SurviveObjective>().IsSatisfied());
		Assert.True(InGameState.instance.victory);
		Play.NoErrors();
	}
}

public class ObjectiveRuleTests
{
	/// <summary>A small mission scene of the host's kind, from the given text map, played as First Contact.</summary>
	public static Player Scene(params string[] rows) { return Scene("Rules", rows); }

	/// <summary>A small mission scene whose spawn points send the waves of the named mission.</summary>
	public static Player Scene(string wavesOf, string[] rows)
	{
		Player player = Play.Boot();
		// The scene is registered under the name "Rules" and is built from the given rows.
		// Selecting First Contact's chapter and mission first gives the loaded scene a current
		// mission.
		Engine.AddScene("Rules", () => Scenes.BuildMission(wavesOf, rows));
		Mission m = Play.Mission("First Contact");
		LevelManager.SelectChapter(m.GetChapter());
		LevelManager.SelectMission(m);
		Application.LoadLevel("Rules");
		player.Frames(5);
		return player;
	}

	static T[] All<T>() where T : MapObjective { return UnityEngine.Object.FindObjectsOfType(typeof(T)) as T[]; }

	[Fact]
	public void HoldingCountsOnlyWhileThereLeavingResetsTheTimerAndTooFewMarinesIsADefeat()
	{
		Player player = Scene("#######", "#C....#", "#HA.O.#", "#T....#", "#A....#", "#######");
		Marine healer = Sortie.Marine("Healer"), tank = Sortie.Marine("Tank");
		TakeAndHoldObjective near = All<TakeAndHoldObjective>().First(o => o.x_pos == 2);

		Assert.True(Sortie.WalkTo(player, healer, 2, 3));
		player.Frames(2);
		Assert.True(near.IsSatisfied());
		// The 20-frame limit makes this walk short. Ten frames later, the objective at x 2 no
		// longer counts.
		Assert.True(Sortie.WalkTo(player, healer, 4, 3, 20));
		player.Frames(10);
		Assert.False(near.IsSatisfied());
		Assert.True(Sortie.WalkTo(player, healer, 3, 3));
		// The healer leaves for (3,3) and comes back, so the timed count must start over: it is
		// still unmet after 30 frames and met only after 60.
		Assert.True(Sortie.WalkTo(player, healer, 4, 3));
		player.Frames(30);
		Assert.False(All<TimedObjective>()[0].IsSatisfied());
		player.Frames(30);
		Assert.True(All<TimedObjective>()[0].IsSatisfied());

		// Losing the tank leaves too few marines, and defeat must follow within 50 frames.
		tank.ApplyDamage(1000, DamageType.Normal, Vector3.zero);
		player.Frames(50);
		Assert.True(InGameState.instance.defeat);
		Assert.Equal("Too few squad members left to complete mission", InGameState.instance.defeatReason);
	}

	[Fact]
	public void AFailingCountdownStartsSatisfiedAndEndsInDefeat()
	{
		Player player = Scene("#######", "#C....#", "#H.F.Z#", "#######");
		SurviveObjective deadline = All<SurviveObjective>()[0];
		// A countdown objective counts as satisfied from the start and ends in defeat when time
		// runs out, within a cap of 1000 frames.
		Assert.True(deadline.IsSatisfied());
		for (int i = 0; i < 1000 && !InGameState.instance.defeat; i++) player.Frames(1);
		Assert.Equal("You failed to complete the mission on time", InGameState.instance.defeatReason);
	}

	[Fact]
	public void AHurtMarineWithNoHealthPackLeftIsADefeatAndFullHealthWins()
	{
		Player player = Scene("#######", "#C....#", "#t..Y.#", "#######");
		player.Frames(40);
		Assert.True(InGameState.instance.defeat);
		Assert.Equal("No longer possible\nto heal all the marines", InGameState.instance.defeatReason);

		// These rows differ from the previous map in one letter only, and this map must end in
		// victory.
		player = Scene("#######", "#C....#", "#T..Y.#", "#######");
		player.Frames(40);
		Assert.True(All<healthyMarinesObjective>()[0].IsSatisfied());
		Assert.True(InGameState.instance.victory);
	}

	[Fact]
	public void KillAllNamedCountsOnlyCreepsOfThatName()
	{
		Player player = Scene("##########", "#C......Z#", "#N....Q..#", "#X.....S.#", "##########");
		player.Frames(10);
		Assert.Contains(Actor.GetCreeps(), c => c.name == "Soldier");
		KillAllObjective named = All<KillAllObjective>()[0];
		Assert.True(named.IsSatisfied());
		// The named kill objective holds while only Soldier creeps exist. It is checked one frame
		// after a Shooter first appears.
		for (int i = 0; i < 400 && !Actor.GetCreeps().Any(c => c.name == "Shooter"); i++) player.Frames(1);
		player.Frames(1);
		Assert.False(named.IsSatisfied());
	}

	[Fact]
	public void KeyPatternsAreCommaSeparatedGlobsAndAClosingDoorCrushesWhoStandsInIt()
	{
		// Patterns are comma-separated and match case-insensitively. "?" matches exactly one
		// character, and a pattern of only blanks and commas matches nothing.
		Assert.True(Key.GlobMatch("a-*, *-boss", "a-1"));
		Assert.True(Key.GlobMatch("a-*, *-boss", "B-BOSS"));
		Assert.True(Key.GlobMatch("door-?", "door-7"));
		Assert.False(Key.GlobMatch("door-?", "door-17"));
		Assert.False(Key.GlobMatch("zzz-*", "a-1"));
		Assert.False(Key.GlobMatch(" , ", "a-1"));

		Player player = Scene("########", "#C....Z#", "#H.k.D.#", "########");
		Door door = (Door)UnityEngine.Object.FindObjectOfType(typeof(Door));
		Marine healer = Sortie.Marine("Healer");
		Assert.True(Sortie.WalkTo(player, healer, 3, 1));
		player.Frames(3);
		Assert.False(door.closed);
		Assert.True(Sortie.WalkTo(player, healer, 5, 1));
		// The door is closed while the healer stands in it. Within 2 frames the marine list is
		// empty, and the door tile is a solid wall.
		door.Close();
		player.Frames(2);
		Assert.Empty(Actor.GetMarines());
		Assert.Equal(TileType.SolidWall, door.GetTile().type);
	}
}
