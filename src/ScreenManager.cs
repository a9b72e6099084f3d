/*
 * Handles scene navigation and the back key. NavigateTo maps each TScreen value to a scene name
 * and starts LoadScreen. LoadScreen blocks input, plays the overlay out, broadcasts
 * SCREEN_NAVIGATING_AWAY so popups are unloaded, loads the scene, waits for assets, plays the
 * overlay in and re-enables input. A request made before the managers are ready is kept in
 * _nextScreen and replayed by BecameReady. The Escape key goes through NavigateBack, which in
 * order advances the tutorial, closes the top popup, asks to quit on Home, or broadcasts
 * BACK_BUTTON_PRESSED.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using LanviMex.Utils;
using DorvaDex;

/// <summary>
/// NavigateTo has no scene for None, BootLoader, Lobby or Login; for those values it loads nothing.
/// </summary>
public enum TScreen {
    None,
    Intro,
    Home,
    EditDeck,
    Map,
	EventMap,
    Shop,
    PvP,
    Combat,
    Research,
    GuildWar,
    GuildSiege,
    HeroSquad,
    LostConnection,
	Transition,
    BootLoader,
    Lobby,
    Login,
}

public class ScreenManager : GameManager {
    
    /// <summary>
    /// WaitForReady waits this many seconds after the managers report ready before replaying a
    /// pending navigation.
    /// </summary>
    private const int MinLoadingSeconds = 1;

    public ScreenTransition TransitionOverlay;
    public KeyboardUtil keyboard;

    public float ScreenWidth { get; set;}
    public float ScreenHeight { get; set;}

    public Dictionary<string, string> ScreenParams { get; set; }
    public TScreen PreviousScreen { get { return _prevScreen; } }
    public TScreen CurrentScreen { get { return _curScreen; } }

    /// <summary>
    /// Works on the main scene camera, unlike PopupManager.TouchEnabled, which uses the popup
    /// camera.
    /// </summary>
    public bool TouchEnabled {
        get { return Camera.main.GetComponent<tk2dUICamera>().enabled; }
        set { Camera.main.GetComponent<tk2dUICamera>().enabled = value;}
    }

    private TScreen _prevScreen;
    private TScreen _curScreen;
    /// <summary>
    /// The last requested target, recorded even when the request is refused. LoadScreen resets it
    /// to None when it switches screens.
    /// </summary>
    private TScreen _nextScreen;
    /// <summary>
    /// True for the whole of LoadScreen; while it is set, NavigateTo refuses requests and Escape is
    /// ignored.
    /// </summary>
    private bool _isLoading;

    void OnEnable() {
        DontDestroyOnLoad(TransitionOverlay.gameObject);
    }

    void OnDisable() {
        if (TransitionOverlay != null) {
            Destroy(TransitionOverlay.gameObject);
        }
    }
    // Initialize the manager

    public override void Startup() {
        Messenger<string>.AddListener("SPECIAL_EVENT_AVAILABLE", OnEventAvailable);

        Messenger.AddListener("NEW_REPORTS_AVAILABLE", OnReportsAvailable);

        // Keeps the device display from dimming or sleeping while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        ScreenParams = new Dictionary<string, string>();

        StartCoroutine(WaitForReady());
        _status = TManagerStatus.Started;
        keyboard = new KeyboardUtil();
    }

    private void Update()
    {
        if (keyboard != null)
        {
            keyboard.Update();
        }
        // In Unity the Escape key also reports the Android back button.
        if (!_isLoading && Input.GetKeyDown(KeyCode.Escape))
        {
            NavigateBack();
        }
    }

    public override void Shutdown() {
        Messenger<string>.RemoveListener("SPECIAL_EVENT_AVAILABLE", OnEventAvailable);

        Messenger.RemoveListener("NEW_REPORTS_AVAILABLE", OnReportsAvailable);

        _isLoading = false;
        _prevScreen = TScreen.None;
        _curScreen = TScreen.None;
        _nextScreen = TScreen.None;

        _status = TManagerStatus.Shutdown;
    }

    private void OnEventAvailable(string banner) { }
    private void OnReportsAvailable(){
    }

    IEnumerator WaitForReady() {
        // Checks once per frame until all managers are ready.
        while (!AbstractManagers.IsReady) {
            yield return 0;
        }
        yield return new WaitForSeconds(MinLoadingSeconds);
        BecameReady();
    }

    void BecameReady() {
        // Replays only a navigation that was requested before readiness.
        if (_nextScreen != TScreen.None) {
            NavigateTo(_nextScreen);
        }
    }

    #region Navigation

    public bool NavigateTo(TScreen screen) { // go to screen without params
        return NavigateTo(screen, null, false, false);
    }

    public bool NavigateTo(TScreen screen, bool instant) { // go to screen without params
        return NavigateTo(screen, null, false, instant);
    }

    public bool NavigateTo(TScreen screen, Dictionary<string, string> screenParams, bool force=false, bool instant=false) {
        Debug.Log("current level: "+UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name+", loading level: "+screen);
        // Assigned before the checks so a request refused because managers are not ready is
        // replayed later. A request refused during a load is cleared when LoadScreen reaches its
        // screen switch.
        _nextScreen = screen;

        if (_isLoading || !AbstractManagers.IsReady) { Debug.Log("waiting for screen load..."); return false; }

        // Returning to the current screen is refused unless force is set.
        if (!force && _curScreen == screen) { return false; }

        // Null clears old parameters so they do not carry over. A non-null dictionary replaces the
        // field by reference.
        if (screenParams == null) { ScreenParams.Clear(); }
        else { ScreenParams = screenParams; }
        
        switch(_nextScreen) {
            case TScreen.Intro:
                // Only Intro, Home, Transition and Combat change the music; other screens keep
                // what is playing.
                Managers.Audio.PlayDefaultMusic();
                StartCoroutine(LoadScreen("IntroScreen", instant));
                break;
            case TScreen.Home:
                Managers.Audio.PlayDefaultMusic();
                StartCoroutine(LoadScreen("HomeScreen", instant));
                break;
            case TScreen.EditDeck:
                StartCoroutine(LoadScreen("EditDeckScreen", instant));
                break;
            case TScreen.Map:
                StartCoroutine(LoadScreen("MapScreen", instant));
                break;
			case TScreen.EventMap:
				StartCoroutine(LoadScreen("EventMapScreen", instant));
				break;
            case TScreen.Shop:
                StartCoroutine(LoadScreen("ShopScreen", instant));
                break;
            case TScreen.PvP:
                StartCoroutine(LoadScreen("PvPScreen", instant));
                break;
            case TScreen.Research:
                StartCoroutine(LoadScreen("ResearchScreen", instant));
                break;
            case TScreen.GuildWar:
                StartCoroutine(LoadScreen("GuildWarScreen", instant));
                break;
            case TScreen.GuildSiege:
                StartCoroutine(LoadScreen("GuildSiegeScreen", instant));
                break;
            case TScreen.HeroSquad:
                StartCoroutine(LoadScreen("HeroSquadScreen", instant));
                break;
            case TScreen.Combat:
                Managers.Audio.PlayCombatMusic();
                StartCoroutine(LoadScreen("CombatScreen", instant));
                break;
            case TScreen.LostConnection:
                StartCoroutine(LoadScreen("LostConnection", instant));
                break;
			case TScreen.Transition:
				Managers.Audio.PlayDefaultMusic();
				StartCoroutine(LoadScreen("TransferScreen", instant));
				break;

        }
        return true;
    }

    private IEnumerator LoadScreen(string screenName, bool instant) {
        var startTime = Time.time;
        // Captured at the start because _nextScreen is overwritten by later requests and reset
        // during the load.
        TScreen screen = _nextScreen;

        tk2dUIManager.Instance.InputEnabled = false;
        _isLoading = true;

        while (!AbstractManagers.IsReady) {
            yield return null; // wait until managers are ready
        }

        if (!instant) {
            Messenger.Broadcast("SCREEN_TRANSITION_OUT");
            yield return StartCoroutine(TransitionOverlay.TransitionOut());
        }

        
        // Tweens are stopped and popups unloaded before the old scene goes away.
        Go.killAllTweens();
        Messenger.Broadcast("SCREEN_NAVIGATING_AWAY");

        ScreenUtil.ClearCustomMaterials();

        // Previous and current are updated before the scene loads, so code in the new scene
        // already sees the new CurrentScreen.
        _prevScreen = _curScreen;
        _curScreen = screen;
        _nextScreen = TScreen.None;
        
        // A single-mode load replaces the current scene; PopupManager's container, camera and the
        // transition overlay survive because they are marked DontDestroyOnLoad.
        UnityEngine.SceneManagement.SceneManager.LoadScene(screenName);
        Managers.Initialization.Refresh();
        yield return null; // wait a frame so Awakes/Start can run
        Resources.UnloadUnusedAssets();
        ResourceCache.Flush();
        yield return Managers.Assets.WaitForLoading(); // and wait for everything to load (popups are broken (dependent on first frame rendering) so we wait)
        yield return null; // give them an extra frame to start up

        if (!instant) {
            Messenger.Broadcast("SCREEN_TRANSITION_IN");
            yield return StartCoroutine(TransitionOverlay.TransitionIn());
        }

        yield return null;
        // Input comes back only after the transition and one more frame, and SCREEN_LOADED is
        // broadcast last. The logged time includes both transitions.
        tk2dUIManager.Instance.InputEnabled = true;
        _isLoading = false;

        Debug.Log("Loading screen " + screenName + " took " + (Time.time - startTime) + " seconds");
        Messenger.Broadcast("SCREEN_LOADED");
    }

     public void NavigateBack() {
         // Don't interrupt when the tutorial is running...
         if (Managers.Tutorial.IsVisible)
         {
            Managers.Tutorial.EventTriggered("tap");     
            return;
         }

         // With a popup open the back key only tries to close the top popup, and it is used up
         // even if that popup refuses to close.
         if(Managers.Popup.popupIsOpen)
         {
             Managers.Popup.HideTopPopup();
             return;
         }

         // While touch is disabled on the main camera, back presses are ignored.
         if(!TouchEnabled)
         {
            return;
         }
         if (_curScreen == TScreen.Home) {
             string title = LocalizationUtil.LocalizeMessage("Quit Game?");
             string message = LocalizationUtil.LocalizeMessage("Leaving so soon?", "Quit Game Message");
             string cta = LocalizationUtil.LocalizeUI("Quit Game");
             // With no prefab passed, the popup comes from the default Resources path for
             // CallToActionPopup. Its action quits the application.
             CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
             popup.Init(title, message, cta);
             popup.setOnAction(x => { confirmQuit(); });
             popup.Show();
         }
         else {
             // bubble
             Messenger.Broadcast("BACK_BUTTON_PRESSED");
         }
     }

    public void Say(string message) {
        Debug.Log(message);
    }

    private void confirmQuit() {
        Application.Quit();
    }

    public void Say(string title, string message, System.Action closeCallback=null) {    
    }

    #endregion
}
