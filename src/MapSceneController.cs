/*
 * Drives the campaign map screen: it builds the map scroller from the non-event campaigns, routes
 * node taps to the shared boss-select popup or to a locked-content message, and wires the scene's
 * buttons and messenger events. When the screen reports it has loaded, a coroutine plays the
 * queued unlock and achievement flows with touch blocked, may show one follow-up popup, then
 * clears the per-battle mission state and broadcasts SCENE_READY. Starting a battle runs the
 * mission request, detaches the current campaign view, background and sky so they outlive the
 * scene change, and plays a parallel slide-out before switching to combat without a fade. Touch is
 * turned off around each of these flows through the touchEnabled property and turned back on at
 * its end or on failure.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;

public class MapSceneController : MonoBehaviour{

    public const string PARAM_OUTRO = "PARAM_OUTRO";
    public const string PARAM_CAMPAIGN_ID = "PARAM_CAMPAIGN_ID";

    public tk2dCameraAnchor CenterHUDContainer;
    public GameObject UIContainer;
    public LTEButton LimitedEventButton;

    public MapScroller Scroller;
    public Transform Vortex;

	public GuildChatButton guildChatButton;

	public BossSelectPopup BossSelectPopup;

    /// <summary>
    /// Passes straight through to Managers.Screen.TouchEnabled, so setting it here blocks or allows
    /// touch beyond this controller; each flow below that turns it off is paired with a later line
    /// or callback that turns it back on.
    /// </summary>
    public bool touchEnabled { get {return Managers.Screen.TouchEnabled;} set {Managers.Screen.TouchEnabled = value;}}

    private void Start() {
        // Use different value if screen is phone sized
        float aspect = (float)Screen.width / (float)Screen.height;
        // Example: 1024x768 gives 1.33, below 1.5, so the HUD is shifted 60 pixels; 1920x1080
        // gives 1.78 and gets no offset.
        if (aspect < 1.5f) { CenterHUDContainer.AnchorOffsetPixels = new Vector2(60, 0); }
        else { CenterHUDContainer.AnchorOffsetPixels = Vector2.zero; }

        LimitedEventButton.SetOnTap(() => {
            NavigateTo(TScreen.EventMap);
        });


        // Add campaigns
        List<Campaign> campaigns = Managers.Mission.GetCampaigns().FindAll(x => !Managers.Mission.IsLTECampaign(x.ID));
        int startCampaignID = Managers.Mission.CurrentCampaignID;
        // A missing key or a non-numeric value leaves startCampaignID at the mission manager's
        // current campaign.
        int paramCampaignID; if (Managers.Screen.ScreenParams.ContainsKey(PARAM_CAMPAIGN_ID) && int.TryParse(Managers.Screen.ScreenParams[PARAM_CAMPAIGN_ID], out paramCampaignID)) { startCampaignID = paramCampaignID; }
        // This runs after startCampaignID is read, so it does not change where the scroller opens;
        // it only changes CurrentCampaignID for later readers, and OnStartBattle overwrites it
        // again from the scroller.
        if (Managers.Mission.UnlockedMissionID > 0) {
            var unlockedCampaign = campaigns.Find(x => x.Missions.Contains(Managers.Mission.UnlockedMissionID));
            if (unlockedCampaign != null) {
                Managers.Mission.CurrentCampaignID = unlockedCampaign.ID;
            }
        }
        // Scroller.Init reads UnlockedMissionID and IncreasedMissionMastery here, before
        // StartRoutine resets both to zero.
        Scroller.Init(campaigns, startCampaignID, Managers.Mission.UnlockedMissionID, Managers.Mission.IncreasedMissionMastery);

        // On map node tap, either open mission or show error message for locked stuff
        Scroller.SetOnMapNodeTap((missionID, campaignID) => {
            // A null result marks the mission as not yet unlocked; the message then depends on
            // whether the whole campaign is locked or only this mission.
            var missionData = Managers.Mission.UnlockedMissionData(missionID);
            if (missionData != null) {
                ShowMissionPopup(missionID);
            } else {
                var message = Managers.Mission.IsCampaignLocked(campaignID) ? LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Complete Campaign Message") : LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Complete Mission Message");
                Managers.Popup.Message(message);
            }
        });


        // Registers the scene's own popup instance and primes it with the first mission of the
        // first listed campaign, so the list must hold at least one non-event campaign with a
        // mission. ShowMissionPopup and the cutscene flow later re-Init and re-show this same
        // instance.
        Managers.Popup.Add<BossSelectPopup>(BossSelectPopup.gameObject).Init(campaigns[0].Missions[0]);
        BossSelectPopup.DontDestroyOnHide = true;
        // Cutscene requests from the popup close it first and reopen it for the same mission once
        // the speech ends.
        BossSelectPopup.setOnPlayCutscene((m, showIntro, showOutro) => {
            StartCoroutine(AutoCloseMissionPopupAndPlayMissionCutscene(m, showIntro, showOutro));
        });

		// Chat button
		guildChatButton.SetOnAction(ShowGuildChatPopup);

        // Listeners
        Messenger.AddListener("DISPLAY_SHOP", ShowShopPopup);
        // OnDestroy removes these same method-group handlers; delegates built from the same method
        // and target compare equal, so each removal matches its AddListener.
        Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
        Messenger<int>.AddListener("MAP_SCROLL_TO_CAMPAIGN", GoToCampaign);
        Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
    }

    private void OnDestroy() {
        Messenger.RemoveListener("DISPLAY_SHOP", ShowShopPopup);
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
        Messenger<int>.RemoveListener("MAP_SCROLL_TO_CAMPAIGN", GoToCampaign);
        Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
    }

    private void OnScreenLoaded() {
        StartCoroutine(StartRoutine());
    }

    /// <summary>
    /// Each flow is awaited in turn with touch off, so the leader unlock, campaign unlock and
    /// achievements never overlap and taps cannot start a battle meanwhile.
    /// </summary>
    private IEnumerator StartRoutine() {
        touchEnabled = false;

        // Show leader unlock if new
        yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock());

        // Show unlock flow if new campaign unlock
        yield return StartCoroutine(Scroller.UnlockRoutine());

        // Show achievements
        yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());


        // KONGREGATE - swrve.cross_promo2 event if user just won stage3
        if (Managers.Screen.ScreenParams.ContainsKey("COMBAT_WON") && ((int)Managers.Player.SessionEventGet("COMBAT_WON")) == 3) {
			// Only records the event when the API object exists and reports ready; otherwise
			// nothing is sent.
			KongregateAPI kongregate = KongregateAPI.GetAPI();
			if (kongregate != null && kongregate.IsReady()) {
	       		kongregate.Analytics.AddEvent("swrve.cross_promo2", new Dictionary<string, object>());
			}
		}


        // Holds at most one follow-up popup; the ad crate key wins over POPUP_PROMPT because of
        // the else-if.
        Popup popup = null;

        // Show ad crate popup
        if (Managers.Screen.ScreenParams.ContainsKey("SHOW_AD_CRATE")) {
            // int.Parse throws on a non-numeric value; an unknown item id just yields no popup.
            var itemId = int.Parse(Managers.Screen.ScreenParams["SHOW_AD_CRATE"]);
            var itemData = Managers.Items.GetItem(itemId);
            if (itemData != null) {
                popup = Managers.Popup.Load<AdCratePopup>().Init(itemData);
            }
        }

        // Show some suggestion popup
        else if (Managers.Screen.ScreenParams.ContainsKey("POPUP_PROMPT")) {

            // The rate-us prompt takes priority, so a suggestion popup is built only when
            // CheckRateUsPopup returns null.
            popup = CheckRateUsPopup();

            if (popup == null) {
                // An unrecognised prompt value matches no case and leaves popup null. Each case
                // records a session event of the same name after wiring its action.
                switch (Managers.Screen.ScreenParams["POPUP_PROMPT"]) {
                    case "SHOP_PROMPT":
                        popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Shop");
                        (popup as PostBattleSuggestionPopup).setOnAction(x => {
                            Managers.Popup.Load<ShopPopup>().Init(0, "shop", "home_screen").ShowOrQueue();
                        });

                        Managers.Player.SessionEventAdd("SHOP_PROMPT");
                        break;

                    case "RESEARCH_PROMPT":
                        popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Research");
                        (popup as PostBattleSuggestionPopup).setOnAction(x => {
                            NavigateTo(TScreen.Research);
                        });

                        Managers.Player.SessionEventAdd("RESEARCH_PROMPT");
                        break;

                    case "UPGRADE_PROMPT":
                        popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Upgrade");
                        (popup as PostBattleSuggestionPopup).setOnAction(x => {
                            NavigateTo(TScreen.EditDeck);
                        });

                        Managers.Player.SessionEventAdd("UPGRADE_PROMPT");
                        break;

                    case "ARENA_PROMPT":
                        popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Arena");
                        (popup as PostBattleSuggestionPopup).setOnAction(x => {
                            NavigateTo(TScreen.PvP);
                        });

                        Managers.Player.SessionEventAdd("ARENA_PROMPT");
                        break;

                    case "EDIT_DECK_PROMPT":
                        popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Edit Deck");
                        (popup as PostBattleSuggestionPopup).setOnAction(x => {
                            NavigateTo(TScreen.EditDeck);
                        });

                        Managers.Player.SessionEventAdd("EDIT_DECK_PROMPT");
                        break;
                }
            }
        }


        // Show popup if exists
        if (popup != null) {
            // Shown without waiting, so the rest of the routine, including turning touch back on,
            // runs right away.
            popup.Show();
        }


        // Reset

        // Store last mission played for remembering boss popup
        if (Managers.Mission.UnlockedMissionID != 0) {
            // Saved before the reset below, so the boss popup can still know the last mission
            // after UnlockedMissionID becomes 0.
            Managers.Mission.LastMissionID = Managers.Mission.UnlockedMissionID;
        }

        // Clearing these stops the next load of the map from replaying the same unlock or mastery
        // gain.
        Managers.Mission.UnlockedMissionID = 0;
        Managers.Mission.IncreasedMissionMastery = 0;
        touchEnabled = true;

        // Sent last, after touch is back on and the per-battle state is cleared.
        Messenger.Broadcast("SCENE_READY");
    }

    /// <summary>
    /// Returns a rate-us popup only when every check passes, and otherwise null so the caller falls
    /// back to a suggestion popup. Each early return is a cheap gate checked before the win,
    /// research and level criteria.
    /// </summary>
    private Popup CheckRateUsPopup() {

        // Already shown
        if (Managers.Player.SessionEventExists("RATE_US_PROMPT")) {
            return null;
        }

        if (!Managers.Player.ConfigData.ReviewEnabled) {
            return null;
        }

        int skipReview = PlayerPrefs.GetInt("skip_review");
        if (skipReview == 1) {
            return null;
        }

        int numReviewShown = PlayerPrefs.GetInt("num_review_shown");
        // Only a count strictly above ReviewMaxCount blocks the prompt; with a max of 3, a count
        // of 3 still passes.
        if (numReviewShown > Managers.Player.ConfigData.ReviewMaxCount) {
            return null;
        }

        // Win count
        int wins = PlayerPrefs.GetInt("review_wins");
        // Example: with a threshold of 5, five stored wins pass and four do not.
        bool winCount = wins >= Managers.Player.ConfigData.ReviewTriggerThreshold;

        // Both research complete
        bool stage61 = PlayerPrefs.GetInt("TutorialComplete_" + 200) == 1;
        bool stage62 = PlayerPrefs.GetInt("TutorialComplete_" + 201) == 1;
        // && binds tighter than ||, so when ReviewResearchRequired is false this is true whatever
        // the two tutorial flags hold.
        bool research = !Managers.Player.ConfigData.ReviewResearchRequired || stage61 && stage62;

        // Player level meets criteria
        bool levelMin = Managers.Player.Level >= Managers.Player.ConfigData.ReviewMinLevel;

        if (winCount && research && levelMin) {
            // Recorded before returning so the first check above suppresses the prompt for the
            // rest of the session.
            Managers.Player.SessionEventAdd("RATE_US_PROMPT");
            return Managers.Popup.Load<RateUs5StarPopup>().Init();
        } else {
            return null;
        }
    }

	public void ShowGuildChatPopup(){

		KongregateAPI kongregate = KongregateAPI.GetAPI();
		kongregate.Mobile.OpenKongregateWindow("guild_chat");
	}

    #region Mission Popup

    /// <summary>
    /// Re-Inits the shared popup for LastMissionID, shows it after half a second, and when a
    /// mission was just unlocked hides it again three seconds later; touch is blocked for that
    /// whole span.
    /// </summary>
    private IEnumerator AutoOpenMissionPopup() {
        if (BossSelectPopup == null) { yield return null; }
        touchEnabled = false;

        BossSelectPopup.Init(Managers.Mission.LastMissionID);
        BossSelectPopup.setOnStartBattle(id => {
            // The battle starts from the hide callback, so the popup finishes closing before the
            // mission request and outro begin.
            BossSelectPopup.setOnHide(x => { OnStartBattle(id); });
            BossSelectPopup.Hide();
        });

        yield return new WaitForSeconds(0.5f);
        BossSelectPopup.Show();

        if (Managers.Mission.UnlockedMissionID != 0) {
            yield return new WaitForSeconds(3f);
            BossSelectPopup.Hide();
        }

        touchEnabled = true;
    }

    /// <summary>
    /// Hides the boss popup and waits half a second before the speech popup loads; the completion
    /// callback reopens the boss popup for the same mission and restores touch.
    /// </summary>
    private IEnumerator AutoCloseMissionPopupAndPlayMissionCutscene(Mission m, bool showIntro, bool showOutro) {
        touchEnabled = false;
        BossSelectPopup.Hide();
        yield return new WaitForSeconds(0.5f);

        PlayMissionCutscene(m, showIntro, showOutro, () => {
            ShowMissionPopup(m.ID);
            touchEnabled = true;
        });
    }

    /// <summary>
    /// Returns without doing anything when the popup reference is missing. The start-battle handler
    /// replaces any earlier one, so only the latest mission's id is used.
    /// </summary>
    private void ShowMissionPopup(int missionID) {
        if (BossSelectPopup == null) { return; }
        BossSelectPopup.Init(missionID);

        BossSelectPopup.setOnStartBattle(id => {
            BossSelectPopup.setOnHide(popup => { OnStartBattle(id); });
            BossSelectPopup.Hide();
        });

        BossSelectPopup.Show();
    }

    private void OnStartBattle(int missionID) {
        touchEnabled = false;
        // Copies the scroller's visible campaign into the mission manager before the request, so
        // it matches the map the player was looking at.
        Managers.Mission.CurrentCampaignID = Scroller.CurrentCampaignID;
        StartMission(missionID);
    }

    private void ShowMissionIntroPopup(Mission m) {
        // Passes true as the second argument here, unlike PlayMissionCutscene. Finishing the
        // speech marks the intro as seen and goes straight into the mission start.
        Popup popup = Managers.Popup.Load<CharacterSpeechPopup>().Init(m.IntroSpeech.Lines, true);
        (popup as CharacterSpeechPopup).setOnShow(a => {
            touchEnabled = false;
            UIContainer.SetActive(false);
        });
        (popup as CharacterSpeechPopup).setOnAction(() => {
            Managers.Mission.MarkSeenMissionIntro(m.ID);
            StartMission(m.ID);
        });
        popup.Show();
    }

    private void PlayMissionCutscene(Mission m, bool showIntro, bool showOutro, Action callback = null) {
        // Plays intro lines when showIntro is set and outro lines otherwise, so showIntro false
        // plays the outro whatever showOutro says.
        CharacterSpeechPopup popup = Managers.Popup.Load<CharacterSpeechPopup>().Init(showIntro ? m.IntroSpeech.Lines : m.OutroSpeech.Lines);
        popup.setOnShow(a => {UIContainer.SetActive(false);});
        popup.setOnHide(a => {
            // Only when both flags are set is a second popup chained; the map UI stays hidden
            // until that last popup hides, and the callback runs after the UI is back.
            if (showIntro && showOutro) {
                CharacterSpeechPopup outroPopup = Managers.Popup.Load<CharacterSpeechPopup>().Init(m.OutroSpeech.Lines);
                outroPopup.setOnHide(x => {
                    UIContainer.SetActive(true);
                    if (callback != null) { callback(); }
                });
                outroPopup.Show();
            } else {
                UIContainer.SetActive(true);
                if (callback != null) { callback(); }
            }
        });
        popup.Show();
    }

    private void StartMission(int missionID) {
        // Turned off while the mission starts and turned back on only on the failure path.
        Managers.Achievement.AutoShowCompleted = false;

        touchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
        Managers.Mission.StartMission(missionID, response => {
            loading.Hide();
            // On a failed start the loading popup is already hidden; achievements and touch are
            // restored and the map stays as it was.
            if (!response.Response.Result) {
                Managers.Achievement.AutoShowCompleted = true;
                touchEnabled = true;
                return;
            }

            // Detach view components
            MapCampaignView view = Scroller.CurrentCampaignView;
            // DontDestroyOnLoad acts on root objects, so each piece is unparented first; the view,
            // background and sky then survive the switch to the combat screen.
            view.transform.SetParent(null);
            DontDestroyOnLoad(view.gameObject);

            MapBackground bg = Scroller.CurrentBackground;
            bg.transform.SetParent(null);
            DontDestroyOnLoad(bg.gameObject);

            tk2dTiledSprite sky = Scroller.CurrentSky;
            sky.transform.SetParent(null);
            DontDestroyOnLoad(sky.gameObject);

            // Animate outro
            GoTweenFlow outro = new GoTweenFlow();
            // Every tween below is inserted at time 0, so they all run at once, mostly over 0.2
            // seconds.
            outro.autoRemoveOnComplete = true;

            // Also fade out map nodes that are still visible
            foreach (var node in view.Nodes) {
                // Inactive nodes are skipped, so only nodes the player can see fade out.
                if (node.gameObject.activeSelf) {
                    outro.insert(0, node.FadeOutTween());
                }
            }

            if (Vortex != null) {
                // Moves the vortex to local position (0, -2, 0) over 0.2 seconds with a quad-in
                // ease.
                GoTween vortexTween = new GoTween(Vortex, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -2, 0)).setEaseType(GoEaseType.QuadIn));
                outro.insert(0, vortexTween);
            }

            // CHAIN BUTTONS
            var anchorCamUpperLeft = UIContainer.transform.FindChild("UpperLeft").GetComponent<tk2dCameraAnchor>();
            GoTween buttonUpperLeftTween = new GoTween(anchorCamUpperLeft, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(-400, 0)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonUpperLeftTween);

            var anchorCamUpperRight = UIContainer.transform.FindChild("UpperRight").GetComponent<tk2dCameraAnchor>();
            GoTween buttonUpperRightTween = new GoTween(anchorCamUpperRight, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(400, 0)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonUpperRightTween);

            var anchorCamUpperCenter = UIContainer.transform.FindChild("UpperCenter").GetComponent<tk2dCameraAnchor>();
            GoTween buttonUpperCenterTween = new GoTween(anchorCamUpperCenter, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(0, 400)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonUpperCenterTween);

            var anchorCamMiddleLeft = UIContainer.transform.FindChild("MiddleLeft").GetComponent<tk2dCameraAnchor>();
            GoTween buttonMiddleLeftTween = new GoTween(anchorCamMiddleLeft, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(-400, 0)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonMiddleLeftTween);

            var anchorCamMiddleRight = UIContainer.transform.FindChild("MiddleRight").GetComponent<tk2dCameraAnchor>();
            GoTween buttonMiddleRightTween = new GoTween(anchorCamMiddleRight, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(400, 0)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonMiddleRightTween);

            var anchorCamLowerLeft = UIContainer.transform.FindChild("LowerLeft").GetComponent<tk2dCameraAnchor>();
            GoTween buttonLowerLeftTween = new GoTween(anchorCamLowerLeft, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(-400, 0)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonLowerLeftTween);

            var anchorCamLowerRight = UIContainer.transform.FindChild("LowerRight").GetComponent<tk2dCameraAnchor>();
            GoTween buttonLowerRightTween = new GoTween(anchorCamLowerRight, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(400, 0)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonLowerRightTween);

            var anchorCamLowerCenter = UIContainer.transform.FindChild("LowerCenter").GetComponent<tk2dCameraAnchor>();
            GoTween buttonLowerCenterTween = new GoTween(anchorCamLowerCenter, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(0, -400)).setEaseType(GoEaseType.QuadIn));
            outro.insert(0, buttonLowerCenterTween);


            // Move current visible camps off screen
            if (Scroller.PrevCampaignView) {
                // The true argument makes the move relative, shifting the neighbouring campaign 2
                // units left (and the next one 2 units right below) from where it stands.
                GoTween prevCampTween = new GoTween(Scroller.PrevCampaignView.transform, 0.2f, new GoTweenConfig().localPosition(new Vector3(-2, 0, 0), true).setEaseType(GoEaseType.QuadIn));
                outro.insert(0, prevCampTween);
            }

            if (Scroller.NextCampaignView) {
                GoTween nextCampTween = new GoTween(Scroller.NextCampaignView.transform, 0.2f, new GoTweenConfig().localPosition(new Vector3(2, 0, 0), true).setEaseType(GoEaseType.QuadIn));
                outro.insert(0, nextCampTween);
            }

            outro.setOnCompleteHandler(a => {
                // Navigates without a fade once every tween has finished.
                NavigateTo(TScreen.Combat, false);
            });

            outro.play();
        });
    }

    private void NavigateTo(TScreen screen, bool fadeOut = true) {
        if (fadeOut) {
            Managers.Screen.NavigateTo(screen);
        } else {
            // Without a fade, the current campaign's BundleID is stored in keepBundleIDs before
            // navigating with true as the second argument.
            Managers.Assets.keepBundleIDs = new int[] { Scroller.CurrentCampaignView.campaign.BundleID };
            Managers.Screen.NavigateTo(screen, true);
        }
    }

    #endregion

    #region Navigation

    private void GoToCampaign(int campaignID) {
        Scroller.GoToCampaign(campaignID);
    }

    public void GoToPreviousCampaign() {
        touchEnabled = false;
        // Touch stays off until the scroller reports the scroll has finished.
        Scroller.ScrollToPreviousCampaign(() => { touchEnabled = true; });
    }

    public void GoToNextCampaign() {
        touchEnabled = false;
        Scroller.ScrollToNextCampaign(() => { touchEnabled = true; });
    }

    public void ShowChapterSelectPopup() {
        // Move to campaign
        var popup = Managers.Popup.Load<ChapterSelectPopup>().Init(Scroller.Campaigns, Scroller.CurrentUnlockedCampaignIndex);
        popup.SetOnAction(index => {
            Scroller.GoToIndex(index);
            popup.Hide();
        });
        popup.Show();
    }

    public void ShowShopPopup() {
        // Opens the shop at tab 0 with the "quest" and "pve_screen" labels; the same handler
        // answers the DISPLAY_SHOP message.
        ShopPopup popup = Managers.Popup.Shop(0, "quest", "pve_screen");
        popup.Show();
    }

    public void ShowQuestsPopup() {
        Managers.Achievement.ShowQuestsPopup(0);
    }

    public void GoBack() {
        // Also runs for the BACK_BUTTON_PRESSED message registered in Start.
        Managers.Screen.NavigateTo(TScreen.Home);
    }

    #endregion

    #region Inventory

    private void ShowInventoryPopup() {
        // Loads the items popup with an argument of -1 and shows it at once.
        Managers.Popup.Load<ItemsPopup>().Init(-1).Show();
    }

    #endregion
}
