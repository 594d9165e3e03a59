/*
 * Sends play to the "Main" scene first and then straight into the mission whose scene name matches
 * the scene this object started in. Awake records that scene name, keeps the object across the
 * load and loads "Main". OnLevelWasLoaded sets a flag, and the next Update logs in, looks up the
 * mission in LevelManager.Campaigns, and either selects it and loads it or loads the scene
 * directly. A copy that finds an existing "Game State" object destroys itself, so the redirect
 * happens only once.
 */
using UnityEngine;

public class AutoLoader : MonoBehaviour {
	public string loadLevel;
	
	private bool levelLoaded;
	
	public string logInAs = "Developer";
	
	private void Awake () {
		// Detached from any parent so DontDestroyOnLoad keeps this object itself when "Main"
		// replaces the scene.
		transform.parent = null;
		if (GameObject.Find("Game State") == null) {
			loadLevel = Application.loadedLevelName;
			DontDestroyOnLoad(gameObject);
			Application.LoadLevel("Main");
		} else {
			Destroy(gameObject);
		}
	}
	
	private void OnLevelWasLoaded () {
		levelLoaded = true;
	}

	private void Update () {
		// This is checked in Update, not in OnLevelWasLoaded, so the login and the campaign lookup
		// wait for the first frame of "Main".
		if (levelLoaded) {
			
			UserManager.instance.Login(logInAs);
		
			Campaign selectedCampaign = null;
			Chapter selectedChapter = null;
			Mission selectedMission = null;
			foreach (Campaign c in LevelManager.Campaigns) {
				foreach (Chapter chapter in c.chapters) {
					foreach (Mission m in chapter.missions) {
						if (m.sceneName == loadLevel) {
							selectedCampaign = c;
							selectedChapter = chapter;
							selectedMission = m;
							
							break;
						}
					}
				}
			}
		
			// If no mission's sceneName matches, the scene is loaded directly with no campaign,
			// chapter or mission selected.
			if (selectedCampaign == null) {
				levelLoaded = false;
				Debug.Log ("campaign == null. Jumping to mission " + loadLevel);
				Application.LoadLevel(loadLevel);
				Destroy(gameObject);
				return;
			}
			
			if (selectedChapter == null) {
				levelLoaded = false;
				Debug.Log ("chapter == null. Jumping to mission " + loadLevel);
				Application.LoadLevel(loadLevel);
				Destroy(gameObject);
				return;
			}
			
			if (selectedMission == null) {
				levelLoaded = false;
				Debug.Log ("mission == null. Jumping to mission" + loadLevel);
				Application.LoadLevel(loadLevel);
				Destroy(gameObject);
				return;
			}
		
			// The selection must be complete before LoadMission, which saves it as last played and
			// loads the mission's sceneName.
			LevelManager.SelectCampaign(selectedCampaign);
			LevelManager.SelectChapter(selectedChapter);
			LevelManager.SelectMission(selectedMission);
			LevelManager.LoadMission();
			Destroy(gameObject);
			
			levelLoaded = false;
		}
	}
}
