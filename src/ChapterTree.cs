/*
 * Draws a chapter screen: the stars of every level node inside the menu group, a centred chapter
 * title, and a score row. The score row is offset by half the extra screen space. DrawThisUnscaled
 * fades in the back and star buttons.
 */
using UnityEngine;
//handles the general UI
public class ChapterTree : NodeTree
{
	Chapter chapter;
	ChapterMap chapterMap;

    public ChapterTree(Chapter chapter, ChapterMap chapterMap)
        : base()
    {
		this.chapter = chapter;
		this.chapterMap = chapterMap;
    }

	protected override void DrawSpecifics()
	{
		GUIUtil.BeginMenuGroup();

		// Each node is cast with as, so this expects every entry in nodes to be a LevelNode; any
		// other type yields null here.
		for(int i = 0; i < nodes.Count; i++)
			(nodes[i] as LevelNode).DrawStars();
		
        GUI.EndGroup();

		// Chapter title
		GUIStyle titleStyle = GUI.skin.GetStyle("CampaignTitle");
				
		string title = chapter.container.label.ToUpper();
		
		Vector2 titleSize = titleStyle.CalcSize(new GUIContent(title));
		
		// Center
		Rect titleRect = new Rect((Screen.width - titleSize.x) * 0.5f, chapterMap.chapterTitleRect.y * Screen.styleScale, titleSize.x, titleSize.y);
		GUI.Label(titleRect, title, titleStyle);

		// Score
		Rect groupRect = GUIUtil.ScaleRect(chapterMap.scoreGroupRect);
		groupRect.x += GUIUtil.GetExtraSpace().x*0.5f;
        groupRect.y += GUIUtil.GetExtraSpace().y * 0.5f;

		GUI.BeginGroup(groupRect);

        GUIStyle scoreStyle = GUI.skin.GetStyle("ScoreText");
        // One style is re-aligned between the two labels so "Score" and the number share a row.
        // The total comes from LevelManager.currChapter, not from the chapter field.
        scoreStyle.alignment = TextAnchor.MiddleLeft;
        GUI.Label(GUIUtil.ScaleRect(chapterMap.scoreRect), "Score", scoreStyle);
        
        scoreStyle.alignment = TextAnchor.MiddleRight;
        GUI.Label(GUIUtil.ScaleRect(chapterMap.scoreRect), LevelManager.currChapter.GetScore().ToString(), scoreStyle);

		GUI.EndGroup();
	}
	
	protected override void DrawThisUnscaled(float fadeIn, bool allowInput)
	{
		Color col = GUI.color;
		// Multiplies the colour by an alpha fade driven by fadeIn, then restores it after the
		// buttons.
		GUI.color = col * Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, fadeIn);
		DrawBackButton(allowInput);
		DrawStarButton(allowInput, false);
		
		GUI.color = col;
	}
}
