/*
 * Platform-neutral touch record that MultiPlatformInput.GetInput fills from a device touch or from
 * the mouse.
 */
using UnityEngine;

public struct PTouch
{
	public TouchPhase phase;
	public Vector3 position;
	public Vector3 deltaPosition;
	public Vector3 mapPosition;
	public int tapCount;
	public int fingerCount;
	public float pinch;
	public float deltaTime;
	public PTouch(Touch touch)
	{
		phase = touch.phase;
		position = touch.position;
		deltaPosition = touch.deltaPosition;
		// Starts as the screen position until GetInput sets the map position.
		mapPosition = position;
		
		tapCount = touch.tapCount;
		fingerCount = 1;// actual value will be set in MultiPlatformInput.GetInput
		// A pinch of 1 means no change in scale.
		pinch = 1;
		deltaTime = touch.deltaTime;
	}
}
