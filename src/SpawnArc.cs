/*
 * Keeps one particle alive at this object's position: whenever the emitter is empty, it emits a
 * single particle with random size, lifetime, rotation and spin.
 */
using UnityEngine;

public class SpawnArc : MonoBehaviour 
{
	void Start () 
	{
	
	}
	
	void Update () 
	{
		ParticleEmitter pe = particleEmitter; 
		if(pe == null)
		{
			return; 
		}
		
		if(pe.particles.Length == 0)
		{
			// Random.Range with ints excludes the maximum, so the rotation is a whole degree from
			// 0 to 359.
			pe.Emit(
				transform.position, 
				Vector3.zero,
				Random.Range(pe.minSize, pe.maxSize), 
				Random.Range(pe.minEnergy, pe.maxEnergy), 
				Color.white, 
				Random.Range(0, 360),  
				pe.angularVelocity + Random.Range(-pe.rndAngularVelocity, pe.rndAngularVelocity)
				); 
		}
	}
}
