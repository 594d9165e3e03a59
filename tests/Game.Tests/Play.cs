using System;
using System.IO;
using System.Linq;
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
		GUIStateManager.Reset();
		Player player = Player.Boot(scene);
		player.Frames(frames);
		return player;
	}

	public static Drawn Control(string text)
	{
		return Engine.Drawn.LastOrDefault(d => d.Text == text && d.Alpha > 0);
	}

	public static Mission Mission(string label)
	{
		return LevelManager.Campaigns.SelectMany(c => c.chapters).SelectMany(c => c.missions).First(m => m.container.label == label);
	}

	public static void NoErrors()
	{
		Assert.Empty(Engine.Errors);
	}
}
