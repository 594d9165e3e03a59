using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runtime instance of a sound definition; tracks its own sources and asks the manager to remove it
/// once idle.
/// </summary>
public class SoundSet : MonoBehaviour {
	
	void Awake () {
        // Kept across scene loads because the manager's lookup tables still point at it.
        Object.DontDestroyOnLoad (this);
	}

	// Pitch shift. Set to 0 for no pitch shift
	public float pitchShift;
	// All speeches must belong to one of the categories:
	public SpeechCategory speechCategory = SpeechCategory.NotSpeech;
	// If the quiet version is used, play this speech at this sound threshold or lower:
	public float threshold;
	// Reuse if currently playing? Fx shouldn't repeat over eachother, e.g.
	// the minimum wait time is enough.  This case refers mostly to end messages,
	// which we want to allow previous instances to keep going if they haven't completed.
	public bool reuse = false;
	// Speeches are assigned to categories, each categor can only have one
	// active speech at a time. The higher speechPriority, the more complex
	// speech. Only complex speeches with higher priority will prevent
	// the playing of less complex speeches.  Use the same priority for speeches
	// that are more of the same. E.g. a priority 2 speech can interrupt a priority 1.
	public int speechPriority = 0;
	// If a sound is chosen, play it at this volume (1 = 100%, 0.5 = 50%)
	public float volume = 1f;
	// The waittime is the minimum time pause between two plays of the same SoundSet.
	public float minimumWait;
	// The choices of what to say.
	public AudioClip[] alternatives = new AudioClip[0];
	// Currently playing sounds at this node:
	public List<AudioSource> currentSources = new List<AudioSource>();
	// Max number of simultaneous instances of this sound (so e.g. a waterfall sound doesn't start every time I step next to it).
	public int maxInstances = 1;

	/// <summary>
	/// Starts far in the past so the first play is never blocked by minimumWait.
	/// </summary>
	private float lastPlayed = -100;

	public bool RemoveFirstSource(AudioSource a) {
		if (currentSources.Count > 0 && currentSources[0] == a) {
			currentSources.RemoveAt (0);
			return true;
		}
		return false;
	}
	
	// Play once
	// Will return null if there is nothing to play, if it is too early
	// or if no audio source is available.
	public AudioSource Play (SoundManager manager, Vector3 position, float currentVolume) {
		int nChoice = alternatives.Length;
		if (nChoice == 0) {
			return null;
		}

        // Rejects plays that come within minimumWait seconds of the last play or of a
        // still-playing source.
        if (minimumWait > 0 && lastPlayed + minimumWait > Time.time) {
			return null;
		}
		
		// Find an audio source for it:
        AudioSource player = null;
        if (currentSources.Count < maxInstances) {
            player = manager.ReserveAudioSourceForSoundSet (this);
        }
        
        // When the pool is empty or maxInstances is reached, the oldest own source is restarted,
        // but only if reuse is set or it has finished.
        if (player == null && currentSources.Count > 0) {
            if (reuse || !currentSources[0].isPlaying) {
                player = currentSources[0];
                currentSources.RemoveAt (0);
                player.Stop();
            } 
        }
        
		// Out of player / all speakers busy?
		if (player == null) {
			return null;
		}

        // Set time
        lastPlayed = Time.time;

        DoPlay (player, position, currentVolume); 

        return player;
    }
	
	public void DoPlay (AudioSource source, Vector3 position, float currentVolume) {
		int nChoice = alternatives.Length;
		if (nChoice == 0) {
			return;
		}
		source.transform.position = position;
		// Add the source to our list of sounds that we're currently playing:
		currentSources.Add(source);

		// Play a random clip:
		if (nChoice == 1) {
            // If nChoice==1, just play the first sound
			PlayChoice (source, 0, currentVolume);
		} else if (nChoice==2) {
            // If nChoice==2, play a randomly selected sound
			PlayChoice (source, Random.Range(0, 2), currentVolume);
		} else {
			// nChoice>2
            // Randomly play one of the choices except the last:
            int pick = Random.Range(0, nChoice-1);
            PlayChoice(source, pick, currentVolume);
            // Move the played clip to the end so it can't be picked next time:
            SwapChoice(pick, nChoice-1);
		}
	}

    private void SwapChoice(int i1, int i2) {
        AudioClip clip = alternatives[i1];
        alternatives[i1] = alternatives[i2];
        alternatives[i2] = clip;
    }

    void PlayChoice (AudioSource player, int pick, float currentVolume) {
        // Play it
        AudioClip clip = alternatives[pick];
        player.clip = clip;
        if (pitchShift > 0) {
            // Pitch varies uniformly within ±pitchShift; with 0.1 it ranges from 0.9 to 1.1.
            player.pitch = 1 + (Random.value*2-1)*pitchShift;
        } else {
            player.pitch = 1;
        }
        // Combines this set's volume with the manager's speech dampening factor.
        player.volume = volume*currentVolume;
        player.Play();
    }
	
	void Update () {
        // Iterates backwards so RemoveAt does not skip entries.
        for (int i = currentSources.Count - 1; i >= 0; i--) {
            if (!currentSources[i].isPlaying) {
                // Sound is done. Remove the AudioSource and free it back in to the manager:
                if (speechCategory == SpeechCategory.NotSpeech) {
                    SoundManager.FreeSource (currentSources[i]);
                }
                currentSources.RemoveAt (i);
            } else {
                // While a source is playing, lastPlayed keeps moving, so the wait period counts
                // from the end of playback.
                lastPlayed = Time.time;
            }
        }

        // Once idle past minimumWait the set destroys itself; the next play makes a fresh copy
        // from the prefab.
        if (currentSources.Count == 0 && (lastPlayed+minimumWait) < Time.time) {
            SoundManager.RemoveSet (this);
        }
	}
}
