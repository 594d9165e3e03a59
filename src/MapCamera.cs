/*
 * A camera waypoint ordered by sequenceNumber. In the editor, the selected one draws the path
 * linking all waypoints and the area the main camera would frame there.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class MapCamera : PopuppingObject, IComparable {

	public int sequenceNumber = 0;
	
	public void SetHeight(float height)
	{
		transform.position = new Vector3(transform.position.x, height, transform.position.z);
	}
	
	public int CompareTo(object obj) {
		// Sorts in ascending sequenceNumber order; for example, 2 compared with 5 gives -3, so 2
		// comes first.
		return sequenceNumber - ((MapCamera)obj).sequenceNumber;
	}
	
	void OnDrawGizmosSelected() {
		MapCamera[] all = (MapCamera[])FindObjectsOfType(typeof(MapCamera));
		Array.Sort(all);
		for(int i = 1; i < all.Length; i++)
		{
			Gizmos.DrawLine(all[i-1].transform.position, all[i].transform.position);
		}
		
		
		// The rectangle spans 1.5 times the orthographic size on each side in x and the size
		// itself on each side in z, a 3:2 frame; size 5 gives 15 by 10 units.
		Vector3 ul = new Vector3(transform.position.x - Camera.main.orthographicSize * 1.5f, transform.position.y, transform.position.z + Camera.main.orthographicSize);
		Vector3 ur = new Vector3(transform.position.x + Camera.main.orthographicSize * 1.5f, transform.position.y, transform.position.z + Camera.main.orthographicSize);
		Vector3 ll = new Vector3(transform.position.x - Camera.main.orthographicSize * 1.5f, transform.position.y, transform.position.z - Camera.main.orthographicSize);
		Vector3 lr = new Vector3(transform.position.x + Camera.main.orthographicSize * 1.5f, transform.position.y, transform.position.z - Camera.main.orthographicSize);
		Gizmos.DrawLine(ul, ur);
		Gizmos.DrawLine(ul, ll);
		Gizmos.DrawLine(ll, lr);
		Gizmos.DrawLine(lr, ur);
	}
}
