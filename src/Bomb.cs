using UnityEngine;

public class Bomb : DeployableObject {
	public GameObject explosionPrefab;
	
	public override void Consume() {
		// Copied first because each death removes the critter from the creep list being iterated.
		Critter[] creeps=Actor.GetCreeps().ToArray(); // temp array b/c Death frees the pointer we're standing on
		foreach(Critter c in creeps) {
			// Zeroing health first keeps these kills out of the death score.
			c.currentHealth=0; // discounts the death score
			c.ApplyDamage(100,DamageType.Normal,Vector3.zero);
			if(explosionPrefab!=null) {
				Instantiate(explosionPrefab,c.transform.position,transform.rotation);
			}
		}
		Destroy(gameObject);
	}
}
