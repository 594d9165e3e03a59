/*
 * Satisfied in any frame where no creep matches. With killCreepsNamed empty every creep counts;
 * otherwise only creeps whose name equals it exactly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class KillAllObjective : MapObjective {
	
	public string killCreepsNamed = string.Empty;
	
	protected override void Awake() {
		base.Awake();
		satisfied = false;
	}
	
	void LateUpdate()
	{
		List<Critter> actors = Actor.GetCreeps();
		bool anymatching = false;
		for(int i = 0; i < actors.Count; i++)
		{
			if(killCreepsNamed == string.Empty || killCreepsNamed == actors[i].name) {
				anymatching = true;
			}
		}
		satisfied = !anymatching;
	}
}
