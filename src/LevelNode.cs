/*
 * Shows one mission as a movable button on a chapter map, styled inactive and unpressable when
 * level locking is on and the mission is locked, though still draggable in the editor. DrawStars
 * is called separately and places three star slots relative to the position that Draw last
 * computed.
 */
using UnityEngine;
using System.Collections;

public class LevelNode : ZoomNode {
	//--fields
	private Mission level;
	private ChapterMap chapterMap;
	
	//constructor
	public LevelNode(Mission level, ChapterMap chapterMap) : base(level.container.label) {
		this.level = level;
		this.chapterMap = chapterMap;
	}
	
	//draw this node
	public override void Draw(bool allowInput) {
		//draw node
		
		//locked?
		bool notLocked = !level.isLocked;
		// With level locking off, every level is pressable whatever its own lock flag says.
		if (!LevelManager.LevelLocking())
			notLocked = true;
		
		//node			
		Color col = GUI.color;
		string buttonStyle = "LevelButton";
		if (!notLocked)
		{
			buttonStyle = "LevelButtonInactive";
		}
		DrawMovableButton(level.container.label, buttonStyle, notLocked && allowInput, allowInput, level.container);
		GUI.color = col;
	}
	
	public void DrawStars()
	{
		if (!level.isLocked)
		{
			for (int i=0;i<3;++i)
			{
				GUIStyle starStyle;
				if (level.stars > i)
				{
					starStyle = GUI.skin.GetStyle("LiveStar");
				}
				else
				{
					starStyle = GUI.skin.GetStyle("DeadStar");
				}
				Rect starPos = GUIUtil.ScaleRect(chapterMap.firstStarRect);
				// Star i is shifted right by i star widths plus i scaled spacings, and filled when
				// stars > i; e.g. width 20, spacing 5, scale 1 and 2 stars give offsets 0, 25 and
				// 50, with the first two live.
				starPos.x += position.x + i * (starPos.width + chapterMap.starSpacing * Screen.styleScale);
				starPos.y += position.y;
				GUI.Box(starPos, "", starStyle);
			}
		}
	}
	
	//what happens when this node gets pressed
	public override void Execute()
	{
		LevelManager.SelectMission(level);
		GUIStateManager.Stack(GUIStateManager.sceneState.Briefing);
	}
}
