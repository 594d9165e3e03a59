/*
 * On the first frame a marine stands on it, opens every door matching doorIdentifier and closes
 * every door matching closeDoorIdentifier. It then shows its popup or removes itself.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class Key : MapPickup {
	
	public string doorIdentifier;
	public string closeDoorIdentifier;
	
	void Update()
	{
		if(IsHeldFirstTime())
		{
			Door[] allDoors = FindObjectsOfType(typeof(Door)) as Door[];
			foreach(Door d in allDoors)
			{
				if(GlobMatch(doorIdentifier, d.doorIdentifier))
				{
					d.Open();
				}
				// This check runs after the open check, so a door matching both patterns ends up
				// closed.
				if(GlobMatch(closeDoorIdentifier, d.doorIdentifier))
				{
					d.Close();
				}
			}
			ShowMessagesAndCleanup();
		}
	}
	
	// "levelone-*, leveltwo-*, *-boss" etc.
	public static bool GlobMatch(string pattern, string candidate)
	{
		string[] patterns = pattern.Split(',');
		foreach(string p in patterns)
		{
			string extractedPattern = p.Trim();
			if(extractedPattern == string.Empty)
			{
				//Ignore empty strings
				continue;
			}
			
			// Regex.Escape turns * into \* and ? into \?, which are swapped back to .* and a
			// single-character dot. The anchors force a whole-name, case-insensitive match, so
			// *-boss matches Level2-BOSS but not boss-room.
			string actualPattern = "^" + Regex.Escape(extractedPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			Regex reg = new Regex(actualPattern, RegexOptions.IgnoreCase);
			if(reg.IsMatch(candidate))
			{
				return true;
			}
		}
		return false;
	}
}
