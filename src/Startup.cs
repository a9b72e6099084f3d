/*
 * Boot scene. It shows a logo for one second, then a progress bar fed by INIT_PROGRESS and
 * rotating loading messages. It then waits for both the 2.5 second splash and the global managers
 * being ready. Whichever of the two comes last calls OnReady, which keeps the managers across
 * scene loads, picks the first screen and starts Google Play Games sign-in. RestartGame tears the
 * managers down and loads the BootLoader scene.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("Tyrant/Bootloader/Startup")]
public class Startup : MonoBehaviour {
	public Managers GlobalManagers;
    public GameObject Reporter;
    public TMPro.TextMeshPro LoadingText;
    public SpriteRenderer FoxLogo;
    public tk2dUIProgressBar ProgressBar;
    /// <summary>
    /// Becomes true only at the end of StartRoutine; until then OnManagersBecameReady does nothing.
    /// </summary>
    private bool splashScreenShown = false;

    /// <summary>
    /// Parallel to LoadingMessages: both hold 19 entries, and one random index picks a key here and
    /// its matching default text there. Both arrays must keep the same length and order.
    /// </summary>
    private string[] LoadingMessageKeys = new string[] {   "Messages/Loading Text 1",
                                                            "Messages/Loading Text 2",
                                                            "Messages/Loading Text 3",
                                                            "Messages/Loading Text 4",
                                                            "Messages/Loading Text 5",
                                                            "Messages/Loading Text 6",
                                                            "Messages/Loading Text 7",
                                                            "Messages/Loading Text 8",
                                                            "Messages/Loading Text 9",
                                                            "Messages/Loading Text 10",
                                                            "Messages/Loading Text 11",
                                                            "Messages/Loading Text 12",
                                                            "Messages/Loading Text 13",
                                                            "Messages/Loading Text 14",
                                                            "Messages/Loading Text 15",
                                                            "Messages/Loading Text 16",
                                                            "Messages/Loading Text 17",
                                                            "Messages/Loading Text 18",
                                                            "Messages/Loading Text 19"};

    private string[] LoadingMessages = new string[] {   "Hiding an alien",
                                                        "Carrying out a top secret CIA mission",
                                                        "Swimming circles in a fishbowl",
                                                        "Mowing a lawn",
                                                        "Writing great burger puns",
                                                        "Writing romantic friend fiction",
                                                        "Uhhhhhhhhhhhhhhhhhhhh",
                                                        "ALL GLORY TO THE HYPNOTOAD!",
                                                        "Good news everyone! We're loading!",
                                                        "Woop Woop Woop!",
                                                        "Refilling propane tanks",
                                                        "That boy ain't right",
                                                        "Letting Ladybird out",
                                                        "Who's leg do I need to hump to get the game started?",
                                                        "Giggity",
                                                        "Heading to the Clam",
                                                        "You know what grinds my gears? Loading!",
                                                        "Good morning USA!",
                                                        "Trying on wigs"
														};
    /// <summary>
    /// If the managers are already ready, the call below is a no-op because splashScreenShown is
    /// still false; the check at the end of StartRoutine then calls OnReady.
    /// </summary>
    private void Awake() {	
        Messenger<string>.AddListener("LOADING_EVENT", OnLoadingEvent);
        Messenger.AddListener("MANAGERS_BECAME_READY", OnManagersBecameReady);
        Messenger<int>.AddListener("INIT_PROGRESS", OnManagerProgress);

        FoxLogo.gameObject.SetActive(true);
        StartCoroutine(StartRoutine());

		//code*Note*this turns off multitouch.
        Input.multiTouchEnabled = false;

		// in case the managers call ready before start function. Cuz the order matters.
        if(DorvaDex.AbstractManagers.IsReady)
            OnManagersBecameReady();
    }

    private void OnDestroy() {
        Messenger<string>.RemoveListener("LOADING_EVENT", OnLoadingEvent);
        Messenger.RemoveListener("MANAGERS_BECAME_READY", OnManagersBecameReady);
        Messenger<int>.RemoveListener("INIT_PROGRESS", OnManagerProgress);
    }

    private void Start() {
    }

    private void OnLoadingEvent(string description) {
    }

    private void OnManagerProgress(int progressPercentage) {
        // Maps 0 to 100 onto the bar's 0 to 1 range; for example, 45 gives 0.45 and the label 45%.
        ProgressBar.Percent = progressPercentage / 100.0f;
        ProgressBar.progressText.text = progressPercentage + "%";
    }

    /// <summary>
    /// Falls back to English when the device language has no localization. Then the logo shows for
    /// 1 second, and the bar and messages run 1.5 seconds before the splash flag is set.
    /// </summary>
    private IEnumerator StartRoutine() {
		//code*Note* this checks for proper language. 
        if(!I2.Loc.LocalizationManager.HasLanguage(Application.systemLanguage.ToString(), true, true))
            I2.Loc.LocalizationManager.CurrentLanguage = "English";

        splashScreenShown = false;
        ProgressBar.gameObject.SetActive(false);
        yield return new WaitForSeconds(1);
        FoxLogo.gameObject.SetActive(false);
        ProgressBar.gameObject.SetActive(true);
        StartCoroutine(ShowLoadingMessages());
        yield return new WaitForSeconds(1.5f);
        splashScreenShown = true;
        if(DorvaDex.AbstractManagers.IsReady)
            OnReady();
    }

    /// <summary>
    /// Loops for this object's lifetime, about 2.2 seconds per message. The text moves down 1.1
    /// units relative to its position, its content is swapped, and it moves back up and stays for 2
    /// seconds. The index runs from 0 to 18.
    /// </summary>
    private IEnumerator ShowLoadingMessages() {
        while(true) {
            Go.addTween(new GoTween(LoadingText.transform, 0.2f, new GoTweenConfig().
                position(new Vector3(0, -1.1f, 0), true).
                setEaseType(GoEaseType.QuadInOut)));

            yield return new WaitForSeconds(0.2f);

            int randomNum = UnityEngine.Random.Range(0, LoadingMessages.Length);

            LoadingText.text = LanviMex.Utils.LocalizationUtil.getLocalizedString(LoadingMessageKeys[randomNum], LoadingMessages[randomNum]);

            Go.addTween(new GoTween(LoadingText.transform, 0.2f, new GoTweenConfig().
                position(new Vector3(0, 1.1f, 0), true).
                setEaseType(GoEaseType.QuadInOut)));

            yield return new WaitForSeconds(2);
        }
    }

    private void OnManagersBecameReady() {
        if(splashScreenShown) {
            OnReady();
        }
    }

    /// <summary>
    /// Screen choice in priority order: the combat debug cheat, a forced transition, the intro when
    /// it has not been viewed and settings and config allow it, a pending previous battle, and
    /// otherwise Home.
    /// </summary>
    private void OnReady() {
        DontDestroyOnLoad(GlobalManagers.gameObject);
        
		if(CheatUtil.CombatDebugEnabled) {
            Managers.Screen.NavigateTo(TScreen.Combat);
            return;
        }
        if(Managers.App.FORCE_TRANSITION) {
            Managers.Screen.NavigateTo(TScreen.Transition);
            return;
        }
        if(PlayerPrefs.GetInt("intro_viewed", 0) == 0 && Managers.Player.TutorialSetting != 1 && Managers.Player.ConfigData.ShowIntro) {
            Managers.Screen.NavigateTo(TScreen.Intro, true);
        } else if(Managers.Combat.PrevBattleData != null ) {
            Managers.Screen.NavigateTo(TScreen.Combat);
        } else {
            Managers.Screen.NavigateTo(TScreen.Home);
        }
        
        Debug.Log("GPG initialization...");
        // GPGStartup is 0 before any attempt, 1 once sign-in was attempted and 2 after success.
        // Only 1 blocks a new attempt, so a successful sign-in repeats each launch. Builds flagged
        // IsAmazonBuild skip sign-in.
        int initStatus = PlayerPrefs.GetInt("GPGStartup", 0);

        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		GooglePlayGames.PlayGamesPlatform.Activate();
        if( initStatus != 1 && !AppInfo.IsAmazonBuild ) {
            Debug.Log("GPG attempting to login");
            PlayerPrefs.SetInt("GPGStartup",1);
            UnityEngine.Social.localUser.Authenticate(OnAuthCB);
        }
    }

    private void OnAuthCB(bool result) {
        Debug.Log("GPG Got Login Response: "+result+" - ID "+UnityEngine.Social.localUser.id);
        if(result) {
            PlayerPrefs.SetInt("GPGStartup",2);
        }
    }

    public static void RestartGame() {
		// Kills every tween and destroys the managers found by the Managers tag, logging an error
		// if none are found. It then deactivates active tk2d sprites whose Collection is null and
		// loads BootLoader.
		Go.killAllTweens();
		GameObject managers = GameObject.FindGameObjectWithTag("Managers");
        if(managers == null) {
            Debug.LogError("Managers object not found");
        } else {
            managers.GetComponent<Managers>().DestroyAllManagers();
        }
        tk2dBaseSprite[] sprites = GameObject.FindObjectsOfType<tk2dBaseSprite>();
        foreach(tk2dBaseSprite sprite in sprites) {
            if(sprite.gameObject.activeSelf && sprite.Collection == null) {
                sprite.gameObject.SetActive(false);
            }
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene("BootLoader");
    }
}
