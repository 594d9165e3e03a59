/*
 * Checks start-up and saved progress. After Play.Boot the game is expected to show the menu with
 * one screen on the stack, log in a commander and list three campaigns. Most tests win missions
 * with set scores through Play.Win and then boot again with newSave: false, to see that
 * completion, scores, stars, unlocks and the last played mission come back for the right
 * commander. Star thresholds, dependency unlocking and a campaign with a repeated mission id are
 * checked as well.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootLogsInTheFirstCommanderAndEndsOnTheMenu()
	{
		Play.Boot();

		Assert.Equal(GUIStateManager.sceneState.Menu, GUIStateManager.CurrentSceneState);
		Assert.Equal(1, GUIStateManager.StackHeight());
		Assert.Equal("Player1", UserManager.instance.username);
		// The campaigns are compared by name and in this order.
		Assert.Equal(new[] { "Story", "Expansion", "Survival" }, LevelManager.Campaigns.Select(c => c.name));
		Play.NoErrors();
	}

	[Fact]
	public void TheFirstCommanderIsSavedAndTheNextBootLogsThemInWithTheirProgress()
	{
		string save = Play.NewSaveFile();
		Play.Boot(newSave: false);
		// The save file is read line by line; the commander must appear as a tab-separated
		// PlayerNames entry before any mission is won, and still after the second boot.
		Assert.Contains("PlayerNames\tPlayer1", File.ReadAllLines(save));
		Play.Win("First Contact", 100);

		Play.Boot(newSave: false);
		Assert.Contains("PlayerNames\tPlayer1", File.ReadAllLines(save));
		Assert.Equal("Player1", UserManager.instance.username);
		Assert.True(Play.Mission("First Contact").isCompleted);
	}

	[Fact]
	public void StartMissionsAreOpenAndOthersWaitForTheirDependencies()
	{
		Play.Boot();

		Assert.False(Play.Mission("First Contact").isLocked);
		Assert.True(Play.Mission("Hold the Line").isLocked);
		Chapter hive = LevelManager.Campaigns[0].chapters[1];
		Assert.True(hive.isLocked);
		Assert.True(Play.Mission("Breach").isLocked);
	}

	[Fact]
	public void VictoryCompletesScoresAndUnlocksAndASecondBootKeepsIt()
	{
		Play.Boot();

		Play.Win("First Contact", 16000);

		Mission first = Play.Mission("First Contact");
		Assert.True(first.isCompleted);
		Assert.Equal(16000, first.score);
		// A score of 16000 gives 2 stars, and with only this mission won the total is also 2.
		Assert.Equal(2, first.stars);
		Assert.Equal(2, LevelManager.totalStars);
		Assert.False(Play.Mission("Hold the Line").isLocked);

		// This boot keeps the save file, so every value checked before it must hold after it.
		Play.Boot(newSave: false);

		Assert.True(Play.Mission("First Contact").isCompleted);
		Assert.Equal(16000, Play.Mission("First Contact").score);
		Assert.False(Play.Mission("Hold the Line").isLocked);
		Assert.Equal(2, LevelManager.totalStars);
	}

	[Fact]
	public void EachCommanderHasTheirOwnSavesAndLastPlayedMission()
	{
		// Booting into Mission1 for 4 frames is expected to log in Developer, so the win at 100
		// counts for that commander only.
		Play.Boot("Mission1", frames: 4);
		Assert.Equal("Developer", UserManager.instance.username);
		Play.Win("First Contact", 100);

		Play.Boot(newSave: false);
		Assert.Equal("Player1", UserManager.instance.username);
		Assert.False(Play.Mission("First Contact").isCompleted);
		// Player1 gets none of Developer's progress: no completion, no last played mission and no
		// stars.
		Assert.Null(LevelManager.lastPlayedMission);
		Assert.Equal(0, LevelManager.totalStars);

		// Logging Developer back in restores its win, its last mission and the 1 star that a score
		// of 100 gives.
		UserManager.instance.Login("Developer");
		Assert.True(Play.Mission("First Contact").isCompleted);
		Assert.Equal("First Contact", LevelManager.lastPlayedMission.container.label);
		Assert.Equal(1, LevelManager.totalStars);
	}

	[Fact]
	public void TheStarsForRatingTheGameAreKeptAtTheNextStart()
	{
		Player player = Play.Boot();
		// With no mission won, the total after this command must equal StarsForRating, both now
		// and after the next boot.
		player.Command("send \"Game State\" RatedApp done");
		Assert.Equal(ProgressManager.StarsForRating(), LevelManager.totalStars);

		Play.Boot(newSave: false);
		Assert.Equal(ProgressManager.StarsForRating(), LevelManager.totalStars);
	}

	[Fact]
	public void TheHigherScoreIsKeptAndStarsFollowTheThresholds()
	{
		Play.Boot();

		Play.Win("First Contact", 23000);
		// The lower second score of 100 must not replace 23000, which stays at 3 stars.
		Play.Win("First Contact", 100);

		Assert.Equal(23000, Play.Mission("First Contact").score);
		Assert.Equal(3, Play.Mission("First Contact").stars);
		MissionContainer c = Play.Mission("First Contact").container;
		// The thresholds are strict: a score equal to scoreForTwoStars is still 1 star, one point
		// more makes 2, and one point above scoreForThreeStars makes 3.
		Assert.Equal(1, Scoring.ScoreToStars(c, c.scoreForTwoStars));
		Assert.Equal(2, Scoring.ScoreToStars(c, c.scoreForTwoStars + 1));
		Assert.Equal(3, Scoring.ScoreToStars(c, c.scoreForThreeStars + 1));
	}

	[Fact]
	public void AMissionWithSeveralDependenciesWaitsForAllOfThem()
	{
		Play.Boot();

		Play.Win("First Contact", 100);
		Play.Win("Hold the Line", 100);
		Play.Win("Breach", 100);
		// After the first three wins the first campaign's second chapter opens and Queen can be
		// played, but Purge stays locked until Queen is won as well.
		Assert.False(LevelManager.Campaigns[0].chapters[1].isLocked);
		Assert.False(Play.Mission("Queen").isLocked);
		Assert.True(Play.Mission("Purge").isLocked);

		Play.Win("Queen", 100);
		Assert.False(Play.Mission("Purge").isLocked);
	}

	[Fact]
	public void ADuplicateMissionIdInACampaignThrows()
	{
		Play.Boot();
		GameObject prefab = Engine.Prefab("Broken");
		Campaign campaign = prefab.AddComponent<Campaign>();
		MissionContainer a = prefab.AddComponent<MissionContainer>(), b = prefab.AddComponent<MissionContainer>();
		// Two missions in one chapter share the id same.
		campaign.Init("", true, null, new[] { new Chapter(new[] { new Mission(a, "same", "A"), new Mission(b, "same", "B") }, prefab.AddComponent<ChapterContainer>()) }, prefab.AddComponent<CampaignContainer>());

		UnityEngine.Object.Instantiate(campaign);

		// The repeated id must show up as exactly one ArgumentException in Engine.Errors;
		// Instantiate itself has to return normally for the test to reach this line.
		Assert.IsType<ArgumentException>(Assert.Single(Engine.Errors));
	}
}
