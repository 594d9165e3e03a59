/*
 * Lists a chapter's missions as a GUI state. Enter builds a ChapterTree for LevelManager's current
 * chapter, adds a LevelNode for each mission whose container is not hidden, and makes that tree
 * current. Draw applies the skin scaling, sets a layout of 2 and 5 from the scaled nodeRect, and
 * draws the tree. Late update applies the same scaling and runs the tree's late-update pass.
 */
using UnityEngine;

public class ChapterMap : GUIState
{
    public GUISkin skin;
    private GUIStyle missionIcon;
    private GUIStyle lockedMission;
    private GUIStyle returnButton;
    private GUIStyle starIcon;

    public Rect chapterTitleRect = new Rect(100, 20, 200, 50);

    public Rect firstStarRect = new Rect(0, 30, 20, 20);

    public float starSpacing = 5f;

    public Rect scoreGroupRect = new Rect(0, 0, 100, 50);

    public Rect scoreRect = new Rect(0, 0, 100, 50);
    public Rect rankRect = new Rect(0, 0, 100, 50);

    public Rect facebookRect = new Rect(0, 0, 100, 50);
    public Rect twitterRect = new Rect(0, 0, 100, 50);
    public Rect nodeRect = new Rect(20, 50, 200, 50);

    private ChapterTree chapterTree;

    public override void Setup()
    {

    }

    public override void Enter()
    {
        chapterTree = new ChapterTree(LevelManager.currChapter, this);

        Mission[] missionList = LevelManager.currChapter.missions;

        for(int i = 0; i < missionList.Length; i++)
        {
            // Hidden missions get no node, so the tree's node order is missionList's order with
            // the hidden entries removed.
            if (missionList[i].container.hidden == true)
            {
                continue;
            }
            // Each LevelNode receives this state along with its mission.
            chapterTree.Add(new LevelNode(missionList[i], this));
        }

        NodeTree.SetCurrentTree(chapterTree);
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        Screen.ScaleScreenOrSkinGUI(true, skin);
        // The layout is set again on every GUI pass so the node grid follows Screen.styleScale.
        chapterTree.SetNodeLayout(2, 5, GUIUtil.ScaleRect(nodeRect, Screen.styleScale));
        NodeTree.DrawGUI(chapterTree);
    }

    public override void OnLateUpdate()
    {
        Screen.ScaleScreenOrSkin(true, skin);
        NodeTree.DrawLateUpdate();
    }
}
