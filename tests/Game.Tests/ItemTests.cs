using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class ItemTests
{
	/// <summary>The centre of a marine's icon on the HUD (Healer, Tank, Sniper, Mech from the top).</summary>
	static Vector2 Icon(int index) { return new Vector2(64, 154 + 136 * index); }

	static ConsumeableContainer Carried(Marine m) { return m.availableContainers[0]; }

	[Fact]
	public void DraggingFromTheIconsThrowsGrenadesHealsCloaksAndPlacesTheTurret()
	{
		Player player = ObjectiveRuleTests.Scene("############", "#C........Z#", "#H.........#", "#t.....S...#", "#N.........#", "#X.........#", "############");
		Marine healer = Sortie.Marine("Healer"), tank = Sortie.Marine("Tank"), sniper = Sortie.Marine("Sniper"), mech = Sortie.Marine("Mech");

		Sortie.Drag(player, Icon(1), Sortie.OnScreen(10, 3));
		player.Frames(2);
		Assert.Equal(3, Carried(tank).uses);
		Critter target = null;
		for (int i = 0; i < 100 && target == null; i++)
		{
			player.Frames(1);
			target = Actor.GetCreeps().FirstOrDefault(c => Vector3.Distance(c.GetVisualPosition(), tank.GetVisualPosition()) < 5 && TileMap.instance.LOS(tank.GetTile(), c.GetTile()));
		}
		Sortie.Drag(player, Icon(1), Sortie.OnScreen(target.GetVisualPosition()));
		player.Frames(2);
		Assert.Equal(2, Carried(tank).uses);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Grenade)));
		Sortie.Drag(player, Icon(1), Sortie.OnScreen(target.GetVisualPosition()));
		Assert.Equal(2, Carried(tank).uses);

		Sortie.Drag(player, Icon(0), Sortie.OnScreen(tank.GetVisualPosition()));
		for (int i = 0; i < 90 && Carried(healer) != null && Carried(healer).uses == 2; i++) player.Frames(1);
		Assert.Equal(1, Carried(healer).uses);
		Assert.True(tank.currentHealth > 50);

		Sortie.Drag(player, Icon(2), Sortie.OnScreen(5, 1));
		player.Frames(2);
		Assert.True(sniper.IsStealthed());
		player.Frames(35);
		Sortie.Drag(player, Icon(2), Sortie.OnScreen(5, 1));
		player.Frames(2);
		Assert.False(sniper.IsStealthed());

		Sortie.Drag(player, Icon(3), Sortie.OnScreen(2, 1));
		for (int i = 0; i < 60 && !Actor.GetMarines().Any(m => m is StaticMarine); i++) player.Frames(1);
		Assert.Contains(Actor.GetMarines(), m => m is StaticMarine);
		Play.NoErrors();
	}

	[Fact]
	public void AStealthCreepCloaksAndIsSeenAgain()
	{
		Player player = Sortie.Load("Purge");
		for (int i = 0; i < 10 && InGameState.instance.IsPaused; i++) Sortie.Tap(player);
		bool cloaked = false, seen = false;
		for (int i = 0; i < 600 && !(cloaked && seen); i++)
		{
			player.Frames(1);
			foreach (Critter c in Actor.GetCreeps().Where(c => c is StealthCreep))
			{
				cloaked |= c.IsStealthed();
				seen |= cloaked && !c.IsStealthed();
			}
		}
		Assert.True(cloaked);
		Assert.True(seen);
	}
}

public class BonusTests
{
	[Fact]
	public void WithEnoughStarsTheSquadAndItsItemsStartWithTheBonusesOncePerUnit()
	{
		Play.Boot();
		Play.Win("First Contact", 9000);
		Play.Win("Hold the Line", 9000);
		Play.Win("Breach", 9000);
		Assert.Equal(9, LevelManager.totalStars);

		Player player = Sortie.Load("Queen", newSave: false);
		Marine tank = Sortie.Marine("Tank");
		Assert.Equal(2 * 1.05f, tank.speed, 3);
		Assert.Equal(0.95f, tank.damageFromNormal, 3);

		InGameState.instance.Retry("test");
		player.Frames(5);
		Assert.Equal(2 * 1.05f, Sortie.Marine("Tank").speed, 3);

		Marine healer = Sortie.Marine("Healer");
		HealthPack pack = healer.availableContainers[0].prefab.GetComponent<HealthPack>();
		Assert.Equal(50, pack.healPoints);
		HealthPack placed = (HealthPack)UnityEngine.Object.Instantiate(pack);
		Assert.Equal(50 * 1.05f, placed.healPoints, 3);
	}

	[Fact]
	public void AVictoryThatCrossesABonusShowsItAndTheAchievementsListItActive()
	{
		Player player = Sortie.Engage();
		for (int i = 0; i < 900 && !InGameState.instance.victory; i++) player.Frames(1);
		player.Frames(2);
		Assert.True(InGameState.instance.newProgressBonus);
		Assert.NotNull(Play.Control("and unlocked the \"Aim\" achievement"));
		player.Press("OK");
		player.Frames(2);
		Assert.False(InGameState.instance.newProgressBonus);
		Assert.NotNull(Play.Control("VICTORY"));

		player.Press("COMPLETE MISSION");
		player.Frames(8);
		player.Press("StarProgressButtonNew");
		player.Frames(5);
		Assert.Equal(GUIStateManager.sceneState.StarProgressScreen, GUIStateManager.CurrentSceneState);
		Assert.NotEqual("ProgressBonusRequiredInactive", Play.Control("2 STARS").Style);
		Assert.Equal("ProgressBonusRequiredInactive", Play.Control("4 STARS").Style);
	}
}
