/*
 * Pickup on a map tile. Each frame it adds a radar blip, and when a Marine occupies its tile it
 * plays a sound, instantiates the container's prefab, calls Consume on that object's
 * DeployableObject and destroys itself. A ring created in Awake from the optional prefab is
 * destroyed along with it in OnDestroy.
 */
using UnityEngine;

public class UnlockConsumeable : MapObject
{
    public ConsumeableContainer consumeable;

    public SoundSet powerUpsound;

    public PowerUpRing powerUpRingPrefab;
    private PowerUpRing powerUpRing;

    public float radarBlipRadius = 5f;

    protected override void Awake()
    {
        base.Awake();
        if (powerUpRingPrefab)
        {
            // The ring is instantiated without a parent, so OnDestroy must remove it explicitly.
            powerUpRing = Instantiate(powerUpRingPrefab, transform.position, Quaternion.identity) as PowerUpRing;
        }
    }

    protected bool IsHeld()
    {
        Actor actor = GetTile().occupiesMe;
        return actor != null && actor is Marine;
    }

    void Update()
    {
        VisibilityHighlight.AddPowerUpRadarBlip(transform.position, radarBlipRadius);
        if (IsHeld())
        {
            SoundManager.Play(powerUpsound);

            GameObject go = Instantiate(consumeable.prefab, transform.position, Quaternion.identity) as GameObject;
            DeployableObject deployableObject = go.GetComponent<DeployableObject>();
            deployableObject.Consume();
            Destroy(gameObject);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (powerUpRing)
        {
            Destroy(powerUpRing.gameObject);
        }
    }
}
