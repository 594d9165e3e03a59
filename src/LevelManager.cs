/*
 * Acts as the single holder of the campaign list and of the current campaign, chapter and mission,
 * reached through static members. The first instance registers itself and later ones destroy
 * themselves. LoadLevels clones the campaign prefabs once, selects a campaign by index, totals the
 * stars and restores the last played selection from SaveManager. Menus select a campaign, chapter
 * and mission, and then call LoadMission. After a mission, Victory saves completion and score,
 * updates the star total and refreshes lock states.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour {
	public bool levelLocking = true;
	
	public InGameState ingamePrefab;
	
	public Campaign[] campaignPrefabs;
	public Campaign[] campaigns;
	
	private static LevelManager instance = null;
	
	public static bool loadedOnce;
	
	public static int totalStars = 0;
	
	
    public bool showPopups;
	
	public bool showAppStoreText;
    
    private static Chapter selectedChapter;
    
    private static Mission selectedMission;
    
    public static Campaign lastPlayedCampaign;
        
    public static Chapter lastPlayedChapter;
    
    public static Mission lastPlayedMission;
    
    /// <summary>
    /// Index into campaigns used by the next/previous navigation; it starts at 0.
    /// </summary>
    private int CampaignIndex;
	    
	private static Campaign selectedCampaign = null;

    public static Campaign[] Campaigns {
		get {
			return instance.campaigns;
		}
	}
	
	public static LevelManager Instance {
		get {
			return instance;
		}
	}
	
	public static bool IsLoaded () {
		return instance != null;
	}
	
	private void Awake () {
		// Keeps the first instance and removes any that are created later.
		if (instance) {
			Destroy(gameObject);
			return;
		}
		
		instance = this;	
	}
	
	private void OnDestroy () {
		if (instance == this) {
			// Lets a later instance run LoadLevels again after the loaded one is destroyed.
			loadedOnce = false;
		}
	}

	public static bool LevelLocking () {		
		return instance.levelLocking;
	}
	
	public static bool ShowPopups () {
		// Returns false when no LevelManager exists yet.
		if(instance == null){
			return false;
		}
		return instance.showPopups;
	}
	
	public static bool ShowAppStoreText () {
		if (instance == null) {
			return false;
		}
		
		return instance.showAppStoreText;
	}
	
	/// <summary>
	/// Runs once per instance and commander; campaigns are cloned from prefabs and parented to this
	/// object so they live as long as it does.
	/// </summary>
	public static void LoadLevels () {	
		if (loadedOnce) {
			return;
		}
		
		instance.campaigns = new Campaign[instance.campaignPrefabs.Length];
		for (int i = 0; i < instance.campaignPrefabs.Length; ++i) {
			// Instantiating a campaign runs its Awake, so chapters and lock states are ready
			// before the stars are totalled below.
			instance.campaigns[i] = Instantiate(instance.campaignPrefabs[i]) as Campaign;
			instance.campaigns[i].transform.parent = instance.transform;
			// Copies the prefab name so the clone has no "(Clone)" suffix, which keeps GetCampaign
			// and GetFullLevelName using the prefab names.
			instance.campaigns[i].name = instance.campaignPrefabs[i].name;
	    }
	
		selectedCampaign = instance.campaigns[instance.CampaignIndex];

	    UpdateTotalStars();

		loadedOnce = true;

		GetLastPlayed();
	}
	
	private static void GetLastPlayed()
    {
        string campaign = string.Empty;
        string chapter = string.Empty;
        string mission = string.Empty;
        
        SaveManager.GetLastPlayed(out campaign, out chapter, out mission);
        
        lastPlayedCampaign = null;
        lastPlayedChapter = null;
        lastPlayedMission = null;
        
        for (int cam = 0; cam < instance.campaigns.Length; ++cam) {
            // Matches labels level by level; if the chapter or mission is not found, the deeper
            // fields stay null.
            if (instance.campaigns[cam].container.label == campaign) {
                lastPlayedCampaign = instance.campaigns[cam];
                
                for (int chap = 0; chap < lastPlayedCampaign.chapters.Length; ++chap) {
                    if (lastPlayedCampaign.chapters[chap].container.label == chapter) {
                        lastPlayedChapter = lastPlayedCampaign.chapters[chap];
                        
                        for (int miss = 0; miss < lastPlayedChapter.missions.Length; ++miss) {
                            if (lastPlayedChapter.missions[miss].container.label == mission) {
                                lastPlayedMission = lastPlayedChapter.missions[miss];
                                break;
                            }
                        }
                        break;
                    }
                }
                break;
            }
        }
    }
    
    private static void SetLastPlayed() {
        // Requires a current campaign, chapter and mission; LoadMission calls this just before it
        // loads the scene.
        string campaign = currCampaign.container.label;
        lastPlayedCampaign = currCampaign;
        string chapter = currChapter.container.label;
        lastPlayedChapter = currChapter;
        string mission = currMission.container.label;
        lastPlayedMission = currMission;
        
        SaveManager.SetLastPlayed(campaign, chapter, mission);
    }
	
	public static void UpdateTotalStars () {
		int stars = 0;

		for (int i = 0; i < instance.campaigns.Length; ++i) {
			stars += instance.campaigns[i].ReportStars();
		}

		// Adds the rating bonus only after the app has been rated.
		totalStars = stars + (ProgressManager.AppRated() ? ProgressManager.StarsForRating() : 0);

		Debug.Log("Total Stars now " + stars);
	}

	public static void SelectCampaign (Campaign pCampaign) {
		selectedCampaign = pCampaign;
	}

	public static void SelectChapter (Chapter pChapter) {
		selectedChapter = pChapter;
		// Lock states are refreshed from the save data each time a chapter is selected.
		selectedChapter.CheckMissionLockStatus();
	}

	public static void SelectMission (Mission pMission) {
		selectedMission = pMission;
	}

	public static Campaign GetCampaign(string pName) {
		foreach (Campaign c in instance.campaigns) {
			// Compares the GameObject name, which LoadLevels copied from the prefab.
			if (c.name == pName) {
				return c;
			}
		}

		return null;
	}

    public static Campaign currCampaign {
        get { return selectedCampaign; }
    }

    public static Chapter currChapter {
        get { return selectedChapter; }
    }

    public static Mission currMission {
        get { return selectedMission; }
    }
	
	public static void LoadMission(){
        SetLastPlayed();
        
        Application.LoadLevel(selectedMission.sceneName);
    }

	private void OnLevelWasLoaded () {		
		// Frees unused assets after loading "Main", or after loading any other scene when
		// ingamePrefab is set.
		if (Application.loadedLevelName != "Main" && ingamePrefab != null) {
			Resources.UnloadUnusedAssets();
		} else if (Application.loadedLevelName == "Main") {
			Resources.UnloadUnusedAssets();
		}
	}

	public static bool hasPreviousCampaign(){
		if(instance.CampaignIndex > 0){
			return true;
		}
		return false;
	}

	public static bool hasNextCampaign(){
		// With three campaigns the valid indices are 0 to 2, so there is a next campaign only from
		// 0 or 1.
		if(instance.CampaignIndex < instance.campaigns.Length-1){
			return true;
		}
		return false;
	}
    
    public static void SelectNextCampaign(){
        if (!hasNextCampaign()) {
            return;
        }
        instance.CampaignIndex++;
        selectedCampaign = instance.campaigns[instance.CampaignIndex];
    }

    public static void SelectPreviousCampaign(){
        if (!hasPreviousCampaign()) {
            return;
        }
        instance.CampaignIndex--;
        selectedCampaign = instance.campaigns[instance.CampaignIndex];
    }
    
    public static void Victory (InGameState ingameState) {
	    string handle = selectedMission.saveHandle;
		
		selectedMission.isCompleted = true;

		Debug.Log ("Set mission " + selectedMission.container.label + " to completed");

		SaveManager.MissionCompleted(handle);
		
		// Stores whatever SetMissionScoreHigher returns as the mission's score.
		selectedMission.score = SaveManager.SetMissionScoreHigher(handle, Scoring.score);
		
		// Recomputed before the lock refresh; InGameState.Victory reads totalStars right after
		// this returns.
		UpdateTotalStars();

		// Refreshes the whole campaign so missions that depend on the one just completed become
		// unlocked.
		selectedCampaign.CheckMissionLockStatus();
	}
	
	public static string GetFullLevelName () {
		// Produces "campaignName/chapterLabel/missionLabel" from the current selection.
		return currCampaign.name + "/" + currChapter.container.label + "/" + currMission.container.label;
	}
}
