/*
 * Saves game progress in PlayerPrefs under string keys built from '+'-joined segments. Most keys
 * start with UserManager.instance.username, so that instance must exist with the username set
 * before those methods run. Product purchases use a fixed all-users prefix instead, so they are
 * shared by every user. Flags are stored as int 1 or 0 and read back with a default of 0, so a key
 * that was never set reads as false. A mission handle is built once and then serves as the
 * completion key, as the base of its score key, and as the stored last-played value.
 */
using UnityEngine;
using System;

public static class SaveManager
{
	const string allUserPrefix = "+++AllUsers+++";
	const string productPrefix = allUserPrefix + "BoughtProduct+" ;
	
	static string PlayerNames = "PlayerNames";
	
	public static string[] GetPlayerNames()
	{
		// An empty or missing key splits into one empty entry, and this is turned into an empty
		// array. A stored name that contains '|' comes back as two entries.
		string[] pl = PlayerPrefs.GetString(PlayerNames).Split('|');
		if (pl.Length == 1 && pl[0] == string.Empty)
			return new string[0];
		
		return pl;
	}
	
	public static bool AddCommander(string pName)
	{
		string names = PlayerPrefs.GetString(PlayerNames);
		// Appends the name with a '|' separator and does not check for duplicates. It returns true
		// in every case.
		PlayerPrefs.SetString(PlayerNames, names == string.Empty ? pName : names + "|" + pName);
		return true;
	}
	
	#region Marine Related
	
	static string GetMarineString(int pId)
	{
		// Produces keys of the form "u+Marine+3" for user "u" and id 3.
		return UserManager.instance.username + "+Marine+" + pId;
	}
	
	
	#endregion
	
	#region Achievement Related
	static string GetAchievementString(string identifier)
	{
		return UserManager.instance.username + "+Achivement+" + identifier;
	}
	
	#endregion
	
	#region Game Score Related
	
	public static bool IsCampaignCompleted(string pCampaignName)
	{
		// The completion flag is stored under a "+CampaignAvailable+" key rather than
		// "+Campaign+", so it cannot collide with the chapter and mission keys.
		return PlayerPrefs.GetInt(UserManager.instance.username + "+CampaignAvailable+" + pCampaignName, 0) == 1;
	}
	
	public static void CampaignCompleted(string pCampaignName)
	{
		PlayerPrefs.SetInt(UserManager.instance.username + "+CampaignAvailable+" + pCampaignName, 1);
	}
	
	public static bool IsChapterCompleted(string pCampaignName, string pChapterName)
	{
		return PlayerPrefs.GetInt(UserManager.instance.username + "+Campaign+"+pCampaignName+"+Chapter+"+pChapterName, 0) == 1;
	}
	
	public static void ChapterCompleted(string pCampaignName, string pChapterName)
	{
		PlayerPrefs.SetInt(UserManager.instance.username + "+Campaign+"+pCampaignName+"+Chapter+"+pChapterName, 1);
	}
	
	public static string GetMissionHandle(string pCampaignName, string pChapterName, string pMissionName)
	{
		// User "u", campaign "A", chapter "B" and mission "C" give
		// "u+Campaign+A+Chapter+B+Mission+C".
		return UserManager.instance.username + "+Campaign+"+pCampaignName+"+Chapter+"+pChapterName+"+Mission+"+pMissionName;
	}
	
	public static int GetMissionScore(string missionHandle)
	{
		return PlayerPrefs.GetInt(missionHandle + "+Score", 0);
	}
	
	public static void SetMissionScore(string missionHandle, int score)
	{
		PlayerPrefs.SetInt(missionHandle + "+Score", score);
	}
	
	public static void SetLastPlayed(string campaignName, string chapterName, string missionName)
	{
		// Stores the whole handle, and GetLastPlayed splits it back into its parts.
		PlayerPrefs.SetString(UserManager.instance.username + "+LastPlayed", GetMissionHandle(campaignName,chapterName,missionName));
	}
	
	public static void GetLastPlayed(out string campaignName, out string chapterName, out string missionName)
	{
		campaignName = string.Empty;
		chapterName = string.Empty;
		missionName = string.Empty;
		string value = PlayerPrefs.GetString(UserManager.instance.username + "+LastPlayed", string.Empty);
		// Parts are popped from right to left, each pop shortening the value. For example,
		// "u+Campaign+A+Chapter+B+Mission+C" yields mission C, then chapter B, then campaign A. A
		// missing key leaves all three empty.
		missionName = PopAfterPrefix(ref value, "+Mission+");
		chapterName = PopAfterPrefix(ref value, "+Chapter+");
		campaignName = PopAfterPrefix(ref value, "+Campaign+");
	}
	
	static string PopAfterPrefix(ref string handle, string prefix)
	{
		// LastIndexOf takes the rightmost match. The text after the prefix is returned, and the
		// handle is cut to the text before it.
		int index = handle.LastIndexOf(prefix);
		
		if (index < 0)
			return string.Empty;
		
		string popString = handle.Substring(index + prefix.Length);
		
		handle = handle.Substring(0, index);
		
		return popString;
	}
	
	/// <summary>
	/// Keeps the best score and returns it. With 500 stored, a score of 300 returns 500 and changes
	/// nothing, while a score of 700 stores and returns 700.
	/// </summary>
	public static int SetMissionScoreHigher(string missionHandle, int score)
	{
		int oldScore = GetMissionScore(missionHandle);
		if (score > oldScore)
		{
			SetMissionScore(missionHandle, score);
			oldScore = score;
		}
		return oldScore;
	}
	
	public static bool IsMissionCompleted(string missionHandle)
	{
		return PlayerPrefs.GetInt(missionHandle, 0) == 1;
	}
	
	public static void MissionCompleted(string missionHandle)
	{
		PlayerPrefs.SetInt(missionHandle, 1);
	}
	
	public static bool GetAchievement(string achievementIdentifier)
	{
		return PlayerPrefs.GetInt(GetAchievementString(achievementIdentifier), 0) == 1;
	}
	
	public static void SetAchievement(string achievementIdentifier, bool status)
	{
		PlayerPrefs.SetInt(GetAchievementString(achievementIdentifier), status ? 1 : 0);
	}
	
	public static bool GetProductBuyState(string productName)
	{
		// The key has no username, so a purchase shows for every user on the device.
		string key = productPrefix + productName;
		return PlayerPrefs.GetInt(key, 0) == 1;
	}
	
	public static void SetProductBuyState(string productName, bool state)
	{
		string key = productPrefix + productName;
		PlayerPrefs.SetInt(key, state ? 1 : 0);
	}
	
	public static bool GetRatePopupShown()
	{
		// This read also writes: it stores 0 when the key is absent.
		if (!PlayerPrefs.HasKey("SpaceSquad_iRate_Shown"))
		{
			PlayerPrefs.SetInt("SpaceSquad_iRate_Shown",0);
		}
		return PlayerPrefs.GetInt("SpaceSquad_iRate_Shown",0) == 1;
	}
	
	public static void SetRatePopupShown(bool shown)
	{
		PlayerPrefs.SetInt("SpaceSquad_iRate_Shown",shown? 1:0);
	}
	
	public static bool GetRatedApp()
	{
		return PlayerPrefs.GetInt("SpaceSquad_iRate_Rated_App",0) == 1;
	}
	
	public static void SetRatedApp()
	{
		PlayerPrefs.SetInt("SpaceSquad_iRate_Rated_App",1);
	}
	
	public static bool GetSocialUnlockedSurvival()
	{
		return PlayerPrefs.GetInt("SpaceSquad_Survival2_Social_Posted",0) == 1;
	}
	
	public static void SetSocialUnlockedSurvival()
	{
		PlayerPrefs.SetInt("SpaceSquad_Survival2_Social_Posted",1);
	}
	
	#endregion
}
