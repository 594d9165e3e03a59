/*
 * Checks the menu screens through what gets drawn. Open boots the game and presses the named
 * controls in order, running 5 frames after each press; Play.Control and Engine.Drawn are then
 * searched for text, styles, textures and alpha. The tests cover the main menu, the campaign and
 * chapter maps, the briefing, the achievements and credits screens, the app store link, and how
 * the screen stack behaves under push, pop, show and jump.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class MenuTests
{
	static Player Open(params string[] presses)
	{
		Player player = Play.Boot();
		foreach (string p in presses)
		{
			player.Press(p);
			player.Frames(5);
		}
		return player;
	}

	/// <summary>
	/// True when a control with exactly this text was found.
	/// </summary>
	static bool Drawn(string text) { return Play.Control(text) != null; }

	[Fact]
	public void MainMenuShowsVersionCampaignButtonsStarsAndCredits()
	{
		Open();

		Assert.True(Drawn("Version 1.0"));
		Assert.True(Drawn("STORY"));
		Assert.True(Drawn("EXPANSION (LOCKED)"));
		Assert.True(Drawn("SURVIVAL"));
		Assert.Contains(Engine.Drawn, d => d.Kind == "Button" && d.Style == "StarProgressButton");
		Assert.Contains(Engine.Drawn, d => d.Kind == "Button" && d.Style == "CreditsButton");

		// With showAppStoreText off, two more frames must drop the EXPANSION (LOCKED) label while
		// STORY is still drawn.
		LevelManager.Instance.showAppStoreText = false;
		new Player().Frames(2);
		Assert.False(Drawn("EXPANSION (LOCKED)"));
		Assert.True(Drawn("STORY"));
	}

	[Fact]
	public void ACampaignOpensItsChaptersAndALockedOneShowsTheStorePopup()
	{
		Player player = Open("STORY");
		Assert.Equal(GUIStateManager.sceneState.CampaignMap, GUIStateManager.CurrentSceneState);
		Assert.True(Drawn("OUTPOST"));
		Assert.True(Drawn("HIVE"));
		Assert.Contains(Engine.Drawn, d => d.Texture == "Flavor_Story");

		player.Press("BackButton");
		player.Frames(5);
		Assert.Equal(GUIStateManager.sceneState.Menu, GUIStateManager.CurrentSceneState);

		player.Press("EXPANSION (LOCKED)");
		player.Frames(5);
		Assert.Equal("Expansion", LevelManager.currCampaign.name);
		// A locked campaign shows its product description and flavour image with alpha above 0,
		// and its chapter EXILE stays disabled.
		Assert.Contains(Engine.Drawn, d => d.Style == "ProductDescription" && d.Alpha > 0);
		Assert.Contains(Engine.Drawn, d => d.Texture == "Flavor_Expansion" && d.Alpha > 0);
		Assert.False(LevelManager.currCampaign.IsUnlocked());
		Assert.False(Play.Control("EXILE").Enabled);
	}

	[Fact]
	public void TheChapterMapShowsMissionsLockedMissionsRefusePressesAndStarsCount()
	{
		Player player = Play.Boot();
		Play.Win("First Contact", 16000);
		Play.Win("Hold the Line", 100);
		player.Press("STORY"); player.Frames(5);
		player.Press("HIVE"); player.Frames(5);

		Assert.Equal(GUIStateManager.sceneState.ChapterMap, GUIStateManager.CurrentSceneState);
		Assert.Equal("Breach", LevelManager.currChapter.missions[0].container.label);
		// Locked QUEEN is drawn as a Label, so pressing it leaves the screen on ChapterMap.
		Assert.Equal("Label", Play.Control("QUEEN").Kind);
		player.Press("QUEEN"); player.Frames(5);
		Assert.Equal(GUIStateManager.sceneState.ChapterMap, GUIStateManager.CurrentSceneState);

		player.Press("BackButton"); player.Frames(5);
		player.Press("OUTPOST"); player.Frames(5);
		// Three live stars: 2 for the score of 16000 plus 1 for the score of 100.
		Assert.Equal(3, Engine.Drawn.Count(d => d.Style == "LiveStar" && d.Alpha > 0));
		// The first three visible stars from the left must have the same positive gap between
		// them.
		Drawn[] stars = Engine.Drawn.Where(d => d.Style.EndsWith("Star") && d.Alpha > 0).OrderBy(d => d.Rect.x).Take(3).ToArray();
		float gap = stars[1].Rect.x - stars[0].Rect.xMax;
		Assert.True(gap > 0);
		Assert.Equal(gap, stars[2].Rect.x - stars[1].Rect.xMax);
		// 16100 is the sum of the two wins, 16000 + 100.
		Assert.True(Drawn("16100"));
	}

	[Fact]
	public void TheBriefingShowsObjectivesTheBonusForTheCommanderAndEngage()
	{
		Open("STORY", "OUTPOST", "FIRST CONTACT");

		Assert.Equal(GUIStateManager.sceneState.Briefing, GUIStateManager.CurrentSceneState);
		Assert.Equal("First Contact", LevelManager.currMission.container.label);
		Assert.True(Drawn("Kill all creeps."));
		Assert.True(Drawn("Well done, Player1: finish under par time."));
		Assert.True(Drawn("ENGAGE"));
	}

	[Fact]
	public void TheAchievementsScreenListsBonusesWithTheirStarsAndScrolls()
	{
		Player player = Play.Boot();
		Play.Win("First Contact", 23000);
		player.Press("StarProgressButton"); player.Frames(5);

		Assert.Equal(GUIStateManager.sceneState.StarProgressScreen, GUIStateManager.CurrentSceneState);
		// A score of 23000 gives 3 stars, so the 2 STARS bonus and Aim are active while 4 STARS
		// and Armor are not.
		Assert.True(Drawn("3"));
		Assert.Equal("ProgressBonusRequired", Play.Control("2 STARS").Style);
		Assert.Equal("ProgressBonusRequiredInactive", Play.Control("4 STARS").Style);
		Assert.Equal("ProgressBonus", Play.Control("Aim").Style);
		Assert.Equal("ProgressBonusInactive", Play.Control("Armor").Style);

		Rect before = Play.Control("2 STARS").Rect;
		// Dragging up by 80 pixels must move the list up.
		player.Down(400, 400); player.Move(400, 360); player.Move(400, 320); player.Up(400, 320);
		player.Frames(2);
		Assert.True(Play.Control("2 STARS").Rect.y < before.y);
	}

	/// <summary>
	/// The y of the first visible A. Coder line, used to track the scrolling.
	/// </summary>
	static float CoderY() { return Engine.Drawn.First(d => d.Text == "A. Coder" && d.Alpha > 0).Rect.y; }

	[Fact]
	public void TheCreditsScrollByThemselvesAfterThePauseAndCanBeDraggedButNotTapped()
	{
		Player player = Play.Boot();
		player.Press("CreditsButton");
		player.Frames(4);
		Assert.Equal(GUIStateManager.sceneState.CreditsScreen, GUIStateManager.CurrentSceneState);
		float start = CoderY();

		player.Frames(3);
		// The credits stay still for 3 frames, then have moved up after 40 more.
		Assert.Equal(start, CoderY());
		player.Frames(40);
		float scrolled = CoderY();
		Assert.True(scrolled < start);

		// Two taps must leave the position as it was, to one decimal.
		player.Click(480, 500); player.Click(480, 100);
		Assert.Equal(scrolled, CoderY(), 1);

		player.Down(480, 300);
		float dragStart = CoderY();
		player.Move(480, 320); player.Move(480, 340);
		// Pressing at y 300 and moving to 340 must move the text down by the same 40 pixels.
		Assert.Equal(dragStart + 40, CoderY(), 1);
	}

	[Fact]
	public void TheAppStoreLinkIsStoredOpenedAndReportedAtTheNextBoot()
	{
		Player player = Open();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		// Console output is captured to catch the logged calls and is restored in finally even if
		// an assertion fails.
		Console.SetOut(log);
		try
		{
			player.Press("button");
			// Pressing stores the key and logs OpenURL; the next boot must log the link as opened
			// and remove the key.
			Assert.True(PlayerPrefs.HasKey("++++SPACE_SQUAD_PUSHED_LINK++++"));
			Assert.Contains("OpenURL http://itunes.apple.com/", log.ToString());

			Play.Boot(newSave: false);
			Assert.Contains("Playtomic.Link.Open http://itunes.apple.com/", log.ToString());
			Assert.False(PlayerPrefs.HasKey("++++SPACE_SQUAD_PUSHED_LINK++++"));
		}
		finally { Console.SetOut(console); }
	}

	[Fact]
	public void TheScreenStackPushesPopsShowsAndJumpsAsDocumented()
	{
		Play.Boot();
		// A chapter is chosen before ChapterMap is pushed.
		LevelManager.SelectChapter(LevelManager.currCampaign.chapters[0]);

		// The boot leaves a height of 1; two pushes make 3.
		GUIStateManager.Stack(GUIStateManager.sceneState.CampaignMap);
		GUIStateManager.Stack(GUIStateManager.sceneState.ChapterMap);
		Assert.Equal(3, GUIStateManager.StackHeight());

		// Popping from 3 leaves CampaignMap on top.
		GUIStateManager.Unstack();
		Assert.Equal(GUIStateManager.sceneState.CampaignMap, GUIStateManager.CurrentSceneState);

		GUIStateManager.Stack(GUIStateManager.sceneState.ChapterMap);
		// From a height of 3, the jump must leave Menu as the only entry.
		GUIStateManager.JumpToState(GUIStateManager.sceneState.Menu);
		Assert.Equal(1, GUIStateManager.StackHeight());
		Assert.Equal(GUIStateManager.sceneState.Menu, GUIStateManager.CurrentSceneState);

		GUIStateManager.JumpToState(GUIStateManager.sceneState.CreditsScreen);
		Assert.Equal(1, GUIStateManager.StackHeight());
		Assert.Equal(GUIStateManager.sceneState.CreditsScreen, GUIStateManager.CurrentSceneState);

		GUIStateManager.Stack(GUIStateManager.sceneState.StarProgressScreen);
		// The push makes a height of 2, and ShowState must leave 1.
		GUIStateManager.ShowState(GUIStateManager.sceneState.Menu);
		Assert.Equal(1, GUIStateManager.StackHeight());

		GUIStateManager.Unstack();
		// Popping that last entry gives Intro, and one more pop throws InvalidOperationException.
		Assert.Equal(GUIStateManager.sceneState.Intro, GUIStateManager.CurrentSceneState);
		Assert.Throws<InvalidOperationException>(() => GUIStateManager.Unstack());
	}
}
