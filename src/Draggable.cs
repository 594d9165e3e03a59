/*
 * Base drag behaviour for map objects: BeginDrag records the start position, DragWalk reports no
 * valid target, and EndDrag snaps the object to whole x/z units. On destroy it notifies the
 * scene's CameraController.
 */
using UnityEngine;
using System.Collections.Generic;

public class Draggable : MonoBehaviour
{
	protected Vector3 oldPos;
		
	public virtual void BeginDrag()
	{
		oldPos = transform.position;
	}
	
	public virtual bool DragWalk(Vector3 newPos, bool deploy)
	{
		return false;
	}
	
	//multiple, called by DraggableMarine in preference
	public virtual void EndDrag(List<Marine> allMarines)
	{
		EndDrag ();
	}
	
	public virtual void EndDrag()
	{
		Vector3 v = new Vector3(0, 0, 0);
		v.x = Mathf.Round(transform.position.x);
		v.y = transform.position.y;
		v.z = Mathf.Round(transform.position.z);
		transform.position = v;
	}
	
	void OnDestroy()
	{
		CameraController scrollController = FindObjectOfType(typeof(CameraController)) as CameraController;
		if (scrollController != null)
		{
			scrollController.RemoveDestroyedDragTarget(this);
		}
	}
}
