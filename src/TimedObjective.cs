/*
 * Satisfied after a marine holds its tile for holdForSeconds without a break; leaving resets the
 * countdown and plays the abandoned sound. While held, it ticks every tickInterval and draws a
 * countdown. Once satisfied, it shows a short flash and stays satisfied.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class TimedObjective : MapObjective {
	
	private bool countingDown = false;
	
	public float holdForSeconds = 10f;
	private float holdUntil = float.PositiveInfinity;
	
	public SoundSet finishedSound;
	public SoundSet abandonedSound;
	public SoundSet tickSound;
	
	public float tickInterval = 1;
	private float dingStart = 0;
	private float lastTick = 0;
	private float dingForSeconds = 0.3f;
	
	public float countdownWidth = 40;
	public float dingWidth = 60;
	public Color countUpColor = Color.yellow;
	public Color nonCountUpColor = Color.gray;
	
	void Update()
	{
		if(satisfied)
		{
			// x runs from 0 to 1 over the 0.3-second flash, moving the width from dingWidth to
			// countdownWidth and the colour from white to countUpColor.
			float x = Mathf.Clamp01((Time.time - dingStart) / dingForSeconds);
			if(x < 1)
			{
				float width = Mathf.Lerp(dingWidth, countdownWidth, x);
				Color countUpColorLerped = Color.Lerp(Color.white, countUpColor, x);
				InGameGUI.AddTimerCountdown(new TimerCountdown(transform.position, width, 0f, countUpColorLerped, countUpColorLerped));
			}
			return;
		}
		
		if(IsHeld())
		{
			if(!countingDown)
			{
				countingDown = true;
				holdUntil = Time.time + holdForSeconds;
				// Backdating by two intervals makes the first tick play at once.
				lastTick = Time.time - 2 * tickInterval;
			}
			
			if(Time.time > lastTick + tickInterval)
			{
				SoundManager.Play(tickSound, transform.position);
				lastTick = Time.time;
			}
			
			// The fraction of the hold already done; for example, 10 seconds with 6 left gives x
			// 0.4, so the countdown gets 0.6.
			float x = 1 - Mathf.Clamp01((holdUntil - Time.time) / holdForSeconds);
			InGameGUI.AddTimerCountdown(new TimerCountdown(transform.position, countdownWidth, 1 - x, countUpColor, nonCountUpColor));
			
			if(!satisfied && Time.time > holdUntil)
			{
				satisfied = true;
				dingStart = Time.time;
				SoundManager.Play(finishedSound, transform.position);
			}
		}
		else
		{
			if(countingDown)
			{
				SoundManager.Play(abandonedSound, transform.position);
			}
			countingDown = false;
		}
	}
	
	private void SetTimerLook(Color color1, Color color2, float progress)
	{
		// Turns the remaining fraction into an angle; progress 0.25 gives 1.5 pi.
		progress = (1 - progress) * Mathf.PI * 2;
		renderer.material.SetColor("_Color2",color1);
		renderer.material.SetColor("_Color",color2);
		renderer.material.SetFloat("_CooldownAngle", progress);
	}
}
