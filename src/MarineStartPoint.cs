/*
 * Marks a marine's starting tile with its prefab, weapon and starting health.
 */
using UnityEngine;

public class MarineStartPoint : MapObject {
	
	public Marine customPrefab = null;
	public Weapon customWeapon = null;
	public float initialHealth = 1;
	public bool hasWeapon = true;
	
}
