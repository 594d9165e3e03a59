/*
 * Holds per-sprite animation settings; ScaledRelWeaponPivot gives the weapon pivot's offset from
 * mainPivot, scaled per axis by scaleMiniRectToLocal.
 */
using UnityEngine;

[System.Serializable()]
public class SpriteSetup : AnimSetup
{
	public int walkTiles = 1; 
	public int shootTiles = 0;	
	public Vector2 weaponPivot = new Vector2(.5f, .7f); 
	
	public Vector2 ScaledRelWeaponPivot()
	{
		return Vector2.Scale(weaponPivot - mainPivot, scaleMiniRectToLocal); 
	}
}
