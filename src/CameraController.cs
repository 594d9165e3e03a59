/*
 * Drives an orthographic camera over a tile map from touch input and routes touches into panning,
 * pinch-zoom, or dragging a marine or a deployable item to a map point. Each Update first eases
 * the zoom back into range, then feeds one PTouch through the eScrollState machine. Pans and
 * edge-scrolls go through ScreenScroll, which moves the transform and sets targetPosition plus an
 * inertia vector. LimitScreenToMapBounds then pulls the position toward the rectangle that
 * SetLimitsForZoom stores in bottomLeft/topRight. The component is disabled in Awake and only runs
 * after GameManager.Ready fires. Drag previews and commits are handed to DraggableMarine.
 */
using UnityEngine;

[RequireComponent(typeof(InGameGUI))]
public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Reference pixels per world unit for CamGUIScaleSize; a camera showing 40 screen pixels per
	/// unit gives a GUI scale of 1.
	/// </summary>
	public const float normalFieldSize = 40f;
	/// <summary>
	/// Orthographic size used when the screen width matches none of the widths Awake checks.
	/// </summary>
	public const float normalCamSize = 4.0f;
	
	///////////////////////////////////////
	// Create 'broad, long strokes'
	///////////////////////////////////////
	public float moveSpeed = 0.01f;
	public float inertiaSpeed = 5.0f;
	public float scrollSpeed = 10.0f;
	public float lerpSpeed = 2.0f;
	/// <summary>
	/// Fraction of Screen.realWidth; during a drag, touches inside this band at either side scroll
	/// the screen, e.g. 0.1 on a 1024-wide screen gives a 102.4-pixel band.
	/// </summary>
	public float leftRightDragScrollBorder = 0.1f;
	public float topBottomDragScrollBorder = 0.1f;
	/// <summary>
	/// Multiplied by Time.deltaTime to give the per-frame lerp factor that pulls an out-of-bounds
	/// position back to the map rectangle.
	/// </summary>
	public float borderSnapbackSpeed = 3.0f;
	/// <summary>
	/// Per-frame lerp factor (times deltaTime) pulling inertia toward zero; inertiaCutoff is the
	/// magnitude below which it is zeroed outright.
	/// </summary>
	public float inertiaDamping = 1.0f;
	public float inertiaCutoff = 0.1f;
	/// <summary>
	/// World-space pick radius around a marine, widened when zoomed out past baseCamSize (see
	/// GetDragTarget).
	/// </summary>
	public float marineSelectDistance = 1.2f;
	public float zoomTime = 3.0f;
	/// <summary>
	/// RecalcCameraBounds eases the size by deltaTime / zoomSnapTime per frame; with the 0.05 s cap
	/// and 0.5 this is at most 10% of the remaining gap.
	/// </summary>
	public float zoomSnapTime = 0.5f;
	/// <summary>
	/// Set to allowZoom in Start and cleared by ZoomInToNewTarget.
	/// </summary>
	public bool zoomed = true;    
	public float zoomLerpPos = 1.0f;
	
	/// <summary>
	/// Symbols shown while dragging a marine move, chosen by whether DragWalk found a path.
	/// </summary>
	public GUISymbolSetup defaultDragLegal = new GUISymbolSetup();
	public GUISymbolSetup defaultDragIllegal = new GUISymbolSetup();
	
	////////////////////////////////////////
	// Precision strokes added as and when
	////////////////////////////////////////
	private const float startScrollTolerance = 0.2f;
	
	/// <summary>
	/// Waiting eases toward targetPosition, ScreenScrolling pans and pinches, the two Dragging
	/// states preview and commit a drag, and Zooming turns a map tap into a zoom target.
	/// </summary>
	private enum eScrollState
	{
		Waiting,
		ScreenScrolling,
		DraggingMarine,
		DraggingConsumeable,
		Returning,
		Zooming
	}
	
	/// <summary>
	/// Only changed inside this class.
	/// </summary>
	private eScrollState currState;
	
	/// <summary>
	/// minCamSize and maxCamSize are set in Start; CheckForZoom and RecalcCameraBounds keep the
	/// orthographic size between them.
	/// </summary>
	private float minCamSize = 1.0f;
	private float baseCamSize = 1.0f;
	private float maxCamSize = 1.0f;
	
	/// <summary>
	/// Position the camera lerps toward while Waiting; ScreenScroll adds a share of inertia to it
	/// so a flick keeps coasting after release.
	/// </summary>
	private Vector3 targetPosition = Vector3.zero;
	public Transform map;
	private DraggableMarine dragTarget;
	/// <summary>
	/// Container index for a consumable drag; -1 means no GUI button area was hit.
	/// </summary>
	private int consumeableIndex = -1;
	
	/// <summary>
	/// Scroll velocity in map units per second, averaged in ScreenScroll and damped in
	/// LimitScreenToMapBounds.
	/// </summary>
	private Vector3 inertia = Vector3.zero;
	private Vector3 dragStartPosition = Vector3.zero;
	/// <summary>
	/// Once set, edge-scrolling is allowed on both sides of that axis for the rest of the current
	/// drag; StartDrag and GetTouchButtons reset them.
	/// </summary>
	private bool xScrollUnlocked = false;
	private bool yScrollUnlocked = false;
	/// <summary>
	/// Map bounds in the x/z plane; the Vector2 y component holds world z.
	/// </summary>
	private Vector2 topRight;
	private Vector2 bottomLeft;
	/// <summary>
	/// Only the difference max minus min (1 unit by default) is used, as how far the camera may
	/// overshoot the bounds before being hard-clamped.
	/// </summary>
	private float maxScrollDistanceFromMapHorizontal = 2.0f;
	private float maxScrollDistanceFromMapVertical = 2.0f;
	private float minScrollDistanceFromMapHorizontal = 1.0f;
	private float minScrollDistanceFromMapVertical = 1.0f;
	
	private InGameGUI _inGameGUI = null;
	/// <summary>
	/// Looked up lazily and cached; RequireComponent ensures the component exists on this object.
	/// </summary>
	public InGameGUI inGameGUI
	{
	    get
	    {
	        if (!_inGameGUI) _inGameGUI = GetComponent<InGameGUI> ();
	        return _inGameGUI;
	    }
	}
	
	private InGameState _inGameState = null;
	/// <summary>
	/// Scene search runs only until an InGameState is found, then the cached reference is reused.
	/// </summary>
	private InGameState inGameState { get {
            if (_inGameState == null) _inGameState = FindObjectOfType(typeof(InGameState)) as InGameState;
            return _inGameState; } }

	/// <summary>
	/// Camera position to return to for the zoomed-in view; ZoomInToNewTarget replaces it with a
	/// clamped map point.
	/// </summary>
	private Vector3 nearCameraPos = Vector3.zero;
	private bool allowZoom = false;

	/// <summary>
	/// 0 at baseCamSize rising to 1 at four times baseCamSize, shared statically for other code to
	/// blend grid visuals.
	/// </summary>
	public static float gridSmallBigLerp = 0.0f;
	
	/// <summary>
	/// Ready subscription is removed in OnDestroy.
	/// </summary>
	void Awake ()
	{
		GameManager.Ready += Ready;

		//Set different camera zoom if different resolutions!
		if (Screen.realWidth == 1024 || Screen.realWidth == 2048)
		{
			baseCamSize = 8.0f;
			}
		else if (Screen.realWidth == 800)
		{
			baseCamSize = 6.66668f;
		}
		else
		{
			baseCamSize = normalCamSize;
		}
		// Applied immediately so CamGUIScaleSize and Start see the chosen size.
		camera.orthographicSize = baseCamSize;
		
		zoomLerpPos = 1.0f;
		// Keeps Update from running until Ready re-enables the component.
		enabled = false;
	}
	
	/// <summary>
	/// Pixels per world unit divided by normalFieldSize: screen height 768 and size 8 give 768 / 16
	/// = 48, and 48 / 40 = 1.2.
	/// </summary>
	public float CamGUIScaleSize()
	{
		float scaleSize = Screen.height / (2 * camera.orthographicSize);
		return scaleSize / normalFieldSize;
	}
	
	/// <summary>
	/// Needs a MapCamera whose transform parent is the map; without one the component logs an error
	/// and disables itself.
	/// </summary>
	void Start ()
	{
		MapCamera mapCamera = (MapCamera) FindObjectOfType(typeof(MapCamera));
		map = mapCamera != null ? mapCamera.transform.parent : null;
		if (map == null)
			{
			Debug.LogError("No MapCamera found on this map");
			enabled = false;
			return;
			}
		
		TileMap tMap = map.GetComponent<TileMap>();

		float pixelSize = Screen.width - 39f;
		// The map width converted to the vertical extent needed to show it across the screen, so
		// halving the larger of it and the map height gives an orthographic size that fits the
		// map. Example: a 30x20 map on 1024x768 gives 30 * 768 / 985 ≈ 23.39, max with 20 is
		// 23.39, half is 11.70, plus 1.5 is 13.20, and maxCamSize becomes 15.84.
		float widthPerPixel = tMap.width * (Screen.height / pixelSize);
		float height = tMap.height;
		
		float maxSize = Mathf.Max (widthPerPixel, height) * 0.5f;

		inGameGUI.zoomEnabled = true;
		maxSize += 1.5f;
		allowZoom = true;
		minCamSize = baseCamSize * 0.75f;
		maxCamSize = maxSize * 1.2f;
		
		// Starting both at the current position keeps the Waiting lerp from moving the camera on
		// the first frame.
		nearCameraPos = targetPosition = transform.position;
		
		SetLimitsForZoom(maxSize);
		
		zoomed = allowZoom;

		RecalcCameraBounds();
	}

	/// <summary>
	/// Takes the touched map point at the camera's height, pulls it toward the map bounds and
	/// stores it as the zoom-in target.
	/// </summary>
	private void ZoomInToNewTarget(PTouch touch)
	{
		Vector3 newTarget = touch.mapPosition;
		newTarget.y = nearCameraPos.y;
		// Local vector so this clamp does not damp the camera's own inertia field.
		Vector3 inertia = Vector2.zero;
		
		SetLimitsForZoom(baseCamSize);
		
		// With snapComplete false the point only moves part of the way back, so the stored target
		// can still lie slightly outside the bounds.
		newTarget = LimitScreenToMapBounds(false, ref inertia, newTarget);
		
		SetLimitsForZoom(camera.orthographicSize);
		
		nearCameraPos = newTarget;
		zoomed = false;
	}

	private float oldRealTime;
	private void RecalcCameraBounds()
	{
		// Uses real time, which Time.timeScale does not affect, and caps the step at 0.05 s so a
		// long frame or pause cannot snap the size in one go.
		float deltaTime = Time.realtimeSinceStartup - oldRealTime;
		oldRealTime = Time.realtimeSinceStartup;
		if (deltaTime > 1.0f/20.0f) deltaTime = 1.0f/20.0f;
		
		// While a pinch is held the size may sit beyond min/max (CheckForZoom allows it) and is
		// only eased back after release. Update calls this before CheckForZoom, so the flag read
		// here comes from the previous frame's pinch.
		if (allowZoom && !holdingMapZoom)
		{
			float targetOrthoSize = Mathf.Clamp(camera.orthographicSize, minCamSize, maxCamSize);
			camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, targetOrthoSize, deltaTime / zoomSnapTime);
		}
		holdingMapZoom = false;
		
		SetLimitsForZoom(camera.orthographicSize);
		
		// Example: base 8 and size 20 give InverseLerp(8, 32, 20) = 0.5.
		gridSmallBigLerp = Mathf.Clamp01(Mathf.InverseLerp(baseCamSize, baseCamSize * 4, camera.orthographicSize));
	}
	
	/// <summary>
	/// Bounds come from the map mesh's local bounds offset by the map's position, inset 3 units on
	/// every side. A mesh narrower than 6 units makes the minimum exceed the maximum, which
	/// LimitScreenToMapBounds handles by centring.
	/// </summary>
	private void SetLimitsForZoom (float camSize)
	{
		Mesh mesh = map.GetComponent<MeshFilter>().sharedMesh;
		float minX = map.transform.position.x + mesh.bounds.min.x + 3.0f;
		float maxX = map.transform.position.x + mesh.bounds.max.x - 3.0f;
		float minZ = map.transform.position.z + mesh.bounds.min.z + 3.0f;
		float maxZ = map.transform.position.z + mesh.bounds.max.z - 3.0f;
		// Visible only in the editor's scene view.
		Debug.DrawLine(new Vector3(minX, 3, minZ), new Vector3(maxX, 3, maxZ), Color.red);
		topRight = new Vector2(maxX, maxZ);
		bottomLeft = new Vector2(minX, minZ);
	}
	
	void Ready ()
	{
		enabled = true;
	}
	
	/// <summary>
	/// Unsubscribes from the static event so it no longer holds this destroyed component.
	/// </summary>
	void OnDestroy ()
	{
		GameManager.Ready -= Ready;
	}
	
	/// <summary>
	/// Drops back to Waiting and cancels any active drag preview.
	/// </summary>
	public void ClearInputState ()
	{
		currState = eScrollState.Waiting;
		ClearDrag();
	}
	
	// Strokes...
	
	private bool holdingMapZoom = false;	
	/// <summary>
	/// Whether the current marine's special was active when the touch began; after the touch is
	/// handled this turns the special off when InGameGUI.showSpecial is set.
	/// </summary>
	private bool stateBeforeBegin = false;
	private void Update()
	{
		RecalcCameraBounds();
		
		// Returns before touch handling, but after zoom easing so zoom still settles.
		if (inGameState == null) return;
		
		// Pausing forces Waiting and skips clamping and easing for this frame.
		if (inGameState.IsPaused)
		{
			currState = eScrollState.Waiting;
			return;
		}

		PTouch touch;
		// Without input the camera still clamps to the bounds and eases toward targetPosition
		// below.
		if (MultiPlatformInput.GetInput(out touch))
		{
			// GUIBlocker is cleared at the end of each Update, after every blocker check of this
			// frame.
			bool touchingMap = !GUIBlocker.IsPositionBlocked(new Vector2(touch.position.x, touch.position.y));
			
			DraggableMarine nearbyDraggableMarine = null;
			if (touchingMap)
			{
				nearbyDraggableMarine = GetDragTarget(touch);
			}
			
			if (touch.phase == TouchPhase.Began)
			{
				stateBeforeBegin = false;
				if (inGameGUI.currentMarine != null)
				{
					stateBeforeBegin = inGameGUI.currentMarine.specialActive;
				}
			}
			
			switch (currState)
			{
			case eScrollState.Waiting:
				if (touch.phase == TouchPhase.Began)
				{
					StartDrag (touch);
				}
				else if (touch.phase == TouchPhase.Stationary && touch.pinch != 1 && touch.fingerCount == 2)
				{
					currState = eScrollState.ScreenScrolling;
				}
				break;
			case eScrollState.Zooming:
				if (touch.phase == TouchPhase.Began && !GetTouchButtons(touch) && touchingMap)
				{
					ZoomInToNewTarget(touch);
					SoundManager.Play(inGameGUI.soundMapZoomIn);
				}
				break;
			case eScrollState.DraggingMarine:
			case eScrollState.DraggingConsumeable:
				
				// No selected marine: the drag state is kept and nothing is previewed or
				// committed.
				if (inGameGUI.currentMarine == null)
				{
					break;
				}

				inGameGUI.showZoomButton = false;
				
				if (touch.phase == TouchPhase.Ended)
				{
					if (touchingMap)
					{
						if (currState == eScrollState.DraggingConsumeable)
						{
							dragTarget.EndDragConsumeable(touch.mapPosition, consumeableIndex);
						}
						else
						{
							dragTarget.EndDrag(inGameGUI.selectedMarines);
							
							// A double tap fires only when the release is over the same marine
							// that was being dragged.
							if (touch.tapCount > 0 && nearbyDraggableMarine != null && nearbyDraggableMarine == dragTarget && touch.tapCount > 1)
							{
								inGameGUI.ExecuteDoubleTapOnMarine();
							}

						}
					}
					else
					{
						// Releasing over GUI cancels the drag instead of committing it.
						ClearDrag();
					}
					
					dragTarget = null;
					inGameGUI.showZoomButton = true;
					currState = eScrollState.Waiting;
				}
				else
				{
					bool consumable = (currState == eScrollState.DraggingConsumeable);
					
					// Over GUI the preview is cancelled; a consumable drag shows the item's
					// illegal symbol and leaves the case, skipping edge-scroll, while a marine
					// drag still edge-scrolls.
					if (!touchingMap)
					{
						dragTarget.CancelDrag();
						InGameState.pathHighlighter.HidePath();
						if (consumable)
						{
							DeployableObject o = inGameGUI.currentMarine.availableContainers[consumeableIndex].GetDeployableObject();
							inGameGUI.SetDragSymbols(o.illegalDrag, touch.position);
							break;
						}
					}
					else
					{
						bool legal = false;
						
						if (!consumable)
						{
							legal = dragTarget.DragWalk(touch.mapPosition, consumable);
							GUISymbolSetup gss = (legal) ? defaultDragLegal : defaultDragIllegal;
							dragTarget.ShowDrag(gss, false);
							inGameGUI.SetDragSymbols(gss, touch.position);
						}
						else
						{
							Marine selectedMarine = inGameGUI.currentMarine;
							DeployableObject o = selectedMarine.availableContainers[consumeableIndex].GetDeployableObject();
							
							GUISymbolSetup dragColor = null;
							// Line-of-sight items draw a straight line from the marine;
							// alwaysLegal skips the CanDeployLine test.
							if (o.needsLineOfSight)
							{
								legal = o.alwaysLegal;
								if  (!legal)
								{
									legal = selectedMarine.CanDeployLine(consumeableIndex, touch.mapPosition);
								}
							
								dragColor = (legal) ? o.legalDrag : o.illegalDrag;
								InGameState.pathHighlighter.ShowLine(selectedMarine.transform.position, touch.mapPosition, dragColor); 
							}
							else
							{
								// Other items preview a walk path to the point; legality comes
								// from CanDeploy, not from DragWalk's result.
								legal = selectedMarine.CanDeploy(consumeableIndex, touch.mapPosition);
							
								dragColor = (legal) ? o.legalDrag : o.illegalDrag;
								dragTarget.DragWalk(touch.mapPosition, true);
								dragTarget.ShowDrag(dragColor, false);
							}
							
							Vector3 symbolPosTarget = touch.mapPosition;
							if (legal && o.snapToActor)
							{
								symbolPosTarget = selectedMarine.GetSnappedTargetPos(symbolPosTarget);
							}
							
							// The symbol follows the (possibly snapped) map point converted back
							// to screen space, not the raw finger.
							inGameGUI.SetDragSymbols(dragColor, Screen.MapToScreen(symbolPosTarget));
						}
					}
					
					Vector3 screenScrollDelta = Vector3.zero;
					// Left band is widened by the in-game panel width. Example: width 1024, border
					// 0.1, panel 100 gives a 202.4 band; a touch at x 101.2 adds (202.4 - 101.2) /
					// 202.4 = 0.5.
					float scrollBorderWidth = leftRightDragScrollBorder * Screen.realWidth;
					float scrollBorderRightEdge = scrollBorderWidth + inGameGUI.ingamePanelRect.width;
					float scrollBorderHeight = topBottomDragScrollBorder * Screen.realHeight;
					
					// Each side unlocks only after the drag has moved past the tolerance toward
					// it, so grabbing a marine near an edge does not scroll at once.
					Vector3 draggedSoFar = touch.mapPosition - dragStartPosition;
					if (xScrollUnlocked || draggedSoFar.x < -startScrollTolerance)
					{
						if (touch.position.x < scrollBorderRightEdge)
						{
							screenScrollDelta.x += Mathf.Clamp01((scrollBorderRightEdge - touch.position.x) / scrollBorderRightEdge);
							xScrollUnlocked = true;
						}
					}
					if (xScrollUnlocked || draggedSoFar.x > startScrollTolerance)
					{
						// Right band: a touch at 1000 on 1024 with a 102.4 band gives (1000 +
						// 102.4 - 1024) / 102.4 ≈ 0.77 subtracted from x.
						if (touch.position.x > Screen.realWidth - scrollBorderWidth)
						{
							screenScrollDelta.x -= Mathf.Clamp01((touch.position.x + scrollBorderWidth - Screen.realWidth) / scrollBorderWidth);
							xScrollUnlocked = true;
						}
					}
					// Screen y maps to map z.
					if (yScrollUnlocked || draggedSoFar.z < -startScrollTolerance)
					{
						if (touch.position.y < scrollBorderHeight)
						{
							screenScrollDelta.y += Mathf.Clamp01((scrollBorderHeight - touch.position.y) / scrollBorderHeight);
							yScrollUnlocked = true;
						}
					}
					if (yScrollUnlocked || draggedSoFar.z > startScrollTolerance)
					{
						if (touch.position.y > Screen.realHeight - scrollBorderHeight)
						{
							screenScrollDelta.y -= Mathf.Clamp01((touch.position.y + scrollBorderHeight - Screen.realHeight) / scrollBorderHeight);
							yScrollUnlocked = true;
						}
					}
					
					// Shrinks edge-scroll input as the camera zooms out: base 8 and size 16 give
					// 0.5.
					float dragScrollSpeedMultiplier = baseCamSize / camera.orthographicSize;
					ScreenScroll(screenScrollDelta * dragScrollSpeedMultiplier * scrollSpeed * Time.deltaTime);
				}
				break;
			case eScrollState.ScreenScrolling:
				// Runs for every touch in this state; with one finger it just clears
				// holdingMapZoom.
				CheckForZoom(touch);
				if (touch.phase == TouchPhase.Moved)
				{
					ScreenScroll(touch.deltaPosition);
				}
				else if (touch.phase == TouchPhase.Ended)
				{
					currState = eScrollState.Waiting;
					// A tap on open map with no marine near it clears the selection.
					if (touch.tapCount != 0 && !GUIBlocker.IsPositionBlocked(new Vector2(touch.position.x, touch.position.y)) && nearbyDraggableMarine == null)
					{
						inGameGUI.Deselect();
					}
				}
				
				break;
			}
			if (inGameGUI.currentMarine != null && stateBeforeBegin && InGameGUI.showSpecial)
				inGameGUI.currentMarine.specialActive = false;
			
		}
		
		// Runs every frame, which also damps the inertia field.
		transform.position = LimitScreenToMapBounds(false, ref inertia, transform.position);
		
		if (currState == eScrollState.Waiting)
		{
			// Lerp factor is deltaTime, so at 60 fps the camera covers about 1/60 of the remaining
			// distance per frame.
			transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime);
		}
		
		GUIBlocker.Clear();
	}
	
	/// <summary>
	/// A pinch above 1 divides the size and zooms in: size 10 with pinch 1.25 gives 8.
	/// </summary>
	private void CheckForZoom(PTouch touch)
	{
		holdingMapZoom = (allowZoom && touch.fingerCount == 2);
		
		if (holdingMapZoom && touch.pinch != 1.0f)
		{
			float oldCamSize = camera.orthographicSize;
			float newOrthoSize = oldCamSize / touch.pinch;
			newOrthoSize = Mathf.Clamp(newOrthoSize, minCamSize * 0.75f, maxCamSize * 1.25f);
			camera.orthographicSize = newOrthoSize;
			
			// When the result is at a limit the camera is not recentred on the touch point.
			if (camera.orthographicSize > maxCamSize)
			{
				camera.orthographicSize = maxCamSize;
			}
			else if (camera.orthographicSize < minCamSize)
			{
				camera.orthographicSize = minCamSize;
			}
			else
			{
				// Moves the camera toward the touch so the map point under the finger stays put.
				// Example: camera 4 units from the touch, size 10 to 8: multiplier 1.25, delta 4 -
				// 3.2 = 0.8, leaving the camera 3.2 away.
				float zoomMultiplier = oldCamSize / newOrthoSize;
				Vector3 moveDelta = transform.position - touch.mapPosition;
				moveDelta.y = 0.0f;
				moveDelta = moveDelta - (moveDelta / zoomMultiplier);
				transform.position -= moveDelta;
			}
		}
	}

	/// <summary>
	/// Hides the path even when there is no drag target.
	/// </summary>
	public void ClearDrag()
	{
		if (dragTarget != null)
		{
			dragTarget.CancelDrag();
			dragTarget = null;
		}
		InGameState.pathHighlighter.HidePath();
	}

	/// <summary>
	/// Called from Draggable.OnDestroy so a destroyed drag target is not used again.
	/// </summary>
	public void RemoveDestroyedDragTarget(Draggable deadGuy)
	{
		if (dragTarget == deadGuy)
		{
			ClearDrag();
			currState = eScrollState.Waiting;
		}
	}
	
	/// <summary>
	/// GetTouchButtons runs first because a button hit may itself start a consumable drag;
	/// GUI-blocked touches then start nothing, and a touch missing every marine becomes a screen
	/// scroll.
	/// </summary>
	private void StartDrag(PTouch touch)
	{		
		if (GetTouchButtons(touch))
		{
			return;
		}
	
		Vector2 touchPos = new Vector2(touch.position.x, touch.position.y);
		
		if (GUIBlocker.IsPositionBlocked(touchPos))
		{
			return;
		}
		
		dragTarget = GetDragTarget(touch);
		
		if (dragTarget)
		{
			currState = eScrollState.DraggingMarine;
			dragTarget.BeginDrag();
			dragStartPosition = touch.mapPosition;
			xScrollUnlocked = false;
			yScrollUnlocked = false;
			
			inGameGUI.SelectMarine (dragTarget.GetComponent<Marine>());
		}
		else
		{
			currState = eScrollState.ScreenScrolling;
		}
	}
	
	/// <summary>
	/// Returns true when the touch hit a GUI index area and a current marine exists, meaning the
	/// touch is consumed and must not start a map drag.
	/// </summary>
	private bool GetTouchButtons(PTouch touch)
	{
		Vector2 touchPos = new Vector2(touch.position.x, touch.position.y);
		// The special popup's area does nothing here; -1 means no button was hit.
		consumeableIndex = GUIBlocker.GetIndexArea(touchPos);
		
		if (consumeableIndex == (int)GUIKey.SpecialPopup)
		{
		}
		else if (consumeableIndex > -1)
		{
			inGameGUI.ClickOnMarineIcon (consumeableIndex);
			
			// After ClickOnMarineIcon the index is set to 0, so a consumable drag started here
			// uses container 0.
			consumeableIndex = 0;
			Marine marine = inGameGUI.currentMarine;
			
			// Fix to not accept Move indicator as consumable
			if (marine != null)
			{
				// Fix to not accept Move indicator as consumable
				if (consumeableIndex < marine.availableContainers.Length && marine.availableContainers[consumeableIndex] != null)
				{
					// Touch is consumed but no drag starts while the marine's cooldown runs.
					if (!marine.CooldownDone()) return true;
					
					dragTarget = marine.GetComponent<DraggableMarine>();
					currState = eScrollState.DraggingConsumeable;
					dragTarget.BeginDrag();
					dragStartPosition = touch.mapPosition;
					
					xScrollUnlocked = false;
					yScrollUnlocked = false;
				}
				else
				{
					// No usable container 0: the touch toggles the marine's special instead.
					marine.specialActive = ! marine.specialActive;
					Debug.Log("Tried to change special active on " + marine.gameObject.name + " to " + marine.specialActive);
					
				}
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Picks the marine nearest the touched map point and accepts it only within the pick radius,
	/// measured on the x/z plane from its visual position.
	/// </summary>
	private DraggableMarine GetDragTarget(PTouch touch)
	{
		
		Vector3 mousePos = Screen.ScreenToMap(touch.position);
		
		//Find our closest dude
		Marine target = Actor.GetNearestMarine(mousePos, true);
		
		if (target == null) 
		{
			return null;
		}
		
		Vector3 offset = mousePos - target.GetVisualPosition();
		offset.y = 0.0f;
		
		// Radius grows with zoom-out but never shrinks: 1.2 at size 16 and base 8 becomes 2.4.
		if (offset.magnitude < marineSelectDistance * Mathf.Max(1.0f, camera.orthographicSize/baseCamSize)) 
		{
			return target.GetComponent<DraggableMarine>();
		}
		else
		{
			return null;
		}
	}
	
	private void ScreenScroll(Vector3 screenDelta)
	{
		// Map offset corresponding to one screen unit on each axis, scaled by the requested screen
		// delta.
		Vector3 deltaPerScreen = Screen.ScreenToMap(Vector3.zero) - Screen.ScreenToMap(-new Vector3(1, 1, 0));
		deltaPerScreen.x *= screenDelta.x;
		deltaPerScreen.z *= screenDelta.y;
		deltaPerScreen.y = 0;
		
		// Averages the previous velocity with this step's, so one jittery frame cannot set the
		// flick speed alone.
		inertia = (inertia + (-deltaPerScreen / Time.deltaTime)) * 0.5f;
		
		transform.position -= new Vector3(deltaPerScreen.x, 0, deltaPerScreen.z);
		Vector3 noInertia = Vector3.zero;
		// Aims a quarter second of inertia ahead of the new position, clamped to bounds, for the
		// Waiting lerp to coast toward.
		targetPosition = LimitScreenToMapBounds(false, ref noInertia, transform.position + inertia * 0.25f);
	}
	
	/// <summary>
	/// Keeps the camera height and only sets the target; the camera moves there through the Waiting
	/// lerp in Update.
	/// </summary>
	public void CenterScreenOnPos(Vector3 pos)
	{
		Vector3 result = transform.position;
		result.x = pos.x;
		result.z = pos.z;
		targetPosition = LimitScreenToMapBounds(false, ref inertia, result);
	}
	
	/// <summary>
	/// With snapComplete the position jumps to the bounds and inertia is zeroed. Otherwise an
	/// out-of-range axis is first hard-clamped to the overshoot limit, then lerped toward the edge.
	/// Example: bottomLeft.x 5, overshoot 1, x 3 becomes 4, then at 60 fps with speed 3 moves 5%
	/// toward 5, to 4.05.
	/// </summary>
	private Vector3 LimitScreenToMapBounds(bool snapComplete, ref Vector3 inertia, Vector3 position)
	{
		float lerpTime = Time.deltaTime * borderSnapbackSpeed;
		if (snapComplete)
		{
			lerpTime = 1.0f;
			inertia = Vector3.zero;
		}
		
		// Damping happens on every call, so inertia decays even while the position is in bounds.
		inertia = Vector3.Lerp(inertia, Vector3.zero, Time.deltaTime * inertiaDamping);
		if (inertia.sqrMagnitude < inertiaCutoff * inertiaCutoff)
		{
			inertia = Vector3.zero;
		}
		
		if (position.x < bottomLeft.x)
		{
			// Reachable only when the bounds are inverted (map narrower than the inset), in which
			// case the axis is centred.
			if (position.x > topRight.x)
			{
				position.x = (bottomLeft.x + topRight.x) * 0.5f;
			}
			else
			{
				float min = bottomLeft.x - (maxScrollDistanceFromMapHorizontal - minScrollDistanceFromMapHorizontal);
				if (position.x < min)
				{
					position.x = min;
				}
			
				position.x = Mathf.Lerp(position.x, bottomLeft.x, lerpTime);
			}
			
			// Hitting an edge kills inertia on that axis so the coast does not keep pushing
			// outward.
			inertia.x = 0;
		}
		else if (position.x > topRight.x)
		{
			float max = topRight.x + (maxScrollDistanceFromMapHorizontal - minScrollDistanceFromMapHorizontal);
			if (position.x > max)
			{
				position.x = max;
			}
			position.x = Mathf.Lerp(position.x, topRight.x, lerpTime);
			
			inertia.x = 0;
		}
		
		if (position.z < bottomLeft.y)
		{
			if (position.z > topRight.y)
			{
				position.z = (bottomLeft.y + topRight.y) * 0.5f;
			}
			else
			{
				float min = bottomLeft.y - (maxScrollDistanceFromMapVertical - minScrollDistanceFromMapVertical);
				if (position.z < min)
				{
					position.z = min;
				}
			
				position.z = Mathf.Lerp(position.z, bottomLeft.y, lerpTime);
			}
			
			inertia.z = 0;
		}
		else if (position.z > topRight.y)
		{
			float max = topRight.y + (maxScrollDistanceFromMapVertical - minScrollDistanceFromMapVertical);
			if (position.z > max)
			{
				position.z = max;
			}
			position.z = Mathf.Lerp(position.z, topRight.y, lerpTime);
			inertia.z = 0;
		}
		
		return position;
	}
	
	void OnDrawGizmosSelected()
	{
		// Draws the view rectangle from Camera.main's size, with a half-width of 1.5 times the
		// size.
		Vector3 TopLeft 		= new Vector3(transform.position.x - (Camera.main.orthographicSize*1.5f), transform.position.y, transform.position.z + Camera.main.orthographicSize);
		Vector3 TopRight 		= new Vector3(transform.position.x + (Camera.main.orthographicSize*1.5f), transform.position.y, transform.position.z + Camera.main.orthographicSize);
		Vector3 BottomLeft 		= new Vector3(transform.position.x - (Camera.main.orthographicSize*1.5f), transform.position.y, transform.position.z - Camera.main.orthographicSize);
		Vector3 BottomRight 	= new Vector3(transform.position.x + (Camera.main.orthographicSize*1.5f), transform.position.y, transform.position.z - Camera.main.orthographicSize);
		
		
		Gizmos.DrawLine(TopLeft, TopRight);
		Gizmos.DrawLine(TopLeft, BottomLeft);
		Gizmos.DrawLine(BottomLeft, BottomRight);	
		Gizmos.DrawLine(BottomRight, TopRight);	
		
	}
}
