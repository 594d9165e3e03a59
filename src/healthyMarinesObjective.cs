/*
 * Objective that succeeds when every non-static marine is at full health and fails once that can
 * no longer happen. Each frame it checks all marines. If any is hurt and no marine carries a
 * container whose deployable item is named HealthPack, it calls DelayedDefeat and disables itself.
 * If none is hurt, including when there are no marines, success is recorded and satisfied is set
 * after waitWithAnnouncingSuccess seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class healthyMarinesObjective : MapObjective
{
    bool success;
    float successAt;

    public string failMessage = "No longer possible\nto heal all the marines";

    public float waitWithAnnouncingSuccess = 2f;

    void Update()
    {
        // Success is permanent; later damage is no longer checked.
        if (success)
        {
            if (Time.time > successAt + waitWithAnnouncingSuccess)
            {
                satisfied = true;
            }
            return;
        }
        List<Marine> marines = Actor.GetMarines();

        bool allMarinesHaveFullHealth = true;
        bool canStillHeal = false;
        for (int i = 0; i < marines.Count; i++)
        {
            Marine marine = marines[i];
            if (marine is StaticMarine)
            {
                continue;
            }

            if (marine.currentHealth < marine.health)
            {
                allMarinesHaveFullHealth = false;
            }

            // Containers are checked on every marine, including unhurt ones, since any marine's
            // health pack counts.
            for (int j = 0; j < marine.availableContainers.Length; j++)
            {
                ConsumeableContainer container = marine.availableContainers[j];
                if (container == null
                    || container.GetDeployableObject() == null)
                {
                    continue;
                }
                if (container.GetDeployableObject().itemName == "HealthPack")
                {
                    canStillHeal = true;
                }
            }
        }

        if (!allMarinesHaveFullHealth)
        {
            if (!canStillHeal)
            {
                InGameState.instance.DelayedDefeat(failMessage);
                enabled = false;
            }
        }
        else
        {
            success = true;
            successAt = Time.time;
        }
    }
}
