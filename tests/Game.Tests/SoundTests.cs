/*
 * Checks sound effects, speech priority, the music track chosen for each mission, asset bundle
 * loading and flavour image caching by playing frames and comparing clips, volumes and texture
 * instances. Playing collects every audio source currently playing. Music reads the source on the
 * "Game State" object. The FlavorManager tests reboot with no frames so they can make requests
 * before the bundle has loaded.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class SoundTests
{
	static AudioSource[] Playing() { return ((AudioSource[])UnityEngine.Object.FindObjectsOfType(typeof(AudioSource))).Where(a => a.isPlaying).ToArray(); }

	static AudioSource Music() { return GameObject.Find("Game State").GetComponent<AudioSource>(); }

	[Fact]
	public void EffectsPlayFromThePoolSpeechTakesTurnsByPriorityAndDampensEffects()
	{
		Player player = Sortie.Engage();
		Marine healer = Sortie.Marine("Healer");
		SoundSet click = Camera.main.GetComponent<InGameGUI>().soundPause;

		SoundManager.Play(click);
		AudioSource effect = Playing().Single(a => a.clip != null && a.clip.name.StartsWith("Pause"));
		// An effect plays at its SoundSet's own volume.
		Assert.Equal(click.volume, effect.volume);

		SoundManager.Play(healer.soundSelected);
		AudioSource speech = Playing().Single(a => a.clip.name.StartsWith("HealerSelected"));
		// A move acknowledgement does not displace the selection speech, but pain does, so speech
		// takes turns by priority.
		SoundManager.Play(healer.soundMoveAcknowledge);
		Assert.StartsWith("HealerSelected", speech.clip.name);
		SoundManager.Play(healer.soundPain);
		Assert.StartsWith("HealerPain", speech.clip.name);

		player.Frames(1);
		SoundManager.Play(Sortie.Marine("Tank").deathSound);
		// While speech is playing, the tank's death sound plays at 0.5. Once the speech has ended
		// 20 frames later, the sniper's plays at full volume.
		Assert.Equal(0.5f, Playing().Single(a => a.clip.name.StartsWith("TankDeath")).volume);
		player.Frames(20);
		Assert.DoesNotContain(speech, Playing());
		SoundManager.Play(Sortie.Marine("Sniper").deathSound);
		Assert.Equal(1f, Playing().Single(a => a.clip.name.StartsWith("SniperDeath")).volume);
	}

	[Fact]
	public void TheMenuMusicGivesWayToTheMissionsTrackAndComesBack()
	{
		Player player = Play.Boot();
		player.Frames(40);
		Assert.Equal("MenuMusic", Music().clip.name);
		Assert.True(Music().isPlaying);

		// newSave false keeps the current save file across the reboot.
		player = Sortie.Engage(newSave: false);
		player.Frames(60);
		Assert.Equal("StoryTheme", Music().clip.name);
		Assert.True(Music().isPlaying);

		InGameState.instance.Retreat("test");
		player.Frames(60);
		Assert.Equal("MenuMusic", Music().clip.name);
	}

	[Fact]
	public void AMissionsTrackFallsBackToItsChapterThenCampaignThenTheDefault()
	{
		Play.Boot();
		Assert.Equal("QueenTheme", Play.Mission("Queen").GetMusic());
		Assert.Equal("HiveTheme", Play.Mission("Breach").GetMusic());
		Assert.Equal("StoryTheme", Play.Mission("First Contact").GetMusic());
		// Arena has no track of its own and plays "InGameScore-Guitar", while Outcast's music
		// source ends up with no clip at all.
		Assert.Equal("", Play.Mission("Arena").GetMusic());

		Player player = Sortie.Load("Arena", newSave: false);
		player.Frames(60);
		Assert.Equal("InGameScore-Guitar", Music().clip.name);

		player = Sortie.Load("Outcast", newSave: false);
		player.Frames(60);
		Assert.Null(Music().clip);
		Play.NoErrors();
	}

	[Fact]
	public void TheBundleLoadsAtStartAndServesEachAssetOnceLoaded()
	{
		Player player = Play.Boot();
		Assert.True(AssetBundleManager.IsLoaded);
		// The request is stored as soon as the coroutine starts, but the clip stays null until
		// frames pass. A second load reuses the same request.
		AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.LoadAudioClip("HiveTheme"));
		AssetBundleRequest first = AssetBundleManager.Instance.loadedAssets["HiveTheme"];
		Assert.Null(AssetBundleManager.GetAudioClip("HiveTheme"));
		player.Frames(2);
		Assert.Equal("HiveTheme", AssetBundleManager.GetAudioClip("HiveTheme").name);
		AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.LoadAudioClip("HiveTheme"));
		Assert.Same(first, AssetBundleManager.Instance.loadedAssets["HiveTheme"]);
	}

	[Fact]
	public void FlavourImagesShowTheLowResCopyFirstThenTheHiResAndKeepOnlyTheNewest()
	{
		Player player = Play.Boot();
		FlavorManager flavours = GameObject.Find("Game State").GetComponent<FlavorManager>();
		Texture2D quick = flavours.GetImageSlow("Flavor_Story");
		// The low-res copy is served first, and the hi-res copy replaces it within 3 frames.
		Assert.Same(quick, FlavorManager.GetImage("Flavor_Story"));
		player.Frames(3);
		Texture2D hires = FlavorManager.GetImage("Flavor_Story");
		Assert.NotSame(quick, hires);
		Assert.Equal("Flavor_Story", hires.name);

		player.Frames(1);
		FlavorManager.GetImage("Flavor_Hive");
		player.Frames(1);
		FlavorManager.GetImage("Flavor_Outpost");
		player.Frames(3);
		// After Hive and Outpost are requested, Story drops back to its low-res copy while Outpost
		// keeps its hi-res one.
		Assert.Same(flavours.GetImageSlow("Flavor_Story"), FlavorManager.GetImage("Flavor_Story"));
		Assert.NotSame(flavours.GetImageSlow("Flavor_Outpost"), FlavorManager.GetImage("Flavor_Outpost"));

		// An unknown image name gives null.
		Assert.Null(FlavorManager.GetImage("Flavor_Nowhere"));
		player.Frames(3);
		Play.NoErrors();

		// Asked for again and again before the bundle is in, an image is loaded once and stays
		// among the newest two.
		player = Play.Boot(frames: 0);
		flavours = GameObject.Find("Game State").GetComponent<FlavorManager>();
		for (int i = 0; i < 3; i++) FlavorManager.GetImage("Flavor_Story");
		player.Frames(3);
		FlavorManager.GetImage("Flavor_Hive");
		player.Frames(3);
		Assert.NotSame(flavours.GetImageSlow("Flavor_Story"), FlavorManager.GetImage("Flavor_Story"));

		// One pushed out while still loading keeps no hi-res copy.
		player = Play.Boot(frames: 0);
		flavours = GameObject.Find("Game State").GetComponent<FlavorManager>();
		FlavorManager.GetImage("Flavor_Story");
		player.Frames(1);
		FlavorManager.GetImage("Flavor_Hive");
		FlavorManager.GetImage("Flavor_Outpost");
		player.Frames(3);
		Assert.Same(flavours.GetImageSlow("Flavor_Story"), FlavorManager.GetImage("Flavor_Story"));
	}
}
