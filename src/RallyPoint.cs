/*
 * Waypoint that gathers critters until more than canHoldCreeps have joined, then sends every one
 * of them on to nextRallyPoint in search mode and empties its list. It also draws a gizmo arrow
 * toward the next point.
 */
using UnityEngine;
using System.Collections.Generic;

public class RallyPoint : MapObject
{
    public RallyPoint nextRallyPoint;
    public int canHoldCreeps;

    private List<Critter> creepList = new List<Critter>();

    public RallyPoint GetNextTarget()
    {
        return nextRallyPoint;
    }

    public void Join(Critter creep)
    {
        if (creepList.Contains(creep))
            return;

        creepList.Add(creep);

        // With canHoldCreeps = 3, the fourth distinct critter triggers the release. The loop walks
        // backwards so RemoveAt leaves the lower indices valid, and it reuses creep for each
        // entry.
        if (creepList.Count > canHoldCreeps)
        {
            for (int i = creepList.Count - 1; i >= 0; i--)
            {
                creep = creepList[i];
                creepList.RemoveAt(i);
                creep.SetNextRallyPoint(nextRallyPoint);
                creep.SetMode(Critter.Mode.Search);
            }
        }
    }

    public void Remove(Critter creep)
    {
        creepList.Remove(creep);
    }

    public bool HasCreep(Critter creep)
    {
        return creepList.Contains(creep);
    }

    void OnDrawGizmosSelected()
    {
        DrawRallyArrow(transform.position, nextRallyPoint);
    }

    public static void DrawRallyArrow(Vector3 position, RallyPoint r)
    {
        if (r == null)
            return;

        Gizmos.color = Color.blue;
        Vector3 from = r.transform.position;
        Vector3 dir = (from - position).normalized;
        // side is dir turned 90 degrees in the XZ plane; the two short lines form the arrowhead at
        // the next rally point.
        Vector3 side = new Vector3(-dir.z, 0, dir.x);
        Gizmos.DrawLine(position, from);
        Gizmos.DrawLine(from, from + side * 0.2f - dir * 0.3f);
        Gizmos.DrawLine(from, from - side * 0.2f - dir * 0.3f);
    }
}
