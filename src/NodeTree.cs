using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds one screen of zoom nodes; the static fields drive a single shared zoom transition between
/// the previous and the current tree.
/// </summary>
public class NodeTree
{
	//--transition support
	const float transitionTime = 0.2f;
	private static NodeTree currentNodeTree = null;
	private static NodeTree lastNodeTree = null;
	private static float transitionStart = -1; //-1 means no transition in progress
	private static float transitionEnd = 0; 
	public static bool transitionUp = false;
	private static Dictionary<int,Vector2> stackLevelToPosition = new Dictionary<int,Vector2>();
	private static Vector2 currentTarget = Vector2.zero; //transition to this target
	private static float transition = 0; //0..1: transition state (0 -> start, 1 -> end)
	private static float bigToSmall = 0; //0..1: transition state (0 -> big is current, 1 -> small is current)
	private static float scaleBig = 1; //zoomed scale amount (bigger)
	private bool posUpdateNeeded = false;
	private static float scaleSmall = 1; //zoomed scale amount (smaller)
	private static Vector2 posBig = Vector2.zero; //zoomed position (bigger)
	private static Vector2 posSmall = Vector2.zero; //zoomed position (smaller)
	private static NodeTree bigTree = null; //which tree is the bigger
	private static NodeTree smallTree = null; //which tree is the smaller
	private static Vector2 midPoint = Vector2.zero; //center of the screen

	protected List<ZoomNode> nodes = new List<ZoomNode>();
	private int nodesX = 0; //amount of nodes horizontally
	private int nodesY = 0; //amount of nodes vertically
	private Rect layoutRect = new Rect(0, 0, 100, 50); //rectangle of a node

	//set the node layout, nodesX * nodesY defines the amount of nodes
	public void SetNodeLayout(int nodesX, int nodesY, Rect layoutRect)
	{
		this.nodesX = nodesX;
		this.nodesY = nodesY;
		this.layoutRect = layoutRect;
	}

	//start a transition from lastNodeTree to tree
	public static void SetCurrentTree(NodeTree tree)
	{
		lastNodeTree = currentNodeTree;
		currentNodeTree = tree;

		if (lastNodeTree == null)
		{
			// With no previous tree, the transition window is set fully in the past so the first
			// screen shows at once with transition already 1.
			transitionEnd = Time.time - 1;
			transitionStart = transitionEnd - 2;
		} else {
			transitionStart = Time.time;
			transitionEnd = transitionStart + transitionTime;
		}

		// The zoom-in sound plays only when going down, and never for the first screen.
		if (!transitionUp && lastNodeTree != null)
		{
			GUIUtil.PlayZoomInMenu();
		}
	}

	public void UnlockNodes()
	{
		for (int i=0;i<nodes.Count;++i)
		{
			nodes[i].Unlock();
		}
	}

	public void LockNodes()
	{
		for (int i=0;i<nodes.Count;++i)
		{
			nodes[i].Lock();
		}
	}

	public void Add(ZoomNode node)
	{
		nodes.Add(node);
		posUpdateNeeded = true;
	}

	//set a target (where we should transition to when diving into a node)
	public static void SetCurrentTarget(Vector2 target)
	{
		currentTarget = target;
	}

	//change the target (where we should transition to when going back up)
	public static void TransitionUp()
	{
		transitionUp = true;
		// Reads back the position stored by TransitionDown one stack level below; if none was
		// stored, TryGetValue leaves currentTarget at zero.
		stackLevelToPosition.TryGetValue(GUIStateManager.StackHeight()-1, out currentTarget);
	}

	//change the target (where we should transition to when going down)
	public static void TransitionDown(Vector2 position)
	{
		transitionUp = false;
		currentTarget = position;
		// Stores the dive target under the current stack height so TransitionUp can zoom back out
		// to the same spot.
		stackLevelToPosition[GUIStateManager.StackHeight()] = currentTarget;
	}

	//calculate the center of a node
	public Vector2 CalcNodeCenter(GUIStyle style, int nodeIndex)
	{
		Vector2 nodeSize = style.CalcSize(new GUIContent(""));
		// nodesX must be nonzero here or the modulo throws; the index fills rows left to right,
		// e.g. index 5 with nodesX 3 gives column 2, row 1.
		int nodeX = nodeIndex % nodesX;
		int nodeY = nodeIndex / nodesX;
		return new Vector2(nodeX * layoutRect.width + layoutRect.x + nodeSize.x * 0.5f, nodeY * layoutRect.height + layoutRect.y + nodeSize.y * 0.5f);
	}

	//use to display this tree (outside of this file)
	public static float DrawGUI(NodeTree myTree)
	{
		Color col = GUI.color;
		Matrix4x4 mat = GUI.matrix;
		// Input on the big tree is allowed only near the end of the transition and while it is
		// still almost fully shown.
		bool allowInputLowZoom = (bigToSmall < transitionTime && transition > 0.8f);
		bool allowInputHighZoom = (bigToSmall > 0.8f && transition > 0.8f);

		if (bigTree != null)
		{
			bigTree.DrawThisUnscaled(1-bigToSmall, allowInputLowZoom);
		}
		if (smallTree != null)
		{
			smallTree.DrawThisUnscaled(bigToSmall, allowInputHighZoom);
		}

		if (bigTree != null)
		{
			// Big tree fades out as bigToSmall rises; the color is multiplied so an outer tint is
			// kept.
			GUI.color = col * Color.Lerp(Color.white, new Color(1,1,1,0), bigToSmall);
			GUIUtility.ScaleAroundPivot(new Vector2(scaleBig, scaleBig), new Vector2(Screen.width*0.5f,Screen.height*0.5f));
			bigTree.DrawThis(posBig, allowInputLowZoom);
			GUI.matrix = mat;
		}

		if (smallTree != null)
		{
			GUI.color = col * Color.Lerp(new Color(1,1,1,0), Color.white, bigToSmall);
			GUIUtility.ScaleAroundPivot(new Vector2(scaleSmall, scaleSmall), midPoint);
			smallTree.DrawThis(posSmall, allowInputHighZoom);
		}

		// Matrix and color are restored once more because the small tree's branch leaves them
		// changed.
		GUI.matrix = mat;
		GUI.color = col;

		// Returns how visible the given tree is, so callers can fade their own drawing to match.
		if (myTree == smallTree)
			return bigToSmall;
		return 1-bigToSmall;
	}

	//calculate all node positions
	private void UpdatePositions()
	{
		posUpdateNeeded = false;

		float iconDisplayRadius = Screen.height * 0.4f;

		for (int i=0;i<nodes.Count;++i)
		{
			// Default layout spreads nodes evenly on a circle, e.g. 4 nodes sit 90 degrees apart
			// at 40% of screen height from the center.
			float angle = Mathf.PI * 2 * i / nodes.Count;
			Vector2 pos = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * iconDisplayRadius + new Vector2(Screen.width*0.5f, Screen.height*0.5f);
			nodes[i].position = pos;
		}
	}

	//do the zoom drawing (call in LateUpdate, after clearing the screen, before main renderer)
	public static void DrawLateUpdate()
	{
		DrawLateUpdate(1);
	}
	public static void DrawLateUpdate(float mainFade)
	{
		mainFade *= 0.9f;
		// transition runs 0 to 1 over the window set in SetCurrentTree and stays clamped at 1
		// afterwards.
		transition = Mathf.Clamp01(Mathf.InverseLerp(transitionStart, transitionEnd, Time.time));
		float scale = 16;
		midPoint = new Vector2(Screen.width*0.5f, Screen.height*0.5f);

		if (transitionUp)
		{
			// Going up runs bigToSmall from 1 to 0 with a squared ease, the reverse shape of the
			// square-root ease used going down.
			bigToSmall = 1-transition*transition;
			bigTree = currentNodeTree;
			smallTree = lastNodeTree;
		}
		else
		{
			bigTree = lastNodeTree;
			smallTree = currentNodeTree;
			bigToSmall = Mathf.Sqrt(transition);
		}

		// Big tree scale grows from 1 to 16 as bigToSmall goes 0 to 1, e.g. 0.5 gives 1/0.53125,
		// about 1.88.
		scaleBig = 1 / Mathf.Lerp(1, 1/scale, bigToSmall);
		posBig = Vector2.Lerp(midPoint, currentTarget, bigToSmall);
		// The small tree is always 16 times smaller than the big one, so it reaches scale 1 when
		// the big tree reaches 16.
		scaleSmall = scaleBig / scale;
		// Places the small tree so it stays anchored at the zoom target inside the magnified big
		// tree.
		posSmall = midPoint + scale * (posBig - currentTarget);

		// Converts pixel offsets to world units of the orthographic main camera for the background
		// grid.
		float pixelToUnit = Camera.main.orthographicSize * 2 / Screen.height;
		Vector3 offsetBig = -(posBig - midPoint) * pixelToUnit;
		// The grid offset uses z for the screen vertical axis, with the sign flipped.
		offsetBig.z = -offsetBig.y;

		float fadeBig = Mathf.Clamp01(1-bigToSmall*bigToSmall*bigToSmall);
		GridZoomer.Draw(scaleBig, Camera.main.transform.position, fadeBig * mainFade, offsetBig);

		Vector3 offsetSmall = -(posSmall - midPoint) * pixelToUnit;
		offsetSmall.z = -offsetSmall.y;

		// The small grid fades in only over the last quarter, e.g. bigToSmall 0.875 gives fade
		// 0.5.
		float fadeSmall = Mathf.Clamp01((bigToSmall - 0.75f) * 4);
		GridZoomer.Draw(scaleSmall, Camera.main.transform.position, fadeSmall * mainFade, offsetSmall);
	}

	//draw the menu
	private void DrawThis(Vector2 pos, bool allowInput)
	{
		// Circle positions are recomputed lazily after Add, using the screen size at draw time.
		if (posUpdateNeeded)
			UpdatePositions();
		Vector2 origin = pos - new Vector2(Screen.width*0.5f, Screen.height*0.5f);

		// Shifts the whole screen so pos ends up at the screen center.
		GUI.BeginGroup(new Rect(-origin.x, -origin.y, Screen.width, Screen.height));

		DrawSpecificsPre();

		GUIUtil.BeginMenuGroup();

		for (int i=0;i<nodes.Count;++i)
		{
			// With a grid layout set, each node's rect is overwritten from its index every frame.
			if (nodesX != 0 && nodesY != 0)
			{
				int nodeX = i % nodesX;
				int nodeY = i / nodesX;
				Rect buttonRect = new Rect(nodeX * layoutRect.width + layoutRect.x, nodeY * layoutRect.height + layoutRect.y, layoutRect.width, layoutRect.height);
				nodes[i].rect = buttonRect;
			}
			nodes[i].Draw(allowInput);
		}

		// Closes the menu group opened by BeginMenuGroup; the second EndGroup closes the offset
		// group.
		GUI.EndGroup();
		DrawSpecifics();
		GUI.EndGroup();
	}
	
	protected virtual void DrawThisUnscaled(float fadeIn, bool allowInput)
	{
		
	}

	//draw specific stuff (ie, don't touch this)
	protected virtual void DrawSpecifics()
	{
	}

	//draw specific stuff, but before the nodes (ie, don't touch this)
	protected virtual void DrawSpecificsPre()
	{
	}

	//draw a back button
	protected Rect DrawBackButton(bool allowInput)
	{
		GUIStyle backStyle = GUI.skin.GetStyle("BackButton");
		Rect buttonRect = new Rect(0, 0, 100, 50);
		Vector2 size = backStyle.CalcSize(new GUIContent(""));
		buttonRect.width = size.x;
		buttonRect.height = size.y;
		if (!allowInput)
		{
			GUI.Label(buttonRect, "", backStyle);
		}
		else if (GUIUtil.Button(buttonRect, "", backStyle))
		{
			GUIUtil.PlayZoomOutMenu();
			// TransitionUp must run before Unstack, since it reads the stack height of the level
			// being left.
			NodeTree.TransitionUp();
			GUIStateManager.Unstack();
		}
		return buttonRect;
	}

	//draw a star button (that goes to the star progress screen)
	protected void DrawStarButton(bool allowInput, bool dampen)
	{
		Color col = GUI.color;
		if (dampen)
			GUI.color = col * GUI.skin.GetStyle("ProgressBonusDescriptionInactive").normal.textColor;
		else 
			GUI.color = col * Color.white;
		GUIStyle style = GUI.skin.GetStyle("StarProgressButton");
		if (ProgressManager.HasUnViewedBonuses())
		{
			style = GUI.skin.GetStyle("StarProgressButtonNew");
		}
		Rect buttonRect = new Rect(0, 0, 100, 50);
		Vector2 size = style.CalcSize(new GUIContent(""));
		buttonRect.width = size.x;
		buttonRect.height = size.y;
		buttonRect.x = Screen.width - buttonRect.width;
		if (!allowInput)
		{
			GUI.Label(buttonRect, "", style);
		}
		else if (GUI.Button(buttonRect, "", style))
		{
			GUI.color = col;
			// The dive target is the button's center, so the zoom goes into the star button.
			TransitionDown(new Vector2(Screen.width - buttonRect.width * 0.5f, buttonRect.height * 0.5f));
			GUIStateManager.Stack(GUIStateManager.sceneState.StarProgressScreen);
		}
		GUI.color = col;
	}

	//draw a credits button (thatg goes to the credits screen)
	protected void DrawCreditsButton(bool allowInput, bool dampen)
	{
		GUIStyle style = GUI.skin.GetStyle("CreditsButton");
		DrawTopLeftButton(allowInput, dampen, style, GUIStateManager.sceneState.CreditsScreen);
	}

	//draw a button at the top left of the screen
	private void DrawTopLeftButton(bool allowInput, bool dampen, GUIStyle style, GUIStateManager.sceneState nextState)
	{
		Color col = GUI.color;
		if (dampen)
			GUI.color = col * 0.5f;
		else 
			GUI.color = col;
		Rect buttonRect = new Rect(0, 0, 100, 50);
		Vector2 size = style.CalcSize(new GUIContent(""));
		buttonRect.width = size.x;
		buttonRect.height = size.y;
		if (!allowInput)
		{
			GUI.Label(buttonRect, "", style);
		}
		else if (GUI.Button(buttonRect, "", style))
		{
			GUI.color = col;
			TransitionDown(new Vector2(buttonRect.width * 0.5f, buttonRect.height * 0.5f));
			GUIStateManager.Stack(nextState);
		}
		GUI.color = col;
	}

	//draw a button at the top right of the screen
	private void DrawTopRightButton(bool allowInput, bool dampen, GUIStyle style, GUIStateManager.sceneState nextState)
	{
		Color col = GUI.color;
		if (dampen)
			GUI.color = col * 0.5f;
		else 
			GUI.color = col;
		Rect buttonRect = new Rect(0, 0, 100, 50);
		Vector2 size = style.CalcSize(new GUIContent(""));
		buttonRect.width = size.x;
		buttonRect.height = size.y;
		buttonRect.x = Screen.width - buttonRect.width;
		if (!allowInput)
		{
			GUI.Label(buttonRect, "", style);
		}
		else if (GUI.Button(buttonRect, "", style))
		{
			GUI.color = col;
			TransitionDown(new Vector2(Screen.width - buttonRect.width * 0.5f, buttonRect.height * 0.5f));
			GUIStateManager.Stack(nextState);
		}
		GUI.color = col;
	}
}
