/*
 * Main menu GUI state that lists each campaign that is not hidden as a CampaignNode in a MenuTree.
 * Setup reselects LevelManager's current campaign. On the first setup since launch it records the
 * start time for the intro fade; on later setups it clears introScreen. Draw picks the node rect
 * and row count from ShowAppStoreText. Late update drives a fade-in that rises from 0 to 1 over
 * fadeIntroDuration seconds.
 */
using UnityEngine;

public class Menu : GUIState
{
    public GUISkin skin;
    public Texture2D introScreen;
    public Texture2D loadScreen;

    public float fadeIntroDuration = 3f;
    public float startTime;
    public string buildVersion = "Version 0.1";

    public Rect versionRect = new Rect(150, 300, 180, 20);
    public Rect nodeRect = new Rect(240, 300, 0, 0);
    public Rect nonAppStoreNodeRect = new Rect(240, 300, 0, 0);
    public Rect twitterRect = new Rect(0, 0, 10, 10);
    public Rect facebookRect = new Rect(0, 0, 10, 10);
    public Rect gameCenterRect = new Rect(0, 0, 10, 10);
    public Rect appStoreRect = new Rect();

    public RectContainer starProgressRect;


    MenuTree menuTree;

    private bool scaledOnce = false;


    /// <summary>
    /// Static, so only the first Menu setup in the process starts the fade clock.
    /// </summary>
    static bool firstTime = true;

    public override void Setup()
    {
        LevelManager.SelectCampaign(LevelManager.currCampaign);

        if(firstTime)
        {
            firstTime = false;             
            startTime = Time.time;
        }
        else
        {
            // Later setups drop this component's intro image reference.
            introScreen = null;
        }
    }

    public override void Enter()
    {
        menuTree = new MenuTree(this);

        Campaign[] campaignList = LevelManager.Campaigns;
        for (int i = 0; i < campaignList.Length; i++)
        {
            if(campaignList[i].container.hidden == true)
            {
                continue;
            }
            menuTree.Add(new CampaignNode(campaignList[i]));
        }

        NodeTree.SetCurrentTree(menuTree);        
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        // Evaluated again on every pass, so the layout follows ShowAppStoreText if its result
        // changes.
        Rect rectToUse = LevelManager.ShowAppStoreText() ? nodeRect : nonAppStoreNodeRect;
        
        if (Screen.ScaleScreenOrSkinGUI(true, skin) && scaledOnce == false)
        {
            scaledOnce = true;
        }
        rectToUse = GUIUtil.ScaleRect(rectToUse, Screen.styleScale);
        // The value is 3 when app store text is shown and 2 otherwise. It is passed as the first
        // layout argument, with 1 as the second.
        int rows = 2;
        if(LevelManager.ShowAppStoreText())
        {
            rows = 3;
        }
        menuTree.SetNodeLayout(rows, 1, rectToUse);
        NodeTree.DrawGUI(menuTree);
        Screen.ScaleScreenOrSkinGUI(true, skin);
    }

    public override void OnLateUpdate()
    {
        Screen.ScaleScreenOrSkin(true, skin);

        // Example: with fadeIntroDuration 3 and 1.5 s since startTime, the amount is 0.5, and it
        // clamps to 1 after 3 s. startTime is not reset on later setups.
        float fadeInAmount = Mathf.Clamp01((Time.time - startTime) / fadeIntroDuration);
        NodeTree.DrawLateUpdate(fadeInAmount);
    }

    
}
