/*
 * Spawns power-ups at spawn points found in the scene, one at a time, and expires each one after a
 * fixed time. The first Update starts the SpawnNext coroutine, after Start has collected the
 * points. The loop waits, picks a point other than the previous one, spawns, and starts an Expire
 * coroutine for that point. ClearPowerUps reaches the last instance that ran Awake.
 */
using System.Collections;
using UnityEngine;

public class PowerUpMananger : MonoBehaviour {
	private static PowerUpMananger instance = null;
	
	public float pauseAfterSpawn = 15;
	public float expireAfter = 10;
	
	PowerUpSpawnPoint[] powerUpSpawnPoints;
	
	bool startedSpawning;
	
	private void Awake () {
		instance = this;
	}
	
	private void Start () {
		powerUpSpawnPoints = FindObjectsOfType(typeof(PowerUpSpawnPoint)) as PowerUpSpawnPoint[];
	}
	
	private void Update () {
		if (!startedSpawning) {
			StartCoroutine("SpawnNext");
			startedSpawning = true;
		}
	}

	public static void ClearPowerUps () {
		instance.ClearPowerUpsImpl();
	}

	public void ClearPowerUpsImpl () {
		// Stopping by name cancels only the Expire coroutines that were started with a string.
		StopCoroutine("Expire");
		
		foreach (PowerUpSpawnPoint spawnerPoint in powerUpSpawnPoints) {
			spawnerPoint.Expire();
		}
	}
	
	private IEnumerator SpawnNext () {
		// With no spawn points the coroutine ends at once and nothing ever spawns.
		if (powerUpSpawnPoints != null && powerUpSpawnPoints.Length > 0) {
			PowerUpSpawnPoint currentSpawnPoint = null;
			
			while (true) {
				if (powerUpSpawnPoints.Length > 1) {
					yield return new WaitForSeconds(pauseAfterSpawn);
					
					// The upper bound is exclusive, so every index is in range; each re-roll waits
					// one frame.
					int index = UnityEngine.Random.Range(0, powerUpSpawnPoints.Length);
					while(powerUpSpawnPoints[index] == currentSpawnPoint) {
						index = UnityEngine.Random.Range(0, powerUpSpawnPoints.Length);
						yield return null;
					}
				
					currentSpawnPoint = powerUpSpawnPoints[index];
				} else {
					yield return new WaitForSeconds(pauseAfterSpawn);
					
					currentSpawnPoint = powerUpSpawnPoints[0];
				}
				
				currentSpawnPoint.Spawn();
				
				// With pauseAfterSpawn 15 and expireAfter 10, a power-up spawns at 15, expires at
				// 25, and the next one spawns around 30.
				StartCoroutine("Expire", currentSpawnPoint);
			}
		}
	}
	
	private IEnumerator Expire (PowerUpSpawnPoint spawnPoint) {
		yield return new WaitForSeconds(expireAfter);	
		spawnPoint.Expire();
	}
}
