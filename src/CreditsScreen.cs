/*
 * Shows the credits as a GUI state. Entries are configured in creditsList: each is a line of text
 * that may be flagged as a headline or as a separator. Spacing, scroll speed, pause and rect
 * values sit on this state, which is passed to the CreditsTree. Enter builds a new tree only when
 * NodeTree is not transitioning up, so coming back up to this screen reuses the existing tree.
 */
using UnityEngine;

public class CreditsScreen : GUIState
{
    /// <summary>
    /// Serializable so the entries can be edited as an array on the component.
    /// </summary>
    [System.Serializable]
    public class CreditsEntry
    {
        public string text;
        public bool isHeadline;       
        public bool isSeperator;
    }

    public GUISkin skin;   
    
    public Texture2D starTexture;

    public Texture2D logo;

    public Rect titleRect = new Rect(44, 0, 392, 50);
    public Rect creditsListRect = new Rect(20, 55, 440, 250);

    /// <summary>
    /// Starts as an empty array rather than null, so an unconfigured screen has zero entries.
    /// </summary>
    public CreditsEntry[] creditsList = new CreditsEntry[0];

    private CreditsTree creditsTree;

    public float creditSpacing = 5;
    public float creditHeaderSpacing = 10;

    public Rect textRect = new Rect(0, 0, 220, 25);

    public float starSpacing = 2;
    public Rect starRect = new Rect(0, 0, 20, 20);
    public float scrollSpeed = 1;
    public float pauseBeforeScroll = 2;

    public Rect logoRect = new Rect(44, 50, 380, 50);


    public override void Setup()
    {
        
    }

    public override void Enter()
    {
       // While NodeTree.transitionUp is set, the previous creditsTree is kept. On the very first
       // entry creditsTree is still null, so no tree exists until a non-transition entry builds
       // one.
       if(!NodeTree.transitionUp)
        {
            creditsTree = new CreditsTree(this);
        }
       NodeTree.SetCurrentTree(creditsTree);
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        Screen.ScaleScreenOrSkinGUI(true, skin);
        NodeTree.DrawGUI(creditsTree);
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
