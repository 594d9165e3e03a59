using UnityEngine;

/// <summary>
/// Caches the transform on Awake so subclasses avoid repeated property lookups.
/// </summary>
public class ObjectSprite : MonoBehaviour 
{
	protected Transform myTransform;	
	// Use this for initialization
	protected virtual void Awake () 
	{
		myTransform = transform;
	}	
}
