/*
 * Spawns one randomly chosen power-up when asked. Spawn only arms a flag. Update then waits for
 * the tile to be unoccupied on two frames: the first such frame sets waitOneFrame, and the next
 * one rolls, instantiates the pick and clears both flags. Expire destroys the last spawned
 * power-up if it still exists.
 */
using UnityEngine;

public class PowerUpSpawnPoint : MapObject
{
    [System.Serializable]
    public class PowerUp
    {
        public UnlockConsumeable consumeable;
        public float spawningChance = 0.5f;
    }

    public PowerUp[] powerups;
    UnlockConsumeable currentPowerUp;
    bool spawn;
    bool waitOneFrame;

    public void Spawn()
    {
        spawn = true;
    }

    public void Expire()
    {
        if (currentPowerUp != null)
        {
            Destroy(currentPowerUp.gameObject);
        }
    }

    void Update()
    {
        if (!spawn
            || powerups == null
            || powerups.Length == 0)
        {
            return;
        }
        if (GetTile().occupiesMe == null)
        {
            if (waitOneFrame)
            {

                float r = Random.value;
                float sum = 0f;
                foreach (PowerUp pw in powerups)
                {
                    // Cumulative roll: with chances 0.3 and 0.5 and r = 0.6, the first test fails,
                    // sum becomes 0.3, and the second test passes (0.6 <= 0.8). If r exceeds the
                    // total of all chances, nothing spawns, but the request is still cleared.
                    if (r <= sum + pw.spawningChance)
                    {

                        currentPowerUp = Instantiate(pw.consumeable, transform.position, Quaternion.identity) as UnlockConsumeable;
                        currentPowerUp.SetPlaceInfo(map);
                        break;
                    }
                    sum += pw.spawningChance;
                }
                waitOneFrame = false;

                spawn = false;
            }
            else
            {
                waitOneFrame = true;
            }
        }
    }
}
