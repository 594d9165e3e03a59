/*
 * Builds small maps through ObjectiveRuleTests.Scene and checks the objects on them: a popup
 * trigger that pauses play until a tap and then disappears, a trigger that switches which spawn
 * point is active while creeps gather at a rally point, and pickups that swap a weapon, kill every
 * creep and heal the squad.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class MapObjectTests
{
	static Player Scene(params string[] rows) { return ObjectiveRuleTests.Scene(rows); }

	[Fact]
	public void AMarineNearAnInfoTriggerPausesTheGameUntilATapAndTheTriggerIsGone()
	{
		Player player = Scene("########", "#C....Z#", "#H..P..#", "########");
		Marine healer = Sortie.Marine("Healer");
		Assert.False(InGameState.instance.IsPaused);
		Sortie.Drag(player, Sortie.OnScreen(healer.GetVisualPosition()), Sortie.OnScreen(3, 1));
		// Drags the healer towards point 3, 1 and waits up to 60 frames for the pause.
		for (int i = 0; i < 60 && !InGameState.instance.IsPaused; i++) player.Frames(1);

		Assert.True(InGameState.instance.IsPaused);
		player.Frames(2);
		Assert.NotNull(Play.Control("Creeps ahead."));
		player.Frames(10);
		// Ten more frames leave the game paused; only the tap below resumes it.
		Assert.True(InGameState.instance.IsPaused);
		Sortie.Tap(player);
		player.Frames(2);
		Assert.False(InGameState.instance.IsPaused);
		// After the tap no PopupTrigger is left, so it cannot fire a second time.
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(PopupTrigger)));
		Play.NoErrors();
	}

	[Fact]
	public void ATriggerSwitchesSpawnPointsAndCreepsMoveOnFromAFullRallyPoint()
	{
		Player player = Scene("#############", "#C#.......Z.#", "#N#..r...R.S#", "#.#.......n.#", "#W#.........#", "#############");
		// The two spawn points are told apart by identifier; north must start switched off.
		SpawnPoint main = ((SpawnPoint[])UnityEngine.Object.FindObjectsOfType(typeof(SpawnPoint))).First(p => p.identifier == "SpawnPoint");
		SpawnPoint north = ((SpawnPoint[])UnityEngine.Object.FindObjectsOfType(typeof(SpawnPoint))).First(p => p.identifier == "north");
		RallyPoint second = GameObject.Find("RallyPoint2").GetComponent<RallyPoint>();
		Assert.False(north.spawningOn);

		// Waits up to 300 frames for any creep to reach RallyPoint2.
		for (int i = 0; i < 300 && !Actor.GetCreeps().Any(c => second.HasCreep(c)); i++) player.Frames(1);
		Assert.Contains(Actor.GetCreeps(), c => second.HasCreep(c));

		Assert.True(Sortie.WalkTo(player, Sortie.Marine("Sniper"), 1, 2));
		player.Frames(2);
		// Walking the sniper to 1, 2 must switch north on and the main spawn point off.
		Assert.True(north.spawningOn);
		Assert.False(main.spawningOn);
		Play.NoErrors();
	}

	[Fact]
	public void PickupsGiveAWeaponKillEveryCreepWithABombAndHealTheSquad()
	{
		Player player = Scene("################", "#C............Z#", "#t............S#", "#HUBh..........#", "################");
		Marine healer = Sortie.Marine("Healer"), tank = Sortie.Marine("Tank");
		// The tank starts at 50 health; the last check needs every marine at full health.
		Assert.Equal(50, tank.currentHealth);

		Assert.True(Sortie.WalkTo(player, healer, 2, 1));
		player.Frames(2);
		// Only the start of the name is compared, so anything after SniperRifle is allowed.
		Assert.StartsWith("SniperRifle", healer.weapon.name);

		for (int i = 0; i < 100 && Actor.GetCreeps().Count == 0; i++) player.Frames(1);
		Assert.NotEmpty(Actor.GetCreeps());
		Assert.True(Sortie.WalkTo(player, healer, 3, 1));
		Critter[] before = Actor.GetCreeps().ToArray();
		Assert.NotEmpty(before);
		player.Frames(1);
		// Every creep alive just before the second pickup must be gone one frame later.
		Assert.All(before, c => Assert.DoesNotContain(c, Actor.GetCreeps()));

		Assert.True(Sortie.WalkTo(player, healer, 4, 1));
		player.Frames(2);
		Assert.All(Actor.GetMarines(), m => Assert.Equal(m.health, m.currentHealth));
		Play.NoErrors();
	}
}
