/*
 * The base for objects that show a popup of textures and text, pause the game until a tap, then
 * may remove themselves. The static presenting field lets only one popup show at a time; later
 * ones wait inside their coroutine until it clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopuppingObject : MapObject {
	
	public Texture2D infoTexture;
	public Texture2D[] extraTextures = new Texture2D[0];
	
	public SoundSet soundLaunchPopup;
	
	public string infoTitle = string.Empty;
	public string infoText = string.Empty;
	public string infoCaption = string.Empty;
	
	public bool destroyAfterOneUse = true;
	
	private static PopuppingObject presenting = null;
	
	// Call this method when you want this pickup to activate
	public void ShowMessagesAndCleanup()
	{
		if (!LevelManager.ShowPopups()){
			Destroy(gameObject);
			return;
		}
		
		if(infoTexture != null || extraTextures.Length > 0 || (infoText != null && infoText != string.Empty) )
		{
			// Restarting here means a second call replaces a popup coroutine that is still waiting
			// its turn.
			StopAllCoroutines();
			StartCoroutine(ShowPopup());
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	protected bool IsHeld()
	{
		Actor a = GetTile().occupiesMe;
		return a != null && a is Marine;
	}
	
	private IEnumerator ShowPopup()
	{
		// Only show popup in the level, if we ourself is in the level.
		if(InGameState.instance == null)
		{
			// Ends without destroying the object.
			yield break;
		}
		
		while (presenting != null){
			yield return null;
		}
		presenting = this;
		
		// Pause the game
		InGameState.instance.Pause(true);

		List<Texture2D> allTextures = new List<Texture2D>();
		if(infoTexture != null){
			allTextures.Add(infoTexture);
		}
		allTextures.AddRange(extraTextures);
		
		SoundManager.Play(soundLaunchPopup);
		InGameGUI.instance.ShowPopup(allTextures.ToArray(), infoTitle, infoText, infoCaption);
		while(!MultiPlatformInput.GetTap()){
			yield return null;
		}
		
		InGameGUI.instance.ClearPopup();
		InGameState.instance.Pause(false);
		// Checked so that only the owner frees the slot.
		if(presenting == this)
		{
			presenting = null;
		}
		
		if(destroyAfterOneUse)
		{
			Destroy(gameObject);
		}
	}
	
	protected void OnDestroy()
	{
		base.OnDestroy();
		// Frees the slot if the object is destroyed mid-popup, so popups still waiting are not
		// blocked.
		if (presenting == this){
			presenting = null;
		}
	}
}
