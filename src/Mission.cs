/*
 * Represents one playable mission: its scene, its MissionContainer settings, and its saved score
 * and completion. The constructor sets the initial lock from startMission, and Init later attaches
 * the chapter and loads the save handle and score. Init must run before GetDependencies or the
 * fallbacks, which go through the chapter. Stars are worked out from the score each time they are
 * read, and completed missions are the only ones that earn stars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Mission {
	public string sceneName;

	public int stars {
		get {
			// Not stored; this recomputes on every read from isCompleted and score.
			return CalculateStars();
		}
	}

	public MissionContainer container;

	[HideInInspector]
	public int score;

	[HideInInspector]
	public string saveHandle = string.Empty;

	public string missionId = string.Empty;

	public Mission[] GetDependencies () {
		// Needs Init to have run; the chapter's campaign maps each dependency container back to
		// its Mission.
		Campaign campaign = chapter.campaign;
		List<Mission> dependencies = new List<Mission>();

		foreach (MissionContainer missionContainer in container.Dependencies) {
			// Null entries in the dependency list are skipped.
			if (missionContainer != null) {
				dependencies.Add(campaign.ContainerToMission(missionContainer));
			}
		}

		return dependencies.ToArray();
	}

	public Chapter GetChapter () {
		return chapter;
	}

	private Mission[] progressionDependencies;

	public bool isLocked = true;

	private Chapter chapter;
	
	private bool socialUnlocked;
	
	public bool _isCompleted;

	public bool isCompleted {
		get {
			// Reads and writes the public _isCompleted field.
			return _isCompleted;
		}
		set {
			_isCompleted = value;
		}
	}

	public bool IsUnlocked () {
		// Returns true without consulting isLocked.
		return true;
	}

	public Mission(MissionContainer container, string missionId, string pSceneName) {		
		this.container = container;
		
		this.missionId = missionId;
		
		// Start missions begin unlocked and all others begin locked until
		// Chapter.CheckMissionLockStatus runs.
		isLocked = !container.startMission;
		
		sceneName = pSceneName;
		
		// The social unlock flag is read only for containers that have socialUnlock set.
		if (container.socialUnlock) {
			UpdateSocialUnlocked();
		}
	}

	public void Init (Chapter chapter) {
		this.chapter = chapter;
		Campaign campaign = chapter.campaign;

		// The handle is built from the campaign, chapter and mission labels, so renaming a label
		// changes which saved data is read.
		saveHandle = SaveManager.GetMissionHandle(campaign.container.label, chapter.container.label, container.label);
		score = SaveManager.GetMissionScore(saveHandle);
	}
	
	public void UpdateSocialUnlocked() {
		socialUnlocked = SaveManager.GetSocialUnlockedSurvival();
	}

	private int CalculateStars () {
		// An incomplete mission earns 0 stars, whatever its stored score.
		if (!isCompleted) {
			return 0;
		}

		return Scoring.ScoreToStars(container, score);
	}
	     
	public string GetObjectiveText () {		
        return Localization.GetText(container.objectives);
    }

	public string GetBonusText () {		
        return Localization.GetText(container.bonus);
    }
	
	public Texture2D GetFlavour () {
		Texture2D texture = container.GetFlavourImage();
		
		if (texture != null) {
			return texture;
		}
		
		// With no image of its own, the mission uses the chapter's, and the chapter falls back to
		// the campaign's.
		return chapter.GetFlavour();
	}
	
    public string GetMusic () {		
		if (container.music != string.Empty) {
			return container.music;
		}
		
		return chapter.GetMusic();
	}
}
