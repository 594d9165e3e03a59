/*
 * GUI state that shows star progress through a StarProgressTree. The tree is built with a
 * reference to this state, which holds its rects, spacing and inactive color. Enter builds a new
 * tree only when NodeTree is not transitioning up; otherwise the previous tree is made current
 * again. Draw and late update apply the skin scaling before handing off to NodeTree.
 */
using UnityEngine;

public class StarProgressScreen : GUIState
{
    public GUISkin skin;

    public Rect titleRect = new Rect(44, 0, 392, 50);
    public Rect totalInfoRect = new Rect(10, 50, 300, 50);
    public Rect totalStarsRect = new Rect(350, 50, 130, 50);
    public Rect bonusListRect = new Rect(10, 70, 300, 200);
    public Rect bonusRect = new Rect(10, 70, 300, 25);
    public Rect scrollbarRect = new Rect(450, 70, 10, 200);

    public float bonusSpacing = 0;
    public Color inactiveColor = Color.gray;
    private StarProgressTree progressTree;

    public override void Setup()
    {

    }

    public override void Enter()
    {
        // On a transition up, the existing tree is reused with whatever state it already holds.
        if (!NodeTree.transitionUp)
        {
            progressTree = new StarProgressTree(this);
        }

        NodeTree.SetCurrentTree(progressTree);
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        Screen.ScaleScreenOrSkinGUI(true, skin);
        NodeTree.DrawGUI(progressTree);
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
