/*
 * Mission settings added to RectContainer, including par time and the scores that earn two and
 * three stars.
 */
using UnityEngine;

public class MissionContainer : RectContainer
{
	public bool startMission = true;
	public string objectives;
	public string bonus;
	public float parTime = 60;
	public int scoreForTwoStars = 10000;
	public int scoreForThreeStars = 17500;
	public string unlocksAchievement = string.Empty;
	/// <summary>
	/// Other missions this one lists as prerequisites.
	/// </summary>
	public MissionContainer[] Dependencies;
	public bool showRatePopup;
	public bool isFree;
	public bool socialUnlock;
	public bool hidden;
	public string survivalLeaderboardID = string.Empty;
	public string appStoreProductKey = string.Empty;
}
