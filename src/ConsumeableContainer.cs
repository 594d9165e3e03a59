/*
 * Serializable slot that holds a deployable as a prefab or a live instance, with a use count; the
 * live instance is preferred when both are set.
 */
using UnityEngine;

[System.Serializable]
public class ConsumeableContainer
{	
	public GameObject prefab;
	public DeployableObject liveObject;
	public int uses;
	
	public DeployableObject GetDeployableObject()
	{
		if(liveObject != null)
		{
			return liveObject;
		}

		if(prefab == null)
			return null;
		return prefab.GetComponent<DeployableObject>();
	}
}
