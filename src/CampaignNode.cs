using UnityEngine;
using System.Collections;

public class CampaignNode : ZoomNode
{
	private Campaign campaign;
	
	//constructor
	public CampaignNode(Campaign campaign):base(campaign.GetButtonName())
	{
		this.campaign = campaign;
	}
	
	//what happens when this node gets pressed
	public override void Execute()
	{
		LevelManager.SelectCampaign(campaign);

		if (campaign.isSurvival)
		{
			// Survival campaigns always start on their first chapter.
			LevelManager.SelectChapter(LevelManager.currCampaign.chapters[0]);
			if (LevelManager.ShowAppStoreText())
				GUIStateManager.Stack(GUIStateManager.sceneState.SurvivalMap);
			else {
				GUIUtil.PlayGenericButton();
				// Without the app store text the survival map is skipped and the first mission
				// loads directly.
				LevelManager.SelectMission(LevelManager.currChapter.missions[0]);
				LevelManager.LoadMission();
			}
		}
		else
		{
			GUIStateManager.Stack(GUIStateManager.sceneState.CampaignMap);
		}
	}
	
	//draw this node
	public override void Draw(bool allowInput)
	{
		//don't draw the node if the game is unlocked and it's not free
		if (!LevelManager.ShowAppStoreText() && !campaign.container.unlockForFree)
			return;

		string buttonStyle = "CampaignButton";
		if (!LevelManager.ShowAppStoreText())
			buttonStyle = "CampaignButtonBig";

		DrawMovableButton(campaign.GetButtonName(), buttonStyle, allowInput, allowInput, campaign.container);
	}
}
