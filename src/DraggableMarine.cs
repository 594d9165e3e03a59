/*
 * Marine drag handling driven by CameraController. DragWalk pathfinds on the TileMap from the
 * marine's current tile to the dragged point and keeps the latest successful path and its end
 * tile; ShowDrag draws that stored path. EndDrag sends the end tile to the selected marine and
 * then to every other marine in the list, and EndDragConsumeable rechecks legality at release
 * before deploying the chosen container. CancelDrag clears the stored path and tile.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Marine))]
public class DraggableMarine : Draggable
{
	
	private Marine marine;
	private Vector3 targetPos = Vector3.zero;
	
	public SoundSet dragAcknowledge;
	
	//Indicate walk path
	private TileMap worldMap;
	/// <summary>
	/// End tile of the last successful path; EndDrag sends it as the move target.
	/// </summary>
	private CompactTile targetTile;
	private CompactTile[] bestPathSoFar;
	
	
	void Awake()
	{
		marine = GetComponent<Marine>();
		worldMap = FindObjectOfType(typeof(TileMap)) as TileMap;
	}
	
	public override void BeginDrag()
	{
		targetTile = worldMap.GetTileFromPos(transform.position);
		
		bestPathSoFar = null;
	}
	
	public override bool DragWalk(Vector3 newPos, bool deploy)
	{
		// Lifted half a unit before the tile lookup; targetPos keeps the lifted point for line
		// previews.
		newPos += Vector3.up * 0.5f;
		targetPos = newPos;
		CompactTile newTargetTile = worldMap.GetTileFromPos(newPos);
		CompactTile[] tiles = worldMap.FindShortestPath(worldMap.GetTileFromPos(transform.position), newTargetTile, false);
		
		// In deploy mode the end tile must also pass CanDeploy for container 0, or the path is
		// discarded.
		if (deploy && !marine.CanDeploy(0, newTargetTile))
		{
			tiles = null;
		}
		
		if (tiles != null)
		{
			bestPathSoFar = tiles;
			// A failed call outside deploy mode keeps the previous path and tile, so the last
			// valid target is still used on release.
			targetTile = tiles[tiles.Length - 1];
			return true;
		}
		else
		{
			if (deploy)
			{
				//Cancel!
				CancelDrag();
				InGameState.pathHighlighter.HidePath();
			}
		}
		
		return false;
	}
	
	public void ShowDrag(GUISymbolSetup gss, bool lineOfSight)
	{
		if (bestPathSoFar != null)
		{
			if (lineOfSight) InGameState.pathHighlighter.ShowLine(transform.position, targetPos, gss);
			else InGameState.pathHighlighter.ShowPath(bestPathSoFar, gss);
		}
	}

	public void CancelDrag()
	{
		bestPathSoFar = null;
		targetTile = null;
	}
	
	public override void EndDrag(List<Marine> allMarines)
	{
		
		InGameState.pathHighlighter.HidePath();
		
		//Now do new path
		int priority = Actor.GetPathPriority();
		int mainPriority = Actor.GetPathPriority();
		
		Marine selectedMarine = GetComponent<Marine>();
		selectedMarine.SetTargetFromGUI(targetTile, mainPriority, selectedMarine);
		
		for (int i = 0; i < allMarines.Count; i++)
		{
			// Skipping the selected marine stops it from receiving a second target with the other
			// priority.
			if (selectedMarine == allMarines[i]) continue;
			allMarines[i].SetTargetFromGUI(targetTile, priority, selectedMarine);
		}
			
		SoundManager.Play (selectedMarine.IsStealthed () ? selectedMarine.soundMoveAcknowledgeStealth : selectedMarine.soundMoveAcknowledge, transform.position);
	}
	
	public void EndDragConsumeable(Vector3 targetPos, int selectedContainer)
	{
		InGameState.pathHighlighter.HidePath();
		
		DeployableObject deployable = marine.availableContainers[selectedContainer].GetDeployableObject();
		if (deployable == null)
		{
			return;
		}
		
		// Legality is recomputed at release from the final touch point rather than taken from the
		// last preview.
		bool legal = deployable.alwaysLegal;
		if  (!legal)
		{
			if (deployable.needsLineOfSight)
			{
				legal = marine.CanDeployLine(selectedContainer, targetPos);
			}
			else
			{
				legal = marine.CanDeploy(selectedContainer, targetPos);
			}
		}
		
		if (legal)
		{
			marine.DeployContainerFromGUI(null, targetPos, selectedContainer, Actor.GetPathPriority());
			SoundManager.Play(marine.soundSpecialStartWalk, transform.position);
		}
	}

	
}
