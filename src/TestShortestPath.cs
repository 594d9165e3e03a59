/*
 * Debug tool: a left click sets the start and a right click sets the end, each at the point where
 * the mouse ray meets the y = 0 plane, and either click reruns the tile map's shortest-path
 * search. Once both tiles are set, each frame it draws a line between the clicked points: white
 * when there is line of sight and translucent blue when there is not.
 */
using UnityEngine;

public class TestShortestPath : MonoBehaviour 
{
	public CompactTile startTile; 
	public CompactTile endTile;
	
	TileMap map; 
	
	CompactTile[] foundPath; 
	
	Vector3 startPos = Vector3.zero; 
	Vector3 endPos = Vector3.zero;

	public float cornerCut = 0.1f;
	
	// Use this for initialization
	void Start()
	{
		map = FindObjectOfType(typeof(TileMap)) as TileMap; 	
	}
	
	// Update is called once per frame
	void Update()
	{
	
		Ray pRay = Camera.mainCamera.ScreenPointToRay(Input.mousePosition);
		// Distance along the ray is origin.y / -direction.y; a camera at height 10 with
		// direction.y -0.5 reaches the plane after 20 units.
		Vector3 screenTarget = pRay.origin + pRay.direction * (pRay.origin.y / -pRay.direction.y);
	
		bool updatePath = false; 
		
		if(Input.GetMouseButtonDown(0))
		{
			startPos = screenTarget; 
			startTile = map.GetTileFromPos(screenTarget); 
			updatePath = true; 
		}
		
		if(Input.GetMouseButtonDown(1))
		{
			endPos = screenTarget; 
			endTile = map.GetTileFromPos(screenTarget); 
			updatePath = true; 
		}
	
		if(updatePath)
		{
			foundPath = map.FindShortestPath(startTile, endTile, false); 
		}
		
		if(startTile != null && endTile != null)
		{
			if(map.LOS(startPos, endPos, cornerCut))
			{
				Debug.DrawLine(startPos, endPos, Color.white); 
			}
			else
			{
				Debug.DrawLine(startPos, endPos, new Color(0f, 0f, 1f, 0.25f)); 
			}
		}
	}
}
