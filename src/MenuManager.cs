/*
 * Runs the game's front end as a state machine: it holds the menu state, fades between states,
 * keeps a back-navigation stack and draws each screen with Unity's immediate-mode GUI, including
 * the campaign map, skill wheel, lore journal and time-trial calendar. QueueState records a
 * target; Update then raises the black fade to full and calls SetState, which runs exit actions,
 * updates the stack, runs entry actions and picks music. OnGUI calls one Gui method per state, and
 * each GUIMenuEntry counts itself so Update can wrap the pad selection against the previous pass's
 * entry count. Awake loads the save before Start publishes the static instance and enters Title.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Rewired;

using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Start stores this instance in the static menu field, and code here also reaches the save through
/// it, as LevelComplete does when it writes energy back through menu.GetCurrentSave().
/// </summary>
public class MenuManager : MonoBehaviour 
{
    /// <summary>
    /// Every screen or phase the front end can be in. SetState's switches decide which of these go
    /// on the back stack, what runs on entry and exit, and which music plays.
    /// </summary>
    public enum eState
    {
        Title, 
        Attract,
        NewGame,
        NewDemoGame, 
        ContinueGame, 
        TimeTrialMain, 
        ZoomIntoLevel, 
        Tutorial, 
        BeginLevel, 
        Gameplay,
        Paused, 
        PausedOptions, 
        Options, 
        Language, 
        LevelComplete, 
        CampaignComplete, 
        Map, 
        GameOver, 
        DemoSplash, 
        Credits, 
    
        /// <summary>
        /// Entering Exit calls Application.Quit.
        /// </summary>
        Exit, 
    	/// <summary>
    	/// Means no state: it is the start value of menuState, and the value of menuStateQueued
    	/// whenever nothing is waiting to be entered.
    	/// </summary>
    	Invalid, 
    };

    /// <summary>
    /// Which campaign panel is expanded; Update eases the matching expand weight toward 1 and the
    /// other two toward 0.
    /// </summary>
    public enum eCampaignTab
    {
    	Map, 
    	Skills, 
    	Lore, 
    };

    /// <summary>
    /// Which time-trial entry is expanded; GuiTimeTrialMain eases one weight per tab toward 1 and
    /// the rest toward 0.
    /// </summary>
    public enum eTimeTrialTab
    {
    	Calendar, 
    	Daily, 
    	Weekly, 
    	Monthly, 
    	Custom, 
    };
    
    public float buttonHeight = 50.0f;  //placeholders overwritten at Awake() - see InitUISize()
    public float buttonWidth = 500.0f;

    public float titleHeight = 60.0f;  //placeholders overwritten at Awake() - see InitUISize()
    public float titleWidth = 600.0f;

    public int lockSeed = -1;		//set to -1 for random seed, otherwise locks to a diff seed for debugging

    public GameObject player;
    public GameObject orbitCam;
    public GameObject zoomCam;

    public GameObject messageTemplate;
    public GameObject sfxTemplate;
    public GameObject tutorialObj;

    public AudioClip sfxAccept;
    public AudioClip sfxCancel;
    public AudioClip sfxSelect;
    public AudioClip sfxPurchase;
    public AudioClip sfxPurchaseFail;
    public AudioClip sfxPurchaseRefund;

    public GUIStyle style;
    public GUIStyle stylePadHighlight;
    public GUIStyle styleRightAlign;
    public GUIStyle styleRightPadHighlight;
    public GUIStyle titleStyle;
    public GUIStyle creditsStyle;
    public GUIStyle splashStyle;
    public GUIStyle tutorialStyle;
    public GUIStyle tooltipStyle;
    public GUIStyle greyStyle;
    public GUIStyle messageStyle;
    public GUIStyle loreStyle;
    public GUIStyle loreStyleExpand;
    public GUIStyle loreSubStyle;
    public GUIStyle imageButtonStyle;

    public AnimationCurve loreFadeoff;
    public AnimationCurve totemAnimTweak;

    public IslandGenerator isle = null;

    public Texture knotTexture;
    public Texture knotTextureSquare;
    public Texture knotTextureTriangle;
    public Texture titleTexture;
    public Texture blackTexture;
    public Texture logoTexture;
    public Texture s4cTexture;
    public Texture mouseTexture;

    public Texture softBgTexture;
    public Texture energyTexture;
    public Texture energyEmptyTexture;
    public Texture energyFailTexture;
    public Texture energyEmptyHaloTexture;
    public Texture energyIconTexture;
    public Texture energyCapacityTexture;
    public Texture islandTexture;
    public Texture islandTextureEnemy;
    public Texture islandLinkTexture;
    public Texture tooltipBgTexture;
    public Texture loadingTexture;
    public Texture verticalClaw;

    /// <summary>
    /// Shape of the skill wheel in GuiSkill: curvature is the extra angle in degrees added per tier
    /// along each spiral, and rotation turns the whole wheel.
    /// </summary>
    public float skillCurvature = 10.0f;
    public float skillRotation = 0;

    public AnimationCurve campaignTabTransition; 
    public AnimationCurve campaignPanelTransition; 
    public AnimationCurve energyPipTransition; 
    public AnimationCurve buttonClickTransition; 
    public AnimationCurve loreScrollBounce; 

    /// <summary>
    /// Tint of the rotating halos that DrawHalo puts around the current day, week and month in the
    /// calendar.
    /// </summary>
    public Color guiHaloGlow = Color.cyan;
    /// <summary>
    /// Colour of pulsing obelisk icons on the map and of the lore pieces orbiting the boss island.
    /// </summary>
    public Color obeliskGlow = Color.yellow;

	/// <summary>
	/// Seconds with no logged input on the Title screen before Update queues the Attract video;
	/// LogActivity resets the count.
	/// </summary>
	static float DEMOTIMEOUT = 35.0f;
	/// <summary>
	/// Toggled in Update by a key chord; gates the debug keys, the frame-time graph and the map's
	/// unlock buttons.
	/// </summary>
	static public bool cheats_enabled = false;

	static public int versionMajor = 1;
	static public int versionMinor = 3;
	
	/// <summary>
	/// menuState is only changed at the very end of SetState. menuStateQueued holds the state
	/// Update will enter once the fade reaches full, and menuStateQueuedStep is the stack step
	/// handed on to SetState then.
	/// </summary>
	private MenuManager.eState menuState = MenuManager.eState.Invalid;
	private MenuManager.eState menuStateQueued = MenuManager.eState.Invalid;
	private int menuStateQueuedStep;

    private TutorialMessage.eTip tutorialPendingComplete = TutorialMessage.eTip.none;

    public MusicManager music;
    public FxManager fx;
    public CampaignManager campaign;
    public PlayerPicker playerPicker;
    public Balance balance;
    public GameObject AttractVideo;

    private float timer = 0.0f;
    private float timeInState = 0.0f;
    private float tutorialTimer = 0.0f;
    private float fadeTutorial = 0.0f;
    /// <summary>
    /// Alpha of the full-screen black overlay drawn at the end of OnGUI, where 1 is fully black. It
    /// starts at 1, so the first screen fades in.
    /// </summary>
    public float fade = 1.0f;
    /// <summary>
    /// Seconds between regenerations of the background island on the CampaignComplete and Credits
    /// screens.
    /// </summary>
    public float cycleTime = 3.0f;

    /// <summary>
    /// Index into campaign.islandList of the island chosen on the map, or -1 for none.
    /// GuiTimeTrialMain sets -1, and LevelComplete and BeginLevel treat -1 as a time trial.
    /// </summary>
    private int selectedIsland = -1;
    /// <summary>
    /// The cached index keeps the last valid selection so the Play button can still read its level
    /// status while selectedIslandFade slides it back out after the selection is cleared.
    /// </summary>
    private int selectedIslandCached = -1;
    private float selectedIslandFade = 0.0f;

    /// <summary>
    /// Difficulties for the three time trials. The same value is passed to the island generator and
    /// used as the key when completion is looked up, so the two uses must stay in step.
    /// </summary>
    static float dailyDifficulty = 0.75f;
    static float weeklyDifficulty = 0.9f;
    static float monthlyDifficulty = 1.0f;

    private MenuManager.eCampaignTab currentTab = MenuManager.eCampaignTab.Map;
    private MenuManager.eTimeTrialTab currentTabTT = MenuManager.eTimeTrialTab.Daily;

    /// <summary>
    /// Expand weights in 0..1 for the three campaign panels; Update moves them at 2 per second, so
    /// a tab switch takes half a second.
    /// </summary>
    private float expandWeightMap = 1.0f;
    private float expandWeightSkill = 0.0f;
    private float expandWeightLore = 0.0f;

    private float loreOffset = 0;

    /// <summary>
    /// Expand weights for the time-trial entries, eased in GuiTimeTrialMain at the same rate.
    /// </summary>
    private float expandWeightTTCalendar = 1.0f;
    private float expandWeightTTDaily = 0.0f;
    private float expandWeightTTWeekly = 0.0f;
    private float expandWeightTTMonthly = 0.0f;
    private float expandWeightTTCustom = 0.0f;

    /// <summary>
    /// Month shown by the calendar, starting at the current one; the arrow buttons change it.
    /// calendarPageWeight drives the sweep-in of the grid and may run past 1, the clamped copy
    /// stays in 0..1, and the two bounce values animate the arrows after a click.
    /// </summary>
    private int calendarYear = System.DateTime.Now.Year;
    private int calendarMonth = System.DateTime.Now.Month;
    private float calendarPageWeight = 0.0f;
    private float calendarPageWeightClamped = 0.0f;
    private float calendarNextBounce = 0.0f;
    private float calendarPrevBounce = 0.0f;

    /// <summary>
    /// Shared slowdown request: RequestTimeScale keeps the lowest value asked for, and Update
    /// applies it to Time.timeScale and then lets it recover upward.
    /// </summary>
    private static float timeScale = 1.0f;

    /// <summary>
    /// Seconds since the last input logged through LogActivity, counted with the capped frame
    /// delta.
    /// </summary>
    private float inactivityTime = 0.0f;
    private Vector3 prevMousePosition = Vector3.zero;

    /// <summary>
    /// Size and speed of the Perlin shake applied to the energy bar after FlashEnergy; energyColor
    /// is the flash tint that GuiEnergy eases back to white.
    /// </summary>
    public float energyJitterFreq = 3.0f;
    public float energyJitterDist = 0.01f;
    public Color energyFullColor = Color.cyan;
    private Color energyColor = Color.white;

    /// <summary>
    /// Ring buffer of the last 200 Time.deltaTime values for the debug graph, with debugTimeIndex
    /// as the next slot to write. energyJitter runs from 1 down to 0 after each flash.
    /// </summary>
    private float[] debugTimeDeltas;
    private int debugTimeIndex = 0;
    private float energyJitter = 0;

    /// <summary>
    /// Base size of one energy pip in pixels for a screen 1024 wide; GuiEnergyPip scales it with
    /// the width.
    /// </summary>
    private float energyPixels = 16;

    /// <summary>
    /// State of the centred message box drawn by GuiMessage. messageActive is cleared by its
    /// buttons or by Update; messageFade follows it at 4 per second and also slows the game through
    /// RequestTimeScale.
    /// </summary>
    private Cell messageCell = null;
    private bool messageActive = false;
    private string messageText;
    private string messageOption1;
    private string messageOption2;
    private float messageFade = 0;
    /// <summary>
    /// Tutorial steps in order. The save's tutorialStage indexes this array, and IsInTutorial is
    /// true while the stage is below its length.
    /// </summary>
    public TutorialMessage[] tutorials;

    /// <summary>
    /// Player position captured on entering LevelComplete or GameOver; the end animations move the
    /// player away from here.
    /// </summary>
    private Vector3 lastGameplayPos;

    private SaveGame currentSave;

    /// <summary>
    /// What defeated the player, set through SetKilledBy. The GameOver animation flies toward its
    /// Watchman eye and searches the island for a Watchman when this is null.
    /// </summary>
    private Transform killedBy = null;

    /// <summary>
    /// UV rectangles for drawing a whole texture; the second flips the image vertically.
    /// </summary>
    static Rect wholeUV = new Rect(0,0,1,1);
    static Rect wholeUVupsidedown = new Rect(0,1,1,-1);

    /// <summary>
    /// Pip counts currently drawn by GuiEnergy, eased toward the real energy and maximum so changes
    /// animate rather than jump.
    /// </summary>
    private static float s_energy = 0f;
    private static float s_energyMax = 0f;
    private static Color softBG = new Color(0,0,0,0.4f);
    private static Color softKnot = new Color(0,0,0,0.15f);

    /// <summary>
    /// Journal scroll in pixels: scrollOffset chases scrollOffsetTgt, which the arrow buttons, the
    /// pad and the mouse wheel move.
    /// </summary>
    static float scrollOffset = 0;
    static float scrollOffsetTgt = 0;

    /// <summary>
    /// Panel anchors: each campaign panel sits at its corner position when collapsed and moves to
    /// its centre position when expanded. These start values read Screen at construction;
    /// InitUISize recomputes them, and GuiCampaign moves each corner y to the row of its tab
    /// button.
    /// </summary>
    private Vector2 mapCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.6f);
    private Vector2 mapCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
    private Vector2 journalCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.4f);
    private Vector2 journalCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
    private Vector2 skillCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.8f);
    private Vector2 skillCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);

    /// <summary>
    /// menu is set in Start and rewPlayer, the Rewired player for slot 0, in Awake, so other
    /// classes can reach them without a reference.
    /// </summary>
    public static MenuManager menu;
    public static AgnosticController agController;
    public static Player rewPlayer;

    /// <summary>
    /// Back-navigation stack with the current screen at index 0, so Back goes to index 1.
    /// menuModeDepth mirrors its count and indexes menuModeSelection, letting each depth remember
    /// its own highlighted entry.
    /// </summary>
    private List<eState> menuStack;
    private int menuModeDepth = 0; 
    /// <summary>
    /// menuModeCounter counts GUIMenuEntry calls in the running OnGUI pass; OnGUI copies it into
    /// menuCurrentCount before resetting it, so Update wraps the selection against the previous
    /// pass's total.
    /// </summary>
    private int menuModeCounter = 0; 
    /// <summary>
    /// Focus 0 is the left menu column and 1 the panel beside it. menuModeInputWidth, reset to 1 by
    /// SetState and raised to 2 by an expanded panel, caps how far right focus can move; the focus
    /// time drives the journal claw animation.
    /// </summary>
    private int menuModeInputFocus = 0; 
    private float menuModeInputFocusTime = 0; 
    /// <summary>
    /// Seconds during which pad and keyboard navigation is ignored after a move or a selection, so
    /// one press does not count over many frames.
    /// </summary>
    private float menuInputBlockTimer = 0; 

    /// <summary>
    /// True when a keyboard or joystick was the last active device; it switches highlighting from
    /// mouse hover to the counted selection and hides the cursor in menus.
    /// </summary>
    private bool menuModePad = true; 
    private int[] menuModeSelection = new int[10];
    private int menuModeInputWidth = 1; 
    private int menuCurrentCount = 1; 

    /// <summary>
    /// Sizes are scaled from a 1920x1080 layout: at 1280x720 buttonHeight is 720*50/1080 = 33.3 and
    /// buttonWidth 1280*400/1920 = 266.7. Called in Awake and again on entering Map or
    /// TimeTrialMain, so a resolution change is picked up there.
    /// </summary>
    private void InitUISize()
    {
        //buttonHeight (and therefore most GUI sizes) should be a constant fraction of the vertical screen resolution
        //the button width should not precisely match the Height to Width ratio, or the buttons would be exactly square
        buttonHeight = Screen.height * 50.0f / 1080.0f;
        buttonWidth = Screen.width * 400.0f / 1920.0f;
        titleHeight = Screen.width * 60.0f / 1080.0f;
        titleWidth = titleHeight * 10;

        mapCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.6f);
        mapCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
        journalCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.4f);
        journalCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
        skillCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.8f);
        skillCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);

        InitStyleFontSize(ref style, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref stylePadHighlight, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref styleRightAlign, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref styleRightPadHighlight, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref titleStyle, 48); //48 should match what's set in the editor
        InitStyleFontSize(ref creditsStyle, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref splashStyle, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref tutorialStyle, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref tooltipStyle, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref messageStyle, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref loreStyle, 32); //32 should match what's set in the editor
        InitStyleFontSize(ref loreStyleExpand, 25); //25 should match what's set in the editor
        InitStyleFontSize(ref loreSubStyle, 28); //28 should match what's set in the editor
    }

    /// <summary>
    /// Scales a style's font from its 1080-line size; a 32-point style becomes 21 at 720 lines,
    /// since (int)(32*720/1080) = 21.
    /// </summary>
    private void InitStyleFontSize(ref GUIStyle s, float targetSize)
    {
        s.fontSize = (int)(targetSize * Screen.height / 1080.0f);
    }

    /// <summary>
    /// Keeps only requests that lower the scale, so within one frame the strongest slowdown wins;
    /// Update applies the result and then raises it back toward 1.
    /// </summary>
    public static void RequestTimeScale(float t)
    {
        if(t < timeScale)
            timeScale = t;
    }

    public static bool IsDemo()
    {
        return(false);
    }

    public static bool IsShowDemo()
    {
    	return(false);
    }

    public int GetActiveIsland()
    {
        return(selectedIsland);
    }
	
	/// <summary>
	/// Runs before Start: loads the saves, takes slot 0 or makes a new one, applies the vsync and
	/// frame-cap options, loads the language and binds input. The first targetFrameRate is replaced
	/// by the saved cap a few steps later.
	/// </summary>
	void Awake() 
	{
	    Application.targetFrameRate = 60;
	    debugTimeDeltas = new float[200];
	    
		SaveLoad.Load();

		if(SaveLoad.savedGames.Count > 0)
		{
			currentSave = SaveLoad.savedGames[0];
		}
		else
		{
			// Create a new blank game
			currentSave = SaveLoad.New(-1);
		}
		
		// VSync uses the refresh rate that the monitor supports. Too high refresh rate can give
		// too high FPS for the game logic, so the simplest way to solve that is to enable vsync. 
		// Another option would be to cap the frames per second using Application.targetFrameRate.
		QualitySettings.vSyncCount = currentSave.vsync ? 1 : 0;
		
		// Set the framerate cap according to the save options,
		// this will only have effect if vsync is set to 0 = off
		Application.targetFrameRate = currentSave.framerateCap;
	
	    // Load the localisation
		StringTable.LoadCulture(ref currentSave.culture);

        // Rewired player 0 supplies every menu action this class reads.
        rewPlayer = ReInput.players.GetPlayer(0);
        for(int i = 0; i < menuModeSelection.Length; i++) {
            menuModeSelection[i] = 0;
        }
        menuStack = new List<eState>();
        
        InitUISize();
  	}

	/// <summary>
	/// Publishes the instance and enters Title directly with no fade step; fade already starts at
	/// 1, so the title then fades in.
	/// </summary>
	void Start()
	{
        menu = this;

		SetState(eState.Title);

		tutorialObj.SetActive(false);
	}

	public SaveGame GetCurrentSave()
	{
		return(currentSave);
	}

	/// <summary>
	/// Resets the idle timer that leads from Title to the attract video; the input handlers in
	/// Update and SetState both call it.
	/// </summary>
	public void LogActivity()
	{
		inactivityTime = 0.0f;
	}

	public void SetKilledBy(Transform t)
	{
		killedBy = t;
	}

	/// <summary>
	/// True in the states where a level is loaded and the player is inside it.
	/// </summary>
	public bool IsInGame()
	{
		eState s = GetState();
		return(s == eState.Gameplay || 
			   s == eState.Paused || 
			   s == eState.PausedOptions);
	}

	/// <summary>
	/// Language counts as paused here, so Update freezes time in it as well as in the two pause
	/// states.
	/// </summary>
	public bool IsPaused()
	{
		eState s = GetState();
		return(s == eState.Paused || 
			   s == eState.PausedOptions || 
			   s == eState.Language);
	}

	/// <summary>
	/// Records a change that Update performs once the fade to black completes. A request for the
	/// current state is ignored, and a later call before the fade ends replaces an earlier one. The
	/// attract video is prepared here so it can be ready when the state begins. A negative
	/// menuDepthStep makes SetState unwind the back stack.
	/// </summary>
	public void QueueState(eState s, int menuDepthStep = 1)
	{
	    if(GetState() == s)
	        return;
	    
		if(s == eState.Attract)
		{
			VideoPlayer videoPlayer = AttractVideo.GetComponent<VideoPlayer>();
        	if(videoPlayer)
				videoPlayer.Prepare();	
		}
		
		menuStateQueued = s;
		menuStateQueuedStep = menuDepthStep; 
	}

	public eState GetState()
	{
		return(menuState);
	}

	/// <summary>
	/// Switches at once, with no fade. The order is exit actions for the old state, stack update,
	/// entry actions, music, and only then menuState, so until the end GetState still returns the
	/// old state; QueueState calls made by entry actions compare against that.
	/// </summary>
	public void SetState(eState s, int menuDepthStep = 1)
	{
	    if(GetState() == s)
	        return;
	    
	    eState prevState = GetState();
		// Clears any pending change; entry actions below may queue a new one.
		menuStateQueued = eState.Invalid;
		timeInState = 0.0f;
		tutorialTimer = 0.0f;
        menuModeInputWidth = 1;
        
		LogActivity();

		// Exit any state
		if(prevState == eState.Attract)
		{
			// Leaving Attract hides and stops the video, then prepares it again for the next
			// visit.
			AttractVideo.SetActive(false);
			VideoPlayer videoPlayer = AttractVideo.GetComponent<VideoPlayer>();
        	if(videoPlayer)
        	{
        		videoPlayer.Stop();	
				videoPlayer.Prepare();	
			}
		}
		else if(prevState == eState.ZoomIntoLevel)
			zoomCam.transform.localPosition = Vector3.zero;
		else if(prevState == eState.Tutorial)
			tutorialObj.SetActive(false);
		
		// Work out how this state affects the menu stack
		bool boAddToStack = false;
		// Title resets the stack to itself alone; the listed screens are pushed; every other
		// state, such as ZoomIntoLevel or Tutorial, leaves the stack as it is.
		bool boClearStack = false;
		switch(s)
		{
		case eState.Title:
			boClearStack = true;
			boAddToStack = true;
			menuDepthStep = 0;
			break;
		case eState.TimeTrialMain:
		case eState.Gameplay:
		case eState.Paused:
		case eState.PausedOptions:
		case eState.Options:
		case eState.Language:
		case eState.Map:
		case eState.Credits:
			boAddToStack = true;
			break;
		}

		if(boClearStack) {
			menuStack.Clear(); }
		// A negative step unwinds: if the target is already in the stack everything above it is
		// removed, otherwise only the top is popped. With [Options, Title], Back queues Title with
		// -1, IndexOf gives 1, and RemoveRange(0, 1) leaves [Title].
		if(menuDepthStep < 0) {
			int pos = menuStack.IndexOf(s);
			if(pos >= 0)
				menuStack.RemoveRange(0, pos);
			else if(menuStack.Count > 0)
				menuStack.RemoveAt(0);
		}
		else if(boAddToStack) {
			// Pushing a state that is already in the stack unwinds to it instead of adding a
			// second copy.
			int pos = menuStack.IndexOf(s);
            if(pos >= 0) {
                menuStack.RemoveRange(0, pos); }
            else {
                menuStack.Insert(0, s); 
            }
        }
        // menuModeDepth picks which slot of menuModeSelection the pad navigation reads and writes.
        if(menuModeDepth != menuStack.Count) {
            menuModeDepth = menuStack.Count; }
		
		// Enter any states
		switch(s)
		{
		// Seeds from lockSeed, so a fixed seed repeats the same demo campaign; the island is built
		// from the start island's seed and difficulty, and play follows after the fade.
		case eState.NewDemoGame:
			currentSave.Init(lockSeed);
			campaign.Generate(currentSave);
			selectedIsland = campaign.GetStartIsland();
			isle.Generate(selectedIsland, campaign.islandList[selectedIsland].seed, campaign.islandList[selectedIsland].difficulty, -1, false);

			playerPicker.Init();

			menuStateQueued = eState.Gameplay;
			break;
		// Uses the rendered frame count as the campaign seed. Map is inserted under the next
		// screen so Back, or Continue on the tutorial screen, leads to the map; the tutorial comes
		// first while the save has steps left.
		case eState.NewGame:
			currentSave.Init(Time.renderedFrameCount);
			campaign.Generate(currentSave);
			selectedIsland = campaign.GetStartIsland();
			campaign.Unlock(selectedIsland, currentSave);
			isle.Generate(campaign.islandList[selectedIsland]);

			playerPicker.Init();

			menuStack.Insert(0, eState.Map);
			if(IsInTutorial())
				QueueState(eState.Tutorial);
			else
				QueueState(eState.Gameplay);

			break;
		// Reloads the saves from disk and replaces currentSave with slot 0 before rebuilding the
		// campaign from it.
		case eState.ContinueGame:
			SaveLoad.Load();

			currentSave = SaveLoad.savedGames[0];
			campaign.Restore(currentSave);

			QueueState(eState.Map);
			break;
		case eState.Tutorial:
			tutorialObj.SetActive(true);
			break;
		// Rebuilds the selected campaign island when there is one; for a time trial (-1) the
		// island built on the trial screen is kept. The queued Gameplay is written straight into
		// menuStateQueued, so it skips QueueState's same-state check.
		case eState.BeginLevel:
			if(selectedIsland >= 0)
				isle.Generate(campaign.islandList[selectedIsland]);
	
			playerPicker.Init();

			isle.InitGameplay();
			menuStateQueued = eState.Gameplay;
			break;
		// Resuming from Paused also comes through here; the reset below only runs for a save that
		// is not active.
		case eState.Gameplay:
			if(!currentSave.IsActive())
			{
				tutorialTimer = 0;
				// A -1 save stays inactive, so every trial comes back here. Init clears the best
				// times, so they are carried over it.
				List<TimeEntry> bestTimes = currentSave.bestTimes;
				currentSave.Init(-1);
				currentSave.bestTimes = bestTimes;
				playerPicker.Init();
			}
			break;
		// SetVictoryEffects(0) and SetDeathEffects(0) here and in the cases below reset the
		// end-of-level effects that LevelComplete and GameOver ramp up in Update.
		case eState.Attract:
			AttractVideo.SetActive(true);
			playerPicker.SetVictoryEffects(0.0f);
			playerPicker.SetDeathEffects(0.0f);
			break;
		case eState.Title:
		case eState.CampaignComplete:
		case eState.DemoSplash:
		case eState.Credits:
			playerPicker.SetVictoryEffects(0.0f);
			playerPicker.SetDeathEffects(0.0f);
			// Builds a random background island, with -1 for the seeds, for the non-play screens.
			isle.Generate(-1, -1, 1.0f, -1, true);
			break;
		// Coming back from a finished, failed or abandoned level rebuilds that island from its
		// campaign data before the selection is cleared, so selectedIsland must still be valid at
		// that point.
		case eState.Map:
		    
			playerPicker.SetVictoryEffects(0.0f);
			playerPicker.SetDeathEffects(0.0f);

			InitUISize();

			if(prevState == eState.GameOver ||
				prevState == eState.LevelComplete ||
				prevState == eState.Paused)
			{
				isle.Generate(campaign.islandList[selectedIsland]);
			}

			// Map opens with nothing selected, so its Play button starts hidden.
			selectedIsland = -1;
			if(IsDemo())
				selectedIsland = campaign.GetStartIsland();
			break;
		case eState.TimeTrialMain:
			playerPicker.SetVictoryEffects(0.0f);
			playerPicker.SetDeathEffects(0.0f);

			InitUISize();

			break;
        // A campaign win records completion, unlocks the linked islands and writes the rounded
        // energy back to the save; with no island selected the run was a time trial and its time
        // is logged against the last seed and difficulty.
        case eState.LevelComplete:
			lastGameplayPos = player.transform.position;
			if(selectedIsland >= 0)
			{
				campaign.Complete(selectedIsland, currentSave);
				campaign.UnlockLinked(selectedIsland, currentSave);
				menu.GetCurrentSave().energy = Mathf.RoundToInt(playerPicker.GetEnergy());
			}
			else
			{
				SaveLoad.LogNewBestTime(playerPicker.timeInLevel, isle.GetLastDifficulty(), isle.GetLastSeed());
			}
			break;
		case eState.GameOver:
			lastGameplayPos = player.transform.position;
			if(selectedIsland >= 0)
				campaign.Unlock(selectedIsland, currentSave);
			break;
		case eState.Exit:
			Application.Quit();
			break;
		}

		switch(s)
		{
		// Resuming from Paused keeps the gameplay track running instead of restarting it; Title
		// likewise keeps its music when returning from Options or Credits.
		case eState.Gameplay:
			if(prevState != eState.Paused)
				music.PlayMusic(MusicManager.eTrack.Gameplay, true);
			break;
		case eState.Title:
			if(prevState != eState.Options && prevState != eState.Credits)
				music.PlayMusic(MusicManager.eTrack.Title, true);
			break;
		case eState.Attract:
			music.StopMusic();
			break;
		case eState.CampaignComplete:
			music.PlayMusic(MusicManager.eTrack.Title, true);
			break;
		case eState.GameOver:
			music.PlayMusic(MusicManager.eTrack.Failure, false);
			break;
		case eState.LevelComplete:
			music.PlayMusic(MusicManager.eTrack.Success, true);
			break;
		case eState.Map:
			music.PlayMusic(MusicManager.eTrack.Success, true);	// rebooted the music now that new levels add battles
			break;
		case eState.DemoSplash:
			break;
		case eState.Credits:
			break;
		}
		
		menuState = s;
	}

	/// <summary>
	/// Returns to the screen under the top of the stack; with one entry there is nowhere to go and
	/// nothing happens. The save is written before leaving, and the -1 step makes SetState unwind
	/// rather than push.
	/// </summary>
	void Back()
	{
	    // need to be at depth 2 to sayfely get depth 1
	    if(menuStack.Count > 1)
	    {
	        eState prevState = menuStack[1];
	        SaveLoad.Save();
	        QueueState(prevState, -1);
	    }
	}
	
	/// <summary>
	/// Moves the shared message object half a unit from the player toward the ground point of the
	/// cell, turns it to face the player, then passes the text and options to its Hint3D.
	/// </summary>
	public void RequestMessage(Cell cell, string msg, string option1 = null, string option2 = null)
	{
		Hint3D hint = messageTemplate.GetComponent<Hint3D>();

		Vector3 dir = isle.GetGroundPosPure(cell) - playerPicker.gameObject.transform.position;
		dir.Normalize();

		Vector3 pos = playerPicker.gameObject.transform.position + dir * 0.5f;
		messageTemplate.transform.position = pos;
		messageTemplate.transform.LookAt(playerPicker.gameObject.transform.position);

		hint.Request(cell, msg, option1, option2);
	}

	/// <summary>
	/// Per frame, in order: input device and pad navigation, time scale, fade and queued state,
	/// messages, cursor, per-state logic, panel easing, and last which camera and player view are
	/// active.
	/// </summary>
	void Update ()
	{
		// Unscaled delta capped at 0.02 s drives the fades and menu timers, so they keep running
		// while time is frozen and do not jump after a long frame. Below 50 frames per second a
		// fade-in at 6 per second therefore takes 9 frames.
		float delta = Time.unscaledDeltaTime;
		
		if(delta > 0.02f)
			delta = 0.02f;

		// The graph records the real scaled delta, not the capped one.
		debugTimeDeltas[debugTimeIndex] = Time.deltaTime;
		++debugTimeIndex;
		if(debugTimeIndex >= debugTimeDeltas.Length)
			debugTimeIndex = 0;
		
        // Keyboard counts as pad mode, so only the mouse switches menus to hover highlighting.
        Controller lastController = rewPlayer.controllers.GetLastActiveController();
        if(lastController != null) {
            switch(lastController.type) {
                case ControllerType.Keyboard: 
                    menuModePad = true;
                    break;
                case ControllerType.Joystick: 
                    menuModePad = true;
                    break;
                case ControllerType.Mouse: 
                    menuModePad = false;
                    break;
            }
        }
        // In mouse mode focus stays on the left column.
        if(!menuModePad) {
            menuModeInputFocus = 0; }
        if(menuModeInputFocus == 0) {
            menuModeInputFocusTime = 0; }
        else {
            menuModeInputFocusTime += delta; }
            
        // While blocked, releasing both vertical directions ends the block at once, so taps
        // respond immediately while a held direction repeats every 0.2 s.
        if(menuInputBlockTimer > 0) {
            menuInputBlockTimer -= Time.unscaledDeltaTime; 
            if( rewPlayer.GetAxis("Menu up button") == 0 && 
                rewPlayer.GetAxis("Menu down button") == 0) {
                menuInputBlockTimer = 0; }
        }
        else
        {
            // At least 1, so the wrap below never sets the selection to -1 on a screen with no
            // counted entries.
            int countThisMenu = Mathf.Max(1, menuCurrentCount);
                
            // Up and down move the highlight only while focus is on the left column; a focused
            // panel such as the journal reads them itself.
            if(menuModeInputFocus == 0)
            {
                if(rewPlayer.GetAxis("Menu up button") > 0) {
                    menuModeSelection[menuModeDepth] -= 1;
                    LogActivity();
                    menuInputBlockTimer = 0.20f; }
                else if(rewPlayer.GetAxis("Menu down button") < 0) {
                    menuModeSelection[menuModeDepth] += 1;
                    LogActivity();
                    menuInputBlockTimer = 0.20f; }
            }
            
            // Right moves focus into a panel only when an expanded panel has raised
            // menuModeInputWidth to 2.
            if(rewPlayer.GetAxis("Menu right button") > 0) {
                if(menuModeInputFocus < menuModeInputWidth-1) {
                    menuModeInputFocus += 1;
                    LogActivity();
                    menuInputBlockTimer = 0.20f; }
            }
            else if(rewPlayer.GetAxis("Menu left button") < 0) { 
                if(menuModeInputFocus > 0){
                    menuModeInputFocus -= 1;
                    LogActivity();
                    menuInputBlockTimer = 0.20f; }
            }
            // Cancel first pulls focus back from a panel, and only steps back a screen when focus
            // is already on the left column.
            if(rewPlayer.GetButtonDown("Cancel"))
            {
                if(menuModeInputFocus > 0) { 
                    menuModeInputFocus = 0; }
                else {
                    Back(); }
                LogActivity();
            }
            
            // Wraps the highlight: with 5 entries, Up from 0 gives -1 and lands on 4, and Down
            // from 4 gives 5 and lands on 0.
            if(menuModeSelection[menuModeDepth] < 0) {
                menuModeSelection[menuModeDepth] = countThisMenu-1; }
            else if(menuModeSelection[menuModeDepth] >= countThisMenu) {
                menuModeSelection[menuModeDepth] = 0; }
        }

        // Paused states request a scale of 0 every frame, so time stays frozen until the state
        // changes.
        if(IsPaused())
            RequestTimeScale(0);

		// The requested scale is applied first and then raised by 2 per second toward 1, so a
		// request that is not repeated wears off within half a second.
		Time.timeScale = timeScale;
		timeScale += delta * 2;
		if(timeScale > 1.0f)
			timeScale = 1.0f;

		// The tutorial timer only runs once the screen has fully faded in.
		timeInState += Time.deltaTime;
		inactivityTime += delta;
		if(fade <= 0.0f)
			tutorialTimer += Time.deltaTime;
		
		// With a state queued the screen darkens at 6 per second and the switch happens on the
		// frame the fade would pass 1, so the new screen's first frame is still black; with
		// nothing queued it clears at 4 per second.
		if(menuStateQueued != eState.Invalid)
		{
			fade += delta * 6;
			if(fade > 1.0f)
			{
				fade = 1.0f;
				SetState(menuStateQueued, menuStateQueuedStep);
			}
		}
		else if(fade > 0)
		{
			fade -= delta * 4;
			if(fade < 0)
				fade = 0;
		}
		
		if(messageActive)
		{
			// A message only fades in while it has text. Once fully shown, any click, Space or
			// Return dismisses it during play, and outside play it is dismissed at once.
			if(messageText != null)
			{
				messageFade += delta * 4;
				if(messageFade > 1.0f)
					messageFade = 1.0f;
			}

			if(messageFade >= 1.0f)
			{
				if(GetState() != eState.Gameplay || 
					Input.GetKeyDown(KeyCode.Space) ||
					Input.GetKeyDown(KeyCode.Return) ||
					Input.GetMouseButtonDown(0) ||
					Input.GetMouseButtonDown(1))
				{
						messageActive = false;
				}
			}
		}
		else
		{
			messageFade -= delta * 4;
			if(messageFade < 0)
				messageFade = 0;
		}
		
		// Slows the game as a message appears; a fully shown message requests a scale of 0.
		RequestTimeScale(1.0f - messageFade);

		// Holding Right Ctrl, A and W while pressing N toggles the cheat flag.
		if(Input.GetKey(KeyCode.RightControl) && 
			Input.GetKey(KeyCode.A) && 
			Input.GetKey(KeyCode.W) && 
			Input.GetKeyDown(KeyCode.N))
		{
			cheats_enabled = !cheats_enabled;
		}

		if(cheats_enabled && Input.GetKeyDown(KeyCode.Minus))
		{
			menu.playerPicker.CameraShake(1.0f);
		}

        bool boHideMouse;
		// The cursor is hidden and locked during play and in non-interactive screens. In menus it
		// follows the input device.
		switch(menuState)
		{
		case eState.Attract:
		case eState.Gameplay:
		case eState.LevelComplete:
		case eState.CampaignComplete:
		case eState.GameOver:
		case eState.Credits:
			boHideMouse = true;
			break;

        default:
            boHideMouse = menuModePad;
            break;
		}

		if(boHideMouse)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
		else
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}
		
		switch(menuState)
		{
		case eState.Gameplay:
			// The pause button pauses through SetState, with no fade; the cheat keys finish the
			// level or change energy by 1 or 5.
			if(rewPlayer.GetButtonDown("Pause")) {
				SetState(eState.Paused); }

			if(cheats_enabled)
			{
				if(Input.GetKeyDown(KeyCode.W))
					SetState(eState.LevelComplete);
				if(Input.GetKeyDown(KeyCode.D))
					playerPicker.AdjustEnergy(1);
				if(Input.GetKeyDown(KeyCode.A))
					playerPicker.AdjustEnergy(-1);
				if(Input.GetKeyDown(KeyCode.E))
					playerPicker.AdjustEnergy(5);
				if(Input.GetKeyDown(KeyCode.Q))
					playerPicker.AdjustEnergy(-5);
			}
			break;
		case eState.Map:
			// Cheat keys change the saved energy in steps of 5, and the value is clamped to
			// 0..maxEnergy every frame while cheats are on.
			if(cheats_enabled)
			{
				if(Input.GetKeyDown(KeyCode.D))
					GetCurrentSave().energy = Mathf.Clamp(GetCurrentSave().energy + 5, 0, GetCurrentSave().stats.maxEnergy);
				if(Input.GetKeyDown(KeyCode.A))
					GetCurrentSave().energy = Mathf.Clamp(GetCurrentSave().energy - 5, 0, GetCurrentSave().stats.maxEnergy);
                GetCurrentSave().energy = Mathf.Clamp(GetCurrentSave().energy, 0, GetCurrentSave().stats.maxEnergy);
			}
			break;
		case eState.Paused:
		case eState.PausedOptions:
			if(rewPlayer.GetButtonDown("Pause")) {
				SetState(eState.Gameplay); }
			break;
		case eState.Attract:
		{
        	// Plays the video once it is prepared; while it is not ready the screen is held black.
        	VideoPlayer videoPlayer = AttractVideo.GetComponent<VideoPlayer>();
	        if(videoPlayer)
	        {
	        	if(videoPlayer.isPrepared)
					videoPlayer.Play();	
	        	else
				{
					// There was a problem with the file
					fade = 1.0f;
				}
			}
			// Escape, the left mouse button, or 29 seconds in the state return to Title, which
			// SetState resets the stack for anyway.
			if(Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButton(0))
				QueueState(eState.Title, 0);

			if(timeInState > 29.0f)
				QueueState(eState.Title, 0);
			break;
		}
		case eState.CampaignComplete:
			// A random background island is rebuilt every cycleTime seconds; any key moves on to
			// Credits.
			timer += Time.deltaTime;
			if(timer > cycleTime)
			{
				isle.Generate(-1, -1, 1.0f);
				timer = 0;
			}

			if(Input.anyKeyDown)
			{
				QueueState(eState.Credits);
			}
			break;
		case eState.Credits:
			timer += Time.deltaTime;
			if(timer > cycleTime)
			{
				isle.Generate(-1, -1, 1.0f);
				timer = 0;
			}

			if(Input.anyKeyDown)
			{
				QueueState(eState.Title, -1);
			}
			break;
		case eState.GameOver:
		{
			// t eases from 0 to 1 over 15 seconds as (time/15)^2, so at 7.5 s it is 0.25. The
			// player moves along the line from the last play position toward a point 1.8 below the
			// watchman's eye, or 10 above that position when there is no watchman.
			float t = Mathf.Min(timeInState, 15.0f) / 15.0f;
			t *= t;
	
			// With nothing recorded, the first Watchman cell found on the island is taken as the
			// killer.
			for(int i = 0; killedBy == null && i < isle.cells.Length; ++i)
				if(isle.cells[i].type == Cell.eType.Watchman)
					killedBy = isle.cells[i].occupier.transform;

			GameObject watchmanObj = killedBy.gameObject;
			Watchman watchman = watchmanObj != null ? watchmanObj.GetComponent<Watchman>() : null;

			Vector3 eye = watchman != null ? watchman.eyeTransform.position : (lastGameplayPos + Vector3.up*10);
			eye.y -= 1.8f;
			Vector3 travel = eye - lastGameplayPos;
			Vector3 end = lastGameplayPos;
			end = end + t * travel;
			player.transform.position = end;

			playerPicker.SetDeathEffects(t);

			// Any key after the first second, or t above 0.9 (about 14.2 s in), returns to the map
			// during a campaign or to the trial screen otherwise.
			if((timeInState > 1.0f && Input.anyKeyDown) || t > 0.9f)
			{
				if(campaign.IsInProgress())
					QueueState(eState.Map);
				else
					QueueState(eState.TimeTrialMain);
			}
			break;
		}
		case eState.LevelComplete:
		{
			// Same easing as GameOver, lifting the player up to 20 units while victory effects
			// ramp in; after a boss island the campaign ending follows instead of the map.
			float t = Mathf.Min(timeInState, 15.0f) / 15.0f;
			t *= t;
			Vector3 end = lastGameplayPos;
			end.y += t * 20.0f;
			player.transform.position = end;

			playerPicker.SetVictoryEffects(t);

			if((timeInState > 1.0f && Input.anyKeyDown) || t > 0.9f)
			{
				if(campaign.IsInProgress())
				{
					if(campaign.islandList[selectedIsland].boss)
						QueueState(eState.CampaignComplete);
					else
						QueueState(eState.Map);
				}
				else
					QueueState(eState.TimeTrialMain);
			}
			break;
		}
		case eState.Title:
			// The cheat key opens the demo splash; inactivity past the timeout starts the attract
			// video.
			if(cheats_enabled && Input.GetKeyDown(KeyCode.W))
				QueueState(eState.DemoSplash);
			if(inactivityTime > DEMOTIMEOUT)
				QueueState(eState.Attract);
			break;
		case eState.ZoomIntoLevel: 
		{
			// t = (time/3)^2 moves the zoom camera down 3t and forward 10t; after 3 seconds t
			// passes 1 and BeginLevel is queued.
			float t = timeInState / 3.0f;
			t *= t;

			Vector3 end = new Vector3(0, -t*3, t*10);
			zoomCam.transform.localPosition = end;
			
			if(t > 1.0f)
				QueueState(eState.BeginLevel);	
			break;
		}
		}
        

		// Campaign panels ease at 2 per second toward their target; during ZoomIntoLevel every
		// target is 0, so the open panel shrinks away too.
		float expandTransitionSpeed = Time.deltaTime * 2;
		float expandWeightCalendarTgt = (menuState == eState.ZoomIntoLevel) ? 0.0f : 1.0f;
		switch(currentTab)
		{
		case eCampaignTab.Lore:
			expandWeightLore  = Mathf.MoveTowards(expandWeightLore , expandWeightCalendarTgt, expandTransitionSpeed);
			expandWeightMap   = Mathf.MoveTowards(expandWeightMap  , 0.0f, expandTransitionSpeed);
			expandWeightSkill = Mathf.MoveTowards(expandWeightSkill, 0.0f, expandTransitionSpeed);
			break;
		case eCampaignTab.Map:
			expandWeightLore  = Mathf.MoveTowards(expandWeightLore , 0.0f, expandTransitionSpeed);
			expandWeightMap   = Mathf.MoveTowards(expandWeightMap  , expandWeightCalendarTgt, expandTransitionSpeed);
			expandWeightSkill = Mathf.MoveTowards(expandWeightSkill, 0.0f, expandTransitionSpeed);
			break;
		case eCampaignTab.Skills:
			expandWeightLore  = Mathf.MoveTowards(expandWeightLore , 0.0f, expandTransitionSpeed);
			expandWeightMap   = Mathf.MoveTowards(expandWeightMap  , 0.0f, expandTransitionSpeed);
			expandWeightSkill = Mathf.MoveTowards(expandWeightSkill, expandWeightCalendarTgt, expandTransitionSpeed);
			break;
		}

		// -----
		
		// Follow through states
		switch(menuState)
		{
		// The player view is shown and the orbit camera turned off only while a level is on
		// screen, including its pause and end screens; elsewhere the orbit camera shows the
		// island.
		case eState.Gameplay:
		case eState.Paused:
		case eState.PausedOptions:
		case eState.LevelComplete:
		case eState.GameOver:
			playerPicker.Hide(false);
			orbitCam.SetActive(false);
			break;
		default:
			playerPicker.Hide(true);
			orbitCam.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Each call makes a new copy of the sfx template at pos under this object and plays the clip
	/// once. The clip is passed by ref but not written here.
	/// </summary>
	public void PlaySFX(ref AudioClip clip, Vector3 pos, float vol = 1.0f)
	{
		// Create the sfx
		AudioSource audio = Instantiate(sfxTemplate, pos, Quaternion.identity, transform).GetComponent<AudioSource>();
		audio.clip = clip;
		audio.loop = false;
		audio.volume = vol;

		audio.Play();
	}
	/// <summary>
	/// Reuses a child of parent whose sfxOneShot already holds this clip, so repeated calls update
	/// that sound's volume and pitch instead of stacking copies; otherwise a new child is made at
	/// parent's position.
	/// </summary>
	public void PlaySFXLoop(ref AudioClip clip, Transform parent, float vol = 1.0f, float pitch = 1.0f)
	{
		for(int i = 0; i < parent.childCount; ++i)
		{
			sfxOneShot sfx = parent.GetChild(i).GetComponent<sfxOneShot>();
			if(sfx && sfx.GetClip() == clip)
			{
				sfx.PlayLoop(ref clip, vol, pitch);
				return;
			}
		}
		GameObject obj = GameObject.Instantiate(sfxTemplate, parent.position, Quaternion.identity, parent);
		sfxOneShot s = obj.GetComponent<sfxOneShot>();
		s.PlayLoop(ref clip, vol, pitch);
	}

	/// <summary>
	/// An island has an obelisk while its obelisk index is set and no lore slot of the current
	/// story records it. Slots store the island as id+1, positive or negative (GuiLore shows the
	/// _PP or _NN text by sign), so island 0 differs from an empty 0 slot; island 3 matches 4 or
	/// -4.
	/// </summary>
	public bool IsObeliskPresent(int island_id)
	{
		if(island_id < 0)
			return(false);

		if(campaign.islandList[island_id].obelisk >= 0)
		{
			for(int i = 0; i < currentSave.totalLoreCount; ++i)
			{
				int existing_id = currentSave.storyfragments[currentSave.storyid, i];
				if(existing_id == (island_id+1) || existing_id == -(island_id+1))
					return(false);
			}

			return(true);
		}
		return(false);
	}

	/// <summary>
	/// Immediate-mode GUI can run several passes per frame. Each pass first latches the previous
	/// pass's entry count for Update's wrapping, then draws the current screen, the message box,
	/// the debug overlay and finally the black fade over everything.
	/// </summary>
	void OnGUI()
	{
	    if (AnnwnFirstPersonController.s_ScreenShotMode)
	        return;
	        
	    menuCurrentCount = menuModeCounter;
	    menuModeCounter = 0; 
	    
		switch(menuState)
		{
		case eState.Tutorial:
			GuiAnimTutorial();
			break;
		case eState.Title:
			GuiTitle();
			break;
		case eState.TimeTrialMain:
			GuiTimeTrialMain();
			break;
		case eState.Map:
			GuiCampaign();
			break;
		// During the zoom the screen it started from keeps drawing, chosen by whether a campaign
		// is running.
		case eState.ZoomIntoLevel:
			if(campaign.IsInProgress())
				GuiCampaign();
			else
				GuiTimeTrialMain();
			break;
		case eState.Paused:
		case eState.PausedOptions:
		case eState.Options:
		case eState.Language:
			GuiPaused();
			break;
		case eState.GameOver:
			GuiGameOver();
			break;
		// LevelComplete draws the success title, plus the best time below it during a time trial.
		case eState.LevelComplete:
			GuiSuccess();
			GuiTimeTrialComplete();
			break;
		case eState.DemoSplash:
			GuiDemoSplash();
			break;
		case eState.Credits:
			GuiCredits();
			break;
		case eState.CampaignComplete:
			GuiWon();
			break;
		}

		GuiMessage();
	    GuiDebug();

		// The overlay is drawn after every other element, so it covers messages and debug output
		// as well.
		if(fade > 0)
		{
			Color c = GUI.color;
			c.a = fade;
			GUI.color = c;
			GUI.DrawTextureWithTexCoords(new Rect(0, 0, Screen.width, Screen.height), blackTexture, wholeUV);
		}
	}

	/// <summary>
	/// Draws one square pip centred on centre; at 1920 pixels wide with energyPixels 16 a full pip
	/// is 30 pixels, and scale shrinks it around the centre.
	/// </summary>
	public void GuiEnergyPip(Vector2 centre, float scale, Color col, Texture tex)
	{
		float pixels = energyPixels * Screen.width / 1024 * scale;
		GUI.DrawTextureWithTexCoords(new Rect(centre.x - pixels*0.5f, 
											  centre.y - pixels*0.5f, 
											  pixels, 
											  pixels), 
										tex, 
										wholeUV);		
	}

	/// <summary>
	/// Draws the energy bar as a row of pips, full then empty, in the top or bottom left corner
	/// according to the save option. Displayed values ease toward the real ones at 4 pips per
	/// second; nothing is drawn while there is no save or stats.
	/// </summary>
	public void GuiEnergy(float energy, bool underAttack = false)
	{
		if(currentSave == null || currentSave.stats == null)
			return;
		
		// Ease the drawing energy parameters to that of the current values
		s_energy = Mathf.MoveTowards(s_energy, energy, 4.0f*Time.deltaTime);
		s_energyMax = Mathf.MoveTowards(s_energyMax, currentSave.stats.maxEnergy, 4.0f*Time.deltaTime);
		
		float pixels = energyPixels * Screen.width / 1024;
		Vector2 pos;
		pos.x = pixels * 1.3f;

		if(GetCurrentSave().energyBarTop)
			pos.y = pixels * 1.3f;
		else
			pos.y = Screen.height - pixels* 1.3f;

		if(underAttack)
		{
			// Under attack - glow red
			Color c = Color.red;
		 	float glow = 0.5f + 0.5f * Mathf.Sin(Time.fixedTime*2.0f);
		 	c.g *= glow;
		 	c.b *= glow;
		 	GUI.color = c;
		}
		else
			GUI.color = energyColor;

		// Ease the colours back to white
		float fade = Time.deltaTime*2;
		// Exponential ease: each frame closes the gap to white by 2 times the delta, about 3% per
		// frame at 60 fps.
		energyColor.r += (1 - energyColor.r) * fade;
		energyColor.g += (1 - energyColor.g) * fade;
		energyColor.b += (1 - energyColor.b) * fade;
		energyColor.a += (1 - energyColor.a) * fade;
		
		// The shake offsets come from two Perlin samples at slightly different rates, scaled by
		// the jitter, which falls linearly to 0 in half a second.
		if(energyJitter > 0)
		{
			pos.x += energyJitterDist * Screen.height * Mathf.PerlinNoise(Time.timeSinceLevelLoad * energyJitterFreq, 0.0f) * energyJitter;
			pos.y += energyJitterDist * Screen.height * Mathf.PerlinNoise(Time.timeSinceLevelLoad * 1.13f * energyJitterFreq, 0.0f) * energyJitter;
			energyJitter = Mathf.MoveTowards(energyJitter, 0, fade);
		}

		// Pips go in groups of five with a quarter-pip gap. Shown energy 7.5 of 10 draws 7 full
		// pips, a partial pip scaled by energyPipTransition(0.5), then empty pips for slots 7 to 9
		// starting at that same spot, since the partial pip does not advance pos.
		int		spacer = 0;
		int 	pipWhole = (int)s_energy;
		float 	halfpip = s_energy - pipWhole;
		int 	dispProp = (int)s_energyMax;
		float 	emptyhalfpip = s_energyMax - dispProp;

		for(int i = 0; i < pipWhole; ++i)
		{
			GuiEnergyPip(pos, 1.0f, Color.white, energyTexture);
			pos.x += pixels;

			if((++spacer) >= 5)
			{
				pos.x += pixels * 0.25f;
				spacer = 0;
			}
		}	
		if(halfpip > 0.0f)
		{
			float scale = energyPipTransition.Evaluate(halfpip);
			GuiEnergyPip(pos, scale, Color.white, energyTexture);
		}
		
		for(int i = pipWhole; i < dispProp; ++i)
		{
			GuiEnergyPip(pos, 1.0f, Color.white, energyEmptyTexture);
			pos.x += pixels;

			if((++spacer) >= 5)
			{
				pos.x += pixels * 0.25f;
				spacer = 0;
			}
		}
		if(emptyhalfpip > 0.0f)
		{
			float scale = energyPipTransition.Evaluate(emptyhalfpip);
			GuiEnergyPip(pos, scale, Color.white, energyEmptyTexture);
		}
		
		GUI.color = Color.white;
	}

	/// <summary>
	/// Tints the energy bar and starts its shake; GuiSkill ignores purchase clicks until the shake
	/// has decayed.
	/// </summary>
	public void FlashEnergy(Color col)
	{
		energyColor = col;
		energyJitter = 1;
	}

	public float GetEnergyJitter()
	{
		return(energyJitter);
	}

	/// <summary>
	/// Formats seconds as hh:mm:ss.fff, so 75.5 gives 00:01:15.500. Whole days are dropped, since
	/// only the Hours part is printed.
	/// </summary>
	public string TimeToString(float time)
	{
		System.TimeSpan result = System.TimeSpan.FromSeconds(time);

		return(string.Format("{0:00}:{1:00}:{2:00}.{3:000}", result.Hours, result.Minutes,result.Seconds,result.Milliseconds));
	}

	/// <summary>
	/// Shown only during time trials, across the bottom of the screen.
	/// </summary>
	public void GuiTimer(float time)
	{
		if(campaign.IsInProgress())
			return;

		// Draw the timer in the x-bottom corner
		string str = TimeToString(time);
		GUI.Label(new Rect(0, 
							Screen.height - buttonHeight*1.5f,
							Screen.width, 
							buttonHeight), str, tutorialStyle);
	}

	/// <summary>
	/// Draws one left-aligned menu button at y and moves y past it with a 10% gap. In pad mode an
	/// entry is highlighted when its running count matches the remembered selection at this depth
	/// and focus is on the left column; in mouse mode when the pointer is over it. A click, or
	/// Select when not blocked, returns true and blocks input for 0.25 s; offset indents the text
	/// and is undone before returning.
	/// </summary>
	bool GUIMenuEntry(string str, ref float y, float overrideHeight = 0.0f, float offset = 0.0f)
	{
	    bool result = false;
	    bool isSelected = false;
		float height = overrideHeight > 0 ? overrideHeight : buttonHeight;
		Rect buttonPos = new Rect(0f, y, buttonWidth, height);
        if(menuModePad) {
            // The count only advances in pad mode and only for entries that are actually drawn, so
            // an entry skipped by a condition takes no slot.
            isSelected = (menuModeCounter++ == menuModeSelection[menuModeDepth]) && (menuModeInputFocus == 0); }
        else {
            isSelected = buttonPos.Contains(Event.current.mousePosition); }

		int prevPadLeft = style.padding.left;
		style.padding.left = prevPadLeft + (int)offset;
		style.normal.textColor = isSelected ? style.hover.textColor : style.active.textColor;
		if( GUI.Button(new Rect(0, y, buttonWidth, height), str, menuModePad && isSelected ? stylePadHighlight : style) || 
            (menuModePad && isSelected && menuInputBlockTimer == 0 && rewPlayer.GetButtonDown("Select"))) {
			PlaySFX(ref sfxAccept, transform.position);
			result = true;
			menuInputBlockTimer = 0.25f;
		}
		
		y = y + height + buttonHeight * 0.1f;
		style.padding.left = prevPadLeft;
		return(result);
	}

	/// <summary>
	/// Draws the pause menu, the options list shared by the title and pause paths, or the language
	/// list, according to menuState.
	/// </summary>
	void GuiPaused()
	{
		float y = Screen.height * 0.05f;
		

		switch(menuState)
		{
		case eState.Paused:
		{
			GUI.Label(new Rect(0, 
						   y,
						   titleWidth, 
						   titleHeight), StringTable.Get("MENU_PAUSED"), titleStyle);
			y += titleHeight + buttonHeight * 0.2f;
			
			// Resume switches at once without a fade; Exit unwinds the stack back to the map or
			// the trial screen.
			if(GUIMenuEntry(StringTable.Get("MENU_RESUME"), ref y)) {
				SetState(eState.Gameplay); }
			
			if(GUIMenuEntry(StringTable.Get("MENU_OPTIONS"), ref y)) {
				QueueState(eState.PausedOptions); }

			if(GUIMenuEntry(StringTable.Get("MENU_EXIT"), ref y))
			{
				if(campaign.IsInProgress())
					QueueState(eState.Map, -1);
				else
					QueueState(eState.TimeTrialMain, -1);
			}
			
			float t = 256;
			GUI.DrawTextureWithTexCoords(new Rect(Screen.width - t * 2.1f, 0, t*2, t*2), 
							  mouseTexture, 
							  wholeUV);
			break;
		}
		case eState.PausedOptions:
		case eState.Options:
			GUI.Label(new Rect(0,
							   y,
							   titleWidth,
							   titleHeight), StringTable.Get("OPTIONS_OPTIONS"), titleStyle);
			y += titleHeight + buttonHeight * 0.2f;

			if(GUIMenuEntry(StringTable.Get("OPTIONS_TUTORIAL"), ref y)) {
				QueueState(eState.Tutorial);
			}

			// Options write straight into the save; they reach disk when Back is chosen.
			if(GUIMenuEntry(StringTable.Get("OPTIONS_INVY") + (currentSave.invertY ? " ☑" : " ☐"), ref y)) {
				currentSave.invertY = !currentSave.invertY;
			}

			if(GUIMenuEntry(StringTable.Get("OPTIONS_MOUSEACCEL") + (currentSave.mouseAccel ? " ☑" : " ☐"), ref y)) {
				currentSave.mouseAccel = !currentSave.mouseAccel;
			}

			{
				// Each press adds 10%. Sensitivity cycles from 10% to 100% and wraps to 10%, while
				// the percentage options below wrap to 0%; the 1.05 limit keeps 100% reachable
				// even after the float sums drift slightly above 1.
				string str = StringTable.Get("OPTIONS_LOOK_SENS") + ((int)(currentSave.sensitivity * 100)) + "%";
				if(GUIMenuEntry(str, ref y))
				{
					currentSave.sensitivity += 0.1f;
					if(currentSave.sensitivity > 1.05f)
						currentSave.sensitivity = 0.1f;	
				}
			}

			{
				string str = StringTable.Get("OPTIONS_MAGNET_SENS") + ((int)(currentSave.magnetStrength * 100)) + "%";
				if(GUIMenuEntry(str, ref y))
				{
					currentSave.magnetStrength += 0.1f;
					if(currentSave.magnetStrength > 1.05f)
						currentSave.magnetStrength = 0.0f;	
				}
			}

			{
				string str = StringTable.Get("OPTIONS_ENERGY_BAR_POS") + StringTable.Get(currentSave.energyBarTop ? "OPTIONS_ENERGY_BAR_TOP" : "OPTIONS_ENERGY_BAR_BOT");
				if(GUIMenuEntry(str, ref y))
				{
					currentSave.energyBarTop = !currentSave.energyBarTop;
				}
			}

			{
				string str = StringTable.Get("OPTIONS_MUSIC_VOL") + ((int)(currentSave.volumeMusic * 100)) + "%";
				if(GUIMenuEntry(str, ref y))
				{
					currentSave.volumeMusic += 0.1f;
					if(currentSave.volumeMusic > 1.05f)
						currentSave.volumeMusic = 0.0f;	
				}
			}
			{
				string str = StringTable.Get("OPTIONS_SFX_VOL") + ((int)(currentSave.volumeSfx * 100)) + "%";
				if(GUIMenuEntry(str, ref y))
				{
					currentSave.volumeSfx += 0.1f;
					if(currentSave.volumeSfx > 1.05f)
						currentSave.volumeSfx = 0.0f;	
				}
			}
			if(GUIMenuEntry(StringTable.Get("OPTIONS_VSYNC") + (currentSave.vsync ? " ☑" : " ☐"), ref y))
			{
				currentSave.vsync = !currentSave.vsync;
				QualitySettings.vSyncCount = currentSave.vsync ? 1 : 0;
			}
			{
				string str = StringTable.Get("OPTIONS_FRAMERATE") + " " + currentSave.framerateCap;
				if(GUIMenuEntry(str, ref y))
				{
					// The frame cap steps by 10 from 20 to 100, wraps back to 20, and is applied
					// at once.
					currentSave.framerateCap += 10;
					if(currentSave.framerateCap > 100)
						currentSave.framerateCap=20;	
					Application.targetFrameRate = currentSave.framerateCap;
				}
			}

			if(GUIMenuEntry(StringTable.Get("OPTIONS_BACK"), ref y)) {
				SaveLoad.Save();
				Back();
				return; }
			break;
		case eState.Language:
			GUI.Label(new Rect(0, 
							   y,
							   titleWidth, 
							   titleHeight), StringTable.Get("OPTIONS_LANGUAGE"), titleStyle);
			y += titleHeight + buttonHeight * 0.2f;

			// Two language entries; choosing one loads its strings, saves and goes back.
			for(int i = 0; i < 2; ++i)
			{
				if(GUIMenuEntry(StringTable.GetCultureName(i), ref y))
				{
					currentSave.culture = StringTable.GetCultureCode(i);
					StringTable.LoadCulture(ref currentSave.culture);
					SaveLoad.Save();
					Back();
				}
			}

			if(GUIMenuEntry(StringTable.Get("OPTIONS_BACK"), ref y))
			{
				SaveLoad.Save();
				Back();
			}
			break;
		}
	}

	/// <summary>
	/// Title screen: emblem and logo, then the main entries. Continue is drawn only when a valid
	/// save exists, and the &amp;&amp; also keeps it out of the entry count otherwise.
	/// </summary>
	void GuiTitle()
	{
		float y = Screen.height * 0.05f;

		GUI.Label(new Rect(0, 
						   y,
						   titleWidth, 
						   titleHeight*2), "", titleStyle);

		GUI.DrawTextureWithTexCoords(new Rect(10, 
											y - titleHeight*2*0.1f,
											titleHeight*2*1.2f, 
											titleHeight*2*1.2f), 
										knotTexture, 
										wholeUV);
		GUI.DrawTextureWithTexCoords(new Rect(titleHeight*2*1.2f, 
											y,
											titleHeight*2*4, 
											titleHeight*2), 
										titleTexture, 
										wholeUV);
		
		y += titleHeight*2 + buttonHeight;
		
        if(SaveLoad.AnyValidGames() && GUIMenuEntry(StringTable.Get("MENU_CONTINUE"), ref y)) {
            QueueState(eState.ContinueGame); }
        
		if(GUIMenuEntry(StringTable.Get("MENU_NEWGAME"), ref y))
		{
			QueueState(eState.NewGame);

			SaveLoad.Log("NEW_GAME");
		}
		
		if(GUIMenuEntry(StringTable.Get("MENU_TIMETRIALTITLE"), ref y)) {
			QueueState(eState.TimeTrialMain); }
		if(GUIMenuEntry(StringTable.Get("MENU_OPTIONS"), ref y)) {
			QueueState(eState.Options); }
		if(GUIMenuEntry(StringTable.Get("OPTIONS_LANGUAGE"), ref y)) {
			QueueState(eState.Language); }

		if(GUIMenuEntry(StringTable.Get("MENU_CREDITS"), ref y))
		{
			QueueState(eState.Credits);

			SaveLoad.Log("CREDITS");
		}

		if(GUIMenuEntry(StringTable.Get("MENU_EXIT"), ref y)) {
			QueueState(eState.Exit); }
		
		// Version label in the bottom-right corner.
		GUI.Label(new Rect(Screen.width-200, Screen.height-titleHeight, 200, titleHeight), "V" + versionMajor + "." + versionMinor, tutorialStyle);
	}

	void RegenerateTimeTrialIsland()
	{
		
	}

	/// <summary>
	/// Draws the halo twice around (x, y): the first copy turns at 30 degrees per second and the
	/// second, after undoing twice that, at -30, so the two spin against each other. GUI.matrix is
	/// reset to identity afterwards, which also drops any rotation set before the call.
	/// </summary>
	private void DrawHalo(float x, float y, float r, Color col)
	{
		Color prevCol = GUI.color;
		GUI.color = col;
		Rect r1 = new Rect(x - r, y - r, r*2, r*2);
		Vector2 halfwayPoint = new Vector2(x, y);

		GUIUtility.RotateAroundPivot(Time.timeSinceLevelLoad*30, halfwayPoint);
		GUI.DrawTexture(r1, energyEmptyHaloTexture);

		GUIUtility.RotateAroundPivot(-Time.timeSinceLevelLoad*60, halfwayPoint);
		GUI.DrawTexture(r1, energyEmptyHaloTexture);

		GUI.matrix = Matrix4x4.identity;
		GUI.color = prevCol;
	}

	/// <summary>
	/// Draws the trial calendar: seven day columns, an eighth column for weeks and a large month
	/// icon. Each icon shows completion from save slot 0, a fail icon once its period is past, and
	/// a faded icon in the future. weight fades the backdrop and arrows, and at 0 nothing is drawn;
	/// the arrows change year and month through the refs.
	/// </summary>
	void GuiCalendar(ref int year, ref int month, ref float weight)
	{
		if(weight == 0)
			return;

		float screenWidthCentre = Screen.width * 0.35f;
		float screenHeightTop = Screen.height * 0.25f;

		// Sizing
		float iconWidth = Screen.width * 0.045f;
		float iconHeight = iconWidth;
		float paddingX = iconWidth * 0.18f;
		float paddingY = iconHeight * 0.15f;

		float monthArrowScale = 1.25f;
		float monthScale = 1.75f;

		// Rows start at 4 and grow until they hold the offset plus the days: a 31-day month
		// starting on Saturday (offset 6) needs 37 cells, so 6 rows.
		int maxRows = 4;

		string monthName = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month);

		// Derived sizes
		float ixWithPadding = iconWidth + paddingX;
		float iyWithPadding = iconHeight + paddingY;

		// Calculations
		Color colFaded = new Color(1, 1, 1, 0.15f * calendarPageWeightClamped);
		Color col = new Color(guiHaloGlow.r, guiHaloGlow.g, guiHaloGlow.b, 0.25f * calendarPageWeightClamped);
		Color backgroundCol = new Color(1, 1, 1, weight);

		DateTime newDate = new DateTime(year, month, 1);
		DateTime endDate = newDate.AddMonths(1).AddDays(-1);
		DateTime todayDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);

		// Negative count of blank cells before day 1, with Sunday as column 0.
		int prevMonthDaysToSkip = -(int)newDate.DayOfWeek;
		int iterDayOfMonth = 0;

		int theoreticalEndDay = System.DateTime.DaysInMonth(year, month);
		string hoverText = null;

		for(; theoreticalEndDay + (int)newDate.DayOfWeek > maxRows*7; maxRows++)
		{}

		GUI.color = backgroundCol;
		GUI.DrawTexture(new Rect(screenWidthCentre - ixWithPadding*1.0f, screenHeightTop - iyWithPadding*0.5f, ixWithPadding*10, iyWithPadding*7), tooltipBgTexture);

		float monthTextX = screenWidthCentre - ixWithPadding;
		float monthTextY = screenHeightTop + (iyWithPadding)*7.5f;

		Vector2 matrixOffset = new Vector2(monthTextX, monthTextY);
		// The month name runs vertically up the left side; the matrix is rotated for the label and
		// rotated back.
		GUIUtility.RotateAroundPivot(-90, matrixOffset);
		GUI.Label(new Rect(monthTextX, 
							monthTextY, 
							Screen.width*0.5f, 
							iconWidth), monthName, tutorialStyle);		
		GUIUtility.RotateAroundPivot(90, matrixOffset);

		bool completed = false;
		bool unobtainable = false;
		bool isCurrent = true;
		Calendar c = System.Globalization.CultureInfo.CurrentCulture.Calendar;

		for(int day_column = 0; day_column < 8; ++day_column)
		{
			float x = screenWidthCentre + day_column * ixWithPadding;
			if(day_column < 7)
			{
				string dayStr = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((System.DayOfWeek)day_column);
				GUI.Label(new Rect(x, screenHeightTop - iyWithPadding*0.5f, iconWidth, iyWithPadding*0.5f), dayStr.Substring(0,3).ToUpper(), tutorialStyle);
			}
			for(int i = 0; i < maxRows; ++i)
			{
				float y = screenHeightTop + i * iyWithPadding;
				float sizeProp;
				// Each cell's size follows the page weight minus a term that grows rightward and
				// downward, so icons pop in as a diagonal sweep from the top-left; weights above 1
				// are needed for the far cells to reach full size.
				sizeProp = Mathf.Clamp(calendarPageWeight - ((x - screenWidthCentre + (y - screenHeightTop)*0.4f)*2/Screen.width),0.0f, 1.0f);

				sizeProp = energyPipTransition.Evaluate(sizeProp);

				bool futureDate = false;
				isCurrent = false;
				completed = false;
				newDate = new DateTime(year, month, 1);

				if(day_column < 7)
				{
					// Day number for this cell: with day 1 on Wednesday (offset -3), the top-left
					// cell gives 0+0-3+1 = -2 and stays blank, while column 3 shows day 1.
					iterDayOfMonth = day_column + 7 * i + prevMonthDaysToSkip+1;
					if(iterDayOfMonth > 0 && iterDayOfMonth <= theoreticalEndDay)
					{
						newDate = new DateTime(year, month, iterDayOfMonth);
						int seed = GetDailySeed(newDate);
						completed = SaveLoad.savedGames[0].GetCompletionStatus(dailyDifficulty, seed);
						
						futureDate = (newDate > todayDate);
						unobtainable = (newDate < todayDate);
						
						isCurrent = (newDate == todayDate);
					}
				}
				else
				{
					// The week column uses the row's first day, clamped to day 1 for the first
					// row.
					iterDayOfMonth = 7 * i + prevMonthDaysToSkip+1;
					if(iterDayOfMonth < 1)
						iterDayOfMonth = 1;
					newDate = new DateTime(year, month, iterDayOfMonth);
					int seed = GetWeeklySeed(newDate);
					completed = SaveLoad.savedGames[0].GetCompletionStatus(weeklyDifficulty, seed);

					// Each week is taken as its Sunday, so weeks that cross a new year compare with
					// simple greater and less than.
					DateTime weekOfSeed = newDate.AddDays(-(int)newDate.DayOfWeek);
					DateTime weekOfToday = todayDate.AddDays(-(int)todayDate.DayOfWeek);
					isCurrent = weekOfSeed == weekOfToday;

					futureDate = weekOfSeed > weekOfToday;
					unobtainable = weekOfSeed < weekOfToday;
				}

				Rect r = new Rect(x, y, ixWithPadding, iyWithPadding);
				bool boPointerOver = r.Contains(Event.current.mousePosition);

				if(day_column == 7)
				{
					// Week
					float width = iconWidth*monthArrowScale*sizeProp;
					float height = iconHeight*monthArrowScale*sizeProp;

					float ix = iconWidth*monthArrowScale*0.5f*(1 - sizeProp);
					float iy = iconHeight*monthArrowScale*0.5f*(1 - sizeProp);

					Texture weekIcon = completed ? energyTexture : (unobtainable ? energyFailTexture : energyEmptyTexture);
					if(futureDate) GUI.color = colFaded;

					// Week icons are drawn monthArrowScale larger than day icons and shifted up by
					// the extra size so they stay centred on the row.
					GUI.DrawTexture(new Rect(x + ix, y + iy-iconHeight*0.5f*(monthArrowScale-1), 
											width, height), weekIcon);
					GUI.color = Color.white;

					if(isCurrent)
						DrawHalo(x + iconWidth*monthArrowScale*0.5f, y + iconHeight*0.5f, iconWidth*0.5f*monthArrowScale*sizeProp * 1.05f, col);

					if(boPointerOver)
					{
						// Week numbers use the first-full-week rule with Sunday first, the same
						// rule GetWeeklySeed uses.
						int weekOfYear = c.GetWeekOfYear(newDate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday);
						hoverText = StringTable.Get("MENU_TIMETRIALWEEK") + weekOfYear + ": " + StringTable.Get(completed ? "MENU_TIMETRIALCOMPLETE" : "MENU_TIMETRIALINCOMPLETE");
					}
				}
				else if(iterDayOfMonth > 0 && iterDayOfMonth <= theoreticalEndDay)
				{
					// Day
					Texture seedIcon = completed ? energyTexture : (unobtainable ? energyFailTexture : energyEmptyTexture);
					if(futureDate) GUI.color = colFaded;
					GUI.DrawTexture(new Rect(x + iconWidth*(1-sizeProp)*0.5f, y + iconHeight*(1-sizeProp)*0.5f, iconWidth*sizeProp, 
											iconHeight*sizeProp), seedIcon);
					GUI.color = Color.white;
					if(isCurrent)
						DrawHalo(x + iconWidth*0.5f, y + iconHeight*0.5f, iconWidth*0.5f*sizeProp * 1.05f, col);

					if(boPointerOver)
					{
						hoverText = iterDayOfMonth + " " + monthName + ": " +
									StringTable.Get(completed ? "MENU_TIMETRIALCOMPLETE" : "MENU_TIMETRIALINCOMPLETE");
					}
				}
			}
		}
		// The month icon sits below the grid; its state compares months as year*12+month, so the
		// change of year is handled.
		float sizePropMonth = energyPipTransition.Evaluate(calendarPageWeightClamped);
		float monthX = screenWidthCentre + 4 * ixWithPadding - iconWidth*monthScale*0.5f*sizePropMonth - paddingX*0.5f;
		float monthY = screenHeightTop + (5 * iyWithPadding + iconHeight*monthScale*0.5f*(1-sizePropMonth));
		Rect monthRect = new Rect(monthX, monthY, iconWidth*monthScale*sizePropMonth, iconHeight*monthScale*sizePropMonth);
		bool monthHasPointerOver = monthRect.Contains(Event.current.mousePosition);
		completed = SaveLoad.savedGames[0].GetCompletionStatus(monthlyDifficulty, GetMonthlySeed(endDate));
		isCurrent = (endDate.Month == todayDate.Month) && (endDate.Year == todayDate.Year);
		unobtainable = (endDate.Month + endDate.Year * 12) < (todayDate.Month + todayDate.Year * 12);
		Texture monthIcon = completed ? energyTexture : (unobtainable ? energyFailTexture : energyEmptyTexture);

		GUI.DrawTexture(monthRect, monthIcon);
		if(isCurrent)
			DrawHalo(monthRect.x + monthRect.width*0.5f, monthRect.y + monthRect.height*0.5f, iconWidth*0.5f * monthScale* 1.05f * (sizePropMonth), col);
		if(monthHasPointerOver)
		{
			hoverText = monthName + ": " +
						StringTable.Get(completed ? "MENU_TIMETRIALCOMPLETE" : "MENU_TIMETRIALINCOMPLETE");
		}

		// Arrow size and offset follow the weight and a click bounce that decays from 1 to 0. The
		// previous-month arrow is drawn rotated by -90 degrees and the next-month arrow by 90,
		// each undone after its button.
		float prevMonthWidth = iconWidth*weight*buttonClickTransition.Evaluate(1-calendarPrevBounce);
		float prevMonthHeight = iconWidth*0.5f*(1-weight*buttonClickTransition.Evaluate(1-calendarPrevBounce));

		float prevMonthX = screenWidthCentre;
		float prevMonthY = screenHeightTop + (6 * iyWithPadding);	
		matrixOffset = new Vector2(prevMonthX + iconWidth*0.5f, prevMonthY + iconHeight*0.5f);
		GUIUtility.RotateAroundPivot(-90, matrixOffset);
		if(GUI.Button(new Rect(prevMonthX + prevMonthHeight, 
							   prevMonthY + prevMonthHeight, prevMonthWidth, prevMonthWidth), energyIconTexture, imageButtonStyle))
		{
			// Stepping back past January goes to December of the previous year; resetting
			// calendarPageWeight replays the sweep for the new page.
			month--;
			if(month < 1)
			{
				month = 12;
				year--;
			}
			calendarPageWeight = 0;
			calendarPrevBounce = 1.0f;
		}
		GUIUtility.RotateAroundPivot(90, matrixOffset);

		prevMonthWidth = iconWidth*weight*buttonClickTransition.Evaluate(1-calendarNextBounce);
		prevMonthHeight = iconWidth*0.5f*(1-weight*buttonClickTransition.Evaluate(1-calendarNextBounce));

		prevMonthX = screenWidthCentre + 7 * ixWithPadding;
		prevMonthY = screenHeightTop + (6 * iyWithPadding);	
		matrixOffset.x = prevMonthX + iconWidth*0.5f;
		GUIUtility.RotateAroundPivot(90, matrixOffset);
		if(GUI.Button(new Rect(prevMonthX + prevMonthHeight, 
							   prevMonthY + prevMonthHeight, prevMonthWidth, prevMonthWidth), energyIconTexture, imageButtonStyle))
		{
			month++;
			if(month > 12)
			{
				month = 1;
				year++;
			}
			calendarPageWeight = 0;
			calendarNextBounce = 1.0f;
		}
		GUIUtility.RotateAroundPivot(-90, matrixOffset);
		GUI.color = Color.white;

		if(hoverText != null)
			GuiTooltip(hoverText);
	}

	/// <summary>
	/// Expiry label: whole days while at least one is left, otherwise hh:mm:ss.
	/// </summary>
	string GetRemainingString(TimeSpan remaining)
	{
		string str = StringTable.Get("MENU_TIMETRIALEXPIRES");
		if(remaining.Days > 0)
			str += remaining.Days.ToString()+ StringTable.Get("MENU_TIMETRIALDAYS");
		else
			str += string.Format(@"{0:00}:{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
		return(str);
	}

	/// <summary>
	/// Seeds for the trials. Daily is day-of-year times year; weekly adds 366 to the week number
	/// first and monthly adds 500 to the month, so within one year the multipliers fall in 1–366,
	/// 367–419 and 501–512 and the three kinds give distinct seeds.
	/// </summary>
	int GetDailySeed(System.DateTime d)
	{
		return(d.DayOfYear * d.Year);
	}

	int GetWeeklySeed(System.DateTime d)
	{
		return((System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday) + 366) * d.Year);
	}

	int GetMonthlySeed(System.DateTime d)
	{
		return((d.Month + 500)* d.Year);
	}

	/// <summary>
	/// Time-trial screen. Clearing selectedIsland marks the run as a trial. The column slides down
	/// over the first second with ease-out 1-(1-t)^2 and during ZoomIntoLevel slides up as 1-3t^2.
	/// Picking Daily, Weekly or Monthly builds that trial's island from the period seed and
	/// difficulty, and Play starts the zoom.
	/// </summary>
	void GuiTimeTrialMain()
	{
		selectedIsland = -1;

		bool inAnim = false;
		
		float finalisleY = 1.0f - (1.0f - Mathf.Min(1.0f, timeInState))*(1.0f - Mathf.Min(1.0f, timeInState));
		if(menuState == eState.ZoomIntoLevel)
		{
			finalisleY = 1.0f - 3.0f*(timeInState*timeInState);
			inAnim = true;
		}
		
		float y = (Screen.height - titleHeight) * 0.1f * finalisleY;
		
		GUI.Label(new Rect(0, 
						   y,
						   titleWidth, 
						   titleHeight), StringTable.Get("MENU_TIMETRIALTITLE"), titleStyle);
		y += titleHeight + buttonHeight * 0.4f;
		
		float transitionFactor = 2.0f * Time.deltaTime;
		float padding = Screen.width * 0.04f;
		float h = buttonHeight*2;

		switch(currentTabTT)
		{
		case eTimeTrialTab.Calendar:
			expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 1.0f, transitionFactor);
			expandWeightTTDaily   = Mathf.MoveTowards(expandWeightTTDaily  , 0.0f, transitionFactor);
			expandWeightTTWeekly  = Mathf.MoveTowards(expandWeightTTWeekly , 0.0f, transitionFactor);
			expandWeightTTMonthly  = Mathf.MoveTowards(expandWeightTTMonthly , 0.0f, transitionFactor);
			expandWeightTTCustom  = Mathf.MoveTowards(expandWeightTTCustom , 0.0f, transitionFactor);
			break;
		case eTimeTrialTab.Daily:
			expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0.0f, transitionFactor);
			expandWeightTTDaily   = Mathf.MoveTowards(expandWeightTTDaily  , 1.0f, transitionFactor);
			expandWeightTTWeekly  = Mathf.MoveTowards(expandWeightTTWeekly , 0.0f, transitionFactor);
			expandWeightTTMonthly  = Mathf.MoveTowards(expandWeightTTMonthly , 0.0f, transitionFactor);
			expandWeightTTCustom  = Mathf.MoveTowards(expandWeightTTCustom , 0.0f, transitionFactor);
			break;
		case eTimeTrialTab.Weekly:
			expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0.0f, transitionFactor);
			expandWeightTTDaily   = Mathf.MoveTowards(expandWeightTTDaily  , 0.0f, transitionFactor);
			expandWeightTTWeekly  = Mathf.MoveTowards(expandWeightTTWeekly , 1.0f, transitionFactor);
			expandWeightTTMonthly  = Mathf.MoveTowards(expandWeightTTMonthly , 0.0f, transitionFactor);
			expandWeightTTCustom  = Mathf.MoveTowards(expandWeightTTCustom , 0.0f, transitionFactor);
			break;
		case eTimeTrialTab.Monthly:
			expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0.0f, transitionFactor);
			expandWeightTTDaily   = Mathf.MoveTowards(expandWeightTTDaily  , 0.0f, transitionFactor);
			expandWeightTTWeekly  = Mathf.MoveTowards(expandWeightTTWeekly , 0.0f, transitionFactor);
			expandWeightTTMonthly  = Mathf.MoveTowards(expandWeightTTMonthly , 1.0f, transitionFactor);
			expandWeightTTCustom  = Mathf.MoveTowards(expandWeightTTCustom , 0.0f, transitionFactor);
			break;
		case eTimeTrialTab.Custom:
			expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0.0f, transitionFactor);
			expandWeightTTDaily   = Mathf.MoveTowards(expandWeightTTDaily  , 0.0f, transitionFactor);
			expandWeightTTWeekly  = Mathf.MoveTowards(expandWeightTTWeekly , 0.0f, transitionFactor);
			expandWeightTTMonthly  = Mathf.MoveTowards(expandWeightTTMonthly , 0.0f, transitionFactor);
			expandWeightTTCustom  = Mathf.MoveTowards(expandWeightTTCustom , 1.0f, transitionFactor);
			break;
		}

		// While the calendar is open its page weight runs on toward 10; on leaving it is clamped
		// to 1 first, so shrinking starts at once.
		if(currentTabTT == eTimeTrialTab.Calendar)
			calendarPageWeight = Mathf.MoveTowards(calendarPageWeight, 10.0f, transitionFactor);
		else
		{
			calendarPageWeight = Mathf.Clamp01(calendarPageWeight);
			calendarPageWeight = Mathf.MoveTowards(calendarPageWeight, 0.0f, transitionFactor);
		}
		calendarPageWeightClamped = Mathf.Clamp01(calendarPageWeight);

		calendarNextBounce = Mathf.MoveTowards(calendarNextBounce, 0.0f, transitionFactor);
		calendarPrevBounce = Mathf.MoveTowards(calendarPrevBounce, 0.0f, transitionFactor);

		TimeSpan timeRemaining;
		TimeSpan startOfDay = System.DateTime.Now.TimeOfDay;
		Calendar cal = System.Globalization.CultureInfo.CurrentCulture.Calendar;

		int dateSeed = GetDailySeed(System.DateTime.Now);
		int weekSeed = GetWeeklySeed(System.DateTime.Now);
		int monthSeed = GetMonthlySeed(System.DateTime.Now);

		float iconWidth = h*0.3f;
		float paddingX = style.padding.left*1.3f;

		// Each tab's text indents by up to 4% of the screen width as its entry expands.
		float paddingL = campaignTabTransition.Evaluate(expandWeightTTCalendar) * padding;
		GuiCalendar(ref calendarYear, ref calendarMonth, ref expandWeightTTCalendar);
		
		if(GUIMenuEntry(StringTable.Get("MENU_TIMETRIALCALENDAR"), ref y, h, paddingL) && !inAnim) 
			currentTabTT = eTimeTrialTab.Calendar;
		GUI.Label(new Rect(paddingL + style.padding.left, 
						   y - buttonHeight, 
						   Screen.width*0.3f, 
						   buttonHeight), StringTable.Get("MENU_TIMETRIALCALENDARINFO"), greyStyle);
		
		float paddingD = campaignTabTransition.Evaluate(expandWeightTTDaily) * padding;
		if(GUIMenuEntry(StringTable.Get("MENU_TIMETRIALDAILY"), ref y, h, paddingD) && !inAnim) 
		{
			// Generate / load the daily seed
			currentTabTT = eTimeTrialTab.Daily;
			isle.Generate(-1, dateSeed, dailyDifficulty);
		}
		// Time left today is 24 hours minus the time of day.
		timeRemaining = (TimeSpan.FromHours(24) - System.DateTime.Now.TimeOfDay);
		GUI.Label(new Rect(paddingD + paddingX+iconWidth, 
						   y - buttonHeight, 
						   Screen.width*0.3f, 
						   buttonHeight), GetRemainingString(timeRemaining), greyStyle);
		// The icon beside each entry shows whether the current period's trial is already completed
		// in save slot 0.
		Texture picked_icon = SaveLoad.savedGames[0].GetCompletionStatus(dailyDifficulty, dateSeed) ? energyTexture : energyEmptyTexture;
		GUI.color = greyStyle.normal.textColor;
		GUI.DrawTexture(new Rect(paddingD + style.padding.left, y-h*0.5f, iconWidth, iconWidth), picked_icon);
		GUI.color = Color.white;

		float paddingW = campaignTabTransition.Evaluate(expandWeightTTWeekly) * padding;
		// startOfDay is a time of day, so its Days part is 0 and the week ends after 7 minus the
		// weekday days: on Wednesday (3) at 18:00 that is 4 days less 18 hours, 3 days 6 hours.
		int daysRemainingForWeek = 7 - (int)cal.GetDayOfWeek(System.DateTime.Now);
		TimeSpan endOfWeek = new TimeSpan(startOfDay.Days + daysRemainingForWeek,0,0,0);
		if(GUIMenuEntry(StringTable.Get("MENU_TIMETRIALWEEKLY"), ref y, h, paddingW) && !inAnim) 
		{
			currentTabTT = eTimeTrialTab.Weekly;
			isle.Generate(-1, weekSeed, weeklyDifficulty);
		}
		timeRemaining = (endOfWeek - startOfDay);
			
		GUI.Label(new Rect(paddingW + paddingX + iconWidth, 
						   y - buttonHeight, 
						   Screen.width*0.3f, 
						   buttonHeight), GetRemainingString(timeRemaining), greyStyle);
		picked_icon = SaveLoad.savedGames[0].GetCompletionStatus(weeklyDifficulty, weekSeed) ? energyTexture : energyEmptyTexture;
		GUI.color = greyStyle.normal.textColor;
		GUI.DrawTexture(new Rect(paddingW + style.padding.left, y-h*0.5f, iconWidth, iconWidth), picked_icon);
		GUI.color = Color.white;

		float paddingM = campaignTabTransition.Evaluate(expandWeightTTMonthly) * padding;
		// Days left including today; on a month's last day at 12:00 the remaining time is 1 day
		// less 12 hours, so 12 hours.
		int daysRemainingForMonth = cal.GetDaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month) - cal.GetDayOfMonth(System.DateTime.Now) + 1;
		TimeSpan endOfMonth = new TimeSpan(startOfDay.Days + daysRemainingForMonth,0,0,0);
		if(GUIMenuEntry(StringTable.Get("MENU_TIMETRIALMONTHLY"), ref y, h, paddingM) && !inAnim) 
		{
			currentTabTT = eTimeTrialTab.Monthly;
			isle.Generate(-1, monthSeed, monthlyDifficulty);
		}
		timeRemaining = (endOfMonth - startOfDay);
		GUI.Label(new Rect(paddingM + paddingX + iconWidth, 
						   y - buttonHeight, 
						   Screen.width*0.3f, 
						   buttonHeight), GetRemainingString(timeRemaining), greyStyle);
		picked_icon = SaveLoad.savedGames[0].GetCompletionStatus(monthlyDifficulty, monthSeed) ? energyTexture : energyEmptyTexture;
		GUI.color = greyStyle.normal.textColor;
		GUI.DrawTexture(new Rect(paddingM + style.padding.left, y-h*0.5f, iconWidth, iconWidth), picked_icon);
		GUI.color = Color.white;

		if(GUIMenuEntry(StringTable.Get("OPTIONS_BACK"), ref y) && !inAnim) 
		{
			SaveLoad.Save();
			Back();
		}

		// Play slides in from the right as the three trial weights grow; with the calendar open
		// their sum is 0 and the button sits off screen at 1.25 screen widths.
		float prop = expandWeightTTDaily + expandWeightTTWeekly + expandWeightTTMonthly;
		if(GUI.Button(new Rect(Screen.width * 0.75f + Screen.width*0.5f*(1-prop), 
					   Screen.height - buttonHeight * 2 - (9 * finalisleY), 
					   Screen.width * 0.25f, 
					   buttonHeight * 1.5f), StringTable.Get("CAMP_PLAY"), styleRightAlign) && !inAnim)
		{
			// Switches straight to ZoomIntoLevel; the zoom later queues BeginLevel, which keeps
			// this island because selectedIsland is -1.
			SetState(eState.ZoomIntoLevel);
		}
	}

	/// <summary>
	/// Shows the best logged time for the last trial's difficulty and seed below the success title,
	/// sliding in with the same ease-out.
	/// </summary>
	void GuiTimeTrialComplete()
	{
		if(!campaign.IsInProgress())
		{
			// Report best time
			float bestTime = SaveLoad.GetBestTime(isle.GetLastDifficulty(), isle.GetLastSeed());
			string str = StringTable.Get("MENU_TIMETRIALBESTTIME") + TimeToString(bestTime);

			float height = titleHeight*2;
			float adjustedTimeSidebarY = 1.0f - (1.0f - Mathf.Min(1.0f, timeInState))*(1.0f - Mathf.Min(1.0f, timeInState));
			float y = (Screen.height - height)*0.5f * adjustedTimeSidebarY + height*1.1f;
			
			GUI.Label(new Rect(0, 
							   y,
							   titleWidth, 
							   titleHeight), str, titleStyle);
		}
	}

	/// <summary>
	/// Marks only the first step whose tip matches.
	/// </summary>
	public void SetTutorialComplete(TutorialMessage.eTip stage)
	{
		foreach(TutorialMessage m in tutorials)
			if(m.tip == stage)
			{
				m.SetComplete();
				return;
			}
	}

	public bool IsInTutorial()
	{
		return(GetCurrentSave().tutorialStage < tutorials.Length);
	}

	/// <summary>
	/// Draws the current tutorial tip during play. A step that reports complete fades out over a
	/// second before the save advances to the next one; an incomplete step fades in. The end check
	/// is repeated after advancing, since the last step may just have finished.
	/// </summary>
	public void GuiTutorial()
	{
		if(GetState() != eState.Gameplay)
			return;

		if(GetCurrentSave().tutorialStage >= tutorials.Length)
			return;		// tutorial finished

		if(tutorials[GetCurrentSave().tutorialStage].IsComplete())
		{
			// Fade the message out while it's complete
			fadeTutorial -= Time.unscaledDeltaTime;
			if(fadeTutorial <= 0)
			{
				GetCurrentSave().tutorialStage++;
				fadeTutorial = 0;
			}
		}
		else
		{
			// Fade the message in until complete
			fadeTutorial += Time.unscaledDeltaTime;
			if(fadeTutorial > 1)
				fadeTutorial = 1;
		}

		if(GetCurrentSave().tutorialStage >= tutorials.Length)
			return;		// tutorial finished

		// Draw the mouse briefly when the need arises
		float mouseSize = 192;
		GUI.DrawTextureWithTexCoords(new Rect(Screen.width - mouseSize*2, 0, mouseSize*2, mouseSize*2), 
						  mouseTexture, 
						  wholeUV);

		if(fadeTutorial <= 0)
			return;		// message not ready to be shown
		
		TutorialMessage message = tutorials[GetCurrentSave().tutorialStage];
		string str = message.str;
	
		// Color pressed keys cyan
		Color col = tutorialStyle.active.textColor;
		float sin = 0;
		// After 6 seconds the text pulses every 3 seconds: osctime is positive only in the last
		// second of each cycle, giving one sine wave that tints toward cyan and bobs the text by
		// up to 9 pixels; the negative half leaves the colour unchanged because Color.Lerp clamps.
		float osctime = tutorialTimer > 6.0f ? (tutorialTimer%3.0f)-2 : 0;
		if(osctime > 0.0f)
		{
			sin = Mathf.Sin(osctime*Mathf.PI*2);
		}
		col = Color.Lerp(col, Color.cyan, sin);
		col.a *= fadeTutorial * (1-messageFade);
		tutorialStyle.normal.textColor = col;
				
		// The step index is also read as an eTip. Tips other than the listed input tips complete
		// themselves after 5 seconds on screen.
		TutorialMessage.eTip currentTipClass = (TutorialMessage.eTip)GetCurrentSave().tutorialStage;
		bool timedTip = (currentTipClass 
			!= TutorialMessage.eTip.LMB)
			&& (currentTipClass != TutorialMessage.eTip.RMB)
			&& (currentTipClass != TutorialMessage.eTip.Upgrade123)
			&& (currentTipClass != TutorialMessage.eTip.StackRocks)
			&& (currentTipClass != TutorialMessage.eTip.AimAtSkull);
		if(timedTip)
		{
			if(tutorialTimer > 5.0f)
			{
				message.SetComplete();
				tutorialTimer = 0;
			}
		}
		else 
		{
			if(tutorials[GetCurrentSave().tutorialStage].IsComplete())
			{
				message.SetComplete();
				tutorialTimer = 0;
			}
		}
		
		float y = Screen.height * 0.45f;
		
		Color matte = Color.white;
		matte.a *= 0.3f * fadeTutorial;
		GUI.color = matte;		
		GUI.DrawTextureWithTexCoords(new Rect(0, y - 10, Screen.width, titleHeight+20), 
							softBgTexture, 
							wholeUV);
		GUI.color = Color.white;
		
		GUI.Label(new Rect(0, 
						   y + sin*9.0f, 
						   Screen.width, 
						   titleHeight), str, tutorialStyle);
	}

	/// <summary>
	/// Draws the message text, a wide button with the first option and, when given, a narrower
	/// second option; either button clears messageActive, after which Update fades the box out.
	/// </summary>
	void GuiMessage()
	{
		if(messageFade > 0)
		{
			float y = Screen.height * 0.20f;
			Color col = Color.white;
			col.a = messageFade;
			GUI.color = col;
			GUI.Label(new Rect(Screen.width * -0.1f, 
							   y,
							   Screen.width * 1.2f, 
							   titleHeight*5), messageText, messageStyle);
			y += titleHeight * 5.5f;
			
			if(GUI.Button(new Rect(Screen.width * -0.1f, 
							   y,
							   Screen.width * 1.2f, 
							   titleHeight*1.2f), messageOption1, messageStyle))
			{
				messageActive = false;
			}
			y += titleHeight * 1.2f;

			if(messageOption2 != null)
			{
				if(GUI.Button(new Rect(Screen.width * 0.6f*0.5f, 
								   y,
								   Screen.width * 0.4f, 
								   titleHeight), messageOption2, messageStyle))
				{
					messageActive = false;
				}
				y += titleHeight * 1.2f;
			}
		}
	}

	/// <summary>
	/// The title drops from the top to the vertical centre over one second with ease-out;
	/// GuiSuccess does the same.
	/// </summary>
	void GuiGameOver()
	{
		float height = titleHeight*2;
		float adjustedTimeSidebarY = 1.0f - (1.0f - Mathf.Min(1.0f, timeInState))*(1.0f - Mathf.Min(1.0f, timeInState));
		float y = (Screen.height - height)*0.5f * adjustedTimeSidebarY;
		
		GUI.Label(new Rect(0, 
						   y,
						   titleWidth, 
						   height), StringTable.Get("CAMP_GAMEOVER"), titleStyle);
	}

	void GuiSuccess()
	{
		float height = titleHeight*2;
		float adjustedTimeSidebarY = 1.0f - (1.0f - Mathf.Min(1.0f, timeInState))*(1.0f - Mathf.Min(1.0f, timeInState));
		float y = (Screen.height - height)*0.5f * adjustedTimeSidebarY;
		GUI.Label(new Rect(0, 
						   y,
						   titleWidth, 
						   height), StringTable.Get("CAMP_WON"), titleStyle);
	}

	/// <summary>
	/// Maps panel coordinates to pixels: fully expanded, 1 unit is 45% of screen height from the
	/// centre anchor; collapsed, 10% from the corner anchor. scale is multiplied by the same ratio,
	/// about 0.22 when collapsed, so icons shrink with the panel. At 1080 lines a collapsed point
	/// (0.5, 0) lands 54 pixels right of the corner.
	/// </summary>
	private void ConvertPosToScreen_Map(ref Vector2 pos, ref float scale)
	{
		float expandWidth = campaignPanelTransition.Evaluate(expandWeightMap);
		float h = Mathf.Lerp(Screen.height * 0.1f, Screen.height * 0.45f, expandWidth);
		Vector2 displaceCorner = Vector2.Lerp(mapCornerPos, mapCentrePos, expandWidth);
		pos = pos*h;
		pos = pos + displaceCorner;
		scale *= h / (Screen.height * 0.45f);
	}

	/// <summary>
	/// Same mapping for the journal, driven by its own weight and anchors.
	/// </summary>
	private void ConvertPosToScreen_Journal(ref Vector2 pos, ref float scale)
	{
		float expandWidth = campaignPanelTransition.Evaluate(expandWeightLore);
		float h = Mathf.Lerp(Screen.height * 0.1f, Screen.height * 0.45f, expandWidth);
		Vector2 displaceCorner = Vector2.Lerp(journalCornerPos, journalCentrePos, expandWidth);
		pos = pos*h;
		pos = pos + displaceCorner;
		scale *= h / (Screen.height * 0.45f);
	}

	/// <summary>
	/// Same mapping for the skill wheel, driven by its own weight and anchors.
	/// </summary>
	private void ConvertPosToScreen_Skill(ref Vector2 pos, ref float scale)
	{
		float expandWidth = campaignPanelTransition.Evaluate(expandWeightSkill);
		float h = Mathf.Lerp(Screen.height * 0.1f, Screen.height * 0.45f, expandWidth);
		Vector2 displaceCorner = Vector2.Lerp(skillCornerPos, skillCentrePos, expandWidth);
		pos = pos*h;
		pos = pos + displaceCorner;
		scale *= h / (Screen.height * 0.45f);
	}

	/// <summary>
	/// Draws one island on the map and returns true when it is clicked and may be played. Locked,
	/// uncompleted islands draw nothing; hover only counts once the map is more than 90% expanded.
	/// </summary>
	bool GUIMapIcon(int id)
	{
		bool ret = false;
		bool boPointerIsOver = false;

        Island island = campaign.islandList[id];

	    LevelStatus info = currentSave.levelState[id];
		float gapRadius = Screen.height * 0.005f;
		float iconRadius = Screen.height * 0.05f;
		Color prevColour = GUI.color;
		Color col = Color.white;

		Vector2 pos = island.coords;
		ConvertPosToScreen_Map(ref pos, ref iconRadius);

		Rect actualButtonPos = new Rect(pos.x - iconRadius*0.5f, pos.y - iconRadius*0.5f, iconRadius, iconRadius);
		if(expandWeightMap > 0.9f)
			boPointerIsOver = actualButtonPos.Contains(Event.current.mousePosition);
		
		float baseIconRadius = iconRadius;
		if(!info.locked && !info.completed)
		{
		    iconRadius *= boPointerIsOver ? 1.25f : 1.0f;
		}

		// Links and a grey core are drawn for open or completed islands before the icon, so the
		// icon lies over them.
		if(info.completed || !info.locked)
		{	
			// Draw connections first
			float edgeRadius = 1.0f;
		
			Vector2 gapPos = island.coords;
			ConvertPosToScreen_Map(ref gapPos, ref gapRadius);

			// Each link starts at this island, is rotated to point at the neighbour and spans 80%
			// of the distance; it is solid from completed islands and faint from open ones.
			for(int i = 0; i < island.connections.Length; ++i)
			{
				if(island.connections[i] < 0)
					continue;
				Vector2 edgePos = campaign.islandList[island.connections[i]].coords;
				ConvertPosToScreen_Map(ref edgePos, ref edgeRadius);

				Vector2 localCoord = island.coords;
				ConvertPosToScreen_Map(ref localCoord, ref edgeRadius);

				Vector2 dl = edgePos - localCoord;
				Vector2 plotPos = gapPos;
				float 	scaleX = dl.magnitude*0.8f;
				// The link texture is turned to point at the neighbour and reaches 80 % of the
				// distance.
				float 	angle = Mathf.Rad2Deg * Mathf.Atan2(dl.y, dl.x);
				if(info.completed)
				{
					col.a = 1.0f;
				}
				else
				{
					col.a = 0.2f;
				}
				GUI.color = col;
				Rect actualGapPos = new Rect(plotPos.x - gapRadius*0.5f, 
											   plotPos.y - gapRadius*0.5f, 
											   scaleX, 
						   					   gapRadius);
				GUIUtility.RotateAroundPivot(angle, gapPos);
				GUI.DrawTextureWithTexCoords(actualGapPos, islandLinkTexture, wholeUV);
				GUIUtility.RotateAroundPivot(-angle, gapPos);
			}
			{
				GUI.color = Color.grey;
				float energyRadius = iconRadius * 0.3f;
				
				// Now draw energy ball
				
				Vector2 energyPos = island.coords;
				ConvertPosToScreen_Map(ref energyPos, ref energyRadius);
				
				GUI.DrawTextureWithTexCoords(new Rect(energyPos.x - energyRadius*0.5f, 
													  energyPos.y - energyRadius*0.5f, 
													 energyRadius, 
													 energyRadius), 
												energyTexture, 
												wholeUV);								
			}
		}

		Texture icon = islandTextureEnemy;
		// Completed islands pulse in the obelisk colour only while their obelisk lore is still
		// unfound.
		if(info.completed)
		{
			icon = islandTexture;
			if(IsObeliskPresent(id))
			{
				col = obeliskGlow;
				float sin = Mathf.Sin((Time.timeSinceLevelLoad + island.coords.x) * 5.0f);
				col.a = 0.5f + sin * 0.25f;
			}
			else
				col = Color.white;
		}
		else
		{
			if(info.locked)
			{
				// Locked islands are not drawn
				return(false);
			}

			if(IsObeliskPresent(id))
				col = obeliskGlow;

			float sin = Mathf.Sin((Time.timeSinceLevelLoad + island.coords.x) * 5.0f);
			col.a = 0.5f + sin * 0.25f;
			// The boss island shows one orbiting piece per lore item except one, filled for each
			// found; once enough are found the ring uses the hover-enlarged radius.
			if(island.boss)
			{
				GUI.color = obeliskGlow;
				float dist = ((currentSave.loreCount >= currentSave.totalLoreCount-1) ? iconRadius : baseIconRadius) * 0.8f;
				float ballSize = dist*0.35f;
				for(int i = 0; i < currentSave.totalLoreCount - 1; ++i)
				{
					float lorePieceAngle = i*2*Mathf.PI / (currentSave.totalLoreCount-1);
					lorePieceAngle += Time.timeSinceLevelLoad*0.4f;
					Vector2 lorePos = new Vector2(pos.x + dist*Mathf.Sin(lorePieceAngle),
												  pos.y + dist*Mathf.Cos(lorePieceAngle));

					GUI.DrawTextureWithTexCoords(new Rect(lorePos.x - ballSize*0.5f, 
														lorePos.y - ballSize*0.5f, 
														ballSize, 
														ballSize), 
														(i < currentSave.loreCount) ? energyTexture : energyEmptyTexture, 
													wholeUV);
													
				}
			}
		}

		GUI.color = col;
		if(GUI.Button(new Rect(pos.x - iconRadius*0.5f, 
							   pos.y - iconRadius*0.5f, 
							   iconRadius, 
							   iconRadius), icon, campaign.iconStyle))
		{
			// A click only counts when the map is expanded, the island is unlocked and, for the
			// boss, at least totalLoreCount-1 lore pieces are found.
			if(expandWeightMap > 0.9f)
			{
				bool boPermitted = true;
				if(island.boss && (currentSave.loreCount < currentSave.totalLoreCount-1))
				{
					boPermitted = false;
				}
			
				if(!info.locked && boPermitted)
				{
					PlaySFX(ref sfxAccept, transform.position);
					ret = true;	
				}
			}
		}
		if(boPointerIsOver)
		{
			if(island.boss)
			{
				GuiTooltip(StringTable.Get("FINAL_LEVEL"));
			}
			else if(IsObeliskPresent(id))
			{
				GuiTooltip(StringTable.Get("OBELISK_HERE"));
			}
		}

		GUI.color = prevColour;
		return(ret);
	}

	/// <summary>
	/// Campaign screen: title, energy bar, the three tab entries and Options and Save &amp; Exit
	/// down the left, then the three panels. Each panel's collapsed anchor is set to its tab row,
	/// so a shrunk panel sits beside its tab. During ZoomIntoLevel the column slides off and clicks
	/// are ignored.
	/// </summary>
	void GuiCampaign()
	{
		bool inAnim = false;
		float height = Screen.height * 0.2f;

		float adjustedTimeSidebarY = 1.0f - (1.0f - Mathf.Min(1.0f, timeInState))*(1.0f - Mathf.Min(1.0f, timeInState));
		if(menuState == eState.ZoomIntoLevel)
		{
			adjustedTimeSidebarY = 1.0f - 3.0f*(timeInState*timeInState);
			inAnim = true;
		}
		float y = (Screen.height - titleHeight) * 0.1f;
		if(!currentSave.energyBarTop)
			y = (Screen.height - titleHeight) * 0.02f;
		y *= adjustedTimeSidebarY;

		GUI.Label(new Rect(0, 
						   y,
						   titleWidth, 
						   titleHeight), StringTable.Get("MENU_CAMPAIGN"), titleStyle);
		y += titleHeight + buttonHeight * 0.4f;

		GuiEnergy(GetCurrentSave().energy);

		// Draw some tabs

		float padding = 50;
		
		mapCornerPos.y = y + height*0.5f;
		// Choosing a tab in pad mode moves focus straight into that panel.
		if(GUIMenuEntry(StringTable.Get("MENU_MAP"), ref y, height, campaignTabTransition.Evaluate(expandWeightMap) * padding) && !inAnim) 
		{
			currentTab = eCampaignTab.Map;
			selectedIsland = -1;
			if(menuModePad) {
			    menuModeInputFocus = 1; }
		}
		skillCornerPos.y = y + height*0.5f;
		if(GUIMenuEntry(StringTable.Get("MENU_EXP"), ref y, height, campaignTabTransition.Evaluate(expandWeightSkill) * padding) && !inAnim) 
		{
			currentTab = eCampaignTab.Skills;
			selectedIsland = -1;
			if(menuModePad) {
			    menuModeInputFocus = 1; }
		}
		journalCornerPos.y = y + height*0.5f;
		if(GUIMenuEntry(StringTable.Get("MENU_JOURNAL"), ref y, height, campaignTabTransition.Evaluate(expandWeightLore) * padding) && !inAnim) 
		{
			currentTab = eCampaignTab.Lore;
			selectedIsland = -1;
			if(menuModePad) {
			    menuModeInputFocus = 1; }
		}
		if(GUIMenuEntry(StringTable.Get("MENU_OPTIONS"), ref y) && !inAnim) {
			QueueState(eState.Options); }
		// Saves, marks the campaign as not running, and unwinds to Title.
		if(GUIMenuEntry(StringTable.Get("MENU_SAVE_EXIT"), ref y) && !inAnim) 
		{
			SaveLoad.Save();
			campaign.SetInProgress(false);
			QueueState(eState.Title, -1);
		}

		// ---------
		GuiLore();
		GuiMap();
		GuiSkill();
	}

	/// <summary>
	/// Journal panel: each found lore item is a parent block with a child block below it, fading
	/// with distance from the panel centre, plus scroll arrows and mouse wheel. Text appears once
	/// the expand weight passes 0.5 and is fully opaque at 1.
	/// </summary>
	void GuiLore()
	{
		float screenHeight = Screen.height * 0.4f;

		Vector2 pos = Vector2.zero;
		Color prevColour = GUI.color;
		Color col;

		float iconHeight = buttonHeight*2.8f;
        // Expanded past 75%, the panel accepts pad focus; with focus on it, up and down scroll a
        // quarter screen each, blocked for 0.3 s.
        if(expandWeightLore > 0.75f) {
            menuModeInputWidth = 2; 
            if(menuModeInputFocus > 0 && menuInputBlockTimer <= 0) {
                if(rewPlayer.GetAxis("Menu up button") > 0) { 
                    scrollOffsetTgt += Screen.height * 0.25f;
                    menuInputBlockTimer = 0.3f; }
                else if(rewPlayer.GetAxis("Menu down button") < 0) {
                    scrollOffsetTgt -= Screen.height * 0.25f;
                    menuInputBlockTimer = 0.3f; }
            }
        }
        
		ConvertPosToScreen_Journal(ref pos, ref screenHeight);

		pos = Vector2.zero;
		ConvertPosToScreen_Journal(ref pos, ref iconHeight);
		float childIconHeight = iconHeight*0.8f;

		GUI.color = softBG;
		GUI.DrawTextureWithTexCoords(new Rect(pos.x - screenHeight, pos.y - screenHeight, screenHeight*2, screenHeight*2), softBgTexture, wholeUV);
		GUI.color = softKnot;
		GUI.DrawTextureWithTexCoords(new Rect(pos.x - screenHeight, pos.y - screenHeight, screenHeight*2, screenHeight*2), knotTextureSquare, wholeUV);

		float topOfScreen = pos.y - screenHeight - loreOffset * Screen.height;
		float buttonX = pos.x + screenHeight*1.1f;

		float ypos = topOfScreen + scrollOffset;
		float screenSpaceX = pos.x - screenHeight;
		float loreTextGrow = (expandWeightLore - 0.5f)*2;

		for(int loreId = 0; loreId < currentSave.totalLoreCount; ++loreId)
		{
			int loreStatus = currentSave.storyfragments[currentSave.storyid,loreId];
			switch(loreStatus)
			{
			// Slots holding 0 or 99 are skipped.
			case 0: continue;
			case 99: continue;
			}

			string parentId = SaveGame.GetLoreId(currentSave.storyid, loreId, -1);
			float edgeFade = 1.0f - Mathf.Abs((ypos - pos.y)/screenHeight);
			edgeFade = loreFadeoff.Evaluate(edgeFade);

			col = softBG;
			col.a *= edgeFade;
			GUI.color = col;
			GUI.DrawTextureWithTexCoords(new Rect(screenSpaceX, ypos, screenHeight*2, iconHeight), tooltipBgTexture, wholeUV);

			if(loreTextGrow > 0)
			{
				GUI.color = new Color(1, 1, 1, edgeFade*loreTextGrow);
				GUI.Button(new Rect(screenSpaceX, ypos, screenHeight*2, iconHeight), StringTable.Get(parentId), loreStyle);
			}
			ypos += iconHeight;

			// The child line's key follows the sign stored for the item: _PP for positive, _NN
			// otherwise.
			string childId = parentId + ((loreStatus > 0) ? "_PP" : "_NN");

			edgeFade = 1.0f - Mathf.Abs((ypos - pos.y)/screenHeight);
			edgeFade = loreFadeoff.Evaluate(edgeFade);
			col = softKnot;
			col.a *= edgeFade;
			GUI.color = col;
			GUI.DrawTextureWithTexCoords(new Rect(screenSpaceX, ypos, screenHeight*2, childIconHeight), tooltipBgTexture, wholeUV);
			if(loreTextGrow > 0)
			{
				GUI.color = new Color(1, 1, 1, edgeFade*loreTextGrow);
				GUI.Button(new Rect(screenSpaceX, ypos, screenHeight*2, iconHeight), StringTable.Get(childId), loreSubStyle);
			}
			ypos += childIconHeight;
		}
		
		if(loreTextGrow > 0)
		{
			float scrollSprWidth = screenHeight*0.1f;
		    // With pad focus on the journal, two claw sprites slide in over one second along
		    // loreScrollBounce.
		    if(menuModeInputFocus > 0)
		    {
    		    float modeInput = Mathf.Clamp(menuModeInputFocusTime, 0, 1);
    		    GUI.color = new Color(1, 1, 1, (1-(1-modeInput)*(1-modeInput))*0.8f);
    		    modeInput = loreScrollBounce.Evaluate(modeInput);
    		    modeInput *= scrollSprWidth*3;
                GUI.DrawTextureWithTexCoords(new Rect(buttonX-scrollSprWidth*0.5f, topOfScreen + scrollSprWidth*1.1f + modeInput, scrollSprWidth*3, scrollSprWidth*6), verticalClaw, wholeUVupsidedown);
                GUI.DrawTextureWithTexCoords(new Rect(buttonX-scrollSprWidth*0.5f, topOfScreen + screenHeight*2 - scrollSprWidth*5.1f - modeInput, scrollSprWidth*3, scrollSprWidth*6), verticalClaw, wholeUV);
            }
		    GUI.color = new Color(1, 1, 1, loreTextGrow);
			// The scroll arrows grow while the target is ahead of the shown offset; a quarter
			// screen ahead doubles their size.
			float boostForButtonPress = 1.0f + Mathf.Max(0, scrollOffsetTgt - scrollOffset)/(Screen.height*0.25f);
			float boostForButtonPressInv = 1.0f + Mathf.Max(0, scrollOffset - scrollOffsetTgt)/(Screen.height*0.25f);

			Vector2 scrollPos = new Vector2(buttonX + scrollSprWidth, topOfScreen + scrollSprWidth);
			if(GUI.Button(new Rect(scrollPos.x - scrollSprWidth*boostForButtonPress, 
								   scrollPos.y - scrollSprWidth*boostForButtonPress, 
								   scrollSprWidth*2* boostForButtonPress, 
								   scrollSprWidth*2*boostForButtonPress), 
						energyIconTexture, 
						creditsStyle))
			{
				scrollOffsetTgt += Screen.height*0.25f;
			}

			scrollPos = new Vector2(buttonX + scrollSprWidth, topOfScreen + screenHeight*2 + scrollSprWidth);
			GUIUtility.RotateAroundPivot(180, scrollPos);
			if(GUI.Button(new Rect(scrollPos.x - scrollSprWidth*boostForButtonPressInv, 
								   scrollPos.y - scrollSprWidth*boostForButtonPressInv, 
								   scrollSprWidth*2* boostForButtonPressInv, 
								   scrollSprWidth*2*boostForButtonPressInv), 
						energyIconTexture, 
						creditsStyle))
			{
				scrollOffsetTgt -= Screen.height*0.25f;
			}
			GUIUtility.RotateAroundPivot(-180, scrollPos);
		}

		// Scrolling is live only when nearly expanded. Past the top the target springs back by 95%
		// of the excess per second, with a hard cap of a quarter screen; when listEnd goes
		// negative it is pulled back the same way. The shown offset follows at half a screen
		// height per second.
		if(loreTextGrow > 0.9f)
		{
			scrollOffsetTgt += Input.mouseScrollDelta.y * 10 * GetCurrentSave().sensitivity;
			if(scrollOffsetTgt > 0)
				scrollOffsetTgt -= scrollOffsetTgt*0.95f*Time.deltaTime;
			if(scrollOffsetTgt > Screen.height*0.25f)
				scrollOffsetTgt=Screen.height*0.25f;
			float listEnd = scrollOffsetTgt + ypos + screenHeight;
			if(listEnd < 0)
			{
				scrollOffsetTgt -= listEnd*0.95f*Time.deltaTime;
			}
			scrollOffset = Mathf.MoveTowards(scrollOffset, scrollOffsetTgt, Screen.height * .5f * Time.deltaTime);
		}
		GUI.color = prevColour;
	}

	/// <summary>
	/// Map panel: soft halos under unlocked islands, a repeating ripple on the selection, the
	/// backdrop and emblem, then every island icon, and the Play button with the cheat extras.
	/// </summary>
	void GuiMap()
	{
		bool inAnim = false;
		
		if(menuState == eState.ZoomIntoLevel)
		{
			inAnim = true;
		}

		if(expandWeightMap > 0.75f) {
		    menuModeInputWidth = 2; }
		
		float sphereRadius = Screen.height;
		Color prevColour = GUI.color;
		Color col = new Color(1, 1, 1, 0.5f);
		
		GUI.color = col;
		Vector2 pos = Vector2.zero;
		for(int i = 0; i < campaign.islandList.Length; ++i)
		{
			pos = campaign.islandList[i].coords;
			if(!menu.currentSave.levelState[i].locked)
			{
				float baseRadius = Screen.height * .1f;
				ConvertPosToScreen_Map(ref pos, ref baseRadius);
				GUI.DrawTextureWithTexCoords(new Rect(pos.x - baseRadius*0.5f, pos.y - baseRadius*0.5f, baseRadius, baseRadius), 
											softBgTexture, 
											wholeUV);
			}
			if(i == selectedIsland)
			{
				// The ripple repeats every 1/1.1 s; its phase is squared, so it grows slowly and
				// then fast up to 20% of screen height while fading out.
				float ripple = timeInState*1.1f - (int)(timeInState*1.1f);
				ripple *= ripple;
				float iconRadius = Screen.height*0.2f * ripple;
				Rect actualButtonPos = new Rect(pos.x - iconRadius*0.5f, pos.y - iconRadius*0.5f, iconRadius, iconRadius);
				GUI.color = new Color(1,1,1,1-ripple);
				GUI.DrawTextureWithTexCoords(actualButtonPos, energyEmptyTexture, wholeUV);
				GUI.color = col;
			}
		}
		
		// Background
		pos = Vector2.zero;
		ConvertPosToScreen_Map(ref pos, ref sphereRadius);
		GUI.color = col;
		GUI.DrawTextureWithTexCoords(new Rect(pos.x - sphereRadius*0.5f, pos.y - sphereRadius*0.5f, sphereRadius, sphereRadius), 
									softBgTexture, 
									wholeUV);
		GUI.color = new Color(0,0,0,0.15f);
		GUI.DrawTextureWithTexCoords(new Rect(pos.x - sphereRadius*0.4f, pos.y - sphereRadius*0.4f, sphereRadius*0.8f, sphereRadius*0.8f), 
									knotTexture, 
									wholeUV);
		GUI.color = prevColour;
		
		int currentIslandId = selectedIsland;
		int newIsland_id = -1;
		for(int i = 0; i < campaign.islandList.Length; ++i)
		{
			if(GUIMapIcon(i))
			{
				newIsland_id = i;
			}
		}
		
		// Play slides in from the right edge as the selection fade rises over a second, and out
		// again when deselected or zooming; the cached index keeps the status lookup valid
		// meanwhile.
		float selectedFadeTarget = (selectedIsland >= 0 && menuState != eState.ZoomIntoLevel) ? 1.0f : 0.0f;
		selectedIslandFade = Mathf.MoveTowards(selectedIslandFade, selectedFadeTarget, Time.deltaTime);
		if(selectedIsland >= 0)
			selectedIslandCached = selectedIsland;
		if(selectedIslandFade > 0)
		{
			LevelStatus status = currentSave.levelState[selectedIslandCached];

			float selectedSpringWeight = 1.0f - (1.0f - selectedIslandFade)*(1.0f - selectedIslandFade);
			pos.x = Screen.width * (0.75f + 0.25f * (1.0f - expandWeightMap*selectedSpringWeight));
			pos.y = Screen.height - buttonHeight * 1.9f;
			if(!status.locked)
			{
				if(GUI.Button(new Rect(pos.x, 
							   pos.y, 
							   Screen.width * 0.25f, 
							   buttonHeight * 1.5f), status.completed ? StringTable.Get("CAMP_REPLAY") : StringTable.Get("CAMP_PLAY"), styleRightAlign) && !inAnim)
				{
					PlaySFX(ref sfxAccept, transform.position);
					SetState(eState.ZoomIntoLevel);
				}

				if(cheats_enabled)
				{
					if(!status.completed)
					{
						pos.y -= buttonHeight * 1.1f;
						if(GUI.Button(new Rect(pos.x, 
										   pos.y, 
										   Screen.width * 0.25f, 
										   buttonHeight), "_unlock", styleRightAlign))
						{
							campaign.Complete(selectedIsland, currentSave);
							campaign.UnlockLinked(selectedIsland, currentSave);
							selectedIsland = -1;
						}
						pos.y -= buttonHeight * 1.1f;
						if(GUI.Button(new Rect(pos.x, 
										   pos.y, 
										   Screen.width * 0.25f, 
										   buttonHeight), "_unlock_all", styleRightAlign))
						{
							for(int i = 0; i < campaign.islandList.Length; ++i)
								campaign.UnlockLinked(i, currentSave);
							selectedIsland = -1;
						}
						pos.y -= buttonHeight * 1.1f;

						if(selectedIsland >= 0 && campaign.islandList[selectedIsland].obelisk >= 0)
						{
							if(GUI.Button(new Rect(pos.x, 
											   pos.y, 
											   Screen.width * 0.25f, 
											   buttonHeight), "_unlock_memory_+", styleRightAlign))
							{
								GetCurrentSave().FindLore(selectedIsland, 0);
							}

							pos.y -= buttonHeight * 1.1f;

							if(GUI.Button(new Rect(pos.x, 
											   pos.y, 
											   Screen.width * 0.25f, 
											   buttonHeight), "_unlock_memory_-", styleRightAlign))
							{
								GetCurrentSave().FindLore(selectedIsland, 1);
							}

							pos.y -= buttonHeight * 1.1f;
						}

					}
					pos.y = Screen.height * 0.1f;
					GUI.Label(new Rect(pos.x, pos.y, 
							   Screen.width * 0.25f, 
							   buttonHeight), isle.GetEnvironmentData().name, styleRightAlign);
				}
			}
		}

		// A new selection is applied only after all icons are drawn, and the island is rebuilt
		// only when the choice changed.
		if(newIsland_id >= 0 && !inAnim)
		{
			selectedIsland = newIsland_id;
			if(selectedIsland != currentIslandId)
				isle.Generate(campaign.islandList[selectedIsland]);
		}

		// Drawn last over the whole screen with the icon style, so it only receives clicks the
		// buttons drawn before it did not take; such a click clears the selection.
		if(!inAnim && GUI.Button(new Rect(0, 0, Screen.width, Screen.height), "", campaign.iconStyle))
		{
			selectedIsland = -1;
		}
	}

	/// <summary>
	/// Draws one skill pip with a shadow and returns 0, 1 on hover or 2 when clicked this frame;
	/// hover and click count only with the wheel over 90% expanded. The pip is dimmed when the
	/// previous tier is not bought or energy is below cost+5. Priced skills show full or empty, a
	/// zero-cost Capacity shows the capacity icon, other zero-cost ones the plain icon.
	/// </summary>
	int GuiSkillPip(ref Vector2 pos, float pipRadius, bool bought, Skill skill, Skill prevSkill, float angle = 0.0f)
	{
		int status = 0;
		Vector2 placement = pos;

		Color prevColour = GUI.color;
		ConvertPosToScreen_Skill(ref placement, ref pipRadius);

		float backshadow = 2.0f;
		GUI.color = new Color(0, 0, 0, 0.4f);
		GUI.DrawTextureWithTexCoords(new Rect(placement.x - pipRadius*backshadow, placement.y - pipRadius*backshadow, pipRadius*2*backshadow, pipRadius*2*backshadow), softBgTexture, wholeUV);

		Rect actualButtonPos = new Rect(placement.x - pipRadius, placement.y - pipRadius, pipRadius*2, pipRadius*2);
		if(expandWeightSkill > 0.9f)
		{
			if(actualButtonPos.Contains(Event.current.mousePosition))
		 	{
		 		status = 1;
		 		if(Input.GetMouseButtonDown(0))
		 			status = 2;
		 	}
		}
		if(status > 0)
			GUI.color = style.hover.textColor;
		else
			GUI.color = Color.white;

		if(!bought)
		{
			if(!Purchased(ref prevSkill) || GetCurrentSave().energy < skill.cost + 5)
			{
				Color c = GUI.color;
				c.a = 0.5f;
				GUI.color = c;
			}
		}

		Texture pip = null;
		if(skill.cost > 0)
		{
			pip = bought ? energyTexture : energyEmptyTexture;
		}
		else if(skill.type == eSkill.Capacity)
		{
			pip = energyCapacityTexture;
		}
		else
		{
			pip = energyIconTexture;
		}

		GUIUtility.RotateAroundPivot(angle, placement);
		GUI.DrawTextureWithTexCoords(actualButtonPos, pip, wholeUV);
		GUIUtility.RotateAroundPivot(-angle, placement);
		GUI.color = prevColour;

		return(status);
	}

	/// <summary>
	/// Input.mousePosition counts from the bottom, so y is flipped into GUI space; x is capped at
	/// 75% of the width so the quarter-width box stays on screen.
	/// </summary>
	void GuiTooltip(string s)
	{
		Color prevColour = GUI.color;
		Rect r = new Rect(Mathf.Min(Input.mousePosition.x+10, Screen.width*0.75f), 
			Screen.height - Input.mousePosition.y + 20, 
			Screen.width*0.25f, 
			buttonHeight);

		GUI.color = new Color(0,0,0,0.9f);
		GUI.DrawTextureWithTexCoords(r, tooltipBgTexture, wholeUV);
		r.x += buttonHeight*0.2f;
		GUI.color = Color.white;
		GUI.Button(r, s, tooltipStyle);
		GUI.color = prevColour;
	}

	/// <summary>
	/// Buying needs cost at most energy-5: with 12 energy a cost of 7 is bought, leaving 5, while a
	/// cost of 8 fails with a red flash. The stat is set to the skill's value.
	/// </summary>
	bool Buy(ref Skill skill)
	{
		if(skill.cost > (int)GetCurrentSave().energy - 5)
		{
			FlashEnergy(Color.red);
			PlaySFX(ref sfxPurchaseFail, transform.position);
			return(false);
		}

		FlashEnergy(Color.cyan);
		PlaySFX(ref sfxPurchase, transform.position);
		GetCurrentSave().energy -= skill.cost;
		switch(skill.type)
		{
		case eSkill.Feed: 
			GetCurrentSave().stats.feedSpeed = skill.value;
			break;
		case eSkill.Drain: 
			GetCurrentSave().stats.drainSpeed = skill.value;
			break;
		case eSkill.Capacity:
			GetCurrentSave().stats.maxEnergy = skill.value;
			break;
		}
		return(true);
	}

	/// <summary>
	/// Selling needs room under the cap for the refund: with a maximum of 20 and energy 15, a cost
	/// of 6 fails. The stat goes back to the previous tier's value.
	/// </summary>
	bool Sell(ref Skill skill, ref Skill prevSkill)
	{
		if(GetCurrentSave().stats.maxEnergy - GetCurrentSave().energy < skill.cost)
		{
			FlashEnergy(Color.white);
			PlaySFX(ref sfxPurchaseFail, transform.position);
			return(false);
		}

		FlashEnergy(Color.cyan);
		PlaySFX(ref sfxPurchaseRefund, transform.position);
		GetCurrentSave().energy += skill.cost;
		switch(skill.type)
		{
		case eSkill.Feed: 
			GetCurrentSave().stats.feedSpeed = prevSkill.value;
			break;
		case eSkill.Drain: 
			GetCurrentSave().stats.drainSpeed = prevSkill.value;
			break;
		case eSkill.Capacity: 
			GetCurrentSave().stats.maxEnergy = prevSkill.value;
			break;
		}
		return(true);
	}

	/// <summary>
	/// A tier counts as bought once the stat has reached its value, so every lower tier of the same
	/// type counts as bought too.
	/// </summary>
	bool Purchased(ref Skill skill)
	{
		switch(skill.type)
		{
		case eSkill.Feed: return(GetCurrentSave().stats.feedSpeed >= skill.value);
		case eSkill.Drain: return(GetCurrentSave().stats.drainSpeed >= skill.value);
		case eSkill.Capacity: return(GetCurrentSave().stats.maxEnergy >= skill.value);
		}
		return(false);
	}

	/// <summary>
	/// Tooltip for a tier: its name with the value, as a number for Capacity or a percentage
	/// otherwise, and one dot per point of cost, spaced every five. It says cost when not yet
	/// bought and reclaim when bought; x is capped at 60% of the width.
	/// </summary>
	void GuiSkillUpgrade(Vector2 pos, ref Skill skill)
	{
		string desc = (!Purchased(ref skill)) ? StringTable.Get("EXP_COST") : StringTable.Get("EXP_RECLAIM");
		string num;
		for(int i = 0; i < skill.cost; ++i)
		{
			desc += "●";
			if((i+1) % 5 == 0)
				desc+=" ";
		}
		if(pos.x > Screen.width*0.6f)
			pos.x = Screen.width*0.6f;
		if(skill.type == eSkill.Capacity)
			num = StringTable.Get(skill.name) + skill.value;
		else
			num = StringTable.Get(skill.name) + (skill.value*100) + "%";

		Color prevColor = GUI.color;
		GUI.color = new Color(0,0,0,1);
		GUI.DrawTextureWithTexCoords(new Rect(pos.x - 5, pos.y - 5, Screen.width*0.25f, buttonHeight*3), tooltipBgTexture, wholeUV);

		GUI.color = Color.white;
		GUI.Button(new Rect(pos.x, pos.y, Screen.width*0.4f, buttonHeight), num, tooltipStyle);
		GUI.Button(new Rect(pos.x, pos.y + buttonHeight, Screen.width*0.4f, buttonHeight), desc, tooltipStyle);

		GUI.color = prevColor;
	}

	/// <summary>
	/// Skill wheel: three groups 120 degrees apart, each a spiral of five buyable tiers and an
	/// outer icon for the group's base stat. Step n sits at radius 0.15*(n+1), turned
	/// skillCurvature degrees further each step. A tier can be bought only after the one before it
	/// and sold only while the one after it is not bought, so each group fills and empties in
	/// order.
	/// </summary>
	void GuiSkill()
	{
		float screenHeight = Screen.height * 0.45f;

		Vector2 pos = Vector2.zero;
		Color prevColour = GUI.color;
        if(expandWeightSkill > 0.75f) {
            menuModeInputWidth = 2; }

		ConvertPosToScreen_Skill(ref pos, ref screenHeight);

		GUI.color = new Color(0,0,0,0.4f);
		GUI.DrawTextureWithTexCoords(new Rect(pos.x - screenHeight, pos.y - screenHeight, screenHeight*2, screenHeight*2), softBgTexture, wholeUV);
		GUI.color = new Color(0,0,0,0.15f);
		GUI.DrawTextureWithTexCoords(new Rect(pos.x - screenHeight, pos.y - screenHeight, screenHeight*2, screenHeight*2), knotTextureTriangle, wholeUV);

		GUI.color = prevColour;

		float iconSpace = Screen.height*0.03f;
		Vector2 iconPos;

		Vector2 centre = Vector2.zero;
		centre.y += 0.17f;
		Vector2 spiral = Vector2.zero;
		Skill hoverSkill = null;
		
		Vector2 centreIcon = centre; 
		float centreRadius = iconSpace;
		ConvertPosToScreen_Skill(ref centreIcon, ref centreRadius);
		GUI.DrawTextureWithTexCoords(new Rect(centreIcon.x - centreRadius, centreIcon.y - centreRadius, centreRadius*2, centreRadius*2), islandTexture, wholeUV);
		
		if(cheats_enabled && Input.GetKeyDown(KeyCode.Space))
		{
			// Unlock top level skills
			currentSave.stats.feedSpeed = 2.0f;
			currentSave.stats.drainSpeed = 3.0f;
			currentSave.stats.maxEnergy = 50;
		}

		for(int skillGroup = 0; skillGroup < 3; ++skillGroup)
		{
			for(int skillLevelId = 0; skillLevelId < 6; ++skillLevelId)
			{
				float angle = (skillGroup * 120 + skillLevelId*skillCurvature + skillRotation) * Mathf.PI/180.0f;
				spiral.x = Mathf.Sin(angle);
				spiral.y = Mathf.Cos(angle);
				iconPos = centre + spiral * 0.15f * (skillLevelId+1);
				
				if(skillLevelId < 5)
				{
					bool boPrevBought = skillLevelId == 0 || Purchased(ref campaign.skillTree[skillGroup].skills[skillLevelId]);
					bool boBought = Purchased(ref campaign.skillTree[skillGroup].skills[skillLevelId+1]);
					bool boNextBought = (skillLevelId != 4 && Purchased(ref campaign.skillTree[skillGroup].skills[skillLevelId+2]));
					// Draws tier skillLevelId+1; skills[0] is the base entry, whose value Sell
					// restores when the first tier is sold.
					int result = GuiSkillPip(ref iconPos, iconSpace, boBought, campaign.skillTree[skillGroup].skills[skillLevelId+1], campaign.skillTree[skillGroup].skills[skillLevelId], 0);
					if(result > 0) {
						hoverSkill = campaign.skillTree[skillGroup].skills[skillLevelId+1];

						// Clicks are ignored while the energy bar is still shaking from the last
						// flash.
						if(result > 1 && energyJitter <= 0)
						{
							if(boPrevBought && !boBought)
								Buy(ref hoverSkill);
							else if(boBought && !boNextBought)
								Sell(ref hoverSkill, ref campaign.skillTree[skillGroup].skills[skillLevelId]);
							else
							{
								FlashEnergy(Color.white);
								PlaySFX(ref sfxPurchaseFail, transform.position);
							}
							
						}
					}
				}
				else
				{
					// Outer icons: group 0 shows the absorb rate (drain), group 1 the capacity and
					// group 2 the project rate (feed).
					switch(skillGroup)
					{
					case 0:
						if(GuiSkillPip(ref iconPos, iconSpace*2, true, campaign.skillTree[skillGroup].skills[0], null, 180) > 0)
							GuiTooltip(StringTable.Get("EXP_ABSORB_RATE") + (currentSave.stats.drainSpeed*100) + "%");
						break;
					case 1:
						if(GuiSkillPip(ref iconPos, iconSpace*2, true, campaign.skillTree[skillGroup].skills[0], null, 0) > 0)
							GuiTooltip(StringTable.Get("EXP_CAPACITY") + currentSave.stats.maxEnergy);
						break;
					case 2:
						if(GuiSkillPip(ref iconPos, iconSpace*2, true, campaign.skillTree[skillGroup].skills[0], null, 0) > 0)
							GuiTooltip(StringTable.Get("EXP_PROJECT_RATE") + (currentSave.stats.feedSpeed*100) + "%");
						
						break;
					}
				}
			}
		}

		if(hoverSkill != null)
		{
			Vector2 mousePos = Event.current.mousePosition;
			mousePos.x += 5;
			mousePos.y += 25;
			GuiSkillUpgrade(mousePos, ref hoverSkill);
		}
	}

	/// <summary>
	/// Demo splash: title and five text lines sliding in, a column of link buttons, and Exit, which
	/// unwinds to Title.
	/// </summary>
	void GuiDemoSplash()
	{
		float height = titleHeight*2;
		float adjustedTimeSidebarY = 1.0f - (1.0f - Mathf.Min(1.0f, timeInState))*(1.0f - Mathf.Min(1.0f, timeInState));
		float sideBarPadding = 40;
		float y = height*adjustedTimeSidebarY;
		float textHeight = buttonHeight*0.8f;
		
		GUI.Label(new Rect(0, 
						   y,
						   titleWidth, 
						   height), StringTable.Get("DEMO_TITLE"), titleStyle);
		y+=height + buttonHeight * 0.5f;

		GUI.Label(new Rect(sideBarPadding, 
						   y,
						   Screen.width - sideBarPadding, 
						   textHeight), StringTable.Get("DEMO_TEXT1"), splashStyle);
		y += textHeight;
		
		y += textHeight*0.5f;
		GUI.Label(new Rect(sideBarPadding, 
						   y,
						   Screen.width - sideBarPadding, 
						   textHeight), StringTable.Get("DEMO_TEXT2"), splashStyle);
		y += textHeight;
		
		GUI.Label(new Rect(sideBarPadding, 
						   y,
						   Screen.width - sideBarPadding, 
						   textHeight), StringTable.Get("DEMO_TEXT3"), splashStyle);
		y += textHeight;
		
		GUI.Label(new Rect(sideBarPadding, 
						   y,
						   Screen.width - sideBarPadding, 
						   textHeight), StringTable.Get("DEMO_TEXT4"), splashStyle);
		y += textHeight;
		
		GUI.Label(new Rect(sideBarPadding, 
						   y,
						   Screen.width - sideBarPadding, 
						   textHeight), StringTable.Get("DEMO_TEXT5"), splashStyle);
		y += textHeight;

		textHeight = buttonHeight;
		y = (Screen.height) * 0.95f - textHeight * 1.2f*6.5f;

		if(GUI.Button(new Rect(Screen.width * 0.7f,
					   y, 
					   Screen.width * 0.3f, 
					   textHeight), StringTable.Get("DEMO_BUTTON1"), styleRightAlign))
		{
			Application.OpenURL("https://store.steampowered.com/app/770860/Annwn_the_Otherworld/");
		}
		y += textHeight * 1.2f;
		if(GUI.Button(new Rect(Screen.width * 0.7f,
					   y, 
					   Screen.width * 0.3f, 
					   textHeight), StringTable.Get("DEMO_BUTTON2"), styleRightAlign))
		{
			Application.OpenURL("https://studio.example/annwn");
		}
		y += textHeight * 1.2f;
		if(GUI.Button(new Rect(Screen.width * 0.7f,
					   y, 
					   Screen.width * 0.3f, 
					   textHeight), StringTable.Get("DEMO_BUTTON3"), styleRightAlign))
		{
			Application.OpenURL("https://twitter.com/example_game");
		}
		y += textHeight * 1.2f;
		if(GUI.Button(new Rect(Screen.width * 0.7f,
					   y, 
					   Screen.width * 0.3f, 
					   textHeight), StringTable.Get("DEMO_BUTTON4"), styleRightAlign))
		{
			Application.OpenURL("https://twitter.com/example_studio");
		}
		y += textHeight * 1.2f;
		if(GUI.Button(new Rect(Screen.width * 0.7f,
					   y, 
					   Screen.width * 0.3f, 
					   textHeight), StringTable.Get("DEMO_BUTTON5"), styleRightAlign))
		{
			Application.OpenURL("https://discord.gg/example");
		}
		
		y += textHeight * 1.8f;

		if(GUI.Button(new Rect(Screen.width * 0.7f,
					   y, 
					   Screen.width * 0.3f, 
					   textHeight), StringTable.Get("MENU_EXIT"), styleRightAlign))
		{
			QueueState(eState.Title, -1);
		}
	}
	
	/// <summary>
	/// Cheat overlay: one bar per stored frame at 1000 pixels per second of delta, so a 60 fps
	/// frame is about 17 pixels, with the next slot marked by a 100-pixel bar; then pad mode, depth
	/// and focus. The stack string is built by prepending, so it reads from the bottom entry up to
	/// the current one.
	/// </summary>
	void GuiDebug()
	{
		if(cheats_enabled)
		{
			Vector3 timesTopLeft = new Vector3(Screen.width * 0.6f, Screen.height * 0.01f);
			for(int i = 0; i < debugTimeDeltas.Length; ++i)
			{
				GUI.DrawTextureWithTexCoords(new Rect(timesTopLeft.x + (i*2), timesTopLeft.y, 2, 1000 * ((i == debugTimeIndex) ? 0.1f : debugTimeDeltas[i])), 
												blackTexture, 
												wholeUV);
			}

            string str = "";
            foreach(eState state in menuStack) {
                str = state.ToString() + "-> " + str; }
            
            GUI.Label(new Rect(10, Screen.height - 60, Screen.width, 25), "Pad mode: " + menuModePad);
            GUI.Label(new Rect(10, Screen.height - 80, Screen.width, 25), "Menu depth: " + menuModeDepth + " - " + str);
            GUI.Label(new Rect(10, Screen.height - 100, Screen.width, 25), "Menu input focus: " + menuModeInputFocus);
		}
	}
	
	/// <summary>
	/// Tutorial video screen: a loading bar fills over 17 seconds and then fades in a quarter
	/// second. Continue or the Select button leaves: with Map under it, as after a new game,
	/// BeginLevel follows; otherwise the stack top is queued with -1, which returns to the screen
	/// that opened the tutorial.
	/// </summary>
	void GuiAnimTutorial()
	{
		float delayForContinueButton = 17;
		float loadingAnimTime = Mathf.Clamp(timeInState / delayForContinueButton, 0, 1);
		float loadingAnimFade = 1.0f - Mathf.Clamp((timeInState - delayForContinueButton)*4, 0, 1);
		if(loadingAnimFade > 0) {
			GUI.DrawTexture(new Rect(0, 
								 Screen.height - buttonHeight * 1.8f,
								 Screen.width, 
								 buttonHeight * 0.4f * loadingAnimFade), blackTexture, ScaleMode.StretchToFill, true, 0, Color.black, 0, 0);
			GUI.DrawTexture(new Rect(-10, 
								 Screen.height - buttonHeight * 1.7f,
								 10+Screen.width*loadingAnimTime, 
								 buttonHeight * 0.2f * loadingAnimFade), loadingTexture, ScaleMode.StretchToFill, true, 0, Color.white, 0, 0);
		}
		
		Rect r = new Rect(Screen.width * 0.75f, 
					   Screen.height - buttonHeight * 4, 
					   Screen.width * 0.25f, 
					   buttonHeight * 2);
        
		
		bool highlight;
        if(menuModePad) {
            highlight = true; }
        else {
            highlight = r.Contains(Event.current.mousePosition); }
		if(GUI.Button(r, StringTable.Get("MENU_CONTINUE"), highlight ? styleRightPadHighlight : styleRightAlign) || rewPlayer.GetButtonDown("Select"))
		{
			SaveLoad.Log("TIME_IN_TUTORIAL=" + timeInState);
			if( menuStack.Count >= 2 && 
			    menuStack[0] == eState.Map) {
				QueueState(eState.BeginLevel); }
			else {
				QueueState(menuStack[0], -1); }
		}
		
	}
	
	/// <summary>
	/// Credits scroll upward at 1.5 lines per second from the bottom; headings use the style's
	/// hover colour and entries its active colour. Once the end has passed above the top, the
	/// screen returns to Title.
	/// </summary>
	void GuiCredits()
	{
		float creditsOffset = buttonHeight * 0.9f;
		float creditsGap = buttonHeight * 0.7f;
		float leftpadding = 20;
		float y = Screen.height - timeInState*creditsOffset*1.5f;
		creditsStyle.normal.textColor = creditsStyle.hover.textColor;

		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), StringTable.Get("CRED_DESIGN_CODE"), creditsStyle);
		y += creditsOffset;

		creditsStyle.normal.textColor = creditsStyle.active.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Sam Carter", creditsStyle);
		y += creditsOffset;

		y+=creditsGap;

		creditsStyle.normal.textColor = creditsStyle.hover.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), StringTable.Get("CRED_ART"), creditsStyle);
		y += creditsOffset;

		creditsStyle.normal.textColor = creditsStyle.active.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Northfield Art", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Upturn Graphics", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Wild Shade", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Pale Lantern Games", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Warm Pillar Art", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Sam Carter", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Jordan Ellis", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Ridge Crew", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "PixelSatchel - Freepik.com", creditsStyle);
		y += creditsOffset;

		y+=creditsGap;

		creditsStyle.normal.textColor = creditsStyle.hover.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), StringTable.Get("CRED_ANIM"), creditsStyle);
		y += creditsOffset;

		creditsStyle.normal.textColor = creditsStyle.active.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Motion Works Co", creditsStyle);
		y += creditsOffset;

		y+=creditsGap;

		creditsStyle.normal.textColor = creditsStyle.hover.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "CYMRAEG", creditsStyle);
		y += creditsOffset;

		creditsStyle.normal.textColor = creditsStyle.active.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Evan Price", creditsStyle);
		y += creditsOffset;
		
		y+=creditsGap;

		creditsStyle.normal.textColor = creditsStyle.hover.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), StringTable.Get("CRED_AUDIO"), creditsStyle);
		y += creditsOffset;

		creditsStyle.normal.textColor = creditsStyle.active.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "wired_tangle", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Prof.Play", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Tiny Android Audio", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "NoiseChunks", creditsStyle);
		y += creditsOffset;

		y+=creditsGap;

		creditsStyle.normal.textColor = creditsStyle.hover.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), StringTable.Get("CRED_MUSIC"), creditsStyle);
		y += creditsOffset;

		creditsStyle.normal.textColor = creditsStyle.active.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Grim Legend Music", creditsStyle);
		y += creditsOffset;

		y+=creditsGap;

		creditsStyle.normal.textColor = creditsStyle.hover.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), StringTable.Get("CRED_SPECIAL"), creditsStyle);
		y += creditsOffset;

		creditsStyle.normal.textColor = creditsStyle.active.textColor;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Martin Hale", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Anna, Beth & Clara", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Owen Fisher", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "Peter Lang", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "S4C", creditsStyle);
		y += creditsOffset;
		GUI.Label(new Rect(leftpadding, y, Screen.width*0.5f, creditsOffset), "UKIE", creditsStyle);
		y += creditsOffset;

		y+=creditsGap;
		float logoScale = 0.25f;
		GUI.DrawTextureWithTexCoords(new Rect(leftpadding + Screen.width * 0.25f - logoTexture.width*logoScale*0.5f, 
			y, 
			logoTexture.width*logoScale, 
			logoTexture.height*logoScale), 
			logoTexture, 
			wholeUV);

		y += logoTexture.height*logoScale;
		logoScale = 0.2f;
		GUI.DrawTextureWithTexCoords(new Rect(leftpadding + Screen.width * 0.25f - s4cTexture.width*logoScale*0.5f, 
			y, 
			s4cTexture.width*logoScale, 
			s4cTexture.height*logoScale), 
			s4cTexture, 
			wholeUV);
		y += s4cTexture.height*logoScale;

		if(y < -creditsOffset)
			QueueState(eState.Title, -1);
	}
	
	/// <summary>
	/// The ending scrolls like the credits: a message chosen by whether all lore was found, the
	/// stories finished out of 10, a closing line and the emblem; once past the top it moves on to
	/// Credits.
	/// </summary>
	void GuiWon()
	{
		float creditsOffset = buttonHeight * 0.9f;
		float creditsGap = buttonHeight * 0.7f;
		float leftpadding = 0;
		float y = Screen.height - timeInState*creditsOffset*1.5f;

		bool allLoreFound = (GetCurrentSave().loreCount == GetCurrentSave().totalLoreCount);
		int storiesComplete = GetCurrentSave().GetNumStoriesCompleted();

		creditsStyle.normal.textColor = creditsStyle.active.textColor;

		if(allLoreFound)
		{
			GUI.Label(new Rect(leftpadding, y, Screen.width, creditsOffset), StringTable.Get("WINNER_POSITIVE"), creditsStyle);
			y += creditsOffset;
		}
		else
		{
			GUI.Label(new Rect(leftpadding, y, Screen.width, creditsOffset), StringTable.Get("WINNER_NO_SOUL"), creditsStyle);
			y += creditsOffset;
		}
		y += creditsGap;
		
		GUI.Label(new Rect(leftpadding, y, Screen.width, creditsOffset), StringTable.Get("WINNER_STORIES") + storiesComplete + "/" + 10, creditsStyle);
		y += creditsOffset;

		y += creditsGap;

		GUI.Label(new Rect(leftpadding, y, Screen.width, creditsOffset), StringTable.Get("WINNER_END"), creditsStyle);
		y += creditsOffset;

		y+=creditsGap;
		y+=creditsGap;
		float logoScale = 0.25f;	
		leftpadding = Screen.width * 0.5f - knotTexture.width*logoScale*0.5f;
		GUI.color = new Color(0,1,1, 0.5f);
		GUI.DrawTextureWithTexCoords(new Rect(leftpadding, 
			y, 
			knotTexture.width*logoScale, 
			knotTexture.height*logoScale), 
			knotTexture, 
			wholeUV);
		
		logoScale = 0.25f;	
		leftpadding = Screen.width * 0.5f - titleTexture.width*logoScale*0.5f;
		// Centres the title logo vertically on the knot emblem drawn at the same y.
		y += (knotTexture.height*logoScale - titleTexture.height*logoScale) * 0.5f;
		GUI.color = new Color(1,1,1, 1);
		GUI.DrawTextureWithTexCoords(new Rect(leftpadding, 
			y, 
			titleTexture.width*logoScale, 
			titleTexture.height*logoScale), 
			titleTexture, 
			wholeUV);
		y += knotTexture.height*logoScale;

		
		if(y < -creditsOffset)
			QueueState(eState.Credits);
	}
}
