/*
 * Runs one mission scene: it sets up the map and marines, drives the actors each frame, and
 * decides victory or defeat. Awake builds everything in a fixed order, and the game pauses itself
 * after its first unpaused frame. LateUpdate measures time spent and checks the end conditions,
 * which can start a delayed defeat, an immediate victory, or the survival-mode path in which a
 * defeat is still recorded with a score. Results go to LevelManager and ProgressManager, and
 * metrics go to PlaytomicManager under the full level name. Pause works through Time.timeScale, so
 * scaled time stops while the game is paused.
 */
using System;


using System.Runtime.InteropServices;

using UnityEngine;

using Random = UnityEngine.Random;

public class InGameState : MonoBehaviour
{
	public GameObject marinePrefab;

    public PathHighlighter pathHighlighterPrefab;

    public ScreenSideMarker screenSideMarkerPrefab;

    public HealthBars healthBarsPrefab;

	/// <summary>
	/// Static, so other code can reach the highlighter without a reference to this object.
	/// </summary>
	public static PathHighlighter pathHighlighter = null;

    /// <summary>
    /// Seconds of scaled time between the start of a defeat and the actual Defeat call.
    /// </summary>
    public float defeatDelay = 2;

    private float defeatFinalTime = 0;

    public static InGameState instance;

    TileMap map;

    public Weapon defaultWeapon;

    public SoundSet soundGameStart;
    public SoundSet soundGameFail;
    public SoundSet soundGameVictory;

    MapObjective[] allObjectives;
    Scoring scoring;

    float startTime;
    [HideInInspector]
    public float timeSpent;
    [HideInInspector]
    public bool victory;
    [HideInInspector]
    public bool newProgressBonus;
    bool defeatStarted;
    [HideInInspector]
    public bool defeat;
    [HideInInspector]
    public int initialMarines;
    [HideInInspector]
    public int survivingMarines;

    /// <summary>
    /// Number of TakeAndHoldObjective instances; the squad loses once it has fewer marines than
    /// this.
    /// </summary>
    int takeAndHolds;

    public bool IsPaused { get; private set; }

    /// <summary>
    /// Lets Actor.UpdateActors run for exactly one frame before the game pauses itself.
    /// </summary>
    private bool pauseAfterOneFrame = true;

    [HideInInspector]
    public string defeatReason = string.Empty;

	void Awake()
    {
        instance = this;

        PlaytomicManager.LogPlay();
        PlaytomicManager.LogMetric(LevelManager.GetFullLevelName());

        SetupMap();

        // Marines must exist before SetupState, which stores Actor.RealMarineCount as
        // initialMarines.
        SetupMarines();

        SetupState();

        SoundManager.Play(soundGameStart);

        Instantiate(screenSideMarkerPrefab);

        Instantiate(healthBarsPrefab);

        // Time.time is scaled, so timeSpent later excludes time spent paused.
        startTime = Time.time;

        pauseAfterOneFrame = true;

        scoring = GetComponent<Scoring>();
	}

    private void SetupMap()
    {
        map = FindObjectOfType(typeof(TileMap)) as TileMap;

        map.Init();

        if (pathHighlighterPrefab != null)
        {
            pathHighlighter = Instantiate(pathHighlighterPrefab, map.transform.position, map.transform.rotation) as PathHighlighter;
        }
    }

    private void SetupMarines()
    {
		// Clear Health Bars first, in case this is a retry
		InGameGUI.ClearMarineList();
		
		CreateMarines();
    }

    private void CreateMarines()
    {
        // Actor state is reset before the new marines are instantiated.
        Actor.SceneInit();
        MarineStartPoint[] marineStartPoints = FindObjectsOfType(typeof(MarineStartPoint)) as MarineStartPoint[];

        for (int i = 0; i < marineStartPoints.Length; i++)
        {
			// creates a character object, with an ID (which we aren't using yet)
			CreateMarine(marineStartPoints[i], i); 
        }
    }

    private void CreateMarine(MarineStartPoint pStartPoint, int pId) {
        Marine marineComponent = null;
        if (pStartPoint.customPrefab != null) {
            marineComponent = Instantiate(pStartPoint.customPrefab, pStartPoint.transform.position, pStartPoint.transform.rotation) as Marine;
        } else {
            GameObject marineObject = Instantiate(marinePrefab, pStartPoint.transform.position, pStartPoint.transform.rotation) as GameObject;
            marineComponent = marineObject.GetComponent<Marine>();
        }
        
        // initialHealth scales the maximum; for example, health 100 and initialHealth 0.5 give 50.
        marineComponent.currentHealth = marineComponent.health * pStartPoint.initialHealth;
        
        if (pStartPoint.hasWeapon) {
            if (pStartPoint.customWeapon != null) {
                marineComponent.SetWeapon(pStartPoint.customWeapon, false);
            } else if (marineComponent.weaponPrefab == null) {
                marineComponent.SetWeapon(defaultWeapon, false);
            }
        } else {
            marineComponent.SetWeapon((Weapon)null, false);
        }

        InGameGUI.RegisterMarine(marineComponent);
    }

    public void Pause(bool pPause)
    {
        IsPaused = pPause;

        // A timeScale of 0 also stops Time.time, which freezes timeSpent and the defeat countdown.
        Time.timeScale = IsPaused ? 0 : 1;
    }

    void Update()
    {
        // Visibility still updates while paused; only actor simulation stops.
        Actor.UpdateActorVisibility();

        if (IsPaused)
        {
            return;
        }       

        Actor.UpdateActors();

        // The first unpaused frame runs the actors once and then pauses the game.
        if (pauseAfterOneFrame)
        {
            Pause(true);

            pauseAfterOneFrame = false;
        }
    }

    void LateUpdate()
    {
        if (IsPaused)
        {
            return;
        }

        timeSpent = Time.time - startTime;

        CheckFailOrVictory();
    }

    void SetupState()
    {
        allObjectives = FindObjectsOfType(typeof(MapObjective)) as MapObjective[];

        // count take and holds

        takeAndHolds = 0;

        for (int i = 0; i < allObjectives.Length; i++)
        {
            if (allObjectives[i] is TakeAndHoldObjective)
            {
                takeAndHolds++;
            }
        }

        initialMarines = Actor.RealMarineCount();
    }

    void CheckFailOrVictory()
    {
        // Once the mission is decided, no further checks run.
        if (victory || defeat)
        {
            return;
        }

        // If in the middle of defeat count-down
        if (defeatStarted)
        {
            // With defeatDelay 2 and DelayedDefeat at Time.time 10, Defeat fires on the first
            // checked frame after 12. During the countdown the victory check is skipped.
            if (Time.time > defeatFinalTime)
            {
                Defeat(defeatReason);
            }

            return;
        }

        survivingMarines = Actor.RealMarineCount();

        if (survivingMarines == 0)
        {
            DelayedDefeat("Your entire squad has been killed");

            return;
        }

        // For example, three take-and-hold objectives and two surviving marines start a defeat.
        if (survivingMarines < takeAndHolds)
        {
            DelayedDefeat("Too few squad members left to complete mission");

            return;
        }

        bool winning = true;

        for (int i = 0; i < allObjectives.Length; i++)
        {
            // Every objective must be satisfied; with no objectives, winning stays true and
            // victory comes at once.
            if(!allObjectives[i].IsSatisfied())
            {
                winning = false;
            }
        }

        if (winning)
        {
            Victory();
        }
    }

    public void DelayedDefeat(string reason)
    {
        Debug.Log("DelayedDefeat called " + reason);

        defeatStarted = true;

        defeatReason = reason;

        defeatFinalTime = Time.time + defeatDelay;
    }

    public void Defeat(string reason)
    {
        defeat = true;

        Pause(true);

        defeatReason = reason;

        SoundManager.Play(soundGameFail);

        // In survival campaigns a defeat still scores the run and records it through
        // LevelManager.Victory, which marks the mission completed.
        if (LevelManager.currCampaign.isSurvival)
        {
            scoring.CalculateScore(timeSpent, initialMarines);

            LevelManager.Victory(this);

            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Survival defeat"); 

            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Score", Scoring.score); 

            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Time spent", timeSpent);
        }
        else
        {
            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Defeat - " + reason); 

            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Time spent", timeSpent);
        }
    }


    public void Victory()
    {
        victory = true;

        SoundManager.Play(soundGameVictory);

        Pause(true);

        // Taken before LevelManager.Victory updates totalStars, so ProgressManager can compare the
        // totals before and after.
        int oldStars = LevelManager.totalStars;

        // The result is recorded only when CalculateScore returns true.
        if (scoring.CalculateScore(timeSpent, initialMarines))
        {
            LevelManager.Victory(this);

            int newStars = LevelManager.totalStars;

            ProgressManager.UpdateListOfNewBonuses(oldStars, newStars);

            if (ProgressManager.UnreportedBonusCount() > 0)
            {
                newProgressBonus = true;
            }

            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Victory"); 

            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Score", Scoring.score); 

            PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Time spent", timeSpent);
        }
    }

    public void ForcedVictory()
    {
        // Sets a fixed score of 0 and one star before recording the mission as completed, then
        // returns to "Main".
        Scoring.score = 0;

        Scoring.stars = 1;

        LevelManager.Victory(this);

        Application.LoadLevel("Main");
    }

    public void Retry(string reason)
	{	
        PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Retry - " + reason);

        PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Time spent", timeSpent);

        // Reloading the scene runs Awake again, which rebuilds marines and state.
        Application.LoadLevel(Application.loadedLevelName);
    }

    public void Retreat(string reason)
	{	
        PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Retreat - " + reason);

        PlaytomicManager.LogLevelMetric(LevelManager.GetFullLevelName(), "Time spent", timeSpent);

        Application.LoadLevel("Main");
    }

    /// <summary>
    /// "__Internal" binds to a function linked natively into the player build.
    /// </summary>
    [DllImport ("__Internal")]
    private static extern void ShowPromptForRating();
}
