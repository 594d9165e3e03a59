/*
 * Keeps track of star-threshold bonuses and shows them. When the star total rises,
 * UpdateListOfNewBonuses adds every bonus whose starsRequired lies in the new range to two places:
 * a queue that BonusGUI shows one at a time as a fading popup, and a list that GetAndClearUnViewed
 * hands to a bonus screen. The static methods all forward to the instance stored in Awake, so
 * calling them before that Awake has run throws a NullReferenceException. Label styles come from
 * the assigned skin in Awake, or from the current GUI.skin through UpdateBonusStyles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProgressManager : MonoBehaviour {

    public GUISkin skin;
    
    /// <summary>
    /// Only the first Awake sets this. Later instances are not destroyed and still load styles, but
    /// the static methods never reach them.
    /// </summary>
    private static ProgressManager _instance = null;

    //Let's us know if the player has rated us.
    [HideInInspector]
    public bool appRated = false;

    public ProgressBonus[] bonuses = new ProgressBonus[0];
    public float bonusFadeIn = 0.2f;
    public float bonusStay = 2f;
    public float bonusFadeOut = 1f;
    public Rect bonusRect = new Rect(0, 150, 240, 150);
    public Rect bonusNameRect = new Rect(0, 0, 78, 25);
    public Rect bonusStarsRequiredRect = new Rect(80, 0, 70, 25);
    public Rect bonusDescriptionRect = new Rect(152, 0, 148, 25);

    public int starsForRating = 5;// the minimum number of stars required to rate the app.

    public SoundSet displayFanfare;

    /// <summary>
    /// The popup drains this queue and the bonus screen clears the list. They hold the same bonuses
    /// but are consumed independently.
    /// </summary>
    private Queue<ProgressBonus> newBonuses = new Queue<ProgressBonus>();
    private List<ProgressBonus> unViewed = new List<ProgressBonus>();

    void Awake() {
        if (_instance == null) {
            _instance = this;
        }
        // The skin must be assigned in the inspector, because every GetStyle call below
        // dereferences it.
        appRated = SaveManager.GetRatedApp();
        bonusStyleActive = skin.GetStyle("ProgressBonus");
        bonusRequiredStyleActive = skin.GetStyle("ProgressBonusRequired");
        bonusDescriptionStyleActive = skin.GetStyle("ProgressBonusDescription");
        bonusStyleInactive = skin.GetStyle("ProgressBonusInactive");
        bonusRequiredStyleInactive = skin.GetStyle("ProgressBonusRequiredInactive");
        bonusDescriptionStyleInactive = skin.GetStyle("ProgressBonusDescriptionInactive");
        bonusStyleNew = skin.GetStyle("ProgressBonusNew");
        bonusRequiredStyleNew = skin.GetStyle("ProgressBonusRequiredNew");
        bonusDescriptionStyleNew = skin.GetStyle("ProgressBonusDescriptionNew");
    }

    public static bool AppRated() {
        return _instance.appRated;
    }
    
    public static int StarsForRating() {
        return _instance.starsForRating;
    }

    public static void ApplyAllBonuses(MonoBehaviour mob) {
        _instance.ApplyAllBonusesImpl(mob);
    }

    public static ProgressBonus[] GetAllBonuses() {
        return _instance.bonuses;
    }

    public static void UpdateListOfNewBonuses(int oldStarScore, int newStarScore) {
        _instance.UpdateBonusesImpl(oldStarScore, newStarScore);
    }

    private void UpdateBonusesImpl(int oldStarScore, int newStarScore) {
        for (int i = 0; i < _instance.bonuses.Length; i++) {
            ProgressBonus b = _instance.bonuses[i];

            // The range is half-open (old, new]. With old 4 and new 7, bonuses needing 5, 6 or 7
            // stars are queued, and one needing 4 is not, since it was already earned. Repeating
            // the same range queues duplicates.
            if (b.starsRequired > oldStarScore && b.starsRequired <= newStarScore) {
                // This is a new bonus!
                newBonuses.Enqueue(b);
                unViewed.Add(b);
            }
        }
    }

    private void ApplyAllBonusesImpl(MonoBehaviour mob) {
        for (int i = 0; i < bonuses.Length; i++) {
            ProgressBonus b = bonuses[i];

            // Only bonuses whose IsActive reports true are applied to the given behaviour.
            if (b.IsActive()) {
                b.ApplyToObject(mob);
            }
        }
    }

    public static int UnreportedBonusCount() {
        return _instance.newBonuses.Count;
    }

    //Returns the bonus that is next to be displayed, or null if there is none.
    public static ProgressBonus PeekUnreportedBonus() {
        // Unlike GetUnreportedBonus, this leaves the bonus in the queue.
        if (_instance.newBonuses.Count > 0) {
            return _instance.newBonuses.Peek();
        }
        return null;
    }
    
    public static ProgressBonus GetUnreportedBonus() {
        if (_instance.newBonuses.Count > 0) {
            return _instance.newBonuses.Dequeue();
        }
        return null;
    }

    public static ProgressBonus[] GetAndClearUnViewed() {
        // The array is copied before clearing, so the caller keeps a snapshot. A second call
        // returns an empty array.
        ProgressBonus[] rVal = _instance.unViewed.ToArray();
        _instance.unViewed.Clear();

        return rVal;
    }

    /// <summary>
    /// Return if there are any bonuses that haven't been viewed in the bonus screen.
    /// </summary>
    public static bool HasUnViewedBonuses() {
        return !_instance.unViewed.Count.Equals(0);
    }

    /// <summary>
    /// The popup state persists across GUI calls. Each call advances the animation until it ends,
    /// and then the next queued bonus is taken.
    /// </summary>
    ProgressBonus currentBonus = null;
    float bonusStart;
    public static void BonusGUI() {
        _instance.GUIImpl();
    }

    private void GUIImpl() {
        if (currentBonus == null) {
            currentBonus = GetUnreportedBonus();
            if (currentBonus != null) {
                // Real time is used, so the popup still fades when Time.timeScale is zero.
                bonusStart = Time.realtimeSinceStartup;

                if (displayFanfare != null) {
                    SoundManager.Play(displayFanfare);
                }
            }
        }

        if (currentBonus == null) {
            return;
        }

        // With the defaults, 0.2 + 2 + 1 = 3.2 s. At 0.1 s, fadeIn is 0.5 and fadeOut is clamped
        // to 1, so alpha is 0.5. At 2.7 s, fadeIn is 1 and fadeOut is 0.5, so alpha is 0.5. After
        // 3.2 s the bonus is dropped.
        float totalShowTime = bonusFadeIn + bonusStay + bonusFadeOut;
        float timeRunning = Time.realtimeSinceStartup - bonusStart;
        if (timeRunning > totalShowTime) {
            currentBonus = null;

            return;
        }

        float fadeInLerp = Mathf.Clamp01(timeRunning / bonusFadeIn);
        float fadeOutLerp = Mathf.Clamp01((totalShowTime - timeRunning) / bonusFadeOut);
        float alphaLerp = fadeInLerp * fadeOutLerp;

        GUI.color = new Color(1f, 1f, 1f, alphaLerp);
        DisplayBonusImpl(currentBonus, bonusRect, true);
        // Resetting the colour keeps the fade from spreading to GUI drawn after this.
        GUI.color = Color.white;
    }

    static public void DisplayBonus(ProgressBonus b, Rect r, bool isNew) {
        _instance.DisplayBonusImpl(b, r, isNew);
    }
    
    public static void UpdateBonusStyles() {
        _instance.UpdateBonusStylesImpl();
    }

    /// <summary>
    /// This reads GUI.skin, so call it inside OnGUI while the intended skin is set. Otherwise the
    /// styles stay as Awake loaded them from the skin field.
    /// </summary>
    public void UpdateBonusStylesImpl() {
        bonusStyleActive = GUI.skin.GetStyle("ProgressBonus");
        bonusRequiredStyleActive = GUI.skin.GetStyle("ProgressBonusRequired");
        bonusDescriptionStyleActive = GUI.skin.GetStyle("ProgressBonusDescription");
        bonusStyleInactive = GUI.skin.GetStyle("ProgressBonusInactive");
        bonusRequiredStyleInactive = GUI.skin.GetStyle("ProgressBonusRequiredInactive");
        bonusDescriptionStyleInactive = GUI.skin.GetStyle("ProgressBonusDescriptionInactive");
        bonusStyleNew = GUI.skin.GetStyle("ProgressBonusNew");
        bonusRequiredStyleNew = GUI.skin.GetStyle("ProgressBonusRequiredNew");
        bonusDescriptionStyleNew = GUI.skin.GetStyle("ProgressBonusDescriptionNew");
    }
    
    GUIStyle bonusStyleActive;
    GUIStyle bonusRequiredStyleActive;
    GUIStyle bonusDescriptionStyleActive;
    GUIStyle bonusStyleInactive;
    GUIStyle bonusRequiredStyleInactive;
    GUIStyle bonusDescriptionStyleInactive;
    GUIStyle bonusStyleNew;
    GUIStyle bonusRequiredStyleNew;
    GUIStyle bonusDescriptionStyleNew;
    
    private void DisplayBonusImpl(ProgressBonus b, Rect r, bool isNew) {
        // The inactive styles take precedence over isNew. The new styles apply only to an active
        // bonus flagged as new.
        GUIStyle bonusStyle = bonusStyleActive;
        GUIStyle bonusDescriptionStyle = bonusDescriptionStyleActive;
        GUIStyle bonusRequiredStyle = bonusRequiredStyleActive;

        if (!b.IsActive()) {
            bonusStyle = bonusStyleInactive;
            bonusDescriptionStyle = bonusDescriptionStyleInactive;
            bonusRequiredStyle = bonusRequiredStyleInactive;
        }
        else if (isNew) {
            bonusStyle = bonusStyleNew;
            bonusDescriptionStyle = bonusDescriptionStyleNew;
            bonusRequiredStyle = bonusRequiredStyleNew;
        }

        // The three label rects are relative to this group and are passed through
        // GUIUtil.ScaleRect, while r itself is used as given.
        GUIBlocker.BeginGroup(r, bonusStyle);
        GUI.Label(
            GUIUtil.ScaleRect(bonusNameRect),
            b.bonusName,
            bonusStyle
            );
        // For example, a requirement of 5 produces the label "5 STARS".
        GUI.Label(
            GUIUtil.ScaleRect(bonusStarsRequiredRect),
            ("" + b.starsRequired + " stars").ToUpper(),
            bonusRequiredStyle
            );
        GUI.Label(
            GUIUtil.ScaleRect(bonusDescriptionRect),
            b.description,
            bonusDescriptionStyle
            );
        GUIBlocker.EndGroup();
    }

    //Callback from iOSRater. Saves that the game has been rated so that if it fails once, we don't ask again.
    void RatedApp(string message) {
        // The flag is saved as well as set, so AppRated stays true on later runs.
        appRated = true;
        SaveManager.SetRatedApp();

        // The old total is captured before the recompute, so bonuses whose thresholds fall between
        // the old and new totals are queued for display.
        int oldStars = LevelManager.totalStars;
        LevelManager.UpdateTotalStars();
        UpdateListOfNewBonuses(oldStars, LevelManager.totalStars);
    }
}
