/*
 * Keeps the attached game object alive when new scenes load.
 */
using UnityEngine;

public class DontDestroy : MonoBehaviour
{
	static DontDestroy instance;
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
