/*
 * Plays SoundSet prefabs through AudioSources kept under one persistent manager. Each prefab is
 * instantiated once into a live SoundSet, which is tracked both ways in static dictionaries, and
 * that copy picks and plays the clip. Non-speech sets borrow pooled 3D sources with
 * ReserveAudioSourceForSoundSet and return them with FreeSource. Speech goes to one 2D source per
 * category, where priority decides interruptions. Each frame, borrowed sources are turned down
 * while speech plays. RemoveSet destroys an idle copy, so the next Play creates it anew.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {
    private static Dictionary<SoundSet, SoundSet> prefabToSoundSet = new Dictionary<SoundSet, SoundSet>();
    private static Dictionary<SoundSet, SoundSet> soundSetToPrefab = new Dictionary<SoundSet, SoundSet>();
    /// <summary>
    /// Maps each borrowed pooled source to the set using it, so volume changes can apply that set's
    /// own volume.
    /// </summary>
    private static Dictionary<AudioSource, SoundSet> playingSources = new Dictionary<AudioSource, SoundSet>();
    private static SoundManager _instance = null;
    /// <summary>
    /// One source and one current set per speech category, indexed by the category value minus one.
    /// </summary>
    private AudioSource[] speechSources;
    private SoundSet[] speechSets;
    private List<AudioSource> freePool = new List<AudioSource>();
    /// <summary>
    /// Pool size is read only in InitSoundLists, so changing it later does not resize the pool.
    /// </summary>
    public int maxSimultaneousSounds = 15;
    public float dampenNonSpeechSound = 0.5f;
    private float oldVolume = 1.0f;
    private float currentVolume = 1.0f;
	
	void Awake () {
        // Only the first manager survives. Later copies destroy themselves before touching the
        // shared static lists.
        if (_instance != null) {
            Object.Destroy(gameObject);
            return;
        }

        _instance = this;

        InitSoundLists ();

        // === Ensure that SpeechSources and speechSets are still initialized: ===
        int numSources = 2;
        Debug.Log ("Allocating " + numSources + " speech sets for " + GetInstanceID());
        speechSources = new AudioSource[numSources];
        speechSets = new SoundSet[numSources];
        for (int i=0; i<numSources; i++) {
            speechSources[i] = AllocateSoundObject(false);
            speechSets[i] = null;
        }

        Object.DontDestroyOnLoad(gameObject);
	}
	
    private void InitSoundLists () {
        prefabToSoundSet.Clear ();
        soundSetToPrefab.Clear ();
        playingSources.Clear ();
        DestroyList (freePool);

        for (int i=0; i<maxSimultaneousSounds; i++) {
            freePool.Add (AllocateSoundObject(true));
        }
    }
	
    private void DestroyList (List<AudioSource> l) {
        for (int i=0; i<l.Count; i++) {
            if (l[i].isPlaying) {
                l[i].Stop ();
            }
            l[i].transform.parent = null;
            Object.Destroy (l[i]);
        }
        l.Clear ();
    }
	
    private AudioSource AllocateSoundObject (bool is3D) {
        // Create and enable an AudioSource:
        GameObject g = new GameObject();
        g.transform.parent = transform;			
        AudioSource source = g.AddComponent<AudioSource>();
        // A panLevel of 1 makes the source fully 3D, and 0 makes it fully 2D.
        source.panLevel = (is3D)?1:0;
        return source;
    }

    //=== playing sounds ===

    public static void Play (SoundSet prefab) {
        Play (prefab, Camera.main.transform.position);
    }

    public static void Play (SoundSet prefab, Vector3 position) {
        if (_instance == null) return;
        if (prefab == null) return;

        _instance.PlayInstance (prefab, position);
    }	

    private void PlayInstance (SoundSet prefab, Vector3 position) {
        if (prefab.alternatives.Length == 0) return;

        int speechCategoryIndex = (int) prefab.speechCategory - 1;
        if (prefab.speechCategory != SpeechCategory.NotSpeech) {
            // A new speech interrupts only if its priority is strictly higher than the recorded
            // one; otherwise it is dropped while the category's source plays. Example: recorded 1
            // and new 2 interrupts; new 1 is dropped.
            if (speechSets[speechCategoryIndex] != null && 
                    speechSets[speechCategoryIndex].speechPriority < prefab.speechPriority) {
                // Stop current speech of lower complexity:
                if (speechSources[speechCategoryIndex].isPlaying) {
                    speechSources[speechCategoryIndex].Stop ();
                }
                speechSets[speechCategoryIndex] = null;
            } else if (speechSources[speechCategoryIndex].isPlaying) {
                // This speech is already being played or a more complex speech is playing:
                return;
            }
        }

        // get the soundset instance for this prefab:
        SoundSet soundSet = GetSoundSet (prefab);

        // play:
        if (soundSet.speechCategory != SpeechCategory.NotSpeech) {
            // Speech
            soundSet.DoPlay (speechSources[speechCategoryIndex], position, currentVolume);
            // Speech calls DoPlay directly, so the minimumWait and maxInstances checks in
            // SoundSet.Play do not apply to it.
            speechSets[speechCategoryIndex] = soundSet;
        } else {
            // Not speech
            soundSet.Play (this, position, currentVolume);
        }
    }

    private SoundSet GetSoundSet (SoundSet prefab) {
        SoundSet currentSoundSet = null;
        // The first Play of a prefab creates its copy. Later calls reuse that copy until RemoveSet
        // drops it.
        if (!prefabToSoundSet.TryGetValue (prefab, out currentSoundSet)) {
            currentSoundSet = Object.Instantiate (prefab) as SoundSet;
            prefabToSoundSet[prefab] = currentSoundSet;
            soundSetToPrefab[currentSoundSet] = prefab;
        }
        return currentSoundSet;
    }

    //=== update volumes ===

    void UpdateVolumes () {
        // Are any speeches playing?
        currentVolume = 1.0f;
        // The loop checks index 0. While that source plays, the multiplier becomes
        // dampenNonSpeechSound. Otherwise its record is cleared, so the next speech plays whatever
        // its priority.
        for (int speechCategoryIndex=0; speechCategoryIndex<1; speechCategoryIndex++) {
            if (speechSources[speechCategoryIndex] != null &&
                speechSources[speechCategoryIndex].isPlaying) {
                // Yes, dampen non-speech:
                currentVolume = dampenNonSpeechSound;
            } else {
                // No speech playing, old speech clips can be recycled:
                speechSets[speechCategoryIndex] = null;
            }
        }

        // Check if we need to actually update:
        if (currentVolume != oldVolume) {
            // Rescales every borrowed source. Example: set volume 0.8 with dampenNonSpeechSound
            // 0.5 gives 0.4.
            foreach (KeyValuePair<AudioSource, SoundSet> sourceAndSet in playingSources) {
                AudioSource source = sourceAndSet.Key;
                SoundSet currentSound = sourceAndSet.Value;

                source.volume = currentVolume*currentSound.volume;
            }

            oldVolume = currentVolume;
        }
    }

    // === Reserving audio sources ===

    public AudioSource ReserveAudioSourceForSoundSet (SoundSet soundSet) {
        // if out of sound slots?
        if (freePool.Count == 0) {
            // With the pool empty, SoundSet.Play may fall back to one of its own sources or return
            // null.
            return null;
        }

        // Get an AudioSource:
        AudioSource result = freePool[freePool.Count-1];
        freePool.RemoveAt (freePool.Count-1);
        playingSources[result] = soundSet;
        return result;
    }

    void Update () {
        UpdateVolumes ();
    }

    public static void FreeSource (AudioSource source) {
        playingSources.Remove (source);
        _instance.freePool.Add (source);
        source.clip = null;
    }

    public static void RemoveSet (SoundSet soundSet) {
        // The indexer throws KeyNotFoundException for an unregistered set, so each live copy can
        // be removed only once.
        SoundSet prefab = soundSetToPrefab[soundSet];
        soundSetToPrefab.Remove (soundSet);
        prefabToSoundSet.Remove (prefab);

        if (soundSet.speechCategory != SpeechCategory.NotSpeech) {
            int speechIndex = (int) soundSet.speechCategory - 1;
            if (_instance.speechSets [speechIndex] == soundSet) {
                _instance.speechSets [speechIndex] = null;
            }
        }

        Object.Destroy (soundSet.gameObject);
    }

    private void RefreshLists () {
        List<AudioSource> toRemove = new List<AudioSource> ();
        foreach (KeyValuePair<AudioSource, SoundSet> sourceAndSet in playingSources) {
            AudioSource source = sourceAndSet.Key;
            if (!source.isPlaying) {
                SoundSet currentSound = sourceAndSet.Value;
                // A stopped source goes back to the pool when its set is destroyed or when that
                // source is the set's first entry.
                if (!currentSound || currentSound.RemoveFirstSource (source)) {
                    freePool.Add (source);
                    toRemove.Add (source);
                }
            }
        }

        for (int i = 0; i < toRemove.Count; i++) {
            // Removal waits until after the loop because a dictionary cannot be changed while it
            // is being enumerated.
            playingSources.Remove (toRemove[i]);
        }
    }
}
