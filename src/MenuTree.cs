/*
 * Draws the main menu: a background image, a version label, an optional store link, and then the
 * credits and star buttons. DrawSpecificsPre draws the background and leaves GUI.color at an alpha
 * that ramps in over fadeIntroDuration from menu.startTime. DrawThisUnscaled fades the buttons
 * with fadeIn and then defers to the base class.
 */
using UnityEngine;
//handles the general UI
public class MenuTree : NodeTree
{
    Menu menu;

    public MenuTree(Menu menu) : base()
    {
        this.menu = menu;
    }

    protected override void DrawSpecificsPre()
    {
        Color col = GUI.color;

        Vector2 extraSpace = GUIUtil.GetExtraSpace();
        Texture loadTex = null;

        // When the real screen width is at least 2048, a high-resolution image is tried first;
        // menu.loadScreen is used if that lookup gives null.
        if(Screen.realWidth >= 2048)
            loadTex = FlavorManager.GetImage(FlavorManager.mainMenuHires);

        if(loadTex == null)
            loadTex = menu.loadScreen;

        Rect loadRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);

        // Textures narrower than 1024 are drawn into the centred area inside the extra space
        // instead of across the full screen.
        if(loadTex.width < 1024)
            loadRect = new Rect(extraSpace.x*0.5f, extraSpace.y*0.5f, Screen.width - extraSpace.x, Screen.height - extraSpace.y);
    
        GUI.DrawTexture(loadRect, loadTex);

        // Intro alpha is elapsed time over duration, clamped: 0.5 s into a 2 s fade gives 0.25.
        float a = Mathf.Clamp01((Time.time - menu.startTime) / menu.fadeIntroDuration);

        Rect verRect = menu.versionRect;
        verRect = GUIUtil.ScaleRect(verRect, Screen.styleScale);
        verRect.x += extraSpace.x*0.5f;
        verRect.y += extraSpace.y*0.5f;

        GUI.Label(verRect, menu.buildVersion, GUI.skin.GetStyle("Version"));

        // GUI.color is not restored here, so this alpha scales whatever is drawn after this
        // method.
        GUI.color = new Color(1.0f, 1.0f, 1.0f, a) * col;
    }

    protected override void DrawSpecifics()
    {
        if(LevelManager.ShowAppStoreText())
		{
			// The style's background is drawn first, then an unlabelled button over the same rect
			// catches the click, which opens an external link with an event name.
			GUI.DrawTexture(GUIUtil.ScaleRect(menu.appStoreRect), GUI.skin.GetStyle("AppStoreButton").normal.background);

			if(GUI.Button(GUIUtil.ScaleRect(menu.appStoreRect), string.Empty))
                PlaytomicManager.OpenURL("http://itunes.apple.com/us/app/space-squad/id501944008?ls=1&mt=8", "Kongregate App Store Click", string.Empty);
        }
	}

	protected override void DrawThisUnscaled(float fadeIn, bool allowInput)
	{
		Color col = GUI.color;
		// This sets GUI.color outright from fadeIn rather than multiplying the current colour as
		// the other trees do, and restores it before the base call.
		GUI.color = Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, fadeIn);
		DrawCreditsButton(allowInput, false);
		DrawStarButton(allowInput, false);
		GUI.color = col;
	   
	    base.DrawThisUnscaled (fadeIn, allowInput);
	}
}
