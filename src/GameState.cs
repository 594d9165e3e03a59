/*
 * Keeps the first GameState alive across scene loads and destroys any later copy.
 */
using UnityEngine;

public class GameState : MonoBehaviour
{
	static GameState instance = null;
	
	void Awake()
	{
		if(instance)
		{
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}
}
