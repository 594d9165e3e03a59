/*
 * Draws the briefing screen for one mission. DrawSpecifics lays out a centred title, then the
 * flavour image, objective text, bonus text and ENGAGE button inside the menu group. After that it
 * draws a separate boxed group with a three-star rating and the current score. Positions come from
 * the Briefing layout rects, scaled by Screen.styleScale. DrawThisUnscaled fades the back and star
 * buttons in with fadeIn.
 */
using UnityEngine;
//handles the general UI
public class BriefingTree : NodeTree
{
    Mission mission;
	Briefing briefing;

    public BriefingTree(Mission mission, Briefing briefing)
        : base()
    {
        this.mission = mission;
		this.briefing = briefing;
    }

	protected override void DrawSpecifics()
	{
		// Campaign title
		GUIStyle titleStyle = GUI.skin.GetStyle("CampaignTitle");
		
		string title = mission.container.label.ToUpper();
		
		Vector2 titleSize = titleStyle.CalcSize(new GUIContent(title));
		
		// Center
		Rect titleRect = new Rect((Screen.width-titleSize.x)*0.5f, briefing.titleRect.y*Screen.styleScale, titleSize.x, titleSize.y);
		GUI.Label(titleRect, title, titleStyle);

		GUIUtil.BeginMenuGroup();
        
        // Image
        Texture2D flavour = mission.GetFlavour();
        if(flavour != null)
        {
			Rect r = briefing.flavourRect;

			GUI.DrawTexture(GUIUtil.ScaleRect(r, Screen.styleScale), flavour);
        }

		GUIStyle objectiveStyle = GUI.skin.GetStyle("ObjectiveText");
		GUI.Label(GUIUtil.ScaleRect(briefing.missionBoxRect, Screen.styleScale), mission.GetObjectiveText(), objectiveStyle);
		
		GUIStyle bonusStyle = GUI.skin.GetStyle("BonusText");
		GUI.Label(GUIUtil.ScaleRect(briefing.bonusBoxRect, Screen.styleScale), mission.GetBonusText(), bonusStyle);
		
        // Engage button
        GUIStyle engageStyle = GUI.skin.GetStyle("EngageButton");
        // Centres the button under the bonus box: x is the box's midpoint minus half the button
        // width, and y and size come unchanged from engageButtonRect before scaling.
        Rect buttonRect = new Rect(briefing.bonusBoxRect.x + briefing.bonusBoxRect.width * 0.5f - briefing.engageButtonRect.width * 0.5f, briefing.engageButtonRect.y,
                                    briefing.engageButtonRect.width, briefing.engageButtonRect.height);

        // Clicked engage - start mission
        if (GUIUtil.Button(GUIUtil.ScaleRect(buttonRect, Screen.styleScale), "ENGAGE", engageStyle))
        {
            TransitionUp();
            GUIUtil.PlayGenericButton();
            LevelManager.LoadMission();
        }

		// Closes the group opened by GUIUtil.BeginMenuGroup; the score box below is placed in its
		// own group.
		GUI.EndGroup();
		
		Rect scoreGroupRect = GUIUtil.ScaleRect(briefing.scoreGroupRect);
		// Shifts the box by half the extra screen space on each axis so it stays centred with the
		// other content.
		scoreGroupRect.x += GUIUtil.GetExtraSpace().x * 0.5f;
		scoreGroupRect.y += GUIUtil.GetExtraSpace().y * 0.5f;

		GUI.BeginGroup(scoreGroupRect, string.Empty, "box");
		
		// Writes into the shared Briefing layout on every draw. It centres the star row in the
		// unscaled group width: with width 300, star width 40 and spacing 10, x = 150 - (120 + 10)
		// / 2 = 85.
		briefing.firstStarRect.x = briefing.scoreGroupRect.width * 0.5f - (3.0f * briefing.firstStarRect.width + briefing.starSpacing) * 0.5f;

		
		// Stars
		for(int i = 0; i < 3; i++)
		{
			GUIStyle starStyle;
			
			// stars counts filled stars from the first: with 2 stars, indices 0 and 1 are live and
			// index 2 is dead.
			if(LevelManager.currMission.stars > i)
				starStyle = GUI.skin.GetStyle("LiveStar");
			else
				starStyle = GUI.skin.GetStyle("DeadStar");
			
			Rect starRect = GUIUtil.ScaleRect(briefing.firstStarRect);
			// Each star steps right by its scaled width plus the scaled spacing, times its index.
			starRect.x += i * (starRect.width + briefing.starSpacing * Screen.styleScale);
			
			GUI.Box(starRect, string.Empty, starStyle);
		}

		GUIStyle scoreStyle = GUI.skin.GetStyle("ScoreText");
		// The same style object is mutated so the label and the number share one rect, left and
		// right aligned. It stays right-aligned after this method, and it is set again on the next
		// draw.
		scoreStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(GUIUtil.ScaleRect(briefing.scoreRect), "Score", scoreStyle);
		
		scoreStyle.alignment = TextAnchor.MiddleRight;
		GUI.Label(GUIUtil.ScaleRect(briefing.scoreRect), LevelManager.currMission.score.ToString(), scoreStyle);

		GUI.EndGroup();
	}

	protected override void DrawThisUnscaled(float fadeIn, bool allowInput)
	{
		Color col = GUI.color;
		// The current colour is multiplied by white whose alpha runs from 0 to 1 with fadeIn, so
		// fadeIn 0.5 halves the alpha; the colour is restored afterwards.
		GUI.color = col * Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, fadeIn);
		DrawBackButton(allowInput);
		DrawStarButton(allowInput, false);
		
		GUI.color = col;
	}
}
