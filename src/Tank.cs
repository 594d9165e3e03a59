/*
 * A Grenadier subtype that adds nothing of its own.
 */
using UnityEngine;

public class Tank : Grenadier
{
}
