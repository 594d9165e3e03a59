/*
 * A countdown that starts at Start. With Victory it becomes satisfied when time runs out; with
 * Fail it is satisfied from the start and triggers a delayed defeat at zero. Each unfrozen frame
 * plays due sounds and, if showTimer is set, updates the timer.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class SurviveObjective : MapObjective {
	
	public bool showTimer = true;
	public float surviveForSeconds = 10f;
	public ResultAtCountdown result = ResultAtCountdown.Victory;
	
	[Serializable]
	public class TimedSound
	{
		public float secondsLeft;
		public SoundSet sound;
	}
	
	public TimedSound[] timedSounds = new TimedSound[0];
	
	[Serializable]
	public enum ResultAtCountdown
	{
		Victory,
		Fail
	}
	
	private float surviveUntil = float.PositiveInfinity;
	
	protected override void Awake() {
		base.Awake();
		if(result == ResultAtCountdown.Fail)
		{
			satisfied = true;
		}
	}
	
	void Start()
	{
		surviveUntil = Time.time + surviveForSeconds;
		// Set just above the full duration, so any sound with secondsLeft greater than
		// surviveForSeconds never plays.
		lastReported = surviveForSeconds + 0.1f;
	}
	
	private float lastReported = 0;
	private int nextSound = 0;
	private void PlayAnyNewSounds(float timeLeft)
	{
		SoundSet lastSoundtoPlay = null;
		// nextSound only moves forward, and the loop stops at the first entry not yet due, so
		// entries must run from most to fewest secondsLeft. If several come due in one frame, only
		// the last plays: entries at 5 and 3 with time dropping from 6 to 2 play the 3-second
		// sound.
		for(; nextSound < timedSounds.Length; nextSound++)
		{
			if(timedSounds[nextSound].sound == null)
			{
				continue;
			}
			if(timedSounds[nextSound].secondsLeft > lastReported)
			{
				// This sound has already been played
				continue;
			}
			if(timeLeft > timedSounds[nextSound].secondsLeft)
			{
				break;
			}
			lastSoundtoPlay = timedSounds[nextSound].sound;
		}
		
		if(lastSoundtoPlay != null)
		{
			SoundManager.Play(lastSoundtoPlay);
		}
	}
	
	void Update()
	{
		if(Time.timeScale == 0)
		{
			return;
		}
		float timeLeft = surviveUntil - Time.time;
		
		PlayAnyNewSounds(timeLeft);
		
		if(Time.time > surviveUntil)
		{
			timeLeft = 0;
			
			if(result == ResultAtCountdown.Victory)
			{
				satisfied = true;
			}
			else
			{
				InGameState.instance.DelayedDefeat("You failed to complete the mission on time");
				enabled = false;
			}
		}
		
		if(showTimer)
		{
			InGameGUI.SetTimer(timeLeft, surviveForSeconds, result == ResultAtCountdown.Victory ? Color.white : Color.red);
		}
	}
	
	// prints 2:04:94 style time, to save space on small screens.
	string FormatToTime(float time, bool showHundreths)
	{
		// For example, 124.94 gives min 2, sec 4 and hundreths 94, which formats as 2:04:94.
		int i = (int)time;
		int sec = i % 60;
		int min = i / 60;
		
		string t = String.Format("{0}:{1:00}", min, sec);
		if(showHundreths)
		{
			int hundreths = (int)((time - i) * 100);
			t = t + ":" + String.Format("{0:00}", hundreths);
		}
		
		return t;
	}
}
