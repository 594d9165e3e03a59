using System;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh start of the game as the host makes it, with its own PlayerPrefs file and seed.</summary>
public static class Play
{
	public static string NewSaveFile()
	{
		string path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".prefs");
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", path);
		return path;
	}

	/// <summary>Boots the program as a new process would; keeps the current save file unless told otherwise.</summary>
	public static Player Boot(string scene = "Main", bool newSave = true, int frames = 5)
	{
		if (newSave) NewSaveFile();
		Engine.Reset(1);
		FreshStatics();
		Player player = Player.Boot(scene);
		player.Frames(frames);
		return player;
	}

	/// <summary>The static state that outlives the engine's objects, as a new process has it.</summary>
	static void FreshStatics()
	{
		foreach (Type t in new[] { typeof(GUIStateManager), typeof(MultiPlatformInput), typeof(NodeTree) })
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (!f.IsLiteral && !f.IsInitOnly && (t != typeof(NodeTree) || f.FieldType == typeof(NodeTree)))
					f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
	}

	public static Drawn Control(string text)
	{
		return Engine.Drawn.LastOrDefault(d => d.Text == text && d.Alpha > 0);
	}

	public static Mission Mission(string label)
	{
		return LevelManager.Campaigns.SelectMany(c => c.chapters).SelectMany(c => c.missions).First(m => m.container.label == label);
	}

	/// <summary>What a won mission saves: LevelManager.Victory with the given score.</summary>
	public static void Win(string label, int score)
	{
		Mission m = Mission(label);
		LevelManager.SelectCampaign(m.GetChapter().campaign);
		LevelManager.SelectChapter(m.GetChapter());
		LevelManager.SelectMission(m);
		Scoring.score = score;
		LevelManager.Victory(null);
	}

	public static void NoErrors()
	{
		Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors));
	}
}

/// <summary>Missions as a player reaches them: menus, ENGAGE, then the map.</summary>
public static class Sortie
{
	public static Player Engage(string chapter = "OUTPOST", string mission = "FIRST CONTACT", bool newSave = true)
	{
		Player player = Play.Boot(newSave: newSave);
		player.Press("STORY"); player.Frames(5);
		player.Press(chapter); player.Frames(5);
		player.Press(mission); player.Frames(5);
		player.Press("ENGAGE");
		player.Frames(4);
		return player;
	}

	/// <summary>Where a map position is on the screen, in GUI coordinates.</summary>
	public static Vector2 OnScreen(Vector3 world)
	{
		Vector3 s = Camera.main.WorldToScreenPoint(world);
		return new Vector2(s.x, UnityEngine.Screen.height - s.y);
	}

	public static Vector2 OnScreen(int tileX, int tileY) { return OnScreen(new Vector3(tileX + 0.5f, 0, tileY + 0.5f)); }

	public static Marine Marine(string prefabName)
	{
		return Actor.GetMarines().First(m => m.name.StartsWith(prefabName));
	}

	/// <summary>Drags from one screen point to another over a few frames, as a finger would.</summary>
	public static void Drag(Player player, Vector2 from, Vector2 to, int steps = 4)
	{
		player.Down(from.x, from.y);
		for (int i = 1; i <= steps; i++)
		{
			Vector2 p = Vector2.Lerp(from, to, i / (float)steps);
			player.Move(p.x, p.y);
		}
		player.Up(to.x, to.y);
	}

	/// <summary>Starts a mission the way ENGAGE does, without walking through the menus.</summary>
	public static Player Load(string missionLabel, bool newSave = true)
	{
		Player player = Play.Boot(newSave: newSave);
		Mission m = Play.Mission(missionLabel);
		LevelManager.SelectCampaign(m.GetChapter().campaign);
		LevelManager.SelectChapter(m.GetChapter());
		LevelManager.SelectMission(m);
		LevelManager.LoadMission();
		player.Frames(4);
		return player;
	}

	/// <summary>Holds the pointer on the map and presses S until the whole map is in view, then scrolls it to the middle.</summary>
	public static void ZoomOut(Player player)
	{
		player.Down(700, 40);
		for (int i = 0; i < 80; i++) player.Key("s");
		player.Up(700, 40);
		Centre(player);
	}

	/// <summary>Scrolls the map's middle to the middle of the screen.</summary>
	public static void Centre(Player player)
	{
		Vector2 centre = OnScreen(new Vector3(TileMap.instance.width / 2f, 0, TileMap.instance.height / 2f));
		Drag(player, new Vector2(700, 40), new Vector2(700, 40) + new Vector2(480, 320) - centre, 8);
		player.Frames(30);
	}

	/// <summary>A tap, as the player gives to dismiss a popup.</summary>
	public static void Tap(Player player) { player.Click(480, 320); player.Frames(1); }

	/// <summary>Orders a marine onto a tile and plays until it stands there, tapping popups away.</summary>
	public static bool WalkTo(Player player, Marine marine, int x, int y, int frames = 300)
	{
		for (int i = 0; i < 10 && InGameState.instance.IsPaused; i++) Tap(player);
		Drag(player, OnScreen(marine.GetVisualPosition()), OnScreen(x, y));
		for (int i = 0; i < frames; i++)
		{
			if (marine.GetTile().x == x && marine.GetTile().y == y) return true;
			if (InGameState.instance.IsPaused) Tap(player);
			player.Frames(1);
		}
		return false;
	}
}
