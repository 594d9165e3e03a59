/*
 * Becomes satisfied once its tile is held, and plays the visit sound only on the first such frame.
 */
using UnityEngine;

public class VisitObjective : MapObjective
{
    public SoundSet visitSound;

    void Update()
    {
        if (IsHeld())
        {

            if (!satisfied)
            {
                SoundManager.Play(visitSound, transform.position);
            }
            satisfied = true;
        }
    }
}
