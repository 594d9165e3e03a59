/*
 * Scrolls a looping credits list upward over a logo and title. After pauseBeforeScroll seconds of
 * repaints, scrollPos falls by scrollSpeed per second, or follows a moving pointer. topEntryIndex
 * and scrollPos persist between draws, so the list wraps endlessly. Each draw makes two passes.
 * The first walks backward from the entry before the top and moves the top back while those
 * entries would still show. The second walks forward from the top, drawing entries and advancing
 * the top once it leaves the upper edge.
 */
using UnityEngine;
//handles the general UI
public class CreditsTree : NodeTree
{
    CreditsScreen cs;

    /// <summary>
    /// Seconds counted on repaint events before scrolling starts.
    /// </summary>
    float currentPauseBeforeScroll = 0.0f;

    /// <summary>
    /// Y of the slot just above the top entry once the first draw has passed; it becomes negative
    /// as the list scrolls.
    /// </summary>
    float scrollPos;
    int topEntryIndex = 0;

    /// <summary>
    /// Only on the very first forward pass is the top entry placed at scrollPos itself rather than
    /// one slot below it.
    /// </summary>
    bool firstLoop = true;

    public CreditsTree(CreditsScreen cs) : base()
    {
        this.cs = cs;
    }

    protected override void DrawSpecifics()
    {
        Rect titleRect = GUIUtil.ScaleRect(cs.titleRect, Screen.styleScale);
        titleRect.x = (Screen.width - titleRect.width) * 0.5f;

        GUI.Label(titleRect, "CREDITS", GUI.skin.GetStyle("CreditsTitle"));

        Vector2 extraSpace = GUIUtil.GetExtraSpace();
        // The group is offset by half the extra space but keeps full screen size.
        Rect drawRect = new Rect(extraSpace.x * 0.5f, extraSpace.y * 0.5f, Screen.width, Screen.height);

        GUI.BeginGroup(drawRect);

        // Logo
        if(cs.logo != null)
        {
            Rect logoRect = GUIUtil.ScaleRect(cs.logoRect);
            // Within the group, which is already shifted by half the extra space, the logo is
            // lowered a further quarter, so it sits three quarters down.
            logoRect.y += extraSpace.y * 0.25f;

            GUI.DrawTexture(logoRect, cs.logo);
        }

        // Scroll
        if(currentPauseBeforeScroll >= cs.pauseBeforeScroll)
        {
            PTouch t;
            
            if(MultiPlatformInput.GetInput(out t))
            {
                // Only a moving pointer scrolls: a press measures its delta from where the previous
                // press ended, and repeat calls in a frame report Stationary, so the several
                // events of one frame move the list once.
                if(t.phase == TouchPhase.Moved)
                {
                    scrollPos -= t.deltaPosition.y;
                }
            }
            else if(Event.current.type == EventType.Repaint)
                scrollPos -= Time.deltaTime * cs.scrollSpeed;
        }
        else if(Event.current.type == EventType.Repaint)
            currentPauseBeforeScroll += Time.deltaTime;

        float y = scrollPos;

        Rect creditsRect = GUIUtil.ScaleRect(cs.creditsListRect, Screen.styleScale);
        Rect starRect = GUIUtil.ScaleRect(cs.starRect);

        GUIStyle personsStyle = GUI.skin.GetStyle("CreditsPersons");
        GUIStyle headlineStyle = GUI.skin.GetStyle("CreditsHeadline");
        Rect textRect = GUIUtil.ScaleRect(cs.textRect, Screen.styleScale);
        
        // Text
        GUI.BeginGroup(creditsRect);

        // Iterate from topmost entry downwards
        int tmpTopEntryIndex = (topEntryIndex-1) < 0 ? (cs.creditsList.Length-1) : (topEntryIndex-1);
        for(int i = 0; i < cs.creditsList.Length; i++)
        {
            CreditsScreen.CreditsEntry e = cs.creditsList[tmpTopEntryIndex];

            Rect r;

            if(e.isSeperator)
            {
                // A separator is three star textures: one centred, and one on each side offset by
                // a star width plus the scaled starSpacing.
                r = new Rect(creditsRect.width*0.5f - starRect.width*0.5f, y, starRect.width, starRect.height);
                GUI.DrawTexture(r, cs.starTexture);
                r.x = creditsRect.width * 0.5f - starRect.width * 0.5f - cs.starSpacing*Screen.styleScale - starRect.width;
                GUI.DrawTexture(r, cs.starTexture);
                r.x = creditsRect.width*0.5f - starRect.width*0.5f + cs.starSpacing*Screen.styleScale + starRect.width;
                GUI.DrawTexture(r, cs.starTexture);

                // Moving upward, every separator and headline gap is subtracted, mirroring the
                // additions in the forward pass.
                y -= cs.creditHeaderSpacing;
            }
            else
            {
                GUIStyle s = personsStyle;

                if(e.isHeadline)
                {
                    y -= cs.creditHeaderSpacing;
                    s = headlineStyle;
                }

                r = new Rect(creditsRect.width*0.5f - textRect.width*0.5f, y, textRect.width, textRect.height);
                GUI.Label(r, e.text, s);

                if(e.isHeadline)
                    y -= cs.creditHeaderSpacing;
            }

            y -= textRect.height + cs.creditSpacing * Screen.styleScale;

            // An entry whose bottom is still at or below the top edge becomes the new top, and
            // scrollPos moves one slot above it. The first entry already above the edge stops the
            // walk.
            if(r.y + r.height >= 0)
            {
                topEntryIndex = tmpTopEntryIndex;
                scrollPos = y;
                
            }
            else if(r.y + r.height < 0)
                break;

            tmpTopEntryIndex--;
            if(tmpTopEntryIndex < 0)
                tmpTopEntryIndex = cs.creditsList.Length-1;
        }

        // The forward pass restarts from the possibly updated top and scrollPos.
        y = scrollPos;
        tmpTopEntryIndex = topEntryIndex;

        for(int i = 0; i < cs.creditsList.Length; i++)
        {
            CreditsScreen.CreditsEntry e = cs.creditsList[tmpTopEntryIndex];

            if(!firstLoop)
                y += textRect.height + cs.creditSpacing * Screen.styleScale;

            Rect r;

            if(e.isSeperator)
            {
                if(!firstLoop)
                    y += cs.creditHeaderSpacing;

                r = new Rect(creditsRect.width*0.5f - starRect.width*0.5f, y, starRect.width, starRect.height);
                GUI.DrawTexture(r, cs.starTexture);
                r.x = creditsRect.width * 0.5f - starRect.width * 0.5f - cs.starSpacing*Screen.styleScale - starRect.width;
                GUI.DrawTexture(r, cs.starTexture);
                r.x = creditsRect.width*0.5f - starRect.width*0.5f + cs.starSpacing*Screen.styleScale + starRect.width;
                GUI.DrawTexture(r, cs.starTexture);

            }
            else
            {
                GUIStyle s = personsStyle;

                if(e.isHeadline)
                {
                    // Headlines get header spacing above and below.
                    y += cs.creditHeaderSpacing;
                    s = headlineStyle;
                }

                r = new Rect(creditsRect.width*0.5f - textRect.width*0.5f, y, textRect.width, textRect.height);
                GUI.Label(r, e.text, s);

                if(e.isHeadline)
                    y += cs.creditHeaderSpacing;
            }

            // Only the top entry is tested, which happens on the first iteration. Example: with
            // scrollPos -75 and slot 40, the top is drawn at -35 with its bottom at -5, so the
            // next entry becomes the top and scrollPos becomes -35.
            if(tmpTopEntryIndex == topEntryIndex)
            {
                if(r.y + r.height < 0)
                {
                    topEntryIndex++;

                    if(topEntryIndex >= cs.creditsList.Length)
                        topEntryIndex = 0;

                    scrollPos = y;
                }
            }

            tmpTopEntryIndex++;
            if(tmpTopEntryIndex >= cs.creditsList.Length)
                tmpTopEntryIndex = 0;

            firstLoop = false;
        }

        GUI.EndGroup();

        // Closes the full-screen offset group opened before the logo.
        GUI.EndGroup();
    }

    protected override void DrawThisUnscaled(float fadeIn, bool allowInput)
    {
        Color col = GUI.color;
        // Only the back button is drawn here, faded by fadeIn.
        GUI.color = col * Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, fadeIn);
        DrawBackButton(allowInput);

        GUI.color = col;
    }
}
