/*
 * Serves flavour images by name: a texture from the flavors list is returned at once, while the
 * first request for an entry starts a coroutine that loads the same-named texture from the asset
 * bundle, which later calls return instead. Started entries go into a shared list capped at
 * maxLoading, and going over the cap evicts the least recently requested entry, dropping its
 * bundle texture or flagging its running load to discard the result. All of this state is static;
 * Awake clears it and refills it from the flavors list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlavorManager : MonoBehaviour
{
	public const string mainMenuHires = "Flavor_Main_0_Loading_Extended_Double";
	
	private class TextureEntry
	{
		public Texture2D quickTexture;
		public Texture2D slowTexture;
		public bool loadingTexture;
		public bool error;
		public bool cancelLoad;
		public float timeStamp;
		public string nameOnly;
		
		public TextureEntry(Texture2D quickTexture)
		{
			this.quickTexture = quickTexture;
		}
		
		public TextureEntry(string name)
		{
			nameOnly = name;
		}
	}
	
	/// <summary>
	/// Raised to 4 on the first request made while the screen is at least 2000 pixels wide, and not
	/// lowered again.
	/// </summary>
	static int maxLoading = 2;
	
	static Dictionary<string, TextureEntry> loadDict = new Dictionary<string, TextureEntry>();
	static List<TextureEntry> currentLoadingOrLoaded = new List<TextureEntry>();
	
	public List<Texture2D> flavors = new List<Texture2D>();
	
	void Awake()
	{
		loadDict.Clear();
		currentLoadingOrLoaded.Clear();
		
		for(int i=0; i<flavors.Count; i++)
		{
			if(flavors[i] != null)
				loadDict[flavors[i].name] = new TextureEntry(flavors[i]);
		}
		
		// This name has no list texture, so requests for it return null until its bundle load has
		// finished.
		loadDict[mainMenuHires] = new TextureEntry(mainMenuHires);
		
	}
	
	void OnDestroy()
	{
		ClearAllImages();
	}
	
	
	public Texture2D GetImageSlow(string name)
	{
		for(int i=0; i<flavors.Count; i++)
		{
			if(flavors[i] != null && flavors[i].name == name)
				return flavors[i];
		}
		return null;
	}
	
	public static void ClearAllImages()
	{
		while(currentLoadingOrLoaded.Count > 0)
			RemoveEntry(currentLoadingOrLoaded[0]);	
	}
	
	public static Texture2D GetImage(string name)
	{
		return GetImageReady(name, false);
	}

	public static Texture2D GetImageReady(string name, bool getReady)
	{
		if(Screen.realWidth >= 2000)
		{
			maxLoading = 4;
		}

		if(name == null || name == string.Empty)
			return null;
		
		Texture2D fastTexture = null;
		TextureEntry entry = null;
		
		if(loadDict.TryGetValue(name, out entry))
		{
			entry.timeStamp = Time.realtimeSinceStartup;
			
			if(entry.slowTexture != null)
				return entry.slowTexture;
		
			fastTexture = entry.quickTexture;
		
			if(entry.error == false && entry.loadingTexture == false)
			{
				LevelManager.Instance.StartCoroutine(LoadEntry(entry));
				currentLoadingOrLoaded.Add(entry);
				// With maxLoading 2 and two entries held, a third start makes three; the new
				// entry, stamped just now, is the first candidate, so the held entry with the
				// oldest timeStamp is the one evicted.
				if(currentLoadingOrLoaded.Count > maxLoading)
				{
					TextureEntry oldestEntry = entry;
					for(int i=0; i<currentLoadingOrLoaded.Count; i++)
					{
						TextureEntry other = currentLoadingOrLoaded[i];
						if(other.timeStamp < oldestEntry.timeStamp)
							oldestEntry = other;
					}
					RemoveEntry(oldestEntry);
				}
				// On the call that starts a load, getReady callers get null instead of the list
				// texture.
				if(getReady)
					return null;
			}
				
		}		
		
		return fastTexture;
	}
	
	static void RemoveEntry(TextureEntry oldEntry)
	{
		if(oldEntry.slowTexture != null)
		{
			oldEntry.slowTexture = null;
		}
		
		else
		{
			oldEntry.cancelLoad = true;
		}
		currentLoadingOrLoaded.Remove(oldEntry);
	}
	
	static IEnumerator LoadEntry(TextureEntry entry)
	{
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		string fileName = entry.quickTexture != null ? entry.quickTexture.name : entry.nameOnly;
		if(fileName == null)
			yield break;
		
		// The loading flag is set before waiting for the bundle, so repeat requests meanwhile
		// start no duplicate coroutines.
		entry.loadingTexture = true;
		while(AssetBundleManager.IsLoaded == false)
		{
			yield return null;
		}
		
		yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.LoadImage(fileName));
		
		// An entry evicted while loading keeps no texture.
		if(!entry.cancelLoad)
			entry.slowTexture = AssetBundleManager.GetImage(fileName);
		
		entry.cancelLoad = false;
		entry.loadingTexture = false;
	}
	
}
