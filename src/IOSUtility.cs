/*
 * Works out a Documents folder path next to the app bundle, cached after the first call, and finds
 * the current touch that has a given finger id.
 */
using UnityEngine;
using System;

public static class IOSUtility 
{
	private static string _documentsPath = string.Empty;
	
	public static string documentsPath
	{
		get
		{
			if(string.IsNullOrEmpty(_documentsPath))
			{
				string appdatapath = UnityEngine.Application.dataPath;
				// dataPath ending in "/Data" loses those 5 characters, then the bundle folder is
				// cut, e.g. ".../Game.app/Data" gives "..." plus "/Documents".
				appdatapath = appdatapath.Substring(0, appdatapath.Length - 5);
				appdatapath = appdatapath.Substring(0, appdatapath.LastIndexOf('/'));
				_documentsPath = appdatapath + "/Documents"; // We'll use similar as iOS has for storing save data files
			}
			
			return _documentsPath;
		}
	}

	public static Touch GetTouch(int pFingerID)
	{
		foreach (var touch in Input.touches) 
		{
			if(touch.fingerId == pFingerID)
			{
				return touch;
			}
		}
		
		// With no matching finger, a default-valued Touch is returned.
		return new Touch();
	}
}
