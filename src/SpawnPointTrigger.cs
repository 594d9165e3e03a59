/*
 * When a marine first comes within radius of its start position, switches spawning on for points
 * matching switchOnIdentifier and off for those matching switchOffIdentifier. It then disables
 * itself on the next frame.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class SpawnPointTrigger : MapObject {
	
	public float radius = 5;
	public string switchOnIdentifier;
	public string switchOffIdentifier;
	
	private Vector3 position = Vector3.zero;
	private bool activated = false;
	private SpawnPoint[] spawnPoints;
	
	protected override void Awake()
	{
		base.Awake();
		// Only spawn points that exist at Awake are affected.
		spawnPoints = FindObjectsOfType(typeof(SpawnPoint)) as SpawnPoint[];
		position = transform.position;
	}
	
	void Update()
	{
		if(activated)
		{
			this.enabled = false;
			return;
		}
		
		// check if any marines are in position
		if(Actor.AnyMarinesInRange(position, radius))
		{
			activated = true;
			for(int i = 0; i < spawnPoints.Length; i++)
			{
				SpawnPoint p = spawnPoints[i];
				if(Key.GlobMatch(switchOnIdentifier, p.identifier))
				{
					p.spawningOn = true;
				}
				// Checked second, so a point matching both patterns ends up off.
				if(Key.GlobMatch(switchOffIdentifier, p.identifier))
				{
					p.spawningOn = false;
				}
			}
		}
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = iconColor;
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
