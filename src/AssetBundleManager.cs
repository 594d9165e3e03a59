/*
 * Keeps one persistent instance that opens a named asset bundle at startup, then lets static
 * callers load textures and audio clips from it by file name. Awake claims the instance and starts
 * the bundle coroutine, and IsLoaded turns true once the bundle is set. Callers wait for IsLoaded,
 * run LoadImage or LoadAudioClip as a coroutine to completion, and only then call GetImage or
 * GetAudioClip, which read the stored request's asset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AssetBundleManager : MonoBehaviour 
{
	public string assetBundleName;

	[HideInInspector]
	public AssetBundle assetBundle;
	[HideInInspector]
	public Dictionary<string, AssetBundleRequest> loadedAssets = new Dictionary<string, AssetBundleRequest>();

	private static AssetBundleManager instance = null;
 	public static bool IsLoaded{ get{ return instance.assetBundle != null;}}
	public static AssetBundleManager Instance{get{return instance;}}
	
	void Awake()
	{
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(this);
		instance = this;
		StartCoroutine(LoadAssetBundle());
		
	}
	
	// Use this for initialization
	void Start () 
	{
	}	
	
	void Update()
	{
		
	}
	
	IEnumerator LoadAssetBundle()
	{
		string path = Application.dataPath;
		if(Application.isEditor)
			path += "/StreamingAssets/";
		else
			path += "/";
		path += assetBundleName;
		
		if(Application.isEditor)
			path = "file://" + path;
		WWW loadingAssetBundle = new WWW(path);
		yield return loadingAssetBundle;
		assetBundle = loadingAssetBundle.assetBundle;
	}
	
	public static IEnumerator LoadImage(string filename)
	{
		if(instance.loadedAssets.ContainsKey(filename))
			yield break;
		
		AssetBundleRequest request = instance.assetBundle.LoadAsync(filename, typeof(Texture2D));
		instance.loadedAssets.Add(filename, request);
		
		while(!request.isDone) 
		{
			yield return null;
		}
	}
	
	public static IEnumerator LoadAudioClip(string filename)
	{
		if(instance.loadedAssets.ContainsKey(filename))
			yield break;
		
		AssetBundleRequest request = instance.assetBundle.LoadAsync(filename, typeof(AudioClip));
		instance.loadedAssets.Add(filename, request);
		
		while(!request.isDone) 
		{
			yield return null;
		}
	}
	
	public static Texture2D GetImage(string filename)
	{
		return instance.loadedAssets[filename].asset as Texture2D;
	}
	
	public static AudioClip GetAudioClip(string filename)
	{
		return instance.loadedAssets[filename].asset as AudioClip;
	}
}
