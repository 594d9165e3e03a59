/*
 * Shows its popup once a marine comes within radius or stands on its tile. A reusable trigger
 * rearms when the area empties; a one-use trigger stops checking after firing.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class PopupTrigger : PopuppingObject {
	public float radius = 5;
	private Vector3 position = Vector3.zero;
	
	private bool activated = false;

	protected override void Awake()
	{
		base.Awake();
		// Cached once, so the check centre stays where the object started.
		position = transform.position;
		activated = false;
	}
	
	void Start(){
		if(!LevelManager.ShowPopups() && renderer != null){
			renderer.enabled = false;
		}
	}
	
	void Update()
	{
		if(destroyAfterOneUse && activated)
		{
			return;
		}
		
		// check if any marines are in position
		if(Actor.AnyMarinesInRange(position, radius) || IsHeld())
		{
			if(!activated)
			{
				activated = true;
				ShowMessagesAndCleanup();
			}
		}
		else
		{
			if(!destroyAfterOneUse)
			{
				activated = false;
			}
		}
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = iconColor;
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
