/*
 * Spawns creeps wave by wave at its tile. Update initializes on first use, then waits until
 * spawnTime; in survival mode it also waits until nextWave is within allowedWave, a gate that
 * WaveTimeObjective raises. Each creep needs the tile free on two frames in a row, and its health,
 * weapon damage and score are scaled by survivalLoopCount. When a wave's count is reached, the
 * pause is set and ReadyForNextWave loads the next wave, looping or stopping at the end.
 */
using UnityEngine;
using System;


public class SpawnPoint : MapObject
{
    [System.Serializable]
    public class SpawnWave
    {
        public Actor creepPrefab;
        public int numberOfCreeps = 1;
        public float pauseAfterWave = 10f;
    }

    public bool isSurvival;
    int survivalLoopCount;
    public float survivalHealthMultiplier = 0.1f;
    public float survivalDamageMultiplier = 0.1f;
    public float survivalScoreMultiplier = 0.1f;
    public int survivalLoopFrom = 5;

    public bool loopWaves = true;
    public float timeBeforeFirstWave;
    public SpawnWave[] spawnWaves;
    public bool spawningOn = true;

    public string identifier = "SpawnPoint";

    public RallyPoint rallyPoint;

    [HideInInspector]
    public int allowedWave;
    [HideInInspector]
    public int nextWave;
    [HideInInspector]
    public SpawnWave currentWave;
    int spawnedThisWave;
    [HideInInspector]
    public float spawnTime;
    float survivalSpawnTime;
    [HideInInspector]
    public bool wavesStarted;
    bool initialized;

    bool waitOneFrame;

    void Initialize()
    {
        initialized = true;
        nextWave = 0;
        spawnTime = Time.time + timeBeforeFirstWave;
        ReadyForNextWave();
        // ReadyForNextWave just set this true; clearing it leaves wavesStarted false until the
        // first wave has been fully spawned and the next one loaded.
        wavesStarted = false;
    }

    void ReadyForNextWave()
    {
        wavesStarted = true;
        if (spawnWaves.Length == 0)
        {
            currentWave = null;
            return;
        }
        if (nextWave > spawnWaves.Length - 1)
        {
            if (loopWaves)
            {
                // With 8 waves and survivalLoopFrom 5, after wave 7 play resumes at wave 5,
                // allowedWave is set to 5 and survivalLoopCount rises. If survivalLoopFrom is not
                // below the wave count, play restarts at 0 and the count stays unchanged.
                if (isSurvival && survivalLoopFrom < spawnWaves.Length)
                {
                    nextWave = allowedWave = survivalLoopFrom;
                    survivalLoopCount++;
                }
                else
                {
                    nextWave = 0;
                }
            }
            else
            {
                currentWave = null;
                return;
            }
        }
        currentWave = spawnWaves[nextWave];
        nextWave++;
        spawnedThisWave = 0;
    }

    void Update()
    {
        if (!spawningOn)
        {
            return;
        }

        if (!initialized)
        {
            Initialize();
        }
        if (currentWave == null)
        {
            return;
        }
        if (Time.time < spawnTime)
        {
            return;
        }
        // After wave k is loaded, nextWave is k + 1, so the wave spawns only while allowedWave is
        // at least k + 1.
        if (isSurvival && nextWave > allowedWave)
        {
            return;
        }
        if (isSurvival)
        {
            // Survival times the next wave from the first spawn of this wave, not from the last:
            // the time is set on every frame up to and including that spawn (or, in a wave without
            // creeps, on the frame it ends).
            if (spawnedThisWave == 0)
            {
                survivalSpawnTime = Time.time + currentWave.pauseAfterWave;
            }
        }
        if (currentWave.creepPrefab != null
            && GetTile().occupiesMe == null)
        {
            // A creep appears only on the second consecutive frame with the tile free; any frame
            // with the tile occupied or no prefab clears waitOneFrame below.
            if (waitOneFrame)
            {

                Actor AIcreep = Instantiate(currentWave.creepPrefab, transform.position, transform.rotation) as Actor;

                AIcreep.name = currentWave.creepPrefab.name;
                StealthCreep stealthCreep = AIcreep as StealthCreep;
                Critter basicCreep = AIcreep as Critter;
                if (stealthCreep != null)
                {
                    stealthCreep.damageModifier = survivalLoopCount * survivalDamageMultiplier;
                }
                else if (AIcreep.weapon)
                {
                    AIcreep.weapon.damage += AIcreep.weapon.damage * (survivalLoopCount * survivalDamageMultiplier);
                }
                // Scaling is linear in loops: after 2 loops with multiplier 0.1, health 100
                // becomes 100 + 100 × 0.2 = 120, and the creep starts at full health.
                AIcreep.health += AIcreep.health * (survivalLoopCount * survivalHealthMultiplier);
                AIcreep.currentHealth = AIcreep.health;

                if (basicCreep != null)
                {
                    // The score factor is rounded to a whole number first: 2 loops × 0.1 rounds to
                    // 0 (no bonus), while 6 loops × 0.1 rounds to 1 (score doubled).
                    basicCreep.survivalScore += basicCreep.survivalScore * (int)Mathf.Round(survivalLoopCount * survivalScoreMultiplier);

                    basicCreep.SetNextRallyPoint(rallyPoint);
                }
                spawnedThisWave++;

                waitOneFrame = false;
            }
            else
            {
                waitOneFrame = true;
            }
        }
        else
        {
            waitOneFrame = false;
        }
        if (spawnedThisWave >= currentWave.numberOfCreeps)
        {
            if (isSurvival)
            {
                spawnTime = survivalSpawnTime;
            }
            else
            {
                spawnTime = Time.time + currentWave.pauseAfterWave;
            }
            ReadyForNextWave();
            // Waves already allowed are caught up without a pause: with allowedWave 5 and nextWave
            // now 3, the next wave starts at once.
            if (nextWave < allowedWave)
            {
                spawnTime = Time.time;
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        RallyPoint.DrawRallyArrow(transform.position, rallyPoint);
    }
}
