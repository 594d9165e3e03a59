/*
 * Groups missions into a chapter and works out which missions are completed, which are playable,
 * and whether the chapter is completed or unlocked. The constructor gives each non-start mission a
 * default dependency on the mission before it. Init links the chapter to its campaign and
 * initializes each mission before running the lock check. Flavour image and music fall back from
 * mission to chapter to campaign.
 */
using System;
using UnityEngine;

[Serializable]
public class Chapter {
	public Mission[] missions;
	public ChapterContainer container;
	public bool isCompleted;
	public Campaign campaign;
	
	public bool isLocked = true;
	

	public int ReportStars () {
		int stars = 0;
		
		for (int i = 0; i < missions.Length; ++i) {
			stars += missions[i].stars;
		}

		return stars;
	}

	public int GetScore () {
		int score = 0;

		foreach (Mission mission in missions) {
			score += mission.score;
		}

		return score;
	}

	public Mission GetMission(string pName)
	{
		foreach(Mission m in missions){
			// Matches on the container label, not on the scene name or missionId; null when
			// nothing matches.
			if (m.container.label == pName){
				return m;
			}	
		}
		return null;
	}

	public void Init (Campaign campaign) {
		// Set before the missions are initialized, because Mission.Init reads chapter.campaign to
		// build its save handle.
		this.campaign = campaign;
		
		for (int i = 0; i < missions.Length; ++i) {
			missions[i].Init(this);
		}
		
		CheckMissionLockStatus();
	}
	
	public void CheckMissionLockStatus () {
		// Starts true and is cleared by any incomplete mission, so a chapter with no missions
		// counts as completed.
		isCompleted = true;

		foreach (Mission mission in missions) {
			string handle = mission.saveHandle;
			mission.isCompleted = SaveManager.IsMissionCompleted(handle);
				
			if (mission.isCompleted) {
				// A completed mission is always unlocked, whatever its dependencies say.
				mission.isLocked = false;
			} else {
				isCompleted = false;
			}
		}
		
		isLocked = true;

		foreach (Mission mission in missions) {
			// This pass uses the completion flags set above. A locked mission with no dependencies
			// is unlocked because the loop never clears the flag. Missions that are already
			// unlocked are never locked again here.
			if (mission.isLocked) {
				// Check dependencies
				bool dependenciesCompleted = true;
				foreach (Mission dependentMission in mission.GetDependencies()){
					if (!dependentMission.isCompleted) {
						dependenciesCompleted = false;
						break;
					}
				}
				mission.isLocked = !dependenciesCompleted;
			}
			
			// The chapter counts as unlocked as soon as any of its missions is unlocked.
			if (!mission.isLocked) {
				isLocked = false;
			}
		}
	}
	
	public Chapter(Mission[] pMissions, ChapterContainer chapterContainer){
		container = chapterContainer;
		missions = pMissions;
		Mission lastMission = null;
		for (int i = 0; i < missions.Length; ++i) {
			MissionContainer missionContainer = missions[i].container;
			// The first mission, and any mission marked startMission, keeps its own dependency
			// list.
			if (!missionContainer.startMission && lastMission != null) {
				// With missions A (start), B and C and no dependencies set, B comes to depend on A
				// and C on B. This writes to the shared MissionContainer.
				if (missionContainer.Dependencies.Length == 0 ||
				    missionContainer.Dependencies.Length == 1 && missionContainer.Dependencies[0] == null) {
					
					// Set the mission dependency to be the previous mission as a default if there is no other setting.
					missionContainer.Dependencies = new MissionContainer[] { lastMission.container };
				}
			}
			lastMission = missions[i];
		}
	}
	
	public Texture2D GetFlavour () {
		Texture2D texture = container.GetFlavourImage();
		
		if (texture != null) {
			return texture;
		}
		
		// Falls back to the campaign image when the chapter has none.
		return campaign.GetFlavour();
	}
	
	public string GetMusic () {		
		if (container.music != string.Empty) {
			return container.music;
		}
		
		return campaign.GetMusic();
	}
}
