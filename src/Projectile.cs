/*
 * Moves an object in a straight line from where Launch finds it to a target at fixed speed, then
 * holds it there for impactDuration before destroying it. Update runs three phases in order:
 * travel, then a single impact frame that plays a sound, calls OnImpact and reports the impact to
 * Critter, then the linger phase. Subclasses hook in through the four virtual methods. Launch must
 * be called before the first Update, since it sets the timing and myTransform.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
	public SoundSet soundOnImpact;
	public float speed = 1f; 
	protected float startTime = 0f; 
	protected float impactTime = 0f; 
	public float impactDuration = 1f; 
	float endTime = 0f; 
	protected Transform myTransform = null;  
	bool impacted = false;

	protected Vector3 targetPosition = Vector3.zero; 
	protected Vector3 startPosition = Vector3.zero; 
	
	public float noiseRange = 7f;
	
	public void Launch(Vector3 target) 
	{
		myTransform = transform; 		
		startPosition = myTransform.position; 
		targetPosition = target; 
		
		Vector3 diff = target  - startPosition; 

		float dist = diff.magnitude;
		// Travel time is distance over speed, so 10 units at speed 5 lands 2 s after launch; a
		// zero distance lands on the next Update.
		float dur = dist / speed; 

		startTime = Time.time; 
		impactTime = startTime + dur; 
		OnLaunch(); 
	}
	
	// Update is called once per frame
	void Update() 
	{
		if(Time.time < impactTime)
		{
			float lerp = Mathf.Clamp01(Mathf.InverseLerp(startTime, impactTime, Time.time)); 
			myTransform.position = Vector3.Lerp(startPosition, targetPosition, lerp); 
			DuringTravel(lerp); 
		}
		else if(!impacted)
		{
			// The flag makes the impact steps run once; endTime is counted from the planned impact
			// time, not from the current frame.
			impacted = true; 
			endTime = impactTime + impactDuration; 
			myTransform.position = targetPosition; 
			
			SoundManager.Play(soundOnImpact, targetPosition); 
			OnImpact();
			DuringImpact(); 

			Critter.GetReactionsToEvent(null, targetPosition, TileMap.instance.GetTileFromPos(targetPosition), Critter.Mode.Track, noiseRange);
			
		}
		else
		{
			DuringImpact(); 
			
			if(Time.time > endTime)
			{
				Destroy(gameObject); 
			}
		}
	}
	
	public virtual void OnLaunch()
	{}

	public virtual void DuringTravel(float lerp)
	{}

	public virtual void OnImpact()
	{}
	
	public virtual void DuringImpact()
	{}
}
