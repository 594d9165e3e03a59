/*
 * A back button node pinned to the screen's top-left corner and sized to its label; pressing it
 * zooms out toward the position stored for the previous stack level and pops one GUI state.
 */
using UnityEngine;

public class BackNode : ZoomNode
{
	//constructor
	public BackNode(string name):base(name)
	{
	}

	//what happens when this node gets pressed
	public override void Execute()
	{
		GUIUtil.PlayZoomOutMenu();
		NodeTree.TransitionUp();
		NodeTree.TransitionUp();
		GUIStateManager.Unstack();
	}

	//draw this button
	public override void Draw(bool allowInput)
	{
		GUIStyle backStyle = GUI.skin.GetStyle("BackButton");
		Rect buttonRect = new Rect(0, 0, 100, 50);
		Vector2 size = backStyle.CalcSize(new GUIContent(label));
		buttonRect.width = size.x;
		buttonRect.height = size.y;
		DrawZoomButton(buttonRect, backStyle, allowInput, null);
	}
}
