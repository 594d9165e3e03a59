/*
 * Keeps one music player alive across scene loads and crossfades between tracks. A requested track
 * is stored, then Update fades the current clip out over fadeOutTime before starting the new one.
 * After each level load it picks the menu track for the scene named "Main". In other scenes it
 * loads the mission's song, or defaultInGameMusic when that is empty, through AssetBundleManager.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class MusicPlayer : MonoBehaviour {
    private static MusicPlayer instance = null;
    private void Awake() {
        if (instance != null) {
            Object.Destroy(gameObject);
            return;
        }

        instance = this;
        Object.DontDestroyOnLoad(gameObject);

        // Without an AudioSource the component disables itself, so Update never touches a missing
        // source.
        if (audio == null) {
            enabled = false;
            return;
        }

        defaultVolume = audio.volume;
        ChangeToMusic(menuMusic);
    }

	private float startTime;
	private float defaultVolume = 1;
	public float fadeOutTime = 2f;
	private float volume = 0.5f;
	
	public string defaultInGameMusic = "InGameScore-Guitar";
	public MusicSetting menuMusic = new MusicSetting();
		
	private enum PlayPhase {FadeOutOld, WarmUp, Playing, Silent}
	private PlayPhase phase = PlayPhase.Silent;
	
	private MusicSetting nextSetting;
	
	private void OnLevelWasLoaded ()
    {
        // Stopping by name only affects coroutines that were started by name, which is why
        // LoadMusic is started with a string. A load still pending from the previous scene is
        // dropped.
        StopCoroutine("LoadMusic");
        if (Application.loadedLevelName == "Main") {
			ChangeToMusic(menuMusic);
		} else {
			string song = string.Empty;
			if (LevelManager.IsLoaded() && LevelManager.currMission != null) {
				song = LevelManager.currMission.GetMusic();
			}
			if (song == string.Empty) {
				song = defaultInGameMusic;
			}
			StartCoroutine("LoadMusic", song);
		}
	}
	
	void ChangeToMusic(MusicSetting mSet) {
		nextSetting = mSet;
		startTime = Time.realtimeSinceStartup;
		phase = PlayPhase.FadeOutOld;
	}
	
	void Update() {
		switch (phase) {
			case PlayPhase.FadeOutOld:
				// With no current clip the fade is skipped. If the next setting or its clip is
				// null, the player ends Silent.
				if (audio.clip == null || Time.realtimeSinceStartup > startTime+fadeOutTime) {
					audio.Stop();
					audio.clip = null;
					phase = PlayPhase.Silent;
					if (nextSetting != null && nextSetting.music != null) {
						audio.clip = nextSetting.music;
						audio.volume = volume;
						audio.Play();
						startTime = Time.realtimeSinceStartup;
						phase = PlayPhase.Playing;
					}
				} else {
					// Example: with fadeOutTime 2 and 0.5 s elapsed, f = 0.75, so the volume is
					// 0.75 times defaultVolume.
					float f = 1-Mathf.Clamp01((Time.realtimeSinceStartup-startTime)/fadeOutTime);
					audio.volume = f*defaultVolume;
				}
			break;
			case PlayPhase.WarmUp:
				if (audio.time > 0.1f) {
					audio.Stop();
					audio.volume = volume;
					audio.Play();
					phase = PlayPhase.Playing;
				}
			break;
		}
	
	}
	
	IEnumerator LoadMusic (string filename) {
		MusicSetting music = new MusicSetting();
		while (!AssetBundleManager.IsLoaded) {
			yield return null;
		}
		yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.LoadAudioClip(filename));
		music.music = AssetBundleManager.GetAudioClip(filename);
		ChangeToMusic(music);
		yield break;
	}
	
}

[System.Serializable]
public class MusicSetting {
	public AudioClip music;
}
