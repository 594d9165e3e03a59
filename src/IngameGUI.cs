/*
 * Draws the in-game HUD and its modal screens through Unity's immediate-mode OnGUI. The HUD is a
 * left-side panel with a pause button and one icon slot per marine type, each slot showing a
 * cooldown pie; it also includes the corner countdown timer, per-frame world-space countdown pies,
 * selection highlights, the drag symbol and the animated wave announcement. Other code feeds it
 * through static entry points (SetTimer, ShowWaveAnnoncement, AddTimerCountdown, RegisterMarine),
 * which reach the component set as instance in Awake. Modal screens (survival intro, survival end,
 * bonus, victory, defeat, pause, skip message, texture popup) are chosen by a fixed priority each
 * OnGUI, and at most one is drawn. Each modal opens its group through ScaledGUIBlockerGroup and
 * must close it with the matching EndGroup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InGameGUI : MonoBehaviour
{
	public GUISkin skin;            // GUISkin is normal size
	public GUISkin popupSkin;       // GUISkin is 2x of normal size

	public Texture2D	starTexture;
	public Texture2D	timerImage;
	public Texture2D	healImage;
	public Texture2D	killImage;
	public Texture2D	mulitplierImage;
	public Texture2D	timerOuterTexture;
	public Texture2D	timerInnerTexture;
	public Texture2D	quickSelectIndicator;
	public Texture2D	quickSelectUnfocused;
	public Material		cooldownMaterial;
 	public Texture2D	noCooldownIcon;
	public Texture2D	cooldownTexture;
	public Texture2D	coloredTexture;
	public Texture2D	selectedInShelf;
	public Texture2D	timedObjectiveCooldownTexture;
	public SoundSet soundPause;
	public SoundSet soundMapZoomIn;
	public SoundSet soundMapZoomOut;

	/// <summary>
	/// Images for the texture popup; set by ShowPopup and nulled by ClearPopup.
	/// </summary>
	private Texture2D[] popupTextures;
	private bool showPopup;
	private bool showTimer;
	private float timerTimeLeft;
	/// <summary>
	/// Divisor in ShowTimer's phase; SetTimer replaces it, and the 10 is only the value before the
	/// first call.
	/// </summary>
	private float timerTimeTotal = 10f;
	
	private GUIStyle ingamePanel;
	private GUIStyle retreatButton;
	private GUIStyle consumeableButton;
	private GUIStyle popupBackground;
	private GUIStyle popupButton;
	private GUIStyle victoryTitle;
	private GUIStyle defeatTitle;
	private GUIStyle infoText;
	private GUIStyle defeatText;
	private GUIStyle victoryInfo;
	private GUIStyle victoryValue;

	private GUIStyle moreStarsInfo;
	private GUIStyle moreStarsValue;
	private GUIStyle pauseText;

	private GUIStyle skipMessage;

	private GUIStyle texturePopupCaption;
	private GUIStyle texturePopupTitle;
	private GUIStyle victoryBonus;

	public Texture2D marineHighlight;
	public Color highlightColor;
	public Color groupHighlightColor;

	private Material clonedCooldownMaterial;
	/// <summary>
	/// Found once in Start; survival drawing in OnGUI dereferences it without a null check, so
	/// survival levels need one in the scene.
	/// </summary>
	private WaveTimeObjective waveTimeObjective;
	
	/// <summary>
	/// The three popup strings are set together by ShowPopup and reset to empty by ClearPopup.
	/// </summary>
	private string popupTitle = string.Empty;
	private string popupText = string.Empty;
	private string popupCaption = string.Empty;
		
	public Rect popupRect = new Rect(0,0,100,50);
	public Rect victoryRect = new Rect(14, 14, 452, 312);
	public Rect missionRect = new Rect(220,50,50,50);
	public Rect menuRect = new Rect(0,0,100,50);
	public Rect pauseTitleRect = new Rect(0,0,100,50);
	public float popupWindowBorder = 8;

	/// <summary>
	/// UpdateButtonSize overwrites the size and position of leftRect, middleRect and rightRect
	/// whenever a modal is drawn, so their inspector values only hold before the first popup.
	/// </summary>
	public Rect leftRect = new Rect(24, 185, 80, 40);
	public Rect middleRect = new Rect(160, 185, 80, 40);
	public Rect rightRect = new Rect(296, 185, 80, 40);
	public float buttonDistanceFromBottom = 10;

	/// <summary>
	/// In the bonus screen only the y of the sub-rects is used; every row is centred horizontally
	/// on progressBonusRect.width.
	/// </summary>
	public Rect progressBonusRect = new Rect(0,0,10,10);
	public Rect progressBonusCongratRect = new Rect(0,0,10,10);
	public Rect progressBonusEarnedRect = new Rect(0,0,10,10);
	public Rect progressBonusTitleRect = new Rect(0,0,10,10);
	public Rect progressBonusDescRect = new Rect(0,0,10,10);
	public Rect progressBonusOKButtonRect = new Rect(0,0,10,10);

	public Rect victoryTitleRect = new Rect(50, 30, 200, 30);
	public Rect scoreInfoRect = new Rect(50, 30, 200, 50);
	
	/// <summary>
	/// Only y, width and height are used; VictoryGUI recomputes x so the stars stay centred.
	/// </summary>
	public Rect oneStarRect = new Rect(0,90, 40,40);
	public float starSpacing = 10;
	public float socialSpacing = 5;
	public Rect facebookButtonVictoryRect = new Rect(0,0,20,20);
	public Rect twitterButtonVictoryRect = new Rect(0,0,20,20);
	public Rect facebookButtonBonusRect = new Rect(0,0,20,20);
	public Rect twitterButtonBonusRect = new Rect(0,0,20,20);
	
	public Rect scoreInfoLine1Rect = new Rect(70, 80, 292, 30);
	public Rect scoreInfoLine2Rect = new Rect(70, 120, 292, 30);
	public Rect scoreInfoLine3Rect = new Rect(70, 140, 292, 30);
	public Rect scoreInfoLine4Rect = new Rect(70, 160, 292, 30);
	public Rect moreStarsRect = new Rect(70, 200, 292, 30);
	public Rect victoryBonusRect = new Rect(0, 100, 400, 30);

	public Rect defeatInfoRect = new Rect(70, 70, 150, 50);
	public Rect defeatTitleRect = new Rect(0,0,100,50);
	
	//Survival popup rects
	public Rect survivalPopupRect = new Rect(0,0,462,292);
	/// <summary>
	/// SurvivalPopupGUI rewrites several of these at draw time: the timer rect's x, the text
	/// group's height, and the powerups group's y and height.
	/// </summary>
	public Rect survivalPopupTitleRect = new Rect(0,0,10,10);
	public Rect survivalPopupTextGroupRect = new Rect(0,0,10,10);
	public Rect survivalPopupTimerRect = new Rect(0,0,10,10);
	public Rect survivalPopupTextRect = new Rect(0,0,10,10);
	public Rect survivalPopupPowerupsGroupRect = new Rect(0,0,10,10);
	public Rect survivalPopupHealImageRect = new Rect(0,0,10,10);
	public Rect survivalPopupHealTextRect = new Rect(0,0,10,10);
	public Rect survivalPopupKillImageRect = new Rect(0,0,10,10);
	public Rect survivalPopupKillTextRect = new Rect(0,0,10,10);
	public Rect survivalPopupMultiplierImageRect = new Rect(0,0,10,10);
	public Rect survivalPopupMultiplierTextRect = new Rect(0,0,10,10);

	//survivalmode ingame rects
	public Rect survivalTitleRect = new Rect(0,0,100,50);
	public Rect survivalRect = new Rect(70, 70, 150, 50);
	/// <summary>
	/// Its x is forced to the right screen edge every OnGUI, so only y, width and height come from
	/// the inspector.
	/// </summary>
	public Rect survivalStartWaveButton = new Rect(0, 0, 100, 100);
	public Rect survivalScoreRect = new Rect(0, 0, 100, 100);
	public Rect survivalMultiplierRect = new Rect(0, 0, 100, 100);
	public Rect survivalMultiplierTimerRect = new Rect(0, 0, 30, 30);
	
	/// <summary>
	/// Its width is also the left margin that EnsureMarineVisible treats as covered by the panel.
	/// </summary>
	public Rect ingamePanelRect = new Rect(0,0,44,320);
	public Color ingamePanelColor = new Color(0,0,0,0.5f);
	
	public Rect pauseButtonRect = new Rect(0,0,44,44);
	public float pauseToTimerSpacing = 1;
	
	public Rect timerRect = new Rect(0,0,44,44);
	/// <summary>
	/// How many times the inner ring wraps for one sweep of the outer ring; with 8, the inner ring
	/// restarts every eighth of the total time.
	/// </summary>
	public float timerInnerPerOuter = 8;
	public Color timerBackColor = Color.gray;
	public Color timerLeftColor = Color.white;
	public Color timerDangerColor = Color.red;
	public Color genericCooldownColor = Color.red;
	public Color genericCooledDownColor = Color.gray;
	/// <summary>
	/// Multiplies the marine's special colour once its cooldown has fully run out.
	/// </summary>
	public float coolDownReadyDarkening = 0.75f;
	public float darkenStealth = 0.5f;

	
	public float timerToConsumeableSpacing = 2;
	
	public Rect consumeableRect = new Rect(0,0,64,64);
	public Color quickSelectColor = new Color(0,1,0,1);
	public float consumeableSpacing = 4;
	public float consumeableToSpecialSpacing = 1;
	
	public Rect specialRect = new Rect(0,0,44,44);
	
	public Rect shelfSelectedRect = new Rect(0,0,44,44);

	public Rect useCountRect = new Rect(48,48,16,16);

	public Rect texturePopupGroupRect = new Rect(100,30,280,140);
	public Rect texturePopupTitleRect = new Rect(100,10,280,50);
	public Rect texturePopupTextRect = new Rect(12,5,256,40);
	public Rect texturePopupCaptionRect = new Rect(40,5,256,40);
	public Rect texturePopupRect = new Rect(112,50,256,128); 
	public float popupTextureSpacing = 4;

	public Rect skipMessageRect = new Rect(100,280,220,30);

	public Rect waveAnnoncementRect = new Rect(0,0,100,100);
	/// <summary>
	/// The announcement lasts this many seconds at normal time scale, growing from the start scale
	/// to the end scale.
	/// </summary>
	public float waveAnnoncementDuration = 5f;
	public float waveAnnoncementStartScale = 0.001f;
	public float waveAnnoncementEndScale = 2f;
	/// <summary>
	/// Seconds added to the score-multiplier timers when a wave is started early from the timer
	/// button.
	/// </summary>
	public float spawnWaveExtraTime = 5f;
	
	public Rect specialPopupRect = new Rect(-30, -70, 60, 60);
	
	static public bool showSpecial = false;
	
	/// <summary>
	/// Raw input position stored by SetDragSymbols; ShowDragSymbol converts it to GUI space.
	/// </summary>
	private Vector2 dragPosition = Vector2.zero;
	
	public Rect toggleGUIModeRect = new Rect(20, 20, 100, 100);
	public Rect mapZoomRect = new Rect(480-44, 320-44, 44, 44);

	public Color zoomColor = Color.white;
	public Color selectedInShelfColor = Color.white;

	public float highlightCircleMax = 44f;
	public float highlightCircleMin = 16f;

	/// <summary>
	/// Fill colour for the corner timer, supplied by SetTimer.
	/// </summary>
	private Color countdownColor = Color.white;

	private List<SpawnPoint> spawnPoints = new List<SpawnPoint>();

	public static bool skip = false;
	/// <summary>
	/// While showSkipMessage is set, ShowSkipMessage draws the prompt and sets skip on a tap.
	/// </summary>
	public static bool showSkipMessage = false;

	private static string waveText = string.Empty;
	/// <summary>
	/// Seconds left of the current wave announcement; zero or below means none is drawn, and Awake
	/// resets it because it is static.
	/// </summary>
	private static float waveAnnoncementDurationLeft = 0f;
	
	/// <summary>
	/// Set in Awake; SetTimer and ShowWaveAnnoncement dereference it, so calling them before any
	/// InGameGUI has awoken throws.
	/// </summary>
	public static InGameGUI instance = null;
	
	/// <summary>
	/// Fade level from 0 to 1 that Update moves toward 1 while showZoomButton is set and toward 0
	/// otherwise; at a speed of 3 a full fade takes about a third of a second.
	/// </summary>
	private float zoomButtonFade = 1f;
	public float zoomButtonHideSpeed=3.0f;
	[HideInInspector] public bool showZoomButton = true;
	[HideInInspector] public bool zoomEnabled = true;

	/// <summary>
	/// Group selection; the current marine is normally a member and is highlighted separately.
	/// </summary>
	public List<Marine> selectedMarines = new List<Marine>();
	/// <summary>
	/// Index into currentMarine.availableContainers of an armed consumable, or -1 for none;
	/// SelectMarine deploys it on the next marine picked.
	/// </summary>
	private int selectedContainer = -1;
	
	/// <summary>
	/// Static queue of countdown pies for one frame; DrawTimerCountdowns clears it after each
	/// repaint, so callers must add their entries again every frame.
	/// </summary>
	private static List<TimerCountdown> countDowns = new List<TimerCountdown>();
	
	public static void AddTimerCountdown(TimerCountdown tcd) {
		countDowns.Add (tcd);
	}
	/// <summary>
	/// Name prefixes that fix each marine type's panel slot, top to bottom; a marine named
	/// "Sniper2" lands in slot 2.
	/// </summary>
	private static string[] marineOrder = new string[] { "Healer", "Tank", "Sniper", "Mech"};
	/// <summary>
	/// Panel slots indexed like marineOrder; null until the first RegisterMarine, with a null entry
	/// meaning an empty slot.
	/// </summary>
	private static Marine[] marineList = null;
	
	/// <summary>
	/// Once called, the corner timer is drawn every OnGUI with these values.
	/// </summary>
	public static void SetTimer(float timeLeft, float timeTotal, Color color)
	{
		instance.showTimer = true;
		instance.timerTimeLeft = timeLeft;
		instance.timerTimeTotal = timeTotal;
		instance.countdownColor = color;
	}
	
	/// <summary>
	/// Restarts the announcement animation from the beginning, replacing any one already running.
	/// </summary>
	public static void ShowWaveAnnoncement(string text) {
		waveText = text;
		waveAnnoncementDurationLeft = instance.waveAnnoncementDuration;
	}

	/// <summary>
	/// The drag symbol is dropped after one repaint in ShowDragSymbol, so a drag must call this
	/// every frame to stay visible.
	/// </summary>
	public void SetDragSymbols(GUISymbolSetup gss, Vector2 position)
	{
		dragPosition = position;
		dragSymbol = gss;
	}
	
	private TileMap _worldMap;
	public Marine currentMarine;
	
	/// <summary>
	/// Looked up lazily on first use and cached.
	/// </summary>
	private TileMap worldMap { 
		get { 
			if (_worldMap == null)  { 
				_worldMap = (TileMap)FindObjectOfType(typeof(TileMap)); 
			} 
			return _worldMap;
		} 
	}
	
	private InGameState _inGameState;
	private CameraController _camController;
	
	/// <summary>
	/// Cached lazily; if no InGameState exists, OnGUI returns at once and the lookup runs again on
	/// the next call.
	/// </summary>
	private InGameState inGameState { 
		get { 
			if (_inGameState == null)  { 
				_inGameState = (InGameState)FindObjectOfType(typeof(InGameState));
			} 
			return _inGameState;
		} 
	}
	
	/// <summary>
	/// Taken from the same GameObject as this component.
	/// </summary>
	private CameraController camController {
		get { 
			if (_camController == null) { 
				_camController = GetComponent<CameraController>();
			} 
			return _camController;
		} 
	}

	public void ExecuteTap(Vector3 mapPosition)
	{
		worldMap.GetTileFromPos(mapPosition);
	}
	
	/// <summary>
	/// index is a panel slot; empty slots are ignored, and otherwise the marine is selected and the
	/// camera brought to it if needed.
	/// </summary>
	public void ClickOnMarineIcon(int index)
	{
		Marine marine = OrderToMarine(index);
		if (marine == null) {
			return;
		}
		
		SelectMarine(marine);
		
		EnsureMarineVisible(marine);
	}
	
	private void EnsureMarineVisible(Marine marine)
	{

		// Some margins...
		Rect displayWithoutGUI = new Rect(0, 0, Screen.width, Screen.height);
		// The visible area leaves out the left panel: with a 44-wide panel on a 480-wide screen it
		// spans x 44 to 480. A marine whose GUI position falls outside it gets the camera centred
		// on it.
		displayWithoutGUI = new Rect(ingamePanelRect.width, 0, Screen.width-ingamePanelRect.width, Screen.height);

		Vector3 marineGUIHighlightPos = MarineGUIPosition(marine);
		if (!displayWithoutGUI.Contains(marineGUIHighlightPos)) {
			camController.CenterScreenOnPos(marine.GetVisualPosition());
		}
	}
	
	public void ExecuteDoubleTapOnMarine()
	{
		// Replaces the whole selection with every selectable marine whose position is on screen.
		selectedMarines = GetMarinesWithinScreen();
	}
	
	public void Deselect()
	{
		currentMarine = null;
		selectedMarines.Clear();
	}
	
	/// <summary>
	/// When a consumable is armed, picking a marine it can be deployed on uses the consumable on
	/// that marine and disarms it, leaving the selection unchanged. Otherwise a different marine
	/// becomes current; picking the current marine again does nothing.
	/// </summary>
	public void SelectMarine(Marine marine)
	{
		
		if (currentMarine != null && marine != null) {
			if (selectedContainer >= 0) {
				ConsumeableContainer container = currentMarine.availableContainers[selectedContainer];
				if (container != null) {
					DeployableObject deployable = container.GetDeployableObject();
					if (deployable != null  && deployable.CanDeployOnActor(marine)) {
						Debug.Log("SelectedContainer " + selectedContainer);
						currentMarine.DeployContainerFromGUI(marine, Vector3.zero, selectedContainer, Actor.GetPathPriority());
						selectedContainer = -1;
						return;
					}
				}
			}
		}
												
		if (currentMarine != marine) {
			// Switching marines cancels a shown special on the marine that is losing focus.
			if (showSpecial) {
				if (currentMarine != null) {
					currentMarine.specialActive = false;
				}
				showSpecial = false;
			}
			selectedContainer = -1;
			
			// If the new marine already belongs to the group, the group is kept and only its
			// leader changes.
			if (!selectedMarines.Contains(marine)) {
				selectedMarines.Clear();
				selectedMarines.Add(marine);
			}
			
			currentMarine = marine;
			if (currentMarine != null) {
				// The stealth variant of the selection sound plays when the marine is stealthed.
				SoundManager.Play(currentMarine.IsStealthed()?currentMarine.soundSelectedStealth:currentMarine.soundSelected, currentMarine.GetVisualPosition());
			}
		}
	}
	
	/// <summary>
	/// Drops the actor from the current selection, its first entry in the group and its panel slot,
	/// so the panel no longer draws its icon.
	/// </summary>
	public void RemoveReferencesToActor(Actor actor)
	{
		if (currentMarine == actor)
		{
			currentMarine = null;
		}
			
		for (int i = 0; i < selectedMarines.Count; i++)
		{
			if(selectedMarines[i] == actor)
			{
				selectedMarines.RemoveAt(i);
				break;
			}
		}
		
		if (marineList == null)
		{
			return;
		}
		
		for (int i = 0; i < marineList.Length; i++)
		{
			if(marineList[i] == actor)
				marineList[i] = null;
		}
	}
	
	/// <summary>
	/// The popup appears only when no higher-priority screen (victory, defeat, pause, skip message)
	/// is active, and stays until ClearPopup.
	/// </summary>
	public void ShowPopup(Texture2D[] textures, string title, string text, string caption)
	{
		showPopup = true;
		popupTextures = textures;
		popupTitle = title;
		popupText = text;
		popupCaption = caption;
	}
	public void ClearPopup()
	{
		showPopup = false;
		popupTextures = null;
		popupTitle = string.Empty;
		popupText = string.Empty;
		popupCaption = string.Empty;
	}
	
	void Awake()
	{
		// Must run before any static call that reaches instance.
		instance = this;
		
		// Styles are looked up once by name from the two skins and cached for every OnGUI.
		ingamePanel = skin.GetStyle("InGamePanel");
		retreatButton = skin.GetStyle("RetreatButton");
		consumeableButton = skin.GetStyle("Consumeable");
		skipMessage = skin.GetStyle("SkipMessage");
		
		popupBackground = popupSkin.GetStyle("PopupFrame");
		popupButton = popupSkin.GetStyle("PopupButton");
		victoryTitle = popupSkin.GetStyle("VictoryTitle");
		defeatTitle = popupSkin.GetStyle("DefeatTitle");
		defeatText = popupSkin.GetStyle("DefeatText");
		victoryInfo = popupSkin.GetStyle("VictoryInfo");
		victoryValue = popupSkin.GetStyle("VictoryValue");
		victoryBonus = popupSkin.GetStyle("VictoryBonus");
		
		moreStarsInfo = popupSkin.GetStyle("MoreStarsInfo");
		moreStarsValue = popupSkin.GetStyle("MoreStarsValue");
		
		pauseText = popupSkin.GetStyle("PauseText");

		infoText = popupSkin.GetStyle("InfoText");
		
		texturePopupCaption = popupSkin.GetStyle("Caption");
		texturePopupTitle = popupSkin.GetStyle("InfoTitle");
		
		dragSymbol = null;
		
		showPopup = false;
		showSpecial = false;
		
		// DrawCooldownPie changes the texture, angle and colours on every call, so it works on a
		// copy instead of the shared material asset; OnDestroy destroys the copy.
		clonedCooldownMaterial = new Material(cooldownMaterial.shader);
		clonedCooldownMaterial.CopyPropertiesFromMaterial(cooldownMaterial);
		waveAnnoncementDurationLeft = 0f;
	}
		
	void Start()
	{
		waveTimeObjective = (WaveTimeObjective)FindObjectOfType(typeof(WaveTimeObjective)); 
		
		// Survival levels start paused behind the intro popup until a tap dismisses it in OnGUI.
		if (LevelManager.currCampaign.isSurvival)
		{
			inGameState.Pause(true);
			showingSurvivalPopup = true;
		}
	}

	void OnGUI()
	{
		if (inGameState == null) {
			return;
		}

		// Scaled GUI space is used for the countdown pies and panel; highlights and the drag
		// symbol are drawn with scaling off because their positions come straight from map-to-GUI
		// mapping.
		Screen.ScaleGUI(true);
		DrawTimerCountdowns();
		
		bool highlightSelectedMarines = true;
		GUI.enabled = true;
		// Any modal state hides the selection highlights and, through GUI.enabled, makes the HUD
		// controls non-interactive.
		if (inGameState.victory || inGameState.defeat || showPause || showSkipMessage || showPopup || showingSurvivalPopup)
		{
			highlightSelectedMarines = false;
		}

		Screen.ScaleOff();

		if(highlightSelectedMarines && Event.current.type == EventType.Repaint)
			HighlightSelectedMarines();
		
		Screen.ScaleGUI(true);
		
		GUI.enabled = highlightSelectedMarines;
		
		if (LevelManager.currCampaign.isSurvival)
		{
			survivalStartWaveButton.x = Screen.width - survivalStartWaveButton.width;
			// The invisible start-wave button only responds once waves have started and a current
			// wave exists.
			if(waveTimeObjective.referenceSpawnPoint.currentWave != null && waveTimeObjective.referenceSpawnPoint.wavesStarted && GUI.Button(survivalStartWaveButton, String.Empty, "") )
			{
				// Time until the next scheduled spawn plus the extra time; with 12 s left and an
				// extra 5, the multiplier runs 17 s out of a total of pauseAfterWave + 5.
				float newWaveMultiplierTimer = (waveTimeObjective.referenceSpawnPoint.spawnTime - Time.time) + spawnWaveExtraTime;
				Scoring.ActivateTimerMultipler(
					newWaveMultiplierTimer,
					waveTimeObjective.referenceSpawnPoint.currentWave.pauseAfterWave + spawnWaveExtraTime);
				waveTimeObjective.SpawnNextWave();
				PowerUpMananger.ClearPowerUps();
			}
			
			GUIStyle style = popupSkin.GetStyle("ProgressBonusDesc");
            Vector2 desiredSize = style.CalcSize(new GUIContent(Scoring.survivalScore.ToString()));
			GUI.Label(new Rect(survivalScoreRect.x, survivalScoreRect.y, desiredSize.x, desiredSize.y), Scoring.survivalScore.ToString(), style);
			
			// The multiplier label and its remaining-time pie appear only when the multiplier is
			// above 1.
			if (Scoring.CurrentMultiplier > 1)
			{
				Vector2 multiplierSize = style.CalcSize(new GUIContent("x" + Scoring.CurrentMultiplier));
				GUI.Label(new Rect(survivalMultiplierRect.x, survivalMultiplierRect.y, multiplierSize.x, multiplierSize.y), "x" + Scoring.CurrentMultiplier, style);
				DrawCooldownPie(survivalMultiplierTimerRect, timedObjectiveCooldownTexture, timerLeftColor, timerBackColor, Scoring.MultiplierFactorRemaining); 
			}
		}
		
		if (waveAnnoncementDurationLeft > 0f)
		{
			// phase falls from 1 to 0 as the announcement runs. The scale grows from the start
			// scale to the end scale, and alpha rises from 0 to full at phase 0.5, then falls back
			// to 0. At phase 0.75, alpha is 0.5.
			float phase = Mathf.Clamp01(waveAnnoncementDurationLeft/waveAnnoncementDuration);
			float scale = Mathf.Lerp(waveAnnoncementEndScale, waveAnnoncementStartScale, phase);
			GUIStyle style = popupSkin.GetStyle("WaveText");
			Vector2 desiredSize = style.CalcSize(new GUIContent(waveText));
			Rect textRect =	new Rect(Screen.width*0.5f-desiredSize.x*0.5f, waveAnnoncementRect.y, desiredSize.x, desiredSize.y);
			Color guiColor = GUI.color;
			guiColor.a = phase>0.5f?1-(phase-0.5f)/0.5f:phase/0.5f;
			GUI.color = guiColor;
			
			// Hack scale....
			Matrix4x4 matrix = GUI.matrix;
			// ScaleAroundPivot changes GUI.matrix; the saved matrix is restored right after the
			// label so later drawing is not scaled.
			GUIUtility.ScaleAroundPivot(new Vector2(scale,scale),textRect.center);
			GUI.Label(textRect, waveText, popupSkin.GetStyle("WaveText"));
			
			GUI.matrix = matrix;
			guiColor.a = 1.0f;
			GUI.color = guiColor;
			// The countdown only runs at normal time scale, once a frame (on Repaint). While paused
			// (timeScale 0) or slowed, the announcement stays frozen on screen.
			if(Time.timeScale==1.0f && Event.current.type == EventType.Repaint)
				waveAnnoncementDurationLeft -= Time.deltaTime;
		}
		
		// The panel colour only tints the panel background and is reset to white before its
		// contents are drawn.
		GUI.color = ingamePanelColor;	
		GUIBlocker.BeginGroup(ingamePanelRect, ingamePanel);
		GUI.color = Color.white;
		
		float ySoFar = 0;
		if (GUIBlocker.Button(pauseButtonRect, String.Empty, retreatButton))
		{
			inGameState.Pause(true);
			SoundManager.Play(soundPause);
			showPause = true;
		}
		
		ySoFar += pauseButtonRect.height;
		ySoFar += pauseToTimerSpacing;
		
		// Slot icons are drawn and their click areas registered with their slot index only on
		// Repaint.
		if(Event.current.type == EventType.Repaint)
		{
		// Every slot advances ySoFar, even an empty one, so each type keeps a fixed place. With a
		// 44-high pause button and spacing 1 the first icon sits at 45, and with 64-high icons and
		// spacing 4 the second sits at 113.
		for (int i = 0; i < marineOrder.Length; i++) {
			Rect iconRect = new Rect(consumeableRect.x, ySoFar, consumeableRect.width, consumeableRect.height);
			
			Marine marine = OrderToMarine(i);
			if (marine != null) {
				
				if(marine == currentMarine) {
					Rect shelfRect = shelfSelectedRect;
					// Centres the shelf marker vertically on the icon.
					shelfRect.y = iconRect.y + (iconRect.height - shelfSelectedRect.height) *0.5f;
					GUI.color = selectedInShelfColor;
					GUI.DrawTexture(shelfRect,selectedInShelf);
				}
				GUIBlocker.AddIndexedArea(iconRect, i);
				Texture2D icon = marine.specialGUIIcon;

				GUI.color = marine.specialColor;
				// A stealthed sniper's icon takes the alpha of its current stealth colour.
				if(marine is Sniper && marine.IsStealthed())
					GUI.color = marine.specialColor*new Color(1,1,1,marine.currentStealthColor.a);
				
				GUI.DrawTexture(iconRect, icon);
				ShowIconWithCooldown(marine, iconRect, cooldownTexture, consumeableButton);
				GUI.color = Color.white;
			}
			
			ySoFar += consumeableRect.height;
			if (i < marineOrder.Length - 1) {
				ySoFar += consumeableSpacing;
			}
			else {
				ySoFar += consumeableToSpecialSpacing;
			}
		}
		
		ySoFar += specialRect.height;

		}
		GUIBlocker.EndGroup();
			
		if (showTimer) {
			// The timer is drawn at the top-right, outside the panel group.
			ShowTimer(0);
		}
		
		GUI.enabled = true;
		Screen.ScaleOff();
		if(highlightSelectedMarines)
			ShowDragSymbol();

		Screen.ScaleGUI(false);
		
		// The survival intro takes precedence over every other modal; a tap unpauses the game and
		// marks the intro as dismissed on the wave objective.
		if (LevelManager.currCampaign.isSurvival && showingSurvivalPopup == true)
		{
			SurvivalPopupGUI();
			if (MultiPlatformInput.GetTap())
			{
				showingSurvivalPopup = false;
				inGameState.Pause(false);
				waveTimeObjective.survivalPopupDismissed = true;
			}
		}
		else
		{
			// Only the first matching screen is drawn, in this order: survival end, victory (with
			// the bonus screen first), defeat, pause, skip message, texture popup. Each branch
			// clears the camera's input state so input does not pass through to the map.
			if (LevelManager.currCampaign.isSurvival && (inGameState.victory || inGameState.defeat))
			{
				camController.ClearInputState();
				SurvivalEndGUI();
			}
			else if (inGameState.victory) {
				// The bonus screen stays in front of the victory screen until its OK button clears
				// newProgressBonus.
				if (inGameState.newProgressBonus) {
					camController.ClearInputState();
					BonusGUI();
				}
				else {
					camController.ClearInputState();
					VictoryGUI();
				}
			}
			else if (inGameState.defeat) {
				camController.ClearInputState();
				DefeatGUI();
			}
			else if (showPause) {
				camController.ClearInputState();
				PauseGUI();
			}
			else if (showSkipMessage) {
				camController.ClearInputState();
				ShowSkipMessage();
			}
			else if (showPopup) {
				camController.ClearInputState();
				PopupGUI();
			}
		}
	}
	
	/// <summary>
	/// Draws two rings: the outer one shows the fraction of time left, and the inner one repeats
	/// timerInnerPerOuter times. With 33 s left of 60 and 8 repeats, the outer ring is at 0.55 and
	/// the inner at Repeat(4.4, 1) = 0.4.
	/// </summary>
	private void ShowTimer(float ySoFar) {
		Rect buttonRect = timerRect;
		buttonRect.y = ySoFar;
		buttonRect.x = Screen.width - buttonRect.width;
		
		float phaseLt = Mathf.Clamp01(timerTimeLeft/timerTimeTotal);
		float phaseOut = phaseLt;
		float phaseIn = Mathf.Repeat(phaseLt * timerInnerPerOuter, 1);
		
		float highlightFactor = 1;
		
		// Highlight if the countdown is close
		if (phaseLt == 1) {
			phaseIn = 1; // For sure
		}
		else {
			// In the last 10 seconds the alpha pulses between 0.8 and 1, and because the argument
			// is squared the pulse speeds up toward zero; with 8 s left, cos(4) gives about 0.835.
			float highlightStart = 10-timerTimeLeft;
			if (highlightStart > 0) {
				highlightFactor = Mathf.Cos(highlightStart * highlightStart)*0.1f+0.9f;
			}
		}
		
		Color insideColor = countdownColor;
		insideColor.a = highlightFactor;
		
		DrawCooldownPie(buttonRect, timerOuterTexture, insideColor,  timerBackColor, phaseOut);
		DrawCooldownPie(buttonRect, timerInnerTexture, insideColor,  timerBackColor, phaseIn);
	} 
	
	/// <summary>
	/// Fills the texture as a pie: the angle is the factor times 2π, so 0.25 gives a quarter turn.
	/// _Color is the unfilled colour and _Color2 the filled one. Nothing is drawn without the
	/// cloned material or a texture.
	/// </summary>
	private void DrawCooldownPie(Rect buttonRect, Texture2D texture, Color cooldownColor, Color uncoolColor, float cooldownFactor)
	{
		if (clonedCooldownMaterial == null || texture == null) {
			return;
		}
		Material mat = clonedCooldownMaterial;
		mat.mainTexture = texture;
		mat.SetFloat("_CooldownAngle", cooldownFactor * Mathf.PI * 2);
		mat.SetColor("_Color", uncoolColor);
		mat.SetColor("_Color2", cooldownColor);
		DrawRectWithMaterial(buttonRect, mat);
	}
	
	private static void DrawRectWithMaterial(Rect r, Material mat)
	{
		GL.PushMatrix();
		GL.LoadOrtho();
		mat.SetPass(0);
		
		float pixelSize = 1.0f / Screen.width;
		float pixelSizeY = 1.0f/Screen.height;
		
		// Turns a pixel rect with a top-left origin into the 0-to-1 bottom-left space of
		// LoadOrtho. On a 480×320 screen the rect (436,0,44,44) becomes x 0.908, y 0.8625, width
		// 0.092 and height 0.1375.
		r = new Rect(r.x * pixelSize, 1.0f - (r.y+r.height) * pixelSizeY, r.width * pixelSize, r.height * pixelSizeY);
		
		GL.Begin(GL.QUADS);
		
		// Texture coordinates run with v up, so texture (0,0) lands at the bottom-left corner of
		// the quad.
		GL.TexCoord2(0,0);
		GL.Vertex3( r.xMin, r.yMin , 0);
		GL.TexCoord2(0,1);
		GL.Vertex3(r.xMin, r.yMax , 0);
		GL.TexCoord2(1,1);
		GL.Vertex3(r.xMax, r.yMax , 0);
		GL.TexCoord2(1,0);
		GL.Vertex3(r.xMax, r.yMin , 0);
	
		GL.End();
		GL.PopMatrix();
	}
	
	/// <summary>
	/// Registers the rect with its index unless block is set, then draws a repeat button with the
	/// thumbnail.
	/// </summary>
	private void ShowIcon(Marine marine, Rect r, Texture2D thumb, GUIStyle style, int key, bool block)
	{
		if (!block) {
			GUIBlocker.AddIndexedArea(r, key);
		}
		GUIBlocker.RepeatButton(r, thumb, style);
	}
	
	private void ShowIconWithCooldown(Marine marine, Rect r, Texture2D thumb, GUIStyle style)
	{		
		float cooldownFactor = 0;
	
		// Fraction of the special's cooldown still to run; a 10 s cooldown ending 4 s from now
		// gives 0.4, and a finished one gives 0.
		cooldownFactor = Mathf.Clamp01( (marine.specialCooldownEnds - Time.time) / marine.specialCooldown); 

		Color cooldownColor = genericCooledDownColor;
		// A ready special shows a darkened version of the marine's own colour instead of the
		// generic cooled-down colour.
		if (cooldownFactor == 0) {
			cooldownColor = marine.specialColor*coolDownReadyDarkening;
		}
		Color stealthColor = Color.white;
		// A stealthed marine's stealth alpha is applied to both pie colours.
		if(marine.IsStealthed())
			stealthColor.a = marine.currentStealthColor.a;
		DrawCooldownPie(r, thumb, cooldownColor*stealthColor, genericCooldownColor*stealthColor, cooldownFactor);
	}

	private void DrawTimerCountdowns() {
		// The early return on other events keeps queued entries until the repaint, so each entry
		// is drawn exactly once.
		if (Event.current.type != EventType.Repaint) {
			return;
		}
		for (int i = 0; i < countDowns.Count; i++) {
			TimerCountdown tcd = countDowns[i];
			Vector2 pos = Screen.MapToGUI(tcd.position);
			// Pie size follows camera zoom through CamGUIScaleSize, centred on the target's GUI
			// position.
			float size = tcd.size * camController.CamGUIScaleSize();
			Rect backRect = new Rect(pos.x - size*0.5f, pos.y - size*0.5f, size, size);
			DrawCooldownPie(backRect, timedObjectiveCooldownTexture, tcd.frontColor, tcd.backColor, tcd.phase);
		}
		countDowns.Clear();
	}
	 

	/// <summary>
	/// Group members other than the current marine get the group colour first. The current marine
	/// is drawn last, on top, using the drag symbol's selection texture, size and colour while a
	/// drag shows one, or highlightColor otherwise. Each colour is also written back to the
	/// marine's selectedColor.
	/// </summary>
	private void HighlightSelectedMarines() {
		// Highlight selections
	
		float scaleSize = camController.CamGUIScaleSize();
		
		float circleSize = highlightCircleMax*scaleSize;
		Rect r = new Rect(0, 0, circleSize, circleSize);
		Texture2D highlighter = marineHighlight;
		
		GUI.color = groupHighlightColor;
		
		for (int i = 0; i < selectedMarines.Count; i++) {
			Marine marine = selectedMarines[i];
			if (marine == currentMarine) {
				continue;
			}
			marine.selectedColor = groupHighlightColor;
			ShowMarineHighlight(marine, r, highlighter);
		}
		
		Color mainColor = highlightColor;
		if (dragSymbol != null && dragSymbol.selection != null) {
			mainColor = dragSymbol.selectionColor;
			r = new Rect(0, 0, dragSymbol.selectionSize*scaleSize, dragSymbol.selectionSize*scaleSize);
			highlighter = dragSymbol.selection;
		}
		
		GUI.color = mainColor;
		ShowMarineHighlight(currentMarine, r, highlighter);
		if (currentMarine!=null) {
			currentMarine.selectedColor = mainColor;
		}
		GUI.color = Color.white;
	} 
	
	private void ShowMarineHighlight(Marine m, Rect highlightRect, Texture2D thumb) {
		if (m == null){
			return;
		}
		
		Vector2 highlightPos = MarineGUIPosition(m);
		Rect r = highlightRect;
		
		// Centres the highlight on the marine's GUI position.
		r.x = highlightPos.x - highlightRect.width * 0.5f;
		r.y = highlightPos.y - highlightRect.height * 0.5f;
		
		if(m.IsStealthed())
			GUI.color *= new Color(1,1,1,m.currentStealthColor.a);
		
		GUI.DrawTexture(r, thumb);
	}
	
	GUISymbolSetup dragSymbol;
	
	private void ShowDragSymbol()
	{
		if (dragSymbol != null) {
			Vector2 pos = Screen.ScreenToGUI(dragPosition);
			// Converts between the two y conventions: GUI y runs top-down while the input position
			// runs bottom-up.
			pos.y = Screen.height - pos.y;
			dragSymbol.DrawEndSymbol(pos, camController.CamGUIScaleSize());
			// Clearing only after a repaint keeps the symbol alive through layout events of the
			// same frame.
			if(Event.current.type == EventType.Repaint) //Only clear it once it had a chance to draw
				dragSymbol = null;
		}
	}
	
	private Vector2 MarineGUIPosition(Marine m)
	{
		return Screen.MapToGUI(m.GetVisualPosition());
	}
	
	private void Update() {
		
		// Editor-only keys: v forces victory and d forces defeat.
		if (Application.isEditor) {
			//Hack victory-defeat
			if (Input.GetKeyDown("v")) {
				inGameState.Victory();
			}
			if (Input.GetKeyDown("d")) {
				inGameState.Defeat("Defeat by cheating");
			}
		}
		
		if (showZoomButton){
			zoomButtonFade += zoomButtonHideSpeed * Time.deltaTime;
		}else{
			zoomButtonFade -= zoomButtonHideSpeed * Time.deltaTime;
		}
		zoomButtonFade = Mathf.Clamp01(zoomButtonFade);
	}

	/// <summary>
	/// The bonus being displayed, peeked without being consumed; the OK button is what finally
	/// takes it from ProgressManager.
	/// </summary>
	ProgressBonus currentBonus;
	private void BonusGUI()
	{
		if (LevelManager.currMission == null) return;
		
		Rect group = ScaledGUIBlockerGroup(progressBonusRect, 2, popupBackground);

		string text;
		GUIStyle bonusTitle = popupSkin.GetStyle("ProgressBonusTitle");
		GUIStyle bonusText = popupSkin.GetStyle("ProgressBonusText");
			
		text = "congratulations!".ToUpper();
		Vector2 desiredSize = bonusTitle.CalcSize(new GUIContent(text));
		
		// Each row is centred: with a 400-wide popup and 180-wide text, x is 110.
		GUI.Label(new Rect(progressBonusRect.width*0.5f-desiredSize.x*0.5f, progressBonusCongratRect.y, desiredSize.x, desiredSize.y), text, bonusTitle);
		
		if (currentBonus == null) {
			currentBonus = ProgressManager.PeekUnreportedBonus();
		}
		
		if (currentBonus != null) {
			text = "You just reached "+currentBonus.starsRequired+" stars";
			desiredSize = bonusText.CalcSize(new GUIContent(text));
			GUI.Label(new Rect(progressBonusRect.width*0.5f-desiredSize.x*0.5f, progressBonusEarnedRect.y, desiredSize.x, desiredSize.y), text, bonusText);
			
			text = "and unlocked the \""+currentBonus.bonusName+"\" achievement";
			desiredSize = bonusText.CalcSize(new GUIContent(text));
			GUI.Label(new Rect(progressBonusRect.width*0.5f-desiredSize.x*0.5f, progressBonusTitleRect.y, desiredSize.x, desiredSize.y), text, bonusText);
			
			text = "This gives you";
			desiredSize = bonusText.CalcSize(new GUIContent(text));
			GUI.Label(new Rect(progressBonusRect.width*0.5f-desiredSize.x*0.5f, progressBonusDescRect.y, desiredSize.x, desiredSize.y), text, bonusText);
			
			// The description goes one row below "This gives you", using that row's measured
			// height.
			float nextRowDelta = desiredSize.y;
			
			text = currentBonus.description;
			desiredSize = bonusText.CalcSize(new GUIContent(text));
			GUI.Label(new Rect(progressBonusRect.width*0.5f-desiredSize.x*0.5f, progressBonusDescRect.y+nextRowDelta, desiredSize.x, desiredSize.y), text, bonusText);
		}
		
		// The OK button is centred using the button style's fixed size.
		if (GUIBlocker.Button(new Rect(progressBonusRect.width*0.5f-popupButton.fixedWidth*0.5f, progressBonusOKButtonRect.y, popupButton.fixedWidth, popupButton.fixedHeight), "ok".ToUpper(), popupButton)) {
			inGameState.newProgressBonus = false;
			ProgressManager.GetUnreportedBonus();
		}
		
		GUIBlocker.EndGroup();
	}
	
	private void VictoryGUI()
	{
		if (LevelManager.currMission == null) return;
		
		Rect group = ScaledGUIBlockerGroup(victoryRect, 2, popupBackground);
		
		GUI.Label(victoryTitleRect, "VICTORY", victoryTitle);
		
		int scoreToBeat = 0;
		MissionContainer mc = LevelManager.currMission.container;
		// With one star the hint shows the two-star score, and with two stars the three-star
		// score; any other star count leaves scoreToBeat at 0 and hides the hint.
		if (Scoring.stars == 1) {
			scoreToBeat = mc.scoreForTwoStars;
		}
		else if (Scoring.stars==2) {
			scoreToBeat = mc.scoreForThreeStars;
		}
		if (scoreToBeat > 0) {
			GUI.Label(moreStarsRect, "To get "+(Scoring.stars+1)+" stars on this map, score", moreStarsInfo);
			// Label and value share one rect; the two styles keep them apart.
			GUI.Label(moreStarsRect, string.Empty+scoreToBeat, moreStarsValue);
		}
		
		int showStars = Scoring.stars;
		if (showStars > 0) {
			
			// The stars are centred in the popup: three 40-wide stars with spacing 10 span 140, so
			// in a 452-wide popup the first starts at 156.
			float totalStarWidth = showStars * oneStarRect.width + (showStars-1)*starSpacing;
			float starStartX = (victoryRect.width-totalStarWidth)*0.5f;
			for (int i = 0; i < showStars; ++i) {
				Rect showStarRect = oneStarRect;
				showStarRect.x = starStartX;
				GUI.DrawTexture(showStarRect, starTexture);
				starStartX += oneStarRect.width + starSpacing;
			}
		}
		
		GUI.Label(scoreInfoLine1Rect, "Time score:", victoryInfo);
		GUI.Label(scoreInfoLine1Rect, string.Empty+Scoring.timeScore, victoryValue);
		
		GUI.Label(scoreInfoLine2Rect, "Health score:", victoryInfo);
		GUI.Label(scoreInfoLine2Rect, string.Empty+Scoring.healthScore, victoryValue);
		
		GUI.Label(scoreInfoLine3Rect, "Total Score:", victoryInfo);
		GUI.Label(scoreInfoLine3Rect, string.Empty+Scoring.score, victoryValue);
		
		if (GUIBlocker.Button(leftRect, "Restart".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			inGameState.Retry("Victory");
		}
		
		if (GUIBlocker.Button(rightRect, "Complete\nMission".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			Application.LoadLevel("Main");
		}
		
		GUIBlocker.EndGroup();
	}
	
	private void DefeatGUI()
	{
		// Two buttons are laid out: Quit on the left, Restart on the right.
		Rect group = ScaledGUIBlockerGroup(popupRect, 2, popupBackground);

		GUI.Label(defeatTitleRect, "Mission Failed".ToUpper(), defeatTitle);
		
		GUI.Label(defeatInfoRect, inGameState.defeatReason, defeatText);
		
		if (GUIBlocker.Button(leftRect, "Quit".ToUpper(), popupButton)) { 
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			inGameState.Retreat("Defeat");
		}
		if (GUIBlocker.Button(rightRect, "Restart".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			inGameState.Retry("Defeat ");
		}
		
		GUIBlocker.EndGroup();
	}
	
	bool showingSurvivalPopup = false;
	private void SurvivalPopupGUI()
	{
		// Writes to several survival rect fields while drawing so the text and images flow from
		// measured text sizes.
		Rect group = ScaledGUIBlockerGroup(survivalPopupRect, 1, popupBackground);
		
		string text = "Survival mode";
		Vector2 desiredSize = texturePopupTitle.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupRect.width * 0.5f - desiredSize.x * 0.5f, survivalPopupTitleRect.y, desiredSize.x, desiredSize.y), text.ToUpper(), texturePopupTitle);
	
		GUI.BeginGroup(survivalPopupTextGroupRect);
		
		text = "Tap the timer ";
		desiredSize = texturePopupCaption.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupTextRect.x, survivalPopupTextRect.y, desiredSize.x, desiredSize.y), text, texturePopupCaption);
		
		// The timer image sits inline right after the measured first text, and the following text
		// starts after the image.
		survivalPopupTimerRect.x = desiredSize.x + survivalPopupTextRect.x;
		GUI.DrawTexture(survivalPopupTimerRect, timerImage);
		
		float ySoFar = 0f;
		text = " to summon a new wave and";
		Vector2 desiredSize2 = texturePopupCaption.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupTextRect.x+desiredSize.x+survivalPopupTimerRect.width, survivalPopupTextRect.y, desiredSize2.x, desiredSize2.y), text, texturePopupCaption);
		
		ySoFar += survivalPopupTimerRect.y+survivalPopupTimerRect.height;
		text = "activate x2 score multiplier";
		desiredSize = texturePopupCaption.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupTextGroupRect.width*0.5f-desiredSize.x*0.5f, ySoFar, desiredSize.x, desiredSize.y), text, texturePopupCaption);
		
		ySoFar += desiredSize.y +5;
		text = "(This despawns all powerups)";
		desiredSize = texturePopupCaption.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupTextGroupRect.width*0.5f-desiredSize.x*0.5f, ySoFar, desiredSize.x, desiredSize.y), text, texturePopupCaption);
		ySoFar += desiredSize.y;
		
		// The text group's height is set to the measured content, so the powerups group below
		// starts where the text ends and fills the rest of the popup.
		survivalPopupTextGroupRect.height = ySoFar;
		
		GUI.EndGroup();
		
		survivalPopupPowerupsGroupRect.y = survivalPopupTextGroupRect.y+survivalPopupTextGroupRect.height;
		survivalPopupPowerupsGroupRect.height = survivalPopupRect.height - survivalPopupPowerupsGroupRect.y;
		GUI.BeginGroup(survivalPopupPowerupsGroupRect);
		
		// The heal image is raised by a quarter of its height.
		GUI.DrawTexture(new Rect(survivalPopupHealImageRect.x, survivalPopupHealImageRect.y-(survivalPopupHealImageRect.height*0.25f),survivalPopupHealImageRect.width,survivalPopupHealImageRect.height), healImage);
		text = "Heal All";
		desiredSize = texturePopupCaption.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupHealTextRect.x, survivalPopupHealTextRect.y, desiredSize.x, desiredSize.y), text, texturePopupCaption);
		
		GUI.DrawTexture(survivalPopupKillImageRect, killImage);
		text = "Kill All";
		desiredSize = texturePopupCaption.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupKillTextRect.x, survivalPopupKillTextRect.y, desiredSize.x, desiredSize.y), text, texturePopupCaption);
		
		GUI.DrawTexture(survivalPopupMultiplierImageRect, mulitplierImage);
		text = "20 sec. x2 Score";
		desiredSize = texturePopupCaption.CalcSize(new GUIContent(text));
		GUI.Label(new Rect(survivalPopupMultiplierTextRect.x, survivalPopupMultiplierTextRect.y, desiredSize.x, desiredSize.y), text, texturePopupCaption);
		
		GUI.EndGroup();
		
		GUI.EndGroup();

	}
	
	private void SurvivalEndGUI()
	{
		Rect group = ScaledGUIBlockerGroup(victoryRect, 2, popupBackground);

		GUI.Label(survivalTitleRect, "Survival".ToUpper(), victoryTitle);
	
		// The three score lines are placed relative to survivalRect instead of the popup itself.
		GUI.BeginGroup(survivalRect);

		GUI.Label(scoreInfoLine1Rect, "Wave:", victoryInfo);
		GUI.Label(scoreInfoLine1Rect, string.Empty+Scoring.wave, victoryValue);
		
		GUI.Label(scoreInfoLine2Rect, "Creep score:", victoryInfo);
		GUI.Label(scoreInfoLine2Rect, string.Empty+Scoring.survivalScore, victoryValue);

		GUI.Label(scoreInfoLine3Rect, "Total Score:", victoryInfo);
		GUI.Label(scoreInfoLine3Rect, string.Empty+Scoring.score, victoryValue);
		GUI.EndGroup();

		if (UnityEngine.GUI.Button(leftRect, "Restart".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			inGameState.Retry("Retry");
		}

		if (GUIBlocker.Button(rightRect, "Complete\nMission".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			Application.LoadLevel("Main");
		}
		GUIBlocker.EndGroup();
	}
	
	/// <summary>
	/// Centres parentRect on the screen. When updateButtons is set, it sizes all three buttons to
	/// fit "RESTART", bottom-aligns them and spaces them evenly. In a 452-wide popup with two
	/// 100-wide buttons and border 8, the free space is 236 and the gap about 78.7, so the left
	/// button sits at 86.7 and the right at 265.3.
	/// </summary>
	private void UpdateButtonSize(ref Rect parentRect, int noOfButtons, bool updateButtons) 
	{
		parentRect.x = (Screen.width-parentRect.width)*0.5f;
		parentRect.y = (Screen.height-parentRect.height)*0.5f;
		
		if (updateButtons) {
				
			Vector2 desiredSize = popupButton.CalcSize(new GUIContent("RESTART"));
			
			rightRect.width = desiredSize.x; middleRect.width = rightRect.width; leftRect.width = rightRect.width;
			rightRect.height = desiredSize.y; middleRect.height = rightRect.height; leftRect.height = rightRect.height;
			rightRect.y = parentRect.height-leftRect.height-buttonDistanceFromBottom; middleRect.y = rightRect.y; leftRect.y = rightRect.y;
			
			float restSpace = parentRect.width - (noOfButtons * desiredSize.x) - popupWindowBorder * 2;
			
			float spaceBetweenButtons = restSpace / (noOfButtons +1);
			
			leftRect.x = spaceBetweenButtons + popupWindowBorder;
			
			float accSpace = leftRect.x + spaceBetweenButtons + desiredSize.x;
			
			// The middle button is only placed with three or more buttons; otherwise the right
			// button follows the left directly.
			if (noOfButtons > 2) {
				middleRect.x = accSpace;
				
				accSpace += spaceBetweenButtons + desiredSize.x;
			}
			
			rightRect.x = accSpace;
		}
	}
	
	private void OnDestroy()
	{
		if (clonedCooldownMaterial!=null) {
			Destroy(clonedCooldownMaterial);
		}
	}
	
	private void PauseGUI()
	{
		// Three buttons are laid out, so the middle slot holds Restart between Quit and Continue.
		Rect group = ScaledGUIBlockerGroup(menuRect, 3, popupBackground);

		GUI.Label(pauseTitleRect, "Game paused".ToUpper(), pauseText);

		if (GUIBlocker.Button(leftRect, "Quit".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			inGameState.Retreat("Menu");
		}

		if (GUIBlocker.Button(middleRect, "Restart".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			inGameState.Retry("Menu");
		}
		
		if (GUIBlocker.Button(rightRect, "Continue".ToUpper(), popupButton)) {
			inGameState.Pause(false);
			GUIUtil.PlayGenericButton();
			// Continue unpauses and hides the pause screen; Quit and Restart hand off to
			// InGameState.
			showPause = false;
		}
		
		GUIBlocker.EndGroup();
	}
	
	bool showPause = false;
	
	private Vector3 MapToScreen(Vector3 mapPos) {
		return camera.WorldToScreenPoint(mapPos);
	}
	
	/// <summary>
	/// Sizes the popup to its content. The width is the largest of the title template, the title
	/// text, the combined texture widths and the caption. The height grows by how far the wrapped
	/// text exceeds the template text rect, and the parts below are shifted down by the same
	/// amount.
	/// </summary>
	private void PopupGUI()
	{
		Vector2 desiredSize = texturePopupTitle.CalcSize(new GUIContent(popupTitle.ToUpper()));
		
		float newPopupRectWidth = Mathf.Max(texturePopupTitleRect.width, desiredSize.x); // max width
		
		// get the max texture width
		float maxTextureWidth = 0;
		
		if (popupTextures != null && popupTextures.Length > 0) {
			maxTextureWidth = texturePopupRect.width * popupTextures.Length;
			newPopupRectWidth = Mathf.Max(newPopupRectWidth, maxTextureWidth);
			
			if (popupCaption != null && popupCaption != String.Empty) {
				// check caption
				Vector2 captionDesiredSize = texturePopupCaption.CalcSize(new GUIContent(popupCaption));
				newPopupRectWidth = Mathf.Max(captionDesiredSize.x, newPopupRectWidth);
			}
		}
		
		// get the desiredheight from the text
		float desiredHeight = infoText.CalcHeight(new GUIContent(popupText), newPopupRectWidth);
		// The growth is measured from the template text rect: with two 256-wide textures the width
		// is 512, so the 280-wide template group grows by 256 to 536.
		float newWidth = newPopupRectWidth - texturePopupTextRect.width;
		float newHeight = desiredHeight - texturePopupTextRect.height;
		
		Rect texturePopupCaptionRectCopy = texturePopupCaptionRect;
		texturePopupCaptionRectCopy.y += newHeight;
		Rect texturePopupRectCopy = texturePopupRect;
		texturePopupRectCopy.y += newHeight;
		
		// Without textures the caption area below the text is cut off; with textures but no
		// caption only the caption strip below the images is removed.
		if (popupTextures == null || popupTextures.Length == 0) {
			newHeight -= texturePopupCaptionRect.yMax - texturePopupTextRect.yMax;
		}
		else if (popupCaption == null || popupCaption == String.Empty) {
			newHeight -= texturePopupCaptionRect.yMax - texturePopupRect.yMax;
		}
		
		Rect groupRect = texturePopupGroupRect;
		groupRect.width += newWidth;
		groupRect.height += newHeight;
		
		groupRect.x = (Screen.width-groupRect.width)*0.5f;
		groupRect.y = (Screen.height-groupRect.height)*0.5f;
		
		// Opens a plain GUI group, which is why it is closed with GUI.EndGroup at the end.
		ScaledGUIBlockerGroup(groupRect, 1, popupBackground, false);
				
		if (popupTitle != null) {
			GUI.Label(texturePopupTitleRect, popupTitle.ToUpper(), texturePopupTitle);
		}
		
		if (popupText != null && popupText != string.Empty) {
			GUI.Label(texturePopupTextRect, popupText, infoText);
		}
		
		
		if (popupTextures != null && popupTextures.Length > 0) {
			for (int i = 0; i < popupTextures.Length; i++) {
				
				Rect imageRect = texturePopupRectCopy;
				// The images are centred around the template x: with three 256-wide images and
				// spacing 4, they sit at x−260, x and x+260.
				imageRect.x =  texturePopupRectCopy.x - ((popupTextures.Length-1)*((texturePopupRectCopy.width+popupTextureSpacing)*0.5f)) + (popupTextureSpacing+texturePopupRectCopy.width)*i;
				GUI.DrawTexture(imageRect, popupTextures[i]);
			}
			
			GUI.Label(texturePopupCaptionRectCopy, popupCaption, texturePopupCaption);
		}
		
		GUI.EndGroup();
	}
	
	private void ShowSkipMessage()
	{
		// first check if we need to dismiss the message
		if (Event.current.type == EventType.Layout) {
			if (MultiPlatformInput.GetTap()) {
				skip = true;	
			}	
		}
		
		GUI.Label(skipMessageRect, "Tap to start", skipMessage);
	}
	
	/// <summary>
	/// Unlike EnsureMarineVisible, this counts the whole screen, including the area under the
	/// panel.
	/// </summary>
	private List<Marine> GetMarinesWithinScreen()
	{
		Rect displayRect = new Rect(0, 0, Screen.width, Screen.height);
		List<Marine> allMarines = Actor.GetMarines();
		List<Marine> inDisplay = new List<Marine>();
		
		for (int i = 0; i < allMarines.Count; i++) {
			Marine marine = allMarines[i];
			if (marine is StaticMarine) {
				// Do not process player characters.. They are not selectable anyway
				continue;
			}
			
			Vector2 marinePos = MarineGUIPosition(marine);
			if (displayRect.Contains(marinePos)) {
				inDisplay.Add(marine);
			}
		}
		
		return inDisplay;
	} 
	
	private Marine OrderToMarine(int index)
	{
		if (marineList == null) {
			return null;
		}
		
		// No bounds check; index must lie between 0 and marineOrder.Length − 1.
		return marineList[index];
	}
	
	/// <summary>
	/// The first matching name prefix decides the slot, and names matching no prefix are ignored. A
	/// later marine with the same prefix replaces the earlier one, so "TankHeavy" would take slot
	/// 1. The list is static and lasts until ClearMarineList.
	/// </summary>
	public static void RegisterMarine(Marine marine)
	{
		int foundIndex = -1;
		string name = marine.name;
		for (int i = 0; i < marineOrder.Length; i++) {
			if (name.StartsWith(marineOrder[i])) {
				foundIndex = i;
				break;
			}
		}
				
		if (foundIndex == -1) {
			return;
		}
		
		if (marineList == null) {
			marineList = new Marine[marineOrder.Length];
			for (int i = 0; i < marineList.Length; i++) {
				marineList[i] = null;
			}
		}
		
		marineList[foundIndex] = marine;
	}
	
	public static void ClearMarineList() {
		marineList = null;
	}
	
	private int MarineToOrder(Marine marine)
	{
		if (marineList == null) {
			return -1;
		}
		
		for (int i = 0; i < marineList.Length; i++) {
			if (marineList[i] == marine) {
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Usage:
	/// Rect popupGroup = ScaledGUIBlockerGroup(popupRect, 2, popupBackground);
	/// ..gui commands..
	/// GUIBlocker.EndGroup();
	/// </summary>
	private Rect ScaledGUIBlockerGroup(Rect rect, int buttons, GUIStyle style, bool blockerGroup = true)
	{
		// Picks the scale from the larger screen side: 2048 or 960 gives 2 (a 960×640 screen
		// doubles), and any other size keeps 1.
		int screenWidth = UnityEngine.Screen.width > UnityEngine.Screen.height ? UnityEngine.Screen.width : UnityEngine.Screen.height;
		float scale =1f;
		switch(screenWidth)
        {
            case 2048: scale = 2f; break;
            case 1024: scale = 1f; break;
            case 960: scale = 2f; break;
            default: break;
        }

		// Update button layout
		UpdateButtonSize(ref rect, buttons, true);
		
		Screen.ScaleScreenOrSkin(true, popupSkin);
		Screen.ScaleScreenOrSkinGUI(true, popupSkin);

		Rect buttonlessRect = GUIUtil.ScaleRect(rect, scale);
		
		// Update button layout, 2x gui size == 1/2x button size
		UpdateButtonSize(ref buttonlessRect, buttons, false);

		// Begin popup group, need this for GUI area blocking
		if (blockerGroup) {
			GUIBlocker.BeginGroup(buttonlessRect, style);
		}
		else {
			GUI.BeginGroup(buttonlessRect, style);
		}
		  
		// Leaves the GUI in the scaled mode that later modal drawing relies on; the caller must
		// still close the group.
		Screen.ScaleOff();
		Screen.ScaleGUI(false);
		return buttonlessRect;
	}
}
