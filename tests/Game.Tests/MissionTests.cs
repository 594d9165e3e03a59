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
		Assert.Equal(1, healer.GetTile().x);

		Sortie.Drag(player, Sortie.OnScreen(healer.transform.position), Sortie.OnScreen(4, 4));
		player.Frames(60);
		Assert.Equal(4, healer.GetTile().x);
		Assert.Equal(4, healer.GetTile().y);

		Sortie.Drag(player, Sortie.OnScreen(healer.transform.position), Sortie.OnScreen(7, 4), 1);
		player.Frames(20);
		Assert.Equal(4, healer.GetTile().x);

		Sortie.Drag(player, Sortie.OnScreen(healer.transform.position), Sortie.OnScreen(9, 4), 1);
		bool wentAround = false;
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
