/*
 * GUI state for the survival missions of LevelManager's current chapter. Enter closes any shop
 * popup, builds a SurvivalTree, and recomputes each mission's isLocked flag from its container and
 * saved data. It then makes the tree current. Draw applies the skin scaling and draws the tree.
 * While showShop is above zero, Draw also applies popupSkin scaling and closes the popup once that
 * mission is unlocked.
 */
using UnityEngine;

public class SurvivalMap : GUIState
{
    public GUISkin skin;

    public GUISkin popupSkin;
    public Texture2D[] survivalImages;
    public Texture2D[] survivalLockedImages;
    public Texture2D survivalBackground;
    public Texture2D survivalLockedBackground;

    public Rect titleRect = new Rect(0, 1, 100, 50);
    public Rect survivalImage = new Rect(0, 0, 100, 100);
    public Rect survivalImageBackground = new Rect(0, 0, 100, 100);
    public Rect survivalButton = new Rect(0, 0, 100, 100);
    public Rect survivalUnlockButton = new Rect(0, 0, 100, 100);
    public Rect survivalScore = new Rect(0, 0, 100, 100);
    public Rect survivalRank = new Rect(0, 0, 100, 100);

    public float survivalSpacing = 10f;
    public float textSpacing = 20f;

    public Rect twitterRect = new Rect(0, 0, 50, 50);
    public Rect facebookRect = new Rect(0, 0, 50, 50);
    public Rect gamecenterRect = new Rect(0, 0, 50, 50);

    /// <summary>
    /// Index into the current chapter's missions for the open shop popup, or -1 when it is closed.
    /// Hidden from the inspector because it is runtime state.
    /// </summary>
    [HideInInspector()]
    public int showShop = -1;

    public string appStoreText;
    public Rect appStoreTextRect;
    public Rect appStoreButtonRect;


    private SurvivalTree survivalTree;

    public override void Setup()
    {
        
    }

    public override void Enter()
    {
        showShop = -1;
        survivalTree = new SurvivalTree(LevelManager.currChapter, this);
        Mission[] missionList = LevelManager.currChapter.missions;
        foreach (Mission survivalMission in missionList)
        {
            // Missions start locked, and free ones unlock outright. A social-unlock mission opens
            // when a social unlock is saved. Any mission still locked opens if its app store
            // product is recorded as bought. Example: social unlock not saved but product bought
            // ends unlocked.
            survivalMission.isLocked = true;

            if (survivalMission.container.isFree)
            {
                survivalMission.isLocked = false;
            }
            else
            {
                if (survivalMission.container.socialUnlock)
                {
                    survivalMission.isLocked = !SaveManager.GetSocialUnlockedSurvival();
                }

                if (survivalMission.isLocked)
                {
                    survivalMission.isLocked = !SaveManager.GetProductBuyState(survivalMission.container.appStoreProductKey);
                }
            }
            
        }

        NodeTree.SetCurrentTree(survivalTree);        
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        bool pushPop = false;
        if (Screen.ScaleScreenOrSkinGUI(true, skin))
        {
            pushPop = true;
        }
        NodeTree.DrawGUI(survivalTree);

        if (showShop > 0)
        {
            // While the popup is open, popupSkin is applied through both scaling calls on top of
            // the main skin.
            Screen.ScaleScreenOrSkin(true, popupSkin);
            Screen.ScaleScreenOrSkinGUI(true, popupSkin);

            // auto close shop popup
            if (!LevelManager.currChapter.missions[showShop].isLocked)
                showShop = -1;
        }

        // Restores the main skin's scaling after any popup skin was applied, but only when the
        // first GUI scaling call returned true.
        if (pushPop)
        {
            Screen.ScaleScreenOrSkin(true, skin);
        }
    }

    public override void OnLateUpdate()
    {
        Screen.ScaleScreenOrSkin(true, skin);
        NodeTree.DrawLateUpdate();
    }
}
