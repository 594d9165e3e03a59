/*
 * Holds the current username from which SaveManager builds its per-user keys. The first
 * UserManager to wake becomes the static instance.
 */
using UnityEngine;

public class UserManager : MonoBehaviour
{
	public string username;
	
	public static UserManager instance;
	
	void Awake()
	{
		if(instance) {
			return;
		}
		instance = this;
	}
	
	public bool CreateUser(string pUsername)
	{
		bool created = SaveManager.AddCommander(pUsername);
		
		if (!created)
			return false;
		
		Login(pUsername);
		return true;
	}
	
	public void Login(string pUsername)
	{
		// Levels are reloaded when the username changes, because save keys depend on it.
		if (pUsername != username) {
			// Resets the loaded flag before LoadLevels so that progress is read under the new
			// user's keys.
			LevelManager.loadedOnce = false;
		}
		username = pUsername;
		LevelManager.LoadLevels();
	}
	
	public bool IsLoggedIn()
	{
		// Logout sets the name to null, so both null and empty count as logged out.
		return username != null && username != string.Empty;
	}
	
	public void Logout()
	{
		username = null;
	}
}
