/*
 * Merges touch and mouse input into one PTouch per query, finding the platform on the first
 * GetInput. On touch devices a touch is reported only when moved, ended or canceled, and its
 * finger id is stored so the same finger is followed when several are down. On desktop, Init
 * creates a helper object whose OnGUI gathers wheel and W/S input into zoomClicks, and the next
 * mouse GetInput turns that into a two-finger pinch. The mouse path also derives phase and tap
 * count from timing and position kept in static fields. GetTap builds on GetInput and reports a
 * Began followed by an Ended.
 */
using UnityEngine;

public class MultiPlatformInput : MonoBehaviour
{
	#region Static + MonoBehaviour functions
	static bool initialized = false;
	static bool isTouchPlatform = false; // otherwise mouse
	
	static Vector3 lastMousePos = Vector3.zero;
	static Vector3 tapPos = Vector3.zero;
	static float tapDownTime = 0;
	static float tapUpTime = 0;
	
	/// <summary>
	/// Periods are in seconds; tapDistance is compared with squared pixel distance, so a tap may
	/// drift 2 pixels.
	/// </summary>
	const float tapDownPeriod = 0.3f, tapUpPeriod = 0.3f;
	const float tapDistance = 4;
	/// <summary>
	/// Applied on each OnGUI call while a zoom key is held.
	/// </summary>
	const float keyZoomDelta = 0.07f*0.5f;
	
	static int keptTapCount = 0;
	static bool dragging = false;
	static float lastRealtime = -1;
	static int lastFrame = -1;
	
	static PTouch lastResult = new PTouch();
	static bool lastGet = false;
	
	static bool twoFinger = false;
	static float twoFingerDistance = 0;
	
	static float zoomClicks = 0; // will be 0.5 per scroll click ("notch" on the wheel)
	
	/// <summary>
	/// pinch is the ratio of the finger distance to the one from the previous two-finger call, e.g.
	/// 100 then 120 gives 1.2; the first such call keeps the incoming pinch.
	/// </summary>
	static PTouch AddTwoFingerInfo(PTouch resultTouch)
	{
		if(resultTouch.fingerCount == 2)
		{
			float d = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
			
			if(twoFinger)
				resultTouch.pinch = d/twoFingerDistance;
			
			twoFingerDistance = d;
			twoFinger = true;
		}
		else
			twoFinger = false;
		
		return resultTouch;
	}

	static int fingerId = 0;
	
	// Our main API. This will return a touch that is united for mouse and for touch
	public static bool GetInput(out PTouch pTouch)
	{
		if(!initialized)
			Init();
		
		if(isTouchPlatform)
		{
			pTouch = new PTouch();

			if(Input.touchCount == 0)
			{
				return false;
			}
			else if(Input.touchCount == 1)
			{
				bool foundFinger = false;
				foreach(Touch t in Input.touches)
				{
					if( t.phase == TouchPhase.Began && dragging )
					{
						//We will take only one finger for depickup to avoid pinch and zoom confusing it.
						dragging = false;
					}
					// Began and Stationary touches are skipped, and the loop takes the first touch
					// left.
					if( t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled && t.phase != TouchPhase.Moved) 
						continue;

					pTouch = AddTwoFingerInfo(new PTouch(t));
					fingerId = t.fingerId;
					foundFinger = true;
					break;
				}
				if(foundFinger == false)
				{
					return false;
				}
			}
			else
			{
				int i;
				var touch = Input.touches;
				// With several fingers only the stored fingerId is followed; if it is gone, or
				// began or is stationary, no input is reported.
				for(i = 0; i < touch.Length;i++)
				{
					if(touch[i].fingerId == fingerId)
					{
						break;
					}
				}
				if( i < touch.Length &&
				   ( touch[i].phase == TouchPhase.Ended || touch[i].phase == TouchPhase.Canceled || touch[i].phase == TouchPhase.Moved)
				   )
				{
					pTouch = AddTwoFingerInfo(new PTouch(touch[i]));
				}
				else
				{
					return false;
				}
			}

			// The real touch count and the map position from Screen.ScreenToMap replace the values
			// set by the PTouch constructor.
			pTouch.fingerCount = Input.touchCount;
			pTouch.mapPosition = Screen.ScreenToMap(pTouch.position);
			
			return true;
		}
		else
		{
			// The mouse reports while button 0 is held and on the frame it is released.
			if(Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
			{
				pTouch = AddTwoFingerInfo(new PTouch());
				pTouch.position = Input.mousePosition;
				pTouch.mapPosition = Screen.ScreenToMap(pTouch.position);
				// The wheel and W/S keys act as a pinch of the held pointer, as two fingers would.
				if(zoomClicks != 0) { pTouch.fingerCount = 2; pTouch.pinch = 1 - zoomClicks; zoomClicks = 0; }
                // A second call in the same frame, or one within 0.05 s with under 0.1 px
                // movement, is Stationary; this check comes first, so it wins even on the press or
                // release frame.
                pTouch.phase = (Time.realtimeSinceStartup - lastRealtime < 0.05f && (pTouch.position - lastMousePos).sqrMagnitude < 0.01f) || lastFrame == Time.frameCount ? TouchPhase.Stationary : Input.GetMouseButtonDown(0) ? TouchPhase.Began : Input.GetMouseButtonUp(0) ? TouchPhase.Ended : TouchPhase.Moved;
				pTouch.deltaPosition = pTouch.position - lastMousePos;
				lastMousePos = pTouch.position;
				lastRealtime = Time.realtimeSinceStartup;
				lastFrame = Time.frameCount;
				
				if(pTouch.phase == TouchPhase.Began)
				{
					tapPos = pTouch.position;
					tapDownTime = Time.realtimeSinceStartup;
					keptTapCount = 1;
				}
				else if(pTouch.phase == TouchPhase.Ended)
				{
					// A release within 2 px of the press point and within 0.3 s of the press
					// raises the count; anything else resets it.
					if(keptTapCount > 0 && (pTouch.position - tapPos).sqrMagnitude < tapDistance)
					{
						if(Time.realtimeSinceStartup - tapDownTime < tapDownPeriod)
						{
							keptTapCount ++;
						}
						else
							keptTapCount = 0;
					}
					else
						keptTapCount = 0;
					
					tapUpTime = Time.realtimeSinceStartup;
					tapDownTime = 0;
				}
				else // not began, not ended, so: moved or stationary
				{
					if(keptTapCount > 0 && (pTouch.position - tapPos).sqrMagnitude > tapDistance)
					{
						keptTapCount = 0; // no longer pressed in same place
					}
				}
				
				// E.g. a quick press and release in place: Began sets keptTapCount 1 and tapCount
				// 1, then Ended raises keptTapCount to 2 and, with tapUpTime now set, tapCount
				// becomes 2; it never exceeds 2.
				pTouch.tapCount = Mathf.Min(keptTapCount, Mathf.Max(tapDownTime > 0 ? 1 : 0, tapUpTime > 0 ? 2 : 0));

				if(UnityEngine.Application.isEditor)
				{
					if(Input.GetMouseButtonDown(0)) Debug.Log("Tap = " + pTouch.phase);
					if(Input.GetMouseButtonUp(0)) Debug.Log("Tap = " + pTouch.phase);
				}

				lastGet = true;
				lastResult = pTouch;
				return true;
			}
			else
			{
				lastGet = false;
				pTouch = new PTouch();
				
				return false;
			}
		}
	}
	static bool tapState = false;

	/// <summary>
	/// Returns true only for the first Ended that follows a Began seen here; tapState carries
	/// across calls until then.
	/// </summary>
	public static bool GetTap()
	{
		PTouch input;
		if(!GetInput(out input))
			return false;

		if(tapState == false)
		{
			if(input.phase == TouchPhase.Began)
			{
				tapState = true;
				return false;
			}
			else
				return false;
		}
		else
		{
			if(input.phase == TouchPhase.Ended)
			{
				tapState = false;
				return true;
			}
			else
				return false;
		}
	}

	void Awake()
	{
		// We always wanna be there
		DontDestroyOnLoad(gameObject);
	}
	
	static void Init()
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			isTouchPlatform = true;
		}
		else if(Application.platform == RuntimePlatform.WindowsPlayer ||
		   Application.platform == RuntimePlatform.WindowsEditor ||
		   Application.platform == RuntimePlatform.OSXEditor ||
		   Application.platform == RuntimePlatform.OSXPlayer)
		{
			isTouchPlatform = false;
		}
		else
		{
			// An unknown platform is logged and then handled as mouse, since isTouchPlatform stays
			// false.
			Debug.LogError("Unknown platform detected: " + Application.platform);
		}
		
		if(isTouchPlatform == false)
		{
			// Create helper to get OnGUI calls
			new GameObject("MultiPlatformInput", new System.Type[]{typeof(MultiPlatformInput)});
		}

		initialized = true;
	}
	
	void OnGUI()
	{
		// OnGUI doesn't run on touch platforms
		if(!initialized || isTouchPlatform)
			return;
		
		// Use the wheel for zoom purposes
		zoomClicks -= Input.GetAxis("Mouse ScrollWheel")*0.5f;
		
		// Let keys control zoom as well
		if(Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S))
		{
			// W takes precedence when both keys are held.
			if(Input.GetKey(KeyCode.W))
			{
				zoomClicks -= keyZoomDelta;
			}
			else if(Input.GetKey(KeyCode.S))
			{
				zoomClicks += keyZoomDelta;
			}
        }
    }
    #endregion
}
