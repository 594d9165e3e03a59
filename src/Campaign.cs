/*
 * Holds one campaign's chapters, unlock rule and presentation data, and gives its missions a way
 * to resolve MissionContainer references back to Mission objects. Awake builds the
 * container-to-mission map first, then initializes each chapter, and then computes lock states.
 * The order matters because chapter lock checks call Mission.GetDependencies, which looks missions
 * up through ContainerToMission. Stars are summed upward from missions through chapters.
 */
using System.Collections.Generic;
using UnityEngine;

public class Campaign : MonoBehaviour {
	public string appStoreProductKey = string.Empty;
	public bool unlockForFree;
	public bool isSurvival;
	public Texture2D background;
	public Chapter[] chapters;
	public CampaignContainer container;
	
	private Dictionary<MissionContainer, Mission> containersToMissions = new Dictionary<MissionContainer, Mission>();

	public void Init(string appStoreProductKey, bool unlockForFree, Texture2D pBackground, Chapter[] pChapters, CampaignContainer container) {
		this.appStoreProductKey = appStoreProductKey;
		this.unlockForFree = unlockForFree;
		background = pBackground;
		chapters = pChapters;
		this.container = container;
	}
	
	public string GetButtonName() {	
		// The locked name is shown only while locked and only if one is set; otherwise the label
		// is used.
		if (IsUnlocked() || container.lockedName == string.Empty) {
			return container.label;
		}

		return container.lockedName;
	}
	
	public bool IsUnlocked() {	
		// A campaign with no product key, or with a null or empty one, counts as unlocked.
		if (unlockForFree || appStoreProductKey == null || appStoreProductKey == string.Empty) {
			return true;
		}

		return false;
	}
	
	private void UpdateDependencies () {
		Dictionary<string, Mission> labelsToMissions = new Dictionary<string, Mission>();
		
		foreach (Chapter c in chapters) {
			foreach (Mission m in c.missions) {
				// Dictionary.Add throws on a duplicate missionId within the campaign.
				labelsToMissions.Add(m.missionId, m);
			}
		}
		
		containersToMissions.Clear();
		foreach (Chapter c in chapters) {
			foreach (Mission m in c.missions) {
				// The indexer overwrites, so if two missions share a container the later one wins.
				containersToMissions[m.container] = m;
			}
		}
	}
	
	public void CheckMissionLockStatus () {
		foreach (Chapter c in chapters) {
			c.CheckMissionLockStatus();
		}
	}
	
	public Mission ContainerToMission (MissionContainer container) {
		// Throws KeyNotFoundException for a container that belongs to no mission of this campaign.
		return containersToMissions[container];
	}

	private void Awake () {
		UpdateDependencies();
		
		foreach (Chapter c in chapters) {
			c.Init(this);
		}
		
		CheckMissionLockStatus();
	}
	
	public int ReportStars () {
		int stars = 0;
		
		for (int i = 0; i < chapters.Length; ++i) {
			stars += chapters[i].ReportStars();
		}
		
		return stars;
	}
	
	public Texture2D GetFlavour () {		
		return container.GetFlavourImage();
	}
	
	public string GetMusic () {		
		// A null music value is not equal to the empty string, so it is returned unchanged.
		if (container.music != string.Empty) {
			return container.music;
		}
		
		return string.Empty;
	}
}
