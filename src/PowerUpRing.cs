/*
 * Each frame, sets the material's alpha to the radar blip value for its position.
 */
using UnityEngine;

public class PowerUpRing : MapObject
{
	void Update () 
	{
		Color c = renderer.material.color;
		c.a = VisibilityHighlight.GetRadarBlipForPos(transform.position);
		renderer.material.color = c;
	}
}
