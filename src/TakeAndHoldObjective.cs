/*
 * Satisfied exactly while a non-static marine stands on its tile, with an enter or leave sound at
 * each change.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class TakeAndHoldObjective : MapObjective {
	
	public SoundSet enterSound;
	public SoundSet leaveSound;
	
	void Update()
	{
		bool lastSatisfied = satisfied;
		satisfied = IsHeld();
		if(lastSatisfied != satisfied)
		{
			if(satisfied)
			{
				SoundManager.Play(enterSound, transform.position);
			}
			else
			{
				SoundManager.Play(leaveSound, transform.position);
			}
		}
	}
}
