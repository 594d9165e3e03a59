/*
 * Shows a mission briefing as a GUI state. On entry it builds a BriefingTree for LevelManager's
 * current mission, passes this state in with it, and makes that tree current. Each GUI pass
 * applies the skin scaling and draws the tree. Late update applies the same scaling and runs
 * NodeTree's late-update pass. The public rects and star spacing are layout values on the state
 * that the tree is given.
 */
using UnityEngine;

public class Briefing : GUIState
{
    public GUISkin skin;

    public Rect engageButtonRect = new Rect(300, 70, 44, 44);

    public Rect titleRect = new Rect(50, 0, 380, 44);
    public Rect missionBoxRect = new Rect(50, 40, 200, 100);
    public Rect bonusBoxRect = new Rect(50, 200, 200, 100);
    public Rect flavourRect = new Rect(20, 52, 240, 280);
    public Rect facebookRect = new Rect(0, 0, 20, 20);
    public Rect twitterRect = new Rect(0, 0, 20, 20);

    public Rect scoreGroupRect = new Rect(0, 0, 0, 0);
    public Rect firstStarRect = new Rect(-27, 2, 18, 18);
    public float starSpacing = 0.0f;
    public Rect scoreRect = new Rect(0, 0, 0, 0);

    private BriefingTree briefingTree;

    public override void Setup()
    {

    }

    public override void Enter()
    {
        // The tree is rebuilt on every Enter, so each visit starts from a fresh tree for whichever
        // mission LevelManager holds at that moment.
        briefingTree = new BriefingTree(LevelManager.currMission, this);

        NodeTree.SetCurrentTree(briefingTree);
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        Screen.ScaleScreenOrSkinGUI(true, skin);
        NodeTree.DrawGUI(briefingTree);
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
