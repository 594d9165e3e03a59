/*
 * When consumed, starts a timed score multiplier and destroys its own game object.
 */
using UnityEngine;

public class ScoreMultiplier : DeployableObject
{
	public float multiplierTime = 20.0f;
		
	public override void Consume()
	{
		Scoring.ActivatePickUpMultipler (multiplierTime);	

		Destroy (this.gameObject);		
		return;
		
}
}
