using UnityEngine;
using System.Collections;

public class ChapterNode : ZoomNode
{
	private Chapter chapter;
	
	//constructor
	public ChapterNode(Chapter chapter, bool canPress):base(chapter.container.label, canPress)
	{
		this.chapter = chapter;
	}
	
	//what happens when this node gets pressed
	public override void Execute()
	{
		LevelManager.SelectChapter(chapter);
		GUIStateManager.Stack(GUIStateManager.sceneState.ChapterMap);
	}
	
	//draw this node
	public override void Draw(bool allowInput)
	{
		//draw node
		// Locked chapters are not pressable while level locking is on, yet editor dragging is still allowed.
		bool locked = LevelManager.LevelLocking() && chapter.isLocked;
		string buttonStyle = (locked ? "ChapterButtonInactive" : "ChapterButton");
		DrawMovableButton(chapter.container.label, buttonStyle, allowInput && !locked, allowInput, chapter.container);
	}
}
