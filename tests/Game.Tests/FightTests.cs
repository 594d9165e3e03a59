/*
 * Runs short fights on small maps built by ObjectiveRuleTests.Scene and checks damage, creep
 * flight and the effects of creep weapons. Each wait is a loop of single frames with a cap, so a
 * fight that never happens fails at the assertion after the loop instead of running on.
 */
using System;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

public class FightTests
{
	/// <summary>
	/// MechAndTank is the Mech map with one more row.
	/// </summary>
	static readonly string[] Mech = { "##########", "#C......Z#", "#X..S....#", "##########" };
	static readonly string[] MechAndTank = { "##########", "#C......Z#", "#X..S....#", "#T.......#", "##########" };

	[Fact]
	public void ClawsWoundAndKillTheMarineBesideThemAndTheMechsBeamWearsACreepDown()
	{
		Player player = ObjectiveRuleTests.Scene("Rules", Mech);
		Marine mech = Sortie.Marine("Mech");
		// Waits at most 110 frames for the mech's first loss of health.
		for (int i = 0; i < 110 && mech.currentHealth == mech.health; i++) player.Frames(1);
		Assert.True(mech.currentHealth < mech.health);
		// By then every creep must be a Soldier, and at least one must already be hurt.
		Assert.All(Actor.GetCreeps(), c => Assert.Equal("Soldier", c.name));
		Assert.Contains(Actor.GetCreeps(), c => c.currentHealth < c.health);

		// Then waits up to 300 more frames for the mech to be killed.
		for (int i = 0; i < 300 && mech != null; i++) player.Frames(1);
		Assert.True(mech == null);
		Play.NoErrors();
	}

	[Fact]
	public void AHurtCreepFleesAndAHitWhileItHealsDoesNotTurnItBack()
	{
		Player player = ObjectiveRuleTests.Scene("Rules", new[] { "############", "#C#.......Z#", "#X#....S...#", "############" });
		for (int i = 0; i < 100 && Actor.GetCreeps().Count == 0; i++) player.Frames(1);
		Critter soldier = Actor.GetCreeps().First();
		Marine mech = Sortie.Marine("Mech");
		// The property is not public, so it is read through reflection, freshly on each call.
		Func<Critter.Mode> mode = () => (Critter.Mode)typeof(Critter).GetProperty("mode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(soldier);
		soldier.fleeThreshold = 30;
		soldier.reengageThreshold = 50;
		// With flee at 30 and re-engage at 50, 35 damage must put the soldier into flight after
		// one frame. Traced on: healing 15 and taking 5 leaves it 25 below its start, still in
		// flight; a further heal of 20 leaves it 5 below, and it returns to Search.
		soldier.ApplyDamage(35, DamageType.Normal, mech);
		player.Frames(1);
		Assert.Equal(Critter.Mode.Flight, mode());

		soldier.Heal(15);
		soldier.ApplyDamage(5, DamageType.Normal, mech);
		player.Frames(2);
		Assert.Equal(Critter.Mode.Flight, mode());
		soldier.Heal(20);
		player.Frames(1);
		Assert.Equal(Critter.Mode.Search, mode());
	}

	[Fact]
	public void AStunStopsAMarineASlowDownBulletSlowsTheMarinesInRangeAndASteppedSwingDealsItsWholeDamage()
	{
		Player player = ObjectiveRuleTests.Scene("Mission4", Mech);
		Marine mech = Sortie.Marine("Mech");
		// Waits up to 120 frames for the stun.
		for (int i = 0; i < 120 && !mech.IsStunned(); i++) player.Frames(1);
		Assert.True(mech.IsStunned());
		Assert.NotNull(GameObject.Find("StunArc(Clone)"));
		Critter[] creeps = Actor.GetCreeps().ToArray();
		float[] health = creeps.Select(c => c.currentHealth).ToArray();
		player.Frames(20);
		Assert.True(mech.IsStunned());
		// Over 20 stunned frames no creep may lose any health.
		Assert.Equal(health, creeps.Select(c => c.currentHealth));

		player = ObjectiveRuleTests.Scene("Mission5", MechAndTank);
		Marine[] squad = Actor.GetMarines().ToArray();
		// Waits up to 300 frames until every marine carries a Slowed(Clone) child.
		for (int i = 0; i < 300 && squad.Any(m => m.transform.FindChild("Slowed(Clone)") == null); i++) player.Frames(1);
		Assert.All(squad, m => Assert.NotNull(m.transform.FindChild("Slowed(Clone)")));
		Assert.Contains(Actor.GetCreeps(), c => c.weapon is SlowDownGun);

		player = ObjectiveRuleTests.Scene("Mission3", Mech);
		mech = Sortie.Marine("Mech");
		for (int i = 0; i < 110 && mech.currentHealth == mech.health; i++) player.Frames(1);
		Critter brute = Actor.GetCreeps().First();
		Assert.IsType<SteppedMelee>(brute.weapon);
		// The first hit takes exactly weapon.damage off full health, so the stepped swing lands
		// its whole damage at once.
		Assert.Equal(mech.health - brute.weapon.damage, mech.currentHealth);
		Play.NoErrors();
	}
}
