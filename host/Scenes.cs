// What the game's Unity scenes and prefabs would hold, set up as the inspector would: the "Main"
// scene with its managers, menu screens and campaign data. Art and sound are blank placeholders.
using System;
using System.Linq;
using StandIn;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Skin builds one custom style per name, in this order.
	/// </summary>
	public static readonly string[] StyleNames = {
		"AppStoreButton", "AppStoreText", "BackButton", "Background", "BonusText", "CampaignTitle", "Caption", "Consumeable",
		"CreditsButton", "CreditsHeadline", "CreditsPersons", "CreditsTitle", "DeadStar", "DefeatText", "DefeatTitle",
		"EngageButton", "InGamePanel", "InfoText", "InfoTitle", "LiveStar", "MoreStarsInfo", "MoreStarsValue", "ObjectiveText",
		"PauseText", "PopupButton", "PopupFrame", "ProductDescription", "ProgressBonus", "ProgressBonusDesc",
		"ProgressBonusDescription", "ProgressBonusDescriptionInactive", "ProgressBonusDescriptionNew", "ProgressBonusInactive",
		"ProgressBonusNew", "ProgressBonusRequired", "ProgressBonusRequiredInactive", "ProgressBonusRequiredNew",
		"ProgressBonusText", "ProgressBonusTitle", "ProgressList", "ProgressListMarker", "ProgressTotalStars", "RetreatButton",
		"ReturnButton", "ScoreText", "SkipMessage", "StarProgressButton", "StarProgressButtonNew", "SurvivalButton",
		"SurvivalButtonInactive", "UnlockSurvivalButton", "Version", "VictoryBonus", "VictoryInfo", "VictoryTitle",
		"VictoryValue", "WaveText", "CampaignButton", "CampaignButtonBig", "ChapterButton", "ChapterButtonInactive", "LevelButton",
		"LevelButtonInactive",
	};

	/// <summary>Buttons drawn from an image and no text: the image gives their size.</summary>
	static readonly string[] ImageStyles = { "BackButton", "StarProgressButton", "StarProgressButtonNew", "CreditsButton", "LiveStar", "DeadStar", "ProgressListMarker" };

	public static void Register()
	{
		// Each key of Maps is registered as a mission scene next to "Main" and "PathTest".
		Engine.AddScene("Main", BuildMain);
		Engine.AddScene("PathTest", BuildPathTest);
		foreach (string mission in Maps.Keys)
		{
			// The copy gives each lambda its own scene name to pass to BuildMission.
			string scene = mission;
			Engine.AddScene(scene, () => BuildMission(scene));
		}
	}

	public static GameObject Object(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	public static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
	{
		// setup runs on the new component before it is returned, so callers get a configured
		// component back.
		T c = go.AddComponent<T>();
		if (setup != null) setup(c);
		return c;
	}

	/// <summary>
	/// Shared by both skins. Skin reads fonts[0], so BuildMain and BuildMission assign this array
	/// before calling Skin.
	/// </summary>
	static Font[] fonts;

	public static GUISkin Skin(string name)
	{
		GUISkin skin = ScriptableObject.CreateInstance(typeof(GUISkin)) as GUISkin;
		skin.name = name;
		skin.customStyles = Array.ConvertAll(StyleNames, n => {
			GUIStyle s = new GUIStyle { name = n, fontSize = 12, font = fonts[0] };
			// Image-only styles are fixed at 22 by 22 and the popup button at 80 by 40. All other
			// styles keep a free size.
			if (Array.IndexOf(ImageStyles, n) >= 0) { s.fixedWidth = 22; s.fixedHeight = 22; }
			if (n == "PopupButton") { s.fixedWidth = 80; s.fixedHeight = 40; }
			// Each style's background texture is named after the style.
			s.normal.background = Engine.Texture(n);
			return s;
		});
		return skin;
	}

	public static SoundSet Sound(string name, float volume = 1, SpeechCategory category = SpeechCategory.NotSpeech, int priority = 0)
	{
		// The sound prefab is named after the sound, and its two alternative clips add "_a" and
		// "_b". Without extra arguments, it is non-speech with priority 0.
		GameObject prefab = Engine.Prefab(name);
		return Add<SoundSet>(prefab, s => {
			s.volume = volume;
			s.speechCategory = category;
			s.speechPriority = priority;
			s.alternatives = new[] { Engine.Clip(name + "_a", 0.5f), Engine.Clip(name + "_b", 0.5f) };
		});
	}

	static T Container<T>(Transform parent, string label, string flavour) where T : RectContainer
	{
		// The label also names the object.
		return Add<T>(Object(label, parent), c => { c.label = label; c.flavourName = flavour; });
	}

	static ChapterContainer Chapter(Transform parent, string label, string flavour, string music)
	{
		ChapterContainer c = Container<ChapterContainer>(parent, label, flavour);
		c.music = music;
		return c;
	}

	static MissionContainer MissionEntry(Transform parent, string label, bool start, string objectives, params MissionContainer[] dependencies)
	{
		// The flavour drops spaces from the label, so "Hold the Line" becomes
		// "Flavor_HoldtheLine". Every mission shares a par time of 60 and star thresholds of 15000
		// and 22000.
		MissionContainer m = Container<MissionContainer>(parent, label, "Flavor_" + label.Replace(" ", ""));
		m.startMission = start;
		m.objectives = objectives;
		m.bonus = "Well done, $USER: finish under par time.";
		m.parTime = 60;
		m.scoreForTwoStars = 15000;
		m.scoreForThreeStars = 22000;
		m.Dependencies = dependencies;
		return m;
	}

	/// <summary>A campaign prefab: the Campaign with its containers as children, built with the game's own constructors.</summary>
	static Campaign CampaignPrefab(string name, string productKey, Func<Transform, Chapter[]> chapters, Action<CampaignContainer> setup)
	{
		GameObject prefab = Engine.Prefab(name);
		Campaign campaign = Add<Campaign>(prefab);
		// The container label is the upper-cased name, for example "STORY", with flavour
		// "Flavor_Story".
		CampaignContainer container = Container<CampaignContainer>(prefab.transform, name.ToUpper(), "Flavor_" + name);
		container.description = "The " + name + " campaign.";
		// setup runs before Init, so the unlockForFree value it sets is the one Init receives.
		setup(container);
		// The chapters are built under the prefab's transform as the last argument is evaluated,
		// after the campaign container exists.
		campaign.Init(productKey, container.unlockForFree, Engine.Texture(name + "Background"), chapters(prefab.transform), container);
		return campaign;
	}

	public static Campaign[] Campaigns()
	{
		// m1 is the start mission. m3 depends on m2, and m5 depends on both m3 and m4. The first
		// chapter uses a plain container, while the second gets its own music through Chapter.
		Campaign story = CampaignPrefab("Story", "", t => {
			MissionContainer m1 = MissionEntry(t, "First Contact", true, "Kill all creeps.");
			MissionContainer m2 = MissionEntry(t, "Hold the Line", false, "Hold the spots, visit the far end and survive.");
			MissionContainer m3 = MissionEntry(t, "Breach", false, "Kill all creeps.", m2);
			MissionContainer m4 = MissionEntry(t, "Queen", false, "Kill the queen.");
			m4.music = "QueenTheme";
			MissionContainer m5 = MissionEntry(t, "Purge", false, "Kill all creeps.", m3, m4);
			return new[] {
				new Chapter(new[] { new Mission(m1, "m1", "Mission1"), new Mission(m2, "m2", "Mission2") }, Container<ChapterContainer>(t, "OUTPOST", "Flavor_Outpost")),
				new Chapter(new[] { new Mission(m3, "m3", "Mission3"), new Mission(m4, "m4", "Mission4"), new Mission(m5, "m5", "Mission5") }, Chapter(t, "HIVE", "Flavor_Hive", "HiveTheme")),
			};
		}, c => { c.unlockForFree = true; c.music = "StoryTheme"; });
		// Not free: this campaign passes a product key and leaves unlockForFree unset.
		Campaign expansion = CampaignPrefab("Expansion", "com.example.expansion", t => new[] {
			new Chapter(new[] { new Mission(MissionEntry(t, "Outcast", true, "Kill all creeps."), "x1", "Expansion1") }, Container<ChapterContainer>(t, "EXILE", "Flavor_Exile")),
		}, c => { c.lockedName = "EXPANSION (LOCKED)"; c.appStoreProductKey = "com.example.expansion"; c.music = "MissingTrack"; });
		// Each survival entry is a start mission, and each opens a different way: Arena is free,
		// Depot uses the social unlock and Bunker needs a product bought.
		Campaign survival = CampaignPrefab("Survival", "", t => {
			MissionContainer arena = MissionEntry(t, "Arena", true, "Survive.");
			arena.isFree = true;
			MissionContainer depot = MissionEntry(t, "Depot", true, "Survive.");
			depot.socialUnlock = true;
			MissionContainer bunker = MissionEntry(t, "Bunker", true, "Survive.");
			bunker.appStoreProductKey = "com.example.bunker";
			return new[] { new Chapter(new[] { new Mission(arena, "s1", "Survival1"), new Mission(depot, "s2", "Survival2"), new Mission(bunker, "s3", "Survival3") }, Container<ChapterContainer>(t, "ENDLESS", "Flavor_Endless")) };
		}, c => c.unlockForFree = true);
		// isSurvival is set after Init has run.
		survival.isSurvival = true;
		return new[] { story, expansion, survival };
	}

	/// <summary>
	/// Whether a scene may be started directly: a mission scene only while the game's own rules open its mission
	/// (its campaign unlocked; a survival mission free, socially unlocked or bought, as SurvivalMap.Enter decides).
	/// </summary>
	public static bool OpenToStart(string scene)
	{
		// Scenes that are not mission maps, such as Main and PathTest, are always open.
		// Campaigns() builds fresh prefabs on each call.
		if (!Maps.ContainsKey(scene)) return true;
		// A mission is blocked if its campaign is locked. Since && binds tighter than ||, a
		// survival mission is also blocked when it is not free, not socially unlocked and not
		// bought. So Survival1 opens with its campaign, while Survival3 also needs its product
		// bought.
		foreach (Campaign c in Campaigns())
			foreach (Mission m in c.chapters.SelectMany(chapter => chapter.missions).Where(m => m.sceneName == scene))
				if (!c.IsUnlocked() || c.isSurvival && !m.container.isFree && !(m.container.socialUnlock && SaveManager.GetSocialUnlockedSurvival())
					&& !SaveManager.GetProductBuyState(m.container.appStoreProductKey))
					return false;
		// Also reached when no campaign lists the scene.
		return true;
	}

	static void BuildMain()
	{
		// fonts must be set before Skin reads fonts[0].
		fonts = new[] { new Font { name = "Menu_12" }, new Font { name = "Menu_24" } };
		GUISkin skin = Skin("MenuSkin");

		GameObject state = Object("Game State");
		Add<GameState>(state);
		Add<LevelManager>(state, l => { l.campaignPrefabs = Campaigns(); l.showAppStoreText = true; l.showPopups = true; });
		Add<UserManager>(Object("UserManager", state.transform));
		// All progress bonuses are components on this one child object.
		GameObject bonuses = Object("Bonuses", state.transform);
		Add<ProgressManager>(state, p => {
			p.skin = skin;
			// Listed in rising starsRequired order, from 2 to 25.
			p.bonuses = new ProgressBonus[] {
				Add<AimBonus>(bonuses, b => { b.starsRequired = 2; b.bonusName = "Aim"; b.description = "Better aim"; }),
				Add<ArmorBonus>(bonuses, b => { b.starsRequired = 4; b.bonusName = "Armor"; b.description = "Thicker armor"; }),
				Add<SpeedBonus>(bonuses, b => { b.starsRequired = 6; b.bonusName = "Speed"; b.description = "Faster marines"; }),
				Add<HealBonus>(bonuses, b => { b.starsRequired = 9; b.bonusName = "Heal"; b.description = "Stronger heals"; }),
				Add<GrenadeBonus>(bonuses, b => { b.starsRequired = 11; b.bonusName = "Grenade"; b.description = "Bigger grenades"; }),
				Add<HealerRifleBonus>(bonuses, b => { b.starsRequired = 13; b.bonusName = "Healer rifle"; b.description = "Stronger healer rifle"; }),
				Add<MechWeaponBonus>(bonuses, b => { b.starsRequired = 15; b.bonusName = "Mech beam"; b.description = "Stronger mech beam"; }),
				Add<SniperReloadBonus>(bonuses, b => { b.starsRequired = 17; b.bonusName = "Sniper reload"; b.description = "Faster sniper reload"; }),
				Add<StealthBonus>(bonuses, b => { b.starsRequired = 19; b.bonusName = "Stealth"; b.description = "Faster cloaked sniper"; }),
				Add<TankWeaponBonus>(bonuses, b => { b.starsRequired = 22; b.bonusName = "Flamer"; b.description = "Faster flamer"; }),
				Add<TurretBonus>(bonuses, b => { b.starsRequired = 25; b.bonusName = "Turret"; b.description = "Stronger turret"; }),
			};
		});
		Add<SoundManager>(state);
		Add<GUIUtil>(state, g => {
			g.soundGenericButton = Sound("ButtonClick");
			g.soundZoomInMenu = Sound("ZoomIn");
			g.soundZoomOutMenu = Sound("ZoomOut");
			g.loadedFonts = fonts;
		});
		Add<FlavorManager>(state, f => {
			foreach (string n in new[] { "Flavor_Story", "Flavor_Outpost", "Flavor_Hive", "Flavor_FirstContact", "Flavor_Expansion" })
				f.flavors.Add(Engine.Texture(n));
		});
		Add<GridZoomer>(state, g => Art(g));
		Add<AssetBundleManager>(state, a => a.assetBundleName = "bundle");
		Add<AudioSource>(state, a => a.volume = 0.5f);
		Add<MusicPlayer>(state, m => m.menuMusic.music = Engine.Clip("MenuMusic", 120));
		Add<PlaytomicManager>(state, p => { p.gameID = 4242; p.uniqueID = "game-guid"; p.apiKey = "api-key"; });
		Add<KongregateManager>(Object("KongregateManager", state.transform));

		GameObject camera = Object("Main Camera");
		Engine.SetTag(camera, "MainCamera");
		Add<Camera>(camera);

		GameObject screens = Object("GUIStateManager");
		// The screens are children of this object, and the manager starts on the Intro screen.
		Add<GUIStateManager>(screens, m => m.startingState = GUIStateManager.sceneState.Intro);
		Add<Intro>(Object("Intro", screens.transform), s => s.skin = skin);
		Add<Menu>(Object("Menu", screens.transform), s => { s.skin = skin; s.buildVersion = "Version 1.0"; s.nonAppStoreNodeRect = new Rect(110, 130, 130, 40); s.nodeRect = new Rect(60, 130, 120, 40); s.appStoreRect = new Rect(380, 10, 80, 30);
			s.loadScreen = Engine.Texture("LoadScreen"); s.introScreen = Engine.Texture("IntroScreen"); s.starProgressRect = Container<RectContainer>(s.transform, "STARS", ""); });
		Add<MedalRoom>(Object("MedalRoom", screens.transform), s => s.skin = skin);
		Add<CampaignMap>(Object("CampaignMap", screens.transform), s => { s.skin = s.popupSkin = skin; s.imageBackground = Engine.Texture("SlideshowBackground");
			s.appStoreText = "Buy this campaign in the store."; s.flavorImageName = "Flavor_Expansion";
			s.appStoreRect = new Rect(0, 60, 300, 200); s.slideshowPicBackgroundRect = new Rect(0, 0, 140, 140);
			s.slideshowPicRect = new Rect(10, 10, 120, 120); s.slideshowTextRect = new Rect(150, 10, 140, 180); s.appStoreButtonRect = new Rect(150, 150, 100, 30);
		});
		Add<ChapterMap>(Object("ChapterMap", screens.transform), s => { s.skin = skin; s.scoreGroupRect = new Rect(340, 260, 120, 50); s.scoreRect = new Rect(8, 24, 104, 22); });
		Add<SurvivalMap>(Object("SurvivalMap", screens.transform), s => {
			Art(s);
			s.skin = s.popupSkin = skin;
			s.appStoreText = "Unlock in the store.";
			// Images and locked images are listed in the survival chapter's mission order: Arena,
			// Depot, Bunker.
			s.survivalImages = new[] { Engine.Texture("ArenaImage"), Engine.Texture("DepotImage"), Engine.Texture("BunkerImage") };
			s.survivalLockedImages = new[] { Engine.Texture("ArenaLocked"), Engine.Texture("DepotLocked"), Engine.Texture("BunkerLocked") };
			s.survivalImageBackground = new Rect(0, 60, 130, 130);
			s.survivalImage = new Rect(5, 65, 120, 120);
			s.survivalButton = new Rect(0, 200, 130, 30);
			s.survivalUnlockButton = new Rect(0, 0, 60, 20);
			s.appStoreTextRect = new Rect(-420, 240, 410, 30);
		});
		Add<Briefing>(Object("Briefing", screens.transform), s => { s.skin = skin; s.scoreGroupRect = new Rect(300, 230, 120, 50); s.scoreRect = new Rect(8, 24, 104, 22); });
		Add<StarProgressScreen>(Object("StarProgressScreen", screens.transform), s => s.skin = skin);
		Add<CreditsScreen>(Object("CreditsScreen", screens.transform), s => {
			s.skin = skin;
			s.starTexture = Engine.Texture("CreditsStar");
			s.creditsList = new[] {
				new CreditsScreen.CreditsEntry { text = "PROGRAMMING", isHeadline = true },
				new CreditsScreen.CreditsEntry { text = "A. Coder" },
				new CreditsScreen.CreditsEntry { isSeperator = true },
				new CreditsScreen.CreditsEntry { text = "ART", isHeadline = true },
				new CreditsScreen.CreditsEntry { text = "B. Painter" },
			};
		});
	}
}
