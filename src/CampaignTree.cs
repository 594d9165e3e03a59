/*
 * Draws a campaign screen with a centred campaign title. When the current campaign is marked
 * unlockForFree, it shows the campaign's flavour image, dimmed if locked. Otherwise it shows a
 * centred popup using popupSkin with an optional image and text from CampaignMap. DrawThisUnscaled
 * fades in the back and star buttons.
 */
using UnityEngine;
//handles the general UI
public class CampaignTree : NodeTree
{
    CampaignMap campaignMap;
	Campaign campaign;

    public CampaignTree(Campaign campaign, CampaignMap campaignMap)
        : base()
    {
		this.campaign = campaign;
        this.campaignMap = campaignMap;
    }

	protected override void DrawSpecifics()
	{
        GUIStyle titleStyle = GUI.skin.GetStyle("CampaignTitle");

		string title = campaign.container.label.ToUpper();
		
		Vector2 titleSize = titleStyle.CalcSize(new GUIContent(title));
		
		// Center
		Rect titleRect = new Rect((Screen.width-titleSize.x)*0.5f, campaignMap.campaignTitleRect.y, titleSize.x, titleSize.y);
		GUI.Label(titleRect, title, titleStyle);

		// The branch depends on LevelManager.currCampaign, not on the campaign stored in this
		// tree.
		if (LevelManager.currCampaign.container.unlockForFree)
		{
			GUIUtil.BeginMenuGroup();
			
			// Image
			Color col = GUI.color;
			// A locked campaign is drawn at half brightness with alpha kept; the saved colour is
			// put back after the group ends.
			GUI.color = campaign.IsUnlocked() ? col : col * new Color(0.5f, 0.5f, 0.5f, 1.0f);
			
			Texture2D flavour = campaign.GetFlavour();
			if (flavour != null)
			{
				Rect r = campaignMap.flavourRect;
				
				GUI.DrawTexture(GUIUtil.ScaleRect(r, Screen.styleScale), flavour);
			}
			
			GUI.EndGroup();
			GUI.color = col;
		}
		else
		{
			GUIStyle tipStyle;

			Screen.ScaleScreenOrSkin(true, campaignMap.popupSkin);
			Screen.ScaleScreenOrSkinGUI(true, campaignMap.popupSkin);

			Rect popupRect = GUIUtil.ScaleRect(campaignMap.appStoreRect);
			// The popup's scaled width is kept, but it is centred horizontally and lowered by half
			// the extra vertical space.
			popupRect.x = (Screen.width-popupRect.width)*0.5f;
            popupRect.y += GUIUtil.GetExtraSpace().y * 0.5f;

			GUI.BeginGroup(popupRect);

			Rect tipRect = GUIUtil.ScaleRect(campaignMap.slideshowTextRect);
			Rect imageRect = GUIUtil.ScaleRect(campaignMap.slideshowPicRect);
            // The picture is drawn at a fixed scaled 256 by 256 inside the imageRect group, which
            // clips it to that group's size.
            Rect actualImgRect = GUIUtil.ScaleRect(new Rect(0, 0, 256, 256));

            Texture2D image = FlavorManager.GetImage(campaignMap.flavorImageName);
            // The background and picture are drawn only when FlavorManager returns an image; the
            // text is drawn either way.
            if (image)
            {

                GUI.DrawTexture(GUIUtil.ScaleRect(campaignMap.slideshowPicBackgroundRect), campaignMap.imageBackground);
                GUI.BeginGroup(imageRect);
                GUI.DrawTexture(actualImgRect, image);
                GUI.EndGroup();
            }

			tipStyle = GUI.skin.GetStyle("ProductDescription");
			GUI.Label(tipRect, campaignMap.appStoreText, tipStyle);

			GUI.EndGroup();
		}
	}

	protected override void DrawThisUnscaled(float fadeIn, bool allowInput)
	{
		Color col = GUI.color;
		GUI.color = col * Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, fadeIn);
		DrawBackButton(allowInput);
		DrawStarButton(allowInput, false);
		
		GUI.color = col;
	}
}
