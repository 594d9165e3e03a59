/*
 * Shows every progress bonus as a row in a touch scroll view, under an "Achievements" title and
 * the total star count. The constructor copies the list returned by GetAndClearUnViewed once, so
 * those bonuses are flagged as new on every draw for as long as this tree exists. The unscaled
 * layer adds a back button and a dimmed star button that takes no input.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarProgressTree : NodeTree
{
	//--stuff affected by unity skin values
	private StarProgressScreen sps;
	private float scrollPos;
	private List<ProgressBonus> newBonuses = new List<ProgressBonus>();

	//constructor
	public StarProgressTree(StarProgressScreen sps)
	{
		this.sps = sps;
		newBonuses = new List<ProgressBonus>(ProgressManager.GetAndClearUnViewed());
	}

	protected override void DrawSpecifics()
	{
		ProgressManager.UpdateBonusStyles();

		//draw title
		Color col = GUI.color;
		GUIStyle titleStyle = GUI.skin.GetStyle("CampaignTitle");
		string title = "Achievements";
		Vector2 titleSize = titleStyle.CalcSize(new GUIContent(title));
		Rect titleRect = new Rect((Screen.width - titleSize.x) * 0.5f, sps.titleRect.y * Screen.styleScale, titleSize.x, titleSize.y);
		GUI.Label(titleRect, title, titleStyle);
		Vector2 extraSpace = GUIUtil.GetExtraSpace();

		//draw total stars
		Rect totalRect = GUIUtil.ScaleRect(sps.totalStarsRect);
		totalRect.x += extraSpace.x * 0.5f;
		GUI.Label(totalRect, "" + LevelManager.totalStars, GUI.skin.GetStyle("ProgressTotalStars"));

		//get bonuses
		ProgressBonus[] bonuses = ProgressManager.GetAllBonuses();
		Rect bonusRect = GUIUtil.ScaleRect(sps.bonusRect);

		//calculate start scroll position for bonuses
		int amount = bonuses.Length;
		// Content height is the rows plus the gaps between them plus the first row's top offset
		// repeated as a bottom margin; e.g. 4 rows of 50, spacing 10, scale 1 and y 5 give 200 +
		// 30 + 10 = 240.
		float sizeY = amount * bonusRect.height + (amount-1) * sps.bonusSpacing * Screen.styleScale + bonusRect.y*2;
		Rect scrollArea = new Rect(0,0,bonusRect.width, sizeY);

		//get list rect and scrollbar rect
		Rect listRect = GUIUtil.ScaleRect(sps.bonusListRect);
		listRect.x += extraSpace.x * 0.5f;
		// Half the extra horizontal space shifts the list right, while all the extra vertical
		// space lengthens it; the scrollbar gets the same adjustment.
		listRect.height += extraSpace.y;
		Rect scrollRect = GUIUtil.ScaleRect(sps.scrollbarRect);
		scrollRect.x += extraSpace.x * 0.5f;
		scrollRect.height += extraSpace.y;

		//start with scrollview
		scrollPos = GUIUtil.BeginTouchScrollView(listRect, scrollArea, scrollRect, scrollPos, GUI.skin.GetStyle("ProgressList"), GUI.skin.GetStyle("ProgressListMarker"));

		//draw bonuses in the scollview
		float yPos = bonusRect.y;
		for (int i=0;i<bonuses.Length;++i)
		{
			ProgressBonus bonus = bonuses[i];
			bonusRect.y = yPos;
			yPos += bonusRect.height + sps.bonusSpacing * Screen.styleScale;
			ProgressManager.DisplayBonus(bonus, bonusRect, newBonuses.Contains(bonus));
			GUI.color = col;
		}
		GUIUtil.EndTouchScrollView();
	}
	
	//draw back button
	protected override void DrawThisUnscaled(float fadeIn, bool allowInput)
	{
		Color col = GUI.color;
		GUI.color = col * Color.Lerp(new Color(1,1,1,0), Color.white, fadeIn);
		DrawBackButton(allowInput);
		// The star button would stack this same screen, so it is drawn dimmed and without input.
		DrawStarButton(false, true);
		GUI.color = col;
	}
}
