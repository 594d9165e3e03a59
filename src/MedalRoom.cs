/*
 * GUI state for the medal room. Setup fetches the ReturnButton and Background styles from the
 * skin; Draw and OnUpdate do nothing.
 */
using UnityEngine;

public class MedalRoom : GUIState
{
    public GUISkin skin;

    private GUIStyle returnButton;
    private GUIStyle background;
    private GUIStyle verticalSlider;

    public Rect scrollViewRect = new Rect(44, 50, 380, 200);
    private Rect allAchievementsRect = new Rect(0, 0, 0, 0);

    private Vector2 scrollPos = Vector2.zero;

    public override void Setup()
    {
        // Styles are looked up by name in the assigned skin, so skin must be set before Setup
        // runs.
        returnButton = skin.GetStyle("ReturnButton");
        background = skin.GetStyle("Background");
    }

    public override void Cleanup()
    {

    }

    public override void Draw()
    {
        
    }

    public override void OnUpdate()
    {

    }
}
