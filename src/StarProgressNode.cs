using UnityEngine;
using System.Collections;

public class StarProgressNode : ZoomNode
{
	//-fields
	private RectContainer container;
	
	//constructor
	public StarProgressNode(RectContainer container):base("Star Progress")
	{
		this.container = container;
	}
	
	//what happens when this node gets pressed
	public override void Execute()
	{
		GUIStateManager.Stack(GUIStateManager.sceneState.StarProgressScreen);
	}
	
	//draw this node
	public override void Draw(bool allowInput)
	{
		// Editing and input are allowed together, so the button can be dragged whenever input is
		// on.
		DrawMovableButton(label, "StarProgressButton", allowInput, allowInput, container);
	}
}
