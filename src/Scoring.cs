/*
 * Computes a mission's end score and star count. Survival scoring adds kill points, boosted while
 * either of two timed multipliers runs, to points for remaining health. Other missions score time
 * against par plus health percentages, then convert the total to stars. State is static, so Awake
 * clears it and registers the instance that the static activators use to start coroutines. Each
 * coroutine holds its multiplier at survivalMaxMultiplier, counts its remaining time down by
 * Time.deltaTime each frame, and sets the multiplier to 0 when the time runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Scoring : MonoBehaviour {
	private static float timerMultiplierTime = 0;
	private static float remainingTimerMultiplierTime = 0;
	private static float pickupMultiplierTime = 0;
	private static float remainingPickupMultiplierTime = 0;
	public static int currentTimerSurvivalMultiplier = 1;
	public static int currentPickupSurvivalMultiplier = 1;
	
	//victory settings
	
	public float healthScoreForAverageMarine = 10000;
	public float healthScoreForEveryMarine = 0;
	
	public int scoreForParTime = 10000;
	public float percentAboveOrBelowPar = 0;
	public float secondDifferentFromPar = 100;
	
	//survival settings
	public float pointsPerHealthUnit = 5;
	public int survivalMaxMultiplier = 2;
	public static int timeScore = 0;
	public static int healthScore = 0;
	public static int score = 0;
	public static int stars = 0;
	public static int survivalScore = 0;
	public static int wave = 0;
	
	private static Scoring instance;
	
	public static float MultiplierFactorRemaining
	{
		get
		{
			// Reports the fraction left of whichever timer has more remaining. For example, 3 of
			// 10 s on the timer against 1 of 5 s on the pickup gives 0.3.
			if (remainingTimerMultiplierTime > remainingPickupMultiplierTime)
				return remainingTimerMultiplierTime/timerMultiplierTime;
			else
				return remainingPickupMultiplierTime/pickupMultiplierTime;
		}
	}
	
	public static int CurrentMultiplier
	{
		get
		{
			// The two multipliers add. With a maximum of 2, one active gives 2, both give 4, and
			// neither gives 0.
			return 1 * currentTimerSurvivalMultiplier + 1 * currentPickupSurvivalMultiplier;
		}
	}
	
	/// <summary>
	/// Static fields outlive the object, so Awake resets them. The multipliers start at 0, so
	/// CurrentMultiplier stays 0 until a coroutine runs.
	/// </summary>
	void Awake()
	{
		//Reset static properties
		currentPickupSurvivalMultiplier = 0;
		currentTimerSurvivalMultiplier = 0;
		timerMultiplierTime = 0;
		remainingTimerMultiplierTime = 0;
		pickupMultiplierTime = 0;
		remainingPickupMultiplierTime = 0;
		survivalScore = 0;
		
		// Stopping by name only affects coroutines that were started by name on this component.
		StopCoroutine("TimerMultiplier");
		StopCoroutine("PickUpMultiplier");
		// The static activators use this instance, so a Scoring must have woken before they are
		// called.
		instance = this;
	}
	
	void OnDestroy()
	{
		StopCoroutine("TimerMultiplier");
		StopCoroutine("PickUpMultiplier");
	}
	
	public static void ActivatePickUpMultipler(float duration)
	{
		bool forceStartCoroutine = false;
		// A new coroutine starts only when none is counting down; otherwise the running loop picks
		// up the new remaining time.
		if (remainingPickupMultiplierTime <= 0)
			forceStartCoroutine = true;
		
		// The pickup timer is replaced, not extended: with 2 s left, activating 5 s sets the
		// remaining time to 5.
		pickupMultiplierTime = duration;
		remainingPickupMultiplierTime = duration;
		
		if (forceStartCoroutine)
			instance.StartCoroutine("PickUpMultiplier");
	}
	
	public static void ActivateTimerMultipler(float duration, float maxDuration)
	{
		bool forceStartCoroutine = false;
		if (remainingTimerMultiplierTime <= 0)
			forceStartCoroutine = true;

		// The timer adds and then caps. For example, 3 s left plus 4 s with a 5 s cap gives 5 s.
		remainingTimerMultiplierTime += duration;
		
		if (remainingTimerMultiplierTime > maxDuration)
			remainingTimerMultiplierTime = maxDuration;
		
		// The total is set to the capped remaining time, so MultiplierFactorRemaining starts again
		// at 1.
		timerMultiplierTime = remainingTimerMultiplierTime;
		
		if (forceStartCoroutine)
			instance.StartCoroutine("TimerMultiplier");
	}
	
	IEnumerator PickUpMultiplier()
	{
		currentPickupSurvivalMultiplier = survivalMaxMultiplier;
		
		while (remainingPickupMultiplierTime > 0)
		{
			remainingPickupMultiplierTime -= Time.deltaTime;
			yield return null;
		}
		
		currentPickupSurvivalMultiplier = 0;
	}
	
	IEnumerator TimerMultiplier()
	{
		currentTimerSurvivalMultiplier = survivalMaxMultiplier;
		
		while (remainingTimerMultiplierTime > 0)
		{
			remainingTimerMultiplierTime -= Time.deltaTime;
			yield return null;
		}
		
		currentTimerSurvivalMultiplier = 0;
	}
	
	public static void AddSurvivalScore(int critterScore)
	{
		// When CurrentMultiplier is 0, kill points count once. For example, 100 points add 400
		// with both multipliers at 2, and 100 with none.
		if (Scoring.CurrentMultiplier > 0)
			Scoring.survivalScore += critterScore * CurrentMultiplier;
		else
			Scoring.survivalScore += critterScore;
	}
	
	public static int ScoreToStars(MissionContainer container, int score)
	{
		int nStars = 1;
		// Both comparisons are strict, so a score equal to a threshold stays in the lower tier.
		// The result is never below 1.
		if (score > container.scoreForTwoStars)
			nStars = 2;
		if (score > container.scoreForThreeStars)
			nStars = 3;
		return nStars;
	}
	
	public bool CalculateScore(float timeSpent, int initialMarines)
	{
		Scoring.score = 0;
		Scoring.stars = 0;
			
		if (LevelManager.currCampaign.isSurvival)
		{
			WaveTimeObjective waveTimeObjective = FindObjectOfType(typeof(WaveTimeObjective)) as WaveTimeObjective;
			// Survival sets score but leaves stars at 0.
			wave = waveTimeObjective.currentWave;
			
			float totalHealth = 0;
			List<Marine> marines = Actor.GetMarines();
			for (int i = 0; i < marines.Count; i++)
			{
				// StaticMarine units are left out of health in both branches.
				if (marines[i] is StaticMarine)
					continue;
				
				totalHealth += marines[i].currentHealth;
			}
			
			//health score
			healthScore = 0;
			// Uses absolute health: 180 total health at 5 points per unit gives 900.
			healthScore += (int)Mathf.Round(totalHealth * pointsPerHealthUnit);	
			Debug.Log("HealthScore " + healthScore + " = " + totalHealth + " * " + pointsPerHealthUnit);
			
			score = survivalScore + healthScore;			
			Mission currMission = LevelManager.currMission;
			if (currMission == null)
			{
				Debug.LogError("Survival. Wave: " + wave + " healthscore " + healthScore + "creep score " + survivalScore + " total score " + score);
				return false;
			}
		}
		else
		{
			//health score
			float totalHealth = 0;
			List<Marine> marines = Actor.GetMarines();
			for (int i = 0; i < marines.Count; i++)
			{
				if (marines[i] is StaticMarine)
					continue;
				
				// Each marine adds its health as a fraction of its maximum. The sum is divided by
				// initialMarines, so a marine missing from the list adds nothing but still counts
				// in the average.
				float healthPercentage = marines[i].currentHealth/marines[i].health;
				totalHealth += healthPercentage;
			}
			
			healthScore = 0;
			
			float avgHealth = totalHealth/initialMarines;
			
			healthScore += (int)Mathf.Round(avgHealth * healthScoreForAverageMarine);	
			healthScore += (int)Mathf.Round(totalHealth * healthScoreForEveryMarine);	
			
			Debug.Log("HealthScore " + healthScore + " = Avg " + avgHealth + " * " + healthScoreForAverageMarine + " + tot " + totalHealth + " * " + healthScoreForEveryMarine);
			
			Mission currMission = LevelManager.currMission;
			if (currMission == null)
			{
				Debug.LogError("Victory. Time: " + timeSpent + " healthscore " + healthScore);
				return false;
			}
			
			float secondsBelowPar = currMission.container.parTime - timeSpent;
			float percentBelowBar = (1-timeSpent/currMission.container.parTime)*100;
			//Time score
			Debug.Log("Time spent " + timeSpent + " partime " + currMission.container.parTime);
			// For example, par 120 s and 100 s spent give 20 s under par and about 16.7 percent.
			// With the default fields the score is 10000 + 20 * 100 + 0 = 12000. Taking 150 s over
			// par gives 10000 - 15000, which is clamped to 0.
			timeScore = (int)Mathf.Max(0, scoreForParTime + secondsBelowPar * secondDifferentFromPar + percentBelowBar * percentAboveOrBelowPar);
			Debug.Log("TimeScore " + timeScore + " = (par bonus) " + scoreForParTime + " + (secs below par) " + secondsBelowPar + " * " + secondDifferentFromPar  + " +  PercentDiff " + percentBelowBar + " * " + percentAboveOrBelowPar);
				
			score = timeScore + healthScore;
			stars = ScoreToStars(currMission.container, score);
			Debug.Log("Total score " + score + " gives " + stars + " stars ");
		}
		return true;
	}
}
