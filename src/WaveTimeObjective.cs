/*
 * Drives the wave countdown for a reference spawn point and keeps every other SpawnPoint's
 * allowedWave in step with it. Update computes the time left and the pause length for the
 * on-screen timer, and plays countdown sounds once the survival popup is dismissed. It treats each
 * forward move of the reference spawnTime as a new wave and announces it. Whenever the reference
 * point is held by its survival gate, Update raises allowedWave everywhere; SpawnNextWave does the
 * same on demand and starts the wave at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveTimeObjective : MapObjective
{
    public SpawnPoint referenceSpawnPoint;
    public SurviveObjective.ResultAtCountdown result;

    private float lastSpawnTime;
    [HideInInspector]
    public int currentWave = -1;

    List<SpawnPoint> spawnPoints = new List<SpawnPoint>();

    public SurviveObjective.TimedSound[] timedSounds = new SurviveObjective.TimedSound[0];
    [HideInInspector]
    public bool survivalPopupDismissed;

    bool playSounds;
    int nextSound;

    protected override void Awake()
    {
        base.Awake();
        if (result == SurviveObjective.ResultAtCountdown.Fail)
        {
            satisfied = true;
        }
    }

    void Start()
    {
        // Captures the SpawnPoints that exist at Start. The reference point is removed so its
        // allowedWave is not raised twice.
        spawnPoints.AddRange((SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint)));
        spawnPoints.Remove(referenceSpawnPoint);
    }

    /// <summary>
    /// Only acts after the reference point's first wave is done; it raises allowedWave by one
    /// everywhere and sets spawnTime to now. Countdown sounds restart from the first entry.
    /// </summary>
    public void SpawnNextWave()
    {
        nextSound = 0;
        playSounds = false;
        if (referenceSpawnPoint.wavesStarted)
        {
            foreach (SpawnPoint spawnPoint in spawnPoints)
            {
                spawnPoint.spawnTime = Time.time;
                spawnPoint.allowedWave++;
            }
            referenceSpawnPoint.allowedWave++;
            referenceSpawnPoint.spawnTime = Time.time;
        }
    }

    /// <summary>
    /// Expects timedSounds in falling secondsLeft order. It walks forward from nextSound over each
    /// entry whose secondsLeft is at least timeLeft and plays only the last. With entries at 10, 5
    /// and 3 seconds and 4 seconds left, only the 5-second sound plays, and nextSound moves to 2.
    /// </summary>
    void PlayTimerSounds(float timeLeft)
    {
        SoundSet justPlay = null;

        for (; nextSound < timedSounds.Length; nextSound++)
        {
            if (timedSounds[nextSound].sound == null)
            {
                continue;
            }
            if (timeLeft > timedSounds[nextSound].secondsLeft)
            {
                break;
            }
            justPlay = timedSounds[nextSound].sound;
        }

        if (justPlay != null)
        {
            SoundManager.Play(justPlay);
        }
    }

    void Update()
    {
        if (Time.timeScale == 0f)
        {
            return; // Pause blocks counting spawns
        }
        float spawnIn = 0;
        float pauseTime = 1;
        if (referenceSpawnPoint.currentWave != null)
        {
            spawnIn = referenceSpawnPoint.spawnTime - Time.time;
            pauseTime = referenceSpawnPoint.currentWave.pauseAfterWave;
            // Once spawnTime has passed, or the wave has no pause, the timer shows 0 out of 1.
            if (spawnIn < 0 || pauseTime == 0)
            {
                spawnIn = 0;
                pauseTime = 1;
            }
            // Sounds start only after the popup is dismissed while a countdown runs, and then stay
            // on until SpawnNextWave turns them off.
            if (spawnIn > 0 && survivalPopupDismissed)
            {
                playSounds = true;
            }
            if (playSounds)
            {
                PlayTimerSounds(spawnIn);
            }
        }


        // The first move, from the reference point's initialization, takes currentWave from -1 to
        // 0 without an announcement.
        if (lastSpawnTime < referenceSpawnPoint.spawnTime)
        {
            lastSpawnTime = referenceSpawnPoint.spawnTime;
            currentWave++;

            if (currentWave > 0)
            {
                InGameGUI.ShowWaveAnnoncement("Wave " + currentWave);
            }

            // The reference point is held by its survival gate, so every spawn point may go one
            // wave further. Right after initialization, nextWave 1 exceeds allowedWave 0, and this
            // releases the first wave.
            if (referenceSpawnPoint.nextWave > referenceSpawnPoint.allowedWave)
            {
                nextSound = 0;
                referenceSpawnPoint.allowedWave++;

                foreach (SpawnPoint spawnPoint in spawnPoints)
                {
                    spawnPoint.allowedWave++;
                }
            }
        }
        InGameGUI.SetTimer(spawnIn, pauseTime, result == SurviveObjective.ResultAtCountdown.Victory ? Color.white : Color.red);
    }

    /// <summary>
    /// Whole seconds as m:ss, plus hundredths when asked: 125.37 with hundredths gives 2:05:37.
    /// </summary>
    string FormatToTime(float time, bool showHundreths)
    {
        int intTime = (int)time;

        int minutes = intTime / 60;
        int seconds = intTime - minutes * 60;
        string res = minutes + ":" + string.Format("{0:00}", seconds);
        if (showHundreths)
        {
            int hundreths = (int)((time - intTime) * 100);
            res += ":" + string.Format("{0:00}", hundreths);
        }
        return res;
    }
}
