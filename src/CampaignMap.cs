/*
 * Shows a campaign's chapters as a GUI state. Enter builds a CampaignTree for LevelManager's
 * current campaign and adds one ChapterNode for each chapter that is not hidden; every node gets
 * the campaign's unlocked flag. It then makes that tree current. Draw sets the tree's node layout
 * from the scaled nodeRect on every pass before drawing. Late update applies the skin scaling and
 * runs the tree's late-update pass.
 */
using UnityEngine;

public class CampaignMap : GUIState
{
    public GUISkin skin;

    public GUISkin popupSkin;

    public Texture2D imageBackground;

    public Rect campaignTitleRect = new Rect(100, 0, 30, 20);

    public Rect flavourRect = new Rect(20, 20, 240, 280);
    public Rect nodeRect = new Rect(300, 50, 0, 50);
    public string appStoreText;
    public Rect appStoreRect;
    public Rect slideshowTextRect;
    public Rect slideshowPicRect;
    public Rect slideshowPicBackgroundRect;
    public string flavorImageName;
    public Rect appStoreButtonRect;

    NodeTree campaignTree;


    public override void Setup()
    {
     
    }

    public override void Enter()
    {
        Campaign currCampaign = LevelManager.currCampaign;

        campaignTree = new CampaignTree(currCampaign, this);

        Chapter[] chapterList = LevelManager.currCampaign.chapters;
        // The flag is read once and shared by every chapter node, so the chapters follow the lock
        // state of the whole campaign.
        bool campaignUnlocked = currCampaign.IsUnlocked();
        for(int i = 0; i < chapterList.Length; i++)
        {
            // A hidden chapter gets no node, so it also takes no slot in the node layout.
            if(chapterList[i].container.hidden == true)
            {
                continue;
            }
            campaignTree.Add(new ChapterNode(chapterList[i], campaignUnlocked));
        }                        

        NodeTree.SetCurrentTree(campaignTree);
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        bool pushPop = false;
        // The return value decides whether the non-GUI scaling call is applied again after
        // drawing.
        if (Screen.ScaleScreenOrSkinGUI(true, skin))
        {
            pushPop = true;
        }
        // The layout arguments 1 and 5 are passed with nodeRect scaled by Screen.styleScale. This
        // runs on every GUI pass, so the layout follows the current scale.
        campaignTree.SetNodeLayout(1, 5, GUIUtil.ScaleRect(nodeRect, Screen.styleScale));
        NodeTree.DrawGUI(campaignTree);
        if (pushPop)
        {
            Screen.ScaleScreenOrSkin(true, skin);
        }
    }

    public override void OnUpdate()
    {

    }

    public override void OnLateUpdate()
    {
        Screen.ScaleScreenOrSkin(true, skin);
        NodeTree.DrawLateUpdate();
    }
}
