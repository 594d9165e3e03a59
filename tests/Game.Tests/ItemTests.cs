/*
 * Plays items and stealth through the HUD. Each drag starts on a marine's icon and ends on a map
 * point or a creep, and each check waits a capped number of frames. The item in use is the
 * marine's first available container, whose uses count shows whether a drag was spent. BonusTests
 * then checks star bonuses: the squad's stats, their items and a placed turret are scaled once,
 * and a victory that reaches a new bonus shows a popup and marks the bonus on the achievements
 * screen.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class ItemTests
{
	/// <summary>The centre of a marine's icon on the HUD (Healer, Tank, Sniper, Mech from the top).</summary>
	static Vector2 Icon(int index) { return new Vector2(64, 154 + 136 * index); }

	/// <summary>
	/// Only the first container is looked at, whatever else the marine carries.
	/// </summary>
	public static ConsumeableContainer Carried(Marine m) { return m.availableContainers[0]; }

	[Fact]
	public void DraggingFromTheIconsThrowsGrenadesHealsCloaksAndPlacesTheTurret()
	{
		Player player = ObjectiveRuleTests.Scene("############", "#C........Z#", "#H.........#", "#t.....S...#", "#N.........#", "#X.........#", "############");
		Marine healer = Sortie.Marine("Healer"), tank = Sortie.Marine("Tank"), sniper = Sortie.Marine("Sniper"), mech = Sortie.Marine("Mech");

		// Icon(1) is the tank's icon at (64, 290), since rows start at y 154 and are 136 pixels
		// apart; dropping it at OnScreen(10, 3) must spend no use, so uses stay at 3.
		Sortie.Drag(player, Icon(1), Sortie.OnScreen(10, 3));
		player.Frames(2);
		Assert.Equal(3, Carried(tank).uses);
		Critter target = null;
		for (int i = 0; i < 100 && target == null; i++)
		{
			player.Frames(1);
			// A target counts only within distance 5 of the tank and in its line of sight, found
			// within 100 frames.
			target = Actor.GetCreeps().FirstOrDefault(c => Vector3.Distance(c.GetVisualPosition(), tank.GetVisualPosition()) < 5 && TileMap.instance.LOS(tank.GetTile(), c.GetTile()));
		}
		Sortie.Drag(player, Icon(1), Sortie.OnScreen(target.GetVisualPosition()));
		player.Frames(2);
		Assert.Equal(2, Carried(tank).uses);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Grenade)));
		// Repeating the drag at once, with no frame run, must leave the uses at 2.
		Sortie.Drag(player, Icon(1), Sortie.OnScreen(target.GetVisualPosition()));
		Assert.Equal(2, Carried(tank).uses);

		Sortie.Drag(player, Icon(0), Sortie.OnScreen(tank.GetVisualPosition()));
		// Waits up to 90 frames for the healer's uses to drop from 2; the null check keeps the
		// loop from failing if the container is gone.
		for (int i = 0; i < 90 && Carried(healer) != null && Carried(healer).uses == 2; i++) player.Frames(1);
		Assert.Equal(1, Carried(healer).uses);
		Assert.True(tank.currentHealth > 50);

		Sortie.Drag(player, Icon(2), Sortie.OnScreen(5, 1));
		player.Frames(2);
		Assert.True(sniper.IsStealthed());
		player.Frames(35);
		// After 35 more frames, a second drag from the sniper's icon must end the cloak.
		Sortie.Drag(player, Icon(2), Sortie.OnScreen(5, 1));
		player.Frames(2);
		Assert.False(sniper.IsStealthed());

		// Icon(3) is the mech's icon at (64, 562).
		Sortie.Drag(player, Icon(3), Sortie.OnScreen(2, 1));
		for (int i = 0; i < 60 && !Actor.GetMarines().Any(m => m is StaticMarine); i++) player.Frames(1);
		Marine turret = Actor.GetMarines().Single(m => m is StaticMarine);
		// The turret counts as having fired once lastAttackTime leaves 0, within 200 frames.
		for (int i = 0; i < 200 && turret.weapon.lastAttackTime == 0; i++) player.Frames(1);
		Assert.True(turret.weapon.lastAttackTime > 0);
		Play.NoErrors();
	}

	[Fact]
	public void AStealthCreepCloaksAndIsSeenAgainWithItsLoopsExtraDamageOnce()
	{
		Player player = Sortie.Load("Purge");
		// Taps up to 10 times until the game is no longer paused.
		for (int i = 0; i < 10 && InGameState.instance.IsPaused; i++) Sortie.Tap(player);
		bool cloaked = false;
		int seenFrames = 0;
		// Runs until a stalker has cloaked and visible stalkers have been checked on more than 20
		// frames, at most 600 frames.
		for (int i = 0; i < 600 && !(cloaked && seenFrames > 20); i++)
		{
			player.Frames(1);
			foreach (StealthCreep c in Actor.GetCreeps().OfType<StealthCreep>())
			{
				// What a survival spawn point gives a stalker on a later loop.
				c.damageModifier = 0.5f;
				cloaked |= c.IsStealthed();
				// cloaked is shared by all stalkers, so once any one has cloaked, every visible
				// stalker is checked.
				if (!cloaked || c.IsStealthed()) continue;
				seenFrames++;
				// With damageModifier 0.5 the expected damage is the prefab's damage times 1.5 on
				// every checked frame, so the extra must not pile up from frame to frame.
				Assert.Equal(c.weaponPrefab.damage * 1.5f, c.weapon.damage);
			}
		}
		Assert.True(cloaked);
		Assert.True(seenFrames > 20);
	}
}

public class BonusTests
{
	[Fact]
	public void WithEnoughStarsEveryBonusIsListedActiveAndTheSquadAndItsItemsStartWithItOncePerUnit()
	{
		Player player = Play.Boot();
		foreach (Mission m in LevelManager.Campaigns.SelectMany(c => c.chapters).SelectMany(c => c.missions)) Play.Win(m.container.label, 23000);
		// Every mission won at 23000 is expected to give 27 stars in all.
		Assert.Equal(27, LevelManager.totalStars);
		player.Press("StarProgressButton"); player.Frames(5);
		// Every bonus's star label must then show the ProgressBonusRequired style.
		Assert.All(ProgressManager.GetAllBonuses(), b => Assert.Equal("ProgressBonusRequired", Play.Control(b.starsRequired + " STARS").Style));

		player = Sortie.Load("Queen", newSave: false);
		Marine tank = Sortie.Marine("Tank"), healer = Sortie.Marine("Healer"), sniper = Sortie.Marine("Sniper"), mech = Sortie.Marine("Mech");
		// The expected values are written as products: speed 2 × 1.05 = 2.1, damage taken 0.95,
		// turn time 0.5 / 1.05 ≈ 0.476, weapon damage 5 × 1.1 = 5.5 and 3 × 1.1 = 3.3, cooldowns
		// times 0.9, stealth speed 1.05 × 1.05 ≈ 1.1025, each to three decimals.
		Assert.Equal(2 * 1.05f, tank.speed, 3);
		Assert.Equal(0.95f, tank.damageFromNormal, 3);
		Assert.Equal(0.5f / 1.05f, tank.turnToNewTargetTime, 3);
		Assert.Equal(5 * 1.1f, healer.weapon.damage, 3);
		Assert.Equal(3 * 1.1f, mech.weapon.damage, 3);
		Assert.Equal(1.5f * 0.9f, sniper.weapon.coolDown, 3);
		Assert.Equal(0.5f * 0.9f, tank.weapon.coolDown, 3);
		Assert.Equal(1.05f * 1.05f, sniper.stealthSpeed, 3);

		// After a retry the tank's speed is still 2.1, not 2.1 × 1.05, so the bonus is not applied
		// twice.
		InGameState.instance.Retry("test");
		player.Frames(5);
		Assert.Equal(2 * 1.05f, Sortie.Marine("Tank").speed, 3);

		HealthPack pack = ItemTests.Carried(Sortie.Marine("Healer")).prefab.GetComponent<HealthPack>();
		Assert.Equal(50, pack.healPoints);
		// The prefab keeps 50 heal points, while a copy made by Instantiate gets 50 × 1.05 = 52.5.
		Assert.Equal(50 * 1.05f, ((HealthPack)UnityEngine.Object.Instantiate(pack)).healPoints, 3);
		DeployableGrenade grenade = ItemTests.Carried(Sortie.Marine("Tank")).prefab.GetComponent<DeployableGrenade>();
		// The grenade's copy must deal 100 × 1.1 = 110 at its centre.
		Assert.Equal(100 * 1.1f, ((DeployableGrenade)UnityEngine.Object.Instantiate(grenade)).GetComponent<Grenade>().damageAtCenter, 3);
		StaticMarine turret = ItemTests.Carried(Sortie.Marine("Mech")).prefab.GetComponent<StaticMarine>();
		StaticMarine placed = (StaticMarine)UnityEngine.Object.Instantiate(turret, new Vector3(5.5f, 0, 1.5f), Quaternion.identity);
		player.Frames(1);
		// The turret placed by Instantiate has 5.5 damage after one frame has run.
		Assert.Equal(5 * 1.1f, placed.weapon.damage, 3);
	}

	[Fact]
	public void AVictoryThatCrossesABonusShowsItAndTheAchievementsListItActive()
	{
		Player player = Sortie.Engage();
		// Waits up to 900 frames for the victory, then 2 more frames for the popup.
		for (int i = 0; i < 900 && !InGameState.instance.victory; i++) player.Frames(1);
		player.Frames(2);
		Assert.True(InGameState.instance.newProgressBonus);
		Assert.NotNull(Play.Control("and unlocked the \"Aim\" achievement"));
		player.Press("OK");
		player.Frames(2);
		// Pressing OK clears the flag and leaves the VICTORY screen.
		Assert.False(InGameState.instance.newProgressBonus);
		Assert.NotNull(Play.Control("VICTORY"));

		player.Press("COMPLETE MISSION");
		player.Frames(8);
		player.Press("StarProgressButtonNew");
		player.Frames(5);
		Assert.Equal(GUIStateManager.sceneState.StarProgressScreen, GUIStateManager.CurrentSceneState);
		// After this first victory the 2 STARS bonus is no longer inactive, while 4 STARS still
		// is.
		Assert.NotEqual("ProgressBonusRequiredInactive", Play.Control("2 STARS").Style);
		Assert.Equal("ProgressBonusRequiredInactive", Play.Control("4 STARS").Style);
	}
}
