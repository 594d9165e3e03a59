/*
 * Runs the level start sequence: Awake creates the in-game state from a prefab when LevelManager
 * reports loaded, and Start finds the camera controller, runs the camera intro, then unpauses that
 * state. The intro orders the MapCamera objects, sets each one's height to the main camera's,
 * moves the main camera to the last one, fires the static Ready event and has the last MapCamera
 * show its messages.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour
{
	public bool skipIntro = false;
	public InGameState ingamePrefab;
	CameraController camController;
	public float distanceToMap = 5f;
	InGameState inGameState;

	public static event ReadyDelegate Ready;
	public delegate void ReadyDelegate();

	/// <summary>
	/// Listeners are dropped when this scene's manager goes, so handlers from a previous scene are
	/// not invoked; the next scene's listeners subscribe in their Awake, after this.
	/// </summary>
	void OnDestroy()
	{
		Ready = null;	
	}

	void Awake()
	{
		if(LevelManager.IsLoaded())
			inGameState = Instantiate(ingamePrefab) as InGameState;
	}
	
	IEnumerator Start () 
	{
		camController = FindObjectOfType(typeof(CameraController)) as CameraController;
		
		yield return StartCoroutine(CameraIntro());

		if(inGameState != null)
			inGameState.Pause(false);
	}
	
	IEnumerator WaitForMapToZoom()
	{
		while(camController.zoomLerpPos > 0.1f)
		{
			yield return null;
		}
	}
	
	IEnumerator CameraIntro()
	{
		
		MapCamera[] camPositions = FindObjectsOfType(typeof(MapCamera)) as MapCamera[];
		
		if(camPositions.Length > 0)
		{
			// Array.Sort uses MapCamera's own ordering; the first sorted camera places this object
			// for the overview and the last gives the starting view.
			System.Array.Sort(camPositions);

			Vector3 overviewPos = camPositions[0].transform.position + camPositions[0].transform.up * distanceToMap;
			transform.position = overviewPos;
			transform.LookAt(camPositions[0].transform);
			
			for(int i = 0; i < camPositions.Length; i++)
			{
				camPositions[i].SetHeight(Camera.main.transform.position.y);
			}
			
			Camera.main.transform.position = camPositions [camPositions.Length - 1].transform.position;
		}
		
		if(Ready != null)
			Ready ();
		if(camPositions.Length > 0)
			camPositions[camPositions.Length - 1].ShowMessagesAndCleanup();
		yield break;
	}
}
