/*
 * Draws the survival mode screen: a title, then, unless a shop index is set, a horizontal row of
 * mission cards, each with a background, a map image, either an unlock label or the highscore, and
 * a name button. One invisible button covers each card; pressing an unlocked card loads its
 * mission at once, while pressing a locked one stores its index in survivalMap.showShop. That
 * index hides the cards and takes input away from the back and star buttons until the back button
 * area is pressed. Card rects come from survivalMap in unscaled units and are scaled by
 * Screen.styleScale.
 */
using UnityEngine;

public class SurvivalTree : NodeTree
{
	//--stuff affected by unity skin values
	Chapter chapter = null;
	SurvivalMap survivalMap = null;

	//constructor
	public SurvivalTree(Chapter chapter, SurvivalMap survivalMap)
	{
		this.chapter = chapter;
		this.survivalMap = survivalMap;
	}

	protected override void DrawSpecifics()
	{
		//title
		GUIStyle titleStyle = GUI.skin.GetStyle("CampaignTitle");
		string title = "Survival mode";
		Vector2 titleSize = titleStyle.CalcSize(new GUIContent(title));
		Rect titleRect = new Rect((Screen.width - titleSize.x) * 0.5f, 
		                          survivalMap.titleRect.y * Screen.styleScale, 
		                          titleSize.x, titleSize.y);
		GUI.Label(titleRect, title, titleStyle);

		if (survivalMap.showShop < 0)
		{
			// Paired with the GUI.EndGroup at the end of this block, as BeginMenuGroup is in the
			// base tree's drawing.
			GUIUtil.BeginMenuGroup();
			
			Vector2 spos = Vector2.zero; //position of first image (relative to document)
			for (int i=0;i<chapter.missions.Length;++i)
			{
				Mission mission = chapter.missions[i];
				//cover area
				Rect coverArea = new Rect(0,0,0,0);
				
				//background image
				Rect bckgnd = new Rect(spos.x + survivalMap.survivalImageBackground.x, 
				                                 survivalMap.survivalImageBackground.y, 
				                                 survivalMap.survivalImageBackground.width, 
				                                 survivalMap.survivalImageBackground.height);
				Rect bckgndScaled = GUIUtil.ScaleRect(bckgnd, Screen.styleScale);
				GUI.DrawTexture(bckgndScaled, mission.isLocked ? survivalMap.survivalLockedBackground : survivalMap.survivalBackground);
				coverArea.x = bckgndScaled.x;
				coverArea.y = bckgndScaled.y;
				coverArea.height = bckgndScaled.height;
				
				//map overview
				Rect image = new Rect(spos.x + survivalMap.survivalImage.x, 
				                                     survivalMap.survivalImage.y, 
				                                     survivalMap.survivalImage.width, 
				                                     survivalMap.survivalImage.height);
				// Both image arrays are indexed by mission position, so each needs at least as
				// many entries as chapter.missions.
				GUI.DrawTexture(GUIUtil.ScaleRect(image, Screen.styleScale),
				                mission.isLocked ? survivalMap.survivalLockedImages[i] : survivalMap.survivalImages[i]);
				
				if (mission.isLocked)
				{
					//unlock buttonrec
					Rect unlockButton = new Rect(spos.x + survivalMap.survivalImage.x + (image.width * 0.5f - survivalMap.survivalUnlockButton.width * 0.5f), 
			    		                         survivalMap.survivalImage.y + (survivalMap.survivalImage.height * 0.5f - survivalMap.survivalUnlockButton.height * 0.5f),
					                             survivalMap.survivalUnlockButton.width,
					                             survivalMap.survivalUnlockButton.height);
					// Drawn as a Box centred over the map image; the press itself is handled by
					// the cover button below.
					GUI.Box(GUIUtil.ScaleRect(unlockButton), "Unlock", GUI.skin.GetStyle("UnlockSurvivalButton"));

				}
				else
				{
					//highscore
					title = "Highscore " + mission.score;
					// The full "Highscore N" text is only measured for its height; the word and
					// the number are drawn as two labels.
					titleSize = GUI.skin.GetStyle("ScoreText").CalcSize(new GUIContent(title));
					titleRect = new Rect((spos.x + survivalMap.survivalImage.x) * Screen.styleScale, 
			    		                 (survivalMap.survivalImage.y + survivalMap.survivalImage.height) * Screen.styleScale - titleSize.y, 
			        		             bckgndScaled.width, 
			            		         titleSize.y);
					GUIStyle titleLeftStyle = GUI.skin.GetStyle("ScoreText");
					// This changes the shared ScoreText style in place, first to left alignment
					// for the word, then to right alignment for the number, and it remains
					// right-aligned after this card.
					titleLeftStyle.alignment = TextAnchor.MiddleLeft;
					GUI.Label(titleRect, "Highscore", titleLeftStyle);
					titleLeftStyle.alignment = TextAnchor.MiddleRight;
					// Moving x left by textSpacing while keeping the width insets the right edge,
					// so the right-aligned number ends textSpacing short of the word's rect.
					titleRect.x = (spos.x + survivalMap.survivalImage.x - survivalMap.textSpacing) * Screen.styleScale;
					GUI.Label(titleRect, "" + mission.score, titleLeftStyle);
				}
				//button
				Rect button = GUIUtil.ScaleRect(new Rect(spos.x + survivalMap.survivalButton.x, 
				                                         survivalMap.survivalButton.y, 
				                                         survivalMap.survivalButton.width, 
				                                         survivalMap.survivalButton.height));
				GUIStyle buttonStyle = mission.isLocked ? GUI.skin.GetStyle("SurvivalButtonInactive") : GUI.skin.GetStyle("SurvivalButton");
				GUI.Box(button, mission.container.label.ToUpper(), buttonStyle);
				coverArea.width = button.width;
				// The cover spans from the background top to the button bottom; e.g. background y
				// 100, height 200, and button y 320, height 40 give 200 + 40 + 20 = 260, covering
				// 100 to 360.
				coverArea.height += button.height + (button.y - bckgndScaled.y - bckgndScaled.height);
				
				//general press button
				if (GUI.Button(coverArea, ""))
				{
					if (mission.isLocked)
					{
						survivalMap.showShop = i;
					}
					else
					{
						GUIUtil.PlayGenericButton();
						LevelManager.SelectMission(mission);
						LevelManager.LoadMission();
					}
				}
				
				// Cards advance by background width plus spacing in unscaled units; e.g. width 300
				// and spacing 20 place them at 0, 320, 640 before scaling.
				spos.x += survivalMap.survivalSpacing + survivalMap.survivalImageBackground.width;
			}
			
			//app store text
			Rect appStoreTextPos = new Rect((spos.x + survivalMap.appStoreTextRect.x) * Screen.styleScale, 
			                                survivalMap.appStoreTextRect.y * Screen.styleScale, 
			                                survivalMap.appStoreTextRect.width * Screen.styleScale, 
			                                survivalMap.appStoreTextRect.height * Screen.styleScale);
			GUI.Label(appStoreTextPos, survivalMap.appStoreText, GUI.skin.GetStyle("AppStoreText"));
			
			GUI.EndGroup();
		}
	}

	protected override void DrawThisUnscaled(float fadeIn, bool allowInput)
	{
		Color col = GUI.color;
		GUI.color = col * Color.Lerp(new Color(1,1,1,0), Color.white, fadeIn);
		// While a shop index is set, the back and star buttons take no input, and a plain button
		// over the back button's rect clears the index, so the first back press only closes the
		// shop.
		if (survivalMap.showShop > -1)
		{
			allowInput = false;
		}
		Rect backPos = DrawBackButton(allowInput);
		if (survivalMap.showShop > -1 && GUI.Button(backPos, ""))
		{
			survivalMap.showShop = -1;
		}
		DrawStarButton(allowInput, false);
		GUI.color = col;
	}
}
