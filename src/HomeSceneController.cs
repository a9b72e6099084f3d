/*
 * Drives the home screen: it lays out the island menu and its buttons from tutorial progress,
 * player level and config, and routes navigation and popup requests from button clicks, tutorial
 * actions and messenger events. Start registers listeners, preloads popups that are kept alive
 * between uses, loads the island assets and sizes the scrollable background; OnDestroy removes the
 * same listeners. When SCREEN_LOADED arrives, StartRoutine disables touch and shows the pending
 * reward, achievement, login, event and VIP popups in a fixed order. It then handles navigation
 * requests passed as screen parameters and broadcasts SCENE_READY.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HomeSceneController : MonoBehaviour
{
	/// <summary>
	/// Forwards to the screen manager, so turning touch off here blocks input for whatever the
	/// screen manager controls, not just this component.
	/// </summary>
	public bool touchEnabled
	{
		get
		{
			return Managers.Screen.TouchEnabled;
		}
		set
		{
			Managers.Screen.TouchEnabled = value;
		}
	}

    public GameObject UIContainer;

    public GuildButton guildButton;
    public GuildChatButton guildChatButton;
    public GameObject inventoryButton;
    public GameObject KongButton;
    /// <summary>
    /// Every entry is shown only once tutorials 1 and 2 are both complete and hidden otherwise.
    /// </summary>
    public GameObject[] ButtonsToHideDuringFTUE;

    public tk2dUIScrollableArea BackgroundScroller;
    public GameObject ScrollBackground;

    public GameObject ResearchButton;
    public GameObject ChallengesButton;
    public GameObject GuildWarButton;
    public GameObject EditDeckButton;
    public GameObject ShopButton;
    public GameObject AdventureButton;
    public GameObject ArenaButton;
    public GameObject GuildSiegeButton;
    public GameObject HeroSquadButton;
    public GameObject WatchAdsButton;
    public GameObject LootBoosterButton;

    public GameObject OptionsPopupPrefab;
    public GameObject ItemsPopupPrefab;
    public GameObject EventNewsPopupPrefab;
    public GameObject GuildPopupPrefab;
    public GameObject JoinGuildPopupPrefab;
    public GameObject WatchAdsPopupPrefab;
    public GameObject LootBoosterPopupPrefab;
    public GameObject SaleItemPopupPrefab;
    public GameObject CardpoolPopupPrefab;
    public GameObject ChallengesPopupPrefab;

    public MainMenuCharacter Character1, Character2;
    /// <summary>
    /// Slots for the island art; Start fills indices 0 to 6 in the default layout, so the array
    /// needs at least seven entries.
    /// </summary>
    public AssetPrefab[] Islands;

    /// <summary>
    /// Decided in Start and read once by StartRoutine, which clears it after showing the news popup
    /// so the popup is not shown again on this screen.
    /// </summary>
    private bool showEventNewsPopup = false;

    /// <summary>
    /// These popups are created once and kept with DontDestroyOnHide so later Show calls reuse the
    /// same instance; the guild and join-guild popups are created lazily on first use instead.
    /// </summary>
    private EventNewsPopup _eventNewsPopup;
    private OptionsPopup _optionsPopup;
    private ItemsPopup _itemsPopup;
    private JoinGuildPopup _joinGuildPopup;
    private GuildPopup _guildPopup;
    private WatchAdsPopup _watchAdsPopup;
    private LootBoosterPopup _lootBoosterPopup;
    private ChallengesPopup _challengesPopup;

    // START AND DESTROY

    void Start()
    {
        // Listen for events

        Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
        // Each listener added here has a matching RemoveListener in OnDestroy; adding one without
        // the other would leave a handler pointing at a destroyed scene object.
        Messenger.AddListener("BACK_BUTTON_PRESSED", ShowExitPopup);

        Messenger<LanviMex.Data.TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

        Messenger.AddListener("DISPLAY_SHOP", GoToShop);
        Messenger<int, string>.AddListener("DISPLAY_STORE_ITEM", GoToStoreItem);
        Messenger.AddListener("DISPLAY_KONG_PANEL", ShowKongPopup);
        Messenger.AddListener("SHOW_GUILD_POPUP", ShowGuildPopup);
        Messenger.AddListener("SHOW_INVENTORY_POPUP", ShowItemsPopup);
        Messenger<int>.AddListener("SHOW_CHALLENGES", ShowChallengesPopup);

        Messenger.AddListener("ITEM_INVENTORY_UPDATED", ShowInventoryButton);
        Messenger.AddListener("GO_TO_GUILD_WAR", GoToGuildWar);
        Messenger.AddListener("GO_TO_GUILD_SIEGE", GoToGuildSiege);

        // The home layout treats the tutorial as finished only when both tutorial 1 and tutorial 2
        // are complete.
        bool tutorialComplete = Managers.Tutorial.IsTutorialComplete(1) && Managers.Tutorial.IsTutorialComplete(2);

        Vector3 p = AdventureButton.transform.localPosition;
        // Before the tutorial ends, the Adventure button sits at (0.4, 0.4) and the other buttons
        // are spread out around it; afterwards it moves to (-1.2, -1.2).
        p.x = tutorialComplete ? -1.2f : 0.4f;
        p.y = tutorialComplete ? -1.2f : 0.4f;
        AdventureButton.transform.localPosition = p;

        if (!tutorialComplete)
        {
            Vector3 p1 = ResearchButton.transform.localPosition;
            p1.x = -2.6f;
            ResearchButton.transform.localPosition = p1;

            Vector3 p2 = EditDeckButton.transform.localPosition;
            p2.x = 3f;
            EditDeckButton.transform.localPosition = p2;

            Vector3 p3 = ArenaButton.transform.localPosition;
            p3.x = 4.6f;
            ArenaButton.transform.localPosition = p3;
        }

        foreach (GameObject button in ButtonsToHideDuringFTUE)
        {
            button.SetActive(tutorialComplete);
        }
        UIContainer.SetActive(tutorialComplete);

        // If the first combat tutorial is done but tutorial 2 is not, tutorial 2 is completed
        // automatically and the tutorial system is told the home screen opened.
        if (Managers.Tutorial.IsFirstCombatTutorialComplete() && !Managers.Tutorial.IsTutorialComplete(2))
        {
            Managers.Tutorial.AutoCompleteTutorial(2);
            Managers.Tutorial.EventTriggered("sceneOpen", "HomeScreen");
        }

        // hide kongregate ads in case it has popped up before the game is loaded
        KongregateAPI kongregate = KongregateAPI.GetAPI();
        // The analytics event and ButtonHide are skipped when the API is missing or not yet ready.
        if (kongregate != null && kongregate.IsReady())
        {
            kongregate.Analytics.AddEvent("swrve.game_open", new Dictionary<string, object>());
            kongregate.Mobile.ButtonHide();
        }
        
        guildButton.SetOnAction(ShowGuildPopup);
        guildButton.SetOnNoGuildAction(ShowJoinGuildPopup);
        
        ShowInventoryButton();
        
        guildChatButton.SetOnAction(ShowGuildChatPopup);
        
        // Content length before the island assets load; it is compared with the length after
        // loading to re-centre the islands.
        float scale = BackgroundScroller.MeasureContentLength();

        bool squadEvent = Managers.Events.CurrentHeroSquadEvent != null;
        // When the hero squad button is hidden, the guild war button shifts 2.48 units left to
        // close the gap it leaves.
        if ((!squadEvent && HeroSquadButton.activeSelf) || !Managers.HeroTraining.IsSquadUnlocked())
        {
            HeroSquadButton.SetActive(false);
            GuildWarButton.transform.localPosition += new Vector3(-2.48f, 0f, 0f);
        }

        bool guildEvent = true;
        if ((!guildEvent && GuildWarButton.activeSelf) ||
            Managers.Player.Level < Managers.Player.ConfigData.GuildUnlockLevel)
        {
            GuildWarButton.SetActive(false);
        }

        // Siege needs both the config flag and the guild unlock level; failing either hides the
        // button.
        if (!Managers.Player.ConfigData.SiegeEnabled || Managers.Player.Level < Managers.Player.ConfigData.GuildUnlockLevel)
        {
            GuildSiegeButton.SetActive(false);
        }

        // The news popup is wanted only after the first combat tutorial, with at least one
        // unlocked news event, when arriving from the Login screen, and when the events manager
        // allows it.
        showEventNewsPopup = Managers.Tutorial.IsFirstCombatTutorialComplete() && Managers.Events.GetUnlockedNewsEvents().Count > 0 && Managers.Screen.PreviousScreen == TScreen.Login
                                 && Managers.Events.ShouldDisplayEvents();


        // The stored value is a game-time count in seconds; a missing key gives an empty string
        // and is treated as 0.
        string lastShown = PlayerPrefs.GetString("last_event_popup_shown");
        long timeLastShown = 0;
        if (lastShown != string.Empty)
        {
            timeLastShown = long.Parse(lastShown);
        }
        // Inside the threshold window the popup needs at least one unlocked event not yet marked
        // seen (EventSeen_<id> != 1). For example, last shown at 1000 with a threshold of 3600
        // means that until game time 4600 only an unseen event brings the popup back.
        if (timeLastShown + Managers.Player.ConfigData.SpecialEventsPopupThreshold > DorvaDex.AbstractManagers.GameTime.seconds)
        {
            bool newEventFound = false;
            List<ServiceEventData> unlockedEvents = Managers.Events.GetUnlockedNewsEvents();
            foreach (ServiceEventData e in unlockedEvents)
            {
                int alreadySeen = PlayerPrefs.GetInt("EventSeen_" + e.EventID);
                if (alreadySeen != 1)
                {
                    newEventFound = true;
                }
            }
            showEventNewsPopup = showEventNewsPopup && newEventFound;
        }
        _eventNewsPopup = Managers.Popup.Load<EventNewsPopup>(EventNewsPopupPrefab).Init();
        // Closing the news popup runs the unconsumed-purchase check, which StartRoutine otherwise
        // runs directly.
        _eventNewsPopup.setOnHide((a) =>
        {
            CheckIAPs();
        });
        _eventNewsPopup.DontDestroyOnHide = true;

        bool showQuestsPopup = false;
        showQuestsPopup = false;
        if (showQuestsPopup)
        {
            Invoke("ShowQuestsPopup", 1.5f);
        }

        // Pre-load popups
        _optionsPopup = Managers.Popup.Load<OptionsPopup>(OptionsPopupPrefab).Init(false);
        // The options, items, watch-ads, loot-booster and challenges popups are built here so Show
        // calls later only display them.
        _optionsPopup.DontDestroyOnHide = true;
        _itemsPopup = Managers.Popup.Load<ItemsPopup>(ItemsPopupPrefab).Init(-1);
        _itemsPopup.DontDestroyOnHide = true;
        _watchAdsPopup = Managers.Popup.Load<WatchAdsPopup>(WatchAdsPopupPrefab).Init("Home Screen");
        _watchAdsPopup.DontDestroyOnHide = true;
        _lootBoosterPopup = Managers.Popup.Load<LootBoosterPopup>(LootBoosterPopupPrefab).Init("Home Screen");
        _lootBoosterPopup.DontDestroyOnHide = true;
        _challengesPopup = Managers.Popup.Load<ChallengesPopup>(ChallengesPopupPrefab).Init();
        _challengesPopup.DontDestroyOnHide = true;

        LoadCharacters();
        
         // Marks the island assets so they are not cleared when other content loads.
         foreach (AssetPrefab asset in Islands)
         {
            asset.DontClearOnLoad = true;
         }

         // With this shop asset the arena island moves to slot 3, adventure to 4 and shop to 5,
         // and slot 6 is not loaded. The default layout is adventure 3, shop 4, arena 5 and guild
         // war 6.
         if (Managers.Player.ConfigData.HomeShopAsset != null && Managers.Player.ConfigData.HomeShopAsset.assetName == "mm_arenaHalloween")
         {
             Islands[0].LoadAsset(Managers.Player.ConfigData.HomeChallengesAsset, "Prefabs/", "Prefabs/LoadWheel");
             Islands[1].LoadAsset(Managers.Player.ConfigData.HomeResearchsAsset, "Prefabs/", "Prefabs/LoadWheel");
             Islands[2].LoadAsset(Managers.Player.ConfigData.HomeEditDeckAsset, "Prefabs/", "Prefabs/LoadWheel");
             Islands[3].LoadAsset(Managers.Player.ConfigData.HomeArenaAsset, "Prefabs/", "Prefabs/LoadWheel");
             Islands[4].LoadAsset(Managers.Player.ConfigData.HomeAdventureAsset, "Prefabs/", "Prefabs/LoadWheel");
             Islands[5].LoadAsset(Managers.Player.ConfigData.HomeShopAsset, "Prefabs/", "Prefabs/LoadWheel");
         }
         else
         {
            Islands[0].LoadAsset(Managers.Player.ConfigData.HomeChallengesAsset, "Prefabs/", "Prefabs/LoadWheel");
            Islands[1].LoadAsset(Managers.Player.ConfigData.HomeResearchsAsset, "Prefabs/", "Prefabs/LoadWheel");
            Islands[2].LoadAsset(Managers.Player.ConfigData.HomeEditDeckAsset, "Prefabs/", "Prefabs/LoadWheel");
            Islands[3].LoadAsset(Managers.Player.ConfigData.HomeAdventureAsset, "Prefabs/", "Prefabs/LoadWheel");
            Islands[4].LoadAsset(Managers.Player.ConfigData.HomeShopAsset, "Prefabs/", "Prefabs/LoadWheel");
            Islands[5].LoadAsset(Managers.Player.ConfigData.HomeArenaAsset, "Prefabs/", "Prefabs/LoadWheel");
            Islands[6].LoadAsset(Managers.Player.ConfigData.HomeGuildWarAsset, "Prefabs/", "Prefabs/LoadWheel");
         }

        // Shifts every island by half the change in content length so the row stays centred; e.g.
        // 30 before and 34 after moves each child by -2.
        float adjustAmount = (scale - BackgroundScroller.MeasureContentLength()) / 2;
        foreach (Transform child in BackgroundScroller.contentContainer.transform)
        {
            child.localPosition += new Vector3(adjustAmount, 0f, 0f);
        }
        
        // World-space width of the main camera's view, from pixel column 0 to pixelWidth, reduced
        // to 85%; this becomes the scroller's visible length.
        float currentScreenWidth = (UnityEngine.Camera.main.ScreenToWorldPoint(new Vector3(UnityEngine.Camera.main.pixelWidth, 0.0f, 0.0f)).x - UnityEngine.Camera.main.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f)).x) * 0.85f;
        BackgroundScroller.VisibleAreaLength = currentScreenWidth;
        BackgroundScroller.ContentLength = BackgroundScroller.MeasureContentLength();
        // When content and visible widths are within 2.5 of each other, 2.5 is added to the
        // content length; e.g. content 14.0 against visible 13.0 becomes 16.5.
        if (Mathf.Abs(BackgroundScroller.ContentLength - currentScreenWidth) < 2.5f)
        {
            BackgroundScroller.ContentLength += 2.5f;
        }

        // When content is wider than the view, the scroller is offset by half the overflow, e.g.
        // content 20 and view 14 gives 3; a view wider than the content gives 0.
        float positionAdjust = currentScreenWidth > BackgroundScroller.ContentLength ? 0.0f : (BackgroundScroller.ContentLength - currentScreenWidth) / 2;

        BackgroundScroller.transform.localPosition = new Vector3(positionAdjust, 0f, 0f);
        // Starts scrolled to the middle, and the initial OnMenuScroll call places the parallax
        // background before any user scroll.
        BackgroundScroller.Value = 0.5f;
        BackgroundScroller.OnScroll += OnMenuScroll;
        OnMenuScroll(BackgroundScroller);
    }

    /// <summary>
    /// Removes exactly the listeners Start added, with the same message names and delegates.
    /// </summary>
    void OnDestroy()
    {
        Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", ShowExitPopup);

        Messenger<LanviMex.Data.TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);

        Messenger.RemoveListener("DISPLAY_SHOP", GoToShop);
        Messenger<int, string>.RemoveListener("DISPLAY_STORE_ITEM", GoToStoreItem);
        Messenger.RemoveListener("DISPLAY_KONG_PANEL", ShowKongPopup);
        Messenger.RemoveListener("SHOW_GUILD_POPUP", ShowGuildPopup);
        Messenger.RemoveListener("SHOW_INVENTORY_POPUP", ShowItemsPopup);
        Messenger<int>.RemoveListener("SHOW_CHALLENGES", ShowChallengesPopup);

        Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", ShowInventoryButton);
        Messenger.RemoveListener("GO_TO_GUILD_WAR", GoToGuildWar);
        Messenger.RemoveListener("GO_TO_GUILD_SIEGE", GoToGuildSiege);
    }

    // STARTING

    void OnScreenLoaded() // : triggered when SCREEN_LOADED event is triggered
    {
        // Each SCREEN_LOADED message starts a new run of StartRoutine.
        StartCoroutine(StartRoutine());
    }

    /// <summary>
    /// Each step waits for the previous one, so the reward, achievement, login bonus, milestone,
    /// event reward, leader unlock and interstitial popups appear one after another. Touch stays
    /// disabled throughout and is re-enabled at the end only if tutorial 2 is complete.
    /// </summary>
    IEnumerator StartRoutine()
    {
        touchEnabled = false;

        yield return StartCoroutine(CheckInitRewards());
        yield return StartCoroutine(CheckOfferwallRewards());

        yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());

        // For players with more than 5 XP, when the compliance-check event fires, the routine
        // waits until the tutorial is no longer active.
        if (Managers.Player.XP > 5 && CheckCoppa())
        {
            while (Managers.Tutorial.IsActive)
            {
                yield return null;
            }
        }

        // The cross-promo analytics event is sent at most once per device: the flag is set before
        // the send, even when the API is not ready.
        int crossPromo1 = PlayerPrefs.GetInt("crossPromo1");
        if (Managers.Tutorial.IsTutorialComplete(50002) && Managers.Player.XP <= 120 && crossPromo1 == 0)
        {
            PlayerPrefs.SetInt("crossPromo1", 1);
            KongregateAPI kongregate = KongregateAPI.GetAPI();
            if (kongregate != null && kongregate.IsReady())
            {
                kongregate.Analytics.AddEvent("swrve.cross_promo1", new Dictionary<string, object>());
            }
        }

        yield return StartCoroutine(Managers.LoginBonus.ShowLoginBonus());
        yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(0));
        yield return StartCoroutine(Managers.Events.ShowCompleteEventRewards());

        yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock(null));

        yield return StartCoroutine(Managers.Events.ShowEventInterstitialPopup());

        // Either the news popup is shown, with the IAP check deferred to its hide callback, or the
        // IAP check runs now for players at level 2 or above.
        if (showEventNewsPopup)
        {
            ShowEventPopup();
            showEventNewsPopup = false;
        }
        else if (Managers.Player.Level >= 2)
        {
            CheckIAPs();
        }

        // Waits one frame before acting on screen parameters passed by the screen that navigated
        // here.
        yield return null;

        if (Managers.Screen.ScreenParams.ContainsKey("DISPLAY_SHOP"))
        {
            GoToShop();
        }
        
        if (Managers.Screen.ScreenParams.ContainsKey("DISPLAY_KONG_PANEL"))
        {
            ShowKongPopup();
        }

        if (Managers.Screen.ScreenParams.ContainsKey("SHOW_GUILD_POPUP"))
        {
            ShowGuildPopup();
        }

        if (Managers.Screen.ScreenParams.ContainsKey("SHOW_INVENTORY_POPUP"))
        {
            ShowItemsPopup();
        }

        if (Managers.Screen.ScreenParams.ContainsKey("GO_TO_GUILD_WAR"))
        {
            GoToGuildWar();
        }

        // A numeric parameter is matched first as a challenge ID and then as an event ID. The info
        // popup and challenges list are shown only on a match, so an unmatched number shows
        // nothing, and a non-numeric value opens the plain challenges list.
        if ( Managers.Screen.ScreenParams.ContainsKey("SHOW_CHALLENGES") )
        {
            string str = Managers.Screen.ScreenParams["SHOW_CHALLENGES"];
            int EventID = 0;
            if( int.TryParse( str, out EventID ) )
            {
                ServiceEventData ev = Managers.Events.GetChallenges().Find(x => x.ChallengeData.ChallengeID == EventID);
                if ( null == ev )
                {
                    ev = Managers.Events.GetChallenges().Find(x => x.EventID == EventID);
                }
                if (null != ev)
                {
                    EventInfoPopup popup = Managers.Popup.Load<EventInfoPopup>(null);
                    popup.Init( ev );
                    popup.Show();
                    _challengesPopup.ShowOrQueue();
                }
            }
            else
            {
                ShowChallengesPopup();
            }
        }

        // Offers renewal when a VIP pass was held but has lapsed. HadVIPPass is cleared only after
        // the popup shows, so the offer repeats on later loads until then. If the store item is
        // not found, the store is refreshed and no popup appears this time.
        if (Managers.Items.HadVIPPass && !Managers.Items.HasVIPPass)
        {
            ServiceStoreItemData VIPItem = Managers.Store.GetStoreItemByInventoryItemID(Managers.Items.VIP_PASS_ID);
            if (VIPItem != null)
            {
                VIPPassPopup vipPopup = Managers.Popup.Load<VIPPassPopup>().Init(VIPItem, "home");
                vipPopup.setOnAfterShow((x) =>
                {
                    Managers.Items.HadVIPPass = false;
                });
                vipPopup.ShowNext();
            }
            else
            {
                Managers.Store.Refresh();
            }
        }

        if (Managers.Tutorial.IsTutorialComplete(2))
        {
            touchEnabled = true;
        }

        // Signals listeners that the home screen's startup popups and parameter handling have run.
        Messenger.Broadcast("SCENE_READY");
    }

    /// <summary>
    /// Fires the compliance-check tutorial event and returns the value EventTriggered gives back.
    /// </summary>
    private bool CheckCoppa()
    {
        return Managers.Tutorial.EventTriggered("coppaComplianceCheck");
    }

    /// <summary>
    /// Shows a reward stored as JSON under init_rewards, then waits until its popup is hidden. The
    /// key is deleted before showing, so the reward is offered once. Without the key, done stays
    /// true and the routine ends at once.
    /// </summary>
    IEnumerator CheckInitRewards()
    {
        bool done = true;

        if (PlayerPrefs.HasKey("init_rewards"))
        {
            done = false;
            string initJsonStr = PlayerPrefs.GetString("init_rewards");
            DorvaDex.Data.JSONObject json = new DorvaDex.Data.JSONObject(initJsonStr);
            ServiceRewardData reward = new ServiceRewardData(json);
            PlayerPrefs.DeleteKey("init_rewards");

            string title = LanviMex.Utils.LocalizationUtil.LocalizeUI("VIP Reward");
		
			// The reward's own title, localized, replaces the default title whenever it is
			// non-empty.
			if(reward.Title != string.Empty)
			{
				title = LanviMex.Utils.LocalizationUtil.LocalizeUI(reward.Title);
			}

            RewardPopup rewardPopup = Managers.Popup.Load<RewardPopup>().Init(reward, (ServiceStoreItemData)null, true, "UI/lanvimex_crate_open", title, true, true);
            rewardPopup.setOnHide((x) =>
            {
                done = true;
            });
            rewardPopup.ShowOrQueue();
        }

        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Same pattern as CheckInitRewards: a stored integer under offerwall_rewards becomes the
    /// hard-currency amount of a fresh reward, the key is removed, and the routine waits until the
    /// popup is hidden.
    /// </summary>
    IEnumerator CheckOfferwallRewards()
    {
        bool done = true;

        if (PlayerPrefs.HasKey("offerwall_rewards"))
        {
            done = false;
            ServiceRewardData reward = new ServiceRewardData();
            reward.HardCurrency += PlayerPrefs.GetInt("offerwall_rewards");
            PlayerPrefs.DeleteKey("offerwall_rewards");

            RewardPopup rewardPopup = Managers.Popup.Load<RewardPopup>().Init(reward, (ServiceStoreItemData)null, true, "UI/lanvimex_crate_open", LanviMex.Utils.LocalizationUtil.LocalizeUI("Offerwall Reward"), true, true);
            rewardPopup.setOnHide((x) =>
            {
                done = true;
            });
            rewardPopup.ShowOrQueue();
        }

        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Asks the IAP manager to process purchases that have not yet been consumed.
    /// </summary>
    void CheckIAPs()
    {
        Managers.IAP.CheckUnconsumedPurchases();
    }

    /// <summary>
    /// Picks a random menu character pair whose asset bundles are cached; a bundle ID of 0 or less
    /// needs no cache check. Up to 50 random picks are tried, and if none qualifies the characters
    /// are left as they were.
    /// </summary>
    void LoadCharacters()
    {
        List<ServiceMenuCharacterData> characters = Managers.Player.ConfigData.MenuCharacters;
        for (int attempt = 0; attempt < 50; ++attempt) // retry 50 times if asset bundles missing
        {
            int characterIndex = Random.Range(0, characters.Count);

            if (characters[characterIndex].Character1_BundleID > 0 && !Managers.Assets.isBundleCached(characters[characterIndex].Character1_BundleID))
            {
                continue;
            }
            if (characters[characterIndex].Character2_BundleID > 0 && !Managers.Assets.isBundleCached(characters[characterIndex].Character2_BundleID))
            {
                continue;
            }

            Debug.Log("Menu characters: " + characters[characterIndex].Character1 + ", " + characters[characterIndex].Character2);
            Character1.Init(characters[characterIndex].Character1, characters[characterIndex].Character1_BundleID, false);
            // The third argument differs, false for the first character and true for the second.
            Character2.Init(characters[characterIndex].Character2, characters[characterIndex].Character2_BundleID, true);
            break;
        }
    }

    // NAVIGATION TO COMBAT, SHOP, EVENT, ACHIEVEMENTS, ...

    void OnTutorialAction(LanviMex.Data.TutorialAction action)
    {
        // Unknown action names fall through and are ignored; showQuestsPrompt is accepted but does
        // nothing here.
        switch (action.Name)
        {
            case "showCoppaCompliance": ShowCOPPACompliancePopup(); break;
            case "openShop": GoToShop(); break;
            case "showQuestsPrompt": break;
            case "openQuests": ShowQuestsPopup(); break;
        }
    }

    /// <summary>
    /// While tutorial missions are active, the button starts the current tutorial mission directly
    /// instead of opening the map. Touch is disabled during the request and re-enabled only if it
    /// fails, since success leaves for the Combat screen.
    /// </summary>
    public void OnAdventureClick()
    {
        TrackFirstClick("pve_screen");

        if (Managers.Mission.TutorialMissionsActive)
        {
            touchEnabled = false;

            LoadingPopup loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
            Managers.Mission.StartMission(Managers.Mission.CurrentTutorialMissionID, (StartMissionResponse response) =>
            {
                loading.Hide();
                if (response.Response.Result)
                {
                    Managers.Screen.NavigateTo(TScreen.Combat);
                }
                else
                {
                    touchEnabled = true;
                }
            });
        }
        else
        {
            GoToMap();
        }
    }

    public void GoToMap()
    {
        Managers.Screen.NavigateTo(TScreen.Map);
    }

    public void GoToEditDeck()
    {
        TrackFirstClick("edit_deck");
        Managers.Screen.NavigateTo(TScreen.EditDeck);
    }

    public void GoToPvP()
    {
        TrackFirstClick("pvp_screen");
        Managers.Screen.NavigateTo(TScreen.PvP);
    }

    public void GoToShop()
    {
        TrackFirstClick("shop");
        Managers.Screen.NavigateTo(TScreen.Shop);
    }

    /// <summary>
    /// Chooses the popup in priority order: card gacha, then reward-list bundle, then hero XP item,
    /// then a plain sale item. An item matching several of these uses the first.
    /// </summary>
    public void GoToStoreItem(int storeItemID, string origin)
    {
        ServiceStoreItemData item = Managers.Store.GetStoreItemByID(storeItemID);

        if (item.IsCardGacha)
        {
            CardpoolPopup popup = Managers.Popup.Load<CardpoolPopup>(CardpoolPopupPrefab).Init(item, origin);
            popup.Show();
        }
        else if (item.DisplayRewardList)
        {
            SaleBundleListPopup popup = Managers.Popup.Load<SaleBundleListPopup>().Init(item, origin);
            popup.Show();            
        }
		else if(item.HeroXPID > 0)
		{
			// The hero XP popup's buy callback hides the popup and buys the item with the caller's
			// origin.
			LeaderSalePopup popup = Managers.Popup.Load<LeaderSalePopup>().Init(new ServiceCardData(item.HeroXPID, 10), item, string.Empty);
			popup.OnBuyClick = (itemData)=>{
				popup.Hide();
				Managers.Store.BuyItem(item, origin);
			};

			popup.Show();
		}
        else
        {
            SaleItemPopup popup = Managers.Popup.Load<SaleItemPopup>(SaleItemPopupPrefab).Init(item, origin);
            popup.Show();
        }
    }

    public void GoToResearch()
    {
        TrackFirstClick("research");
        Managers.Screen.NavigateTo(TScreen.Research);
    }

    /// <summary>
    /// Checks run in order: siege enabled, player in a guild, then guild size against the siege
    /// minimum. The size check is skipped when no siege status is loaded. Each failure shows a
    /// 4-second message and stays on this screen.
    /// </summary>
    public void GoToGuildSiege()
    {
        if (!Managers.Player.ConfigData.SiegeEnabled)
        {
            return;
        }

        if (Managers.Guild.Guild == null)
        {
            Managers.Popup.Message(
                LanviMex.Utils.LocalizationUtil.LocalizeMessage("Join a Guild to Participate in Sieges", "Siege Requirement"),
                null, null, 4.0f, 0.0f);
            return;
        }

        if (Managers.GuildSiege.SiegeStatus != null &&
            Managers.Guild.Guild.MemberCount < Managers.GuildSiege.SiegeStatus.MinimumMemberReq)
        {
            string message = LanviMex.Utils.LocalizationUtil.LocalizeMessage("Your Guild must have at least {x} members to participate!", "Rumble Guild Size Message");
            message = message.Replace("{x}", Managers.GuildSiege.SiegeStatus.MinimumMemberReq.ToString());

            Managers.Popup.Message(
                message,
                null, null, 4.0f, 0.0f);
            return;
        }

        Managers.Screen.NavigateTo(TScreen.GuildSiege);
    }

    /// <summary>
    /// Checks run in order: a guild war exists, the player has a guild, the war has started, and
    /// the guild meets the minimum size. Each failure shows a 4-second message and returns; the
    /// no-guild message also offers the join-guild popup.
    /// </summary>
    public void GoToGuildWar()
    {
        if (!Managers.GuildWar.CurrentGuildWar)
        {
            Managers.Popup.Message(
                LanviMex.Utils.LocalizationUtil.LocalizeMessage("Check back later for a new Rumble event!", "No Rumble Event Message"),
                null, null, 4.0f, 0.0f);
            return;
        }

        if (!Managers.Guild.PlayerHasGuild)
        {
            Managers.Popup.Message(
                LanviMex.Utils.LocalizationUtil.LocalizeMessage("Join a Guild to participate in Rumbles!", "Join Guild to Rumble Message"),
                null, _ => ShowJoinGuildPopup(), 4.0f, 0.0f);
            return;
        }

        if (Managers.GuildWar.CurrentGuildWar.StartTime > DorvaDex.AbstractManagers.GameTime.seconds)
        {
            Managers.Popup.Message(
                LanviMex.Utils.LocalizationUtil.LocalizeMessage("A new Rumble is starting soon!", "Rumble Starting Soon Message"),
                null, null, 4.0f, 0.0f);
            return;
        }

        if (Managers.Guild.Guild.MemberCount < Managers.GuildWar.CurrentGuildWar.GuildWarData.MinimumGuildSizeReq)
        {
            string message = LanviMex.Utils.LocalizationUtil.LocalizeMessage("Your Guild must have at least {x} members to participate!", "Rumble Guild Size Message");
            message = message.Replace("{x}", Managers.GuildWar.CurrentGuildWar.GuildWarData.MinimumGuildSizeReq.ToString());

            Managers.Popup.Message(
                message,
                null, null, 4.0f, 0.0f);
            return;
        }
        
        Managers.Screen.NavigateTo(TScreen.GuildWar);
    }

    public void GoToHeroSquad()
    {
        Managers.Screen.NavigateTo(TScreen.HeroSquad);
    }

    // POPUPS

    public void ShowDailyRewardsPopup()
    {
        // Opens a new daily rewards popup initialised with (0, 0) each time.
        DailyRewardsPopup popup = Managers.Popup.Load<DailyRewardsPopup>().Init(0, 0);
        popup.Show();
    }

    public void ShowChallengesPopup()
    {
        ShowChallengesPopup(0);
    }

    /// <summary>
    /// A positive event ID first shows that event's info popup; the challenges list is then shown
    /// or queued behind it.
    /// </summary>
    public void ShowChallengesPopup(int eventId)
    {
            if (eventId > 0)
            {
                Managers.Popup.Load<EventInfoPopup>().Init(Managers.Events.GetEvent(eventId)).Show();
            }

            _challengesPopup.ShowOrQueue();
    }

    public void ShowOptionsPopup()
    {
        TrackFirstClick("options");
        _optionsPopup.Show();
    }

    public void ShowQuestsPopup()
    {
        TrackFirstClick("quest");
        Managers.Achievement.ShowQuestsPopup(0);
    }
    
    /// <summary>
    /// Re-initialises with -1 before each show so the reused popup is reset.
    /// </summary>
    public void ShowItemsPopup()
    {
        _itemsPopup.Init( -1 );
        _itemsPopup.Show();
    }

    /// <summary>
    /// Showing the news popup also tells the events manager the current events were displayed.
    /// </summary>
    public void ShowEventPopup()
    {
        _eventNewsPopup.Show();
        Managers.Events.SetDisplayedEvents();
    }

    /// <summary>
    /// Players without a guild are sent to the join-guild popup instead. The guild popup is created
    /// on first use and then reused.
    /// </summary>
    public void ShowGuildPopup()
    {
        CheckCoppa();
        TrackFirstClick("guild");

        if (!Managers.Guild.PlayerHasGuild)
        {
            ShowJoinGuildPopup();
            return;
        }
        
        if (_guildPopup == null)
        {
            _guildPopup = Managers.Popup.Load<GuildPopup>(GuildPopupPrefab).Init();
            _guildPopup.DontDestroyOnHide = true;
        }
        
        _guildPopup.Show();
    }

    /// <summary>
    /// Created once and reused. After a successful join it opens the guild popup, records the join
    /// for achievements and lets the join popup be destroyed on its next hide.
    /// </summary>
    public void ShowJoinGuildPopup()
    {
        CheckCoppa();

        if (_joinGuildPopup == null)
        {
            _joinGuildPopup = Managers.Popup.Load<JoinGuildPopup>(JoinGuildPopupPrefab);
            _joinGuildPopup.Init();
            _joinGuildPopup.setOnJoinAction(() =>
            {
                ShowGuildPopup();
                Managers.Achievement.recordGuildJoined();
                _joinGuildPopup.DontDestroyOnHide = false;
            });
            _joinGuildPopup.DontDestroyOnHide = true;
        }
        _joinGuildPopup.Show();
    }

    public void ShowGuildChatPopup()
    {
        KongregateAPI kongregate = KongregateAPI.GetAPI();
        if (kongregate != null && kongregate.IsReady())
        {
            kongregate.Mobile.OpenKongregateWindow("guild_chat");
        }
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for an active tutorial before opening the panel.
    /// </summary>
    public void ShowKongPopup()
    {
        StartCoroutine(KongPopupRoutine());
    }

    /// <summary>
    /// Waits while a tutorial is active after tutorial 2 is complete. If the player's age is still
    /// 0, the compliance popup is shown instead of the panel.
    /// </summary>
    IEnumerator KongPopupRoutine()
    {        
        CheckCoppa();

        while (Managers.Tutorial.IsActive && Managers.Tutorial.IsTutorialComplete(2))
        {
            yield return null;
        }

        TrackFirstClick("kong_panel");

        if (Managers.Analytics.PlayerAge == 0)
        {
            ShowCOPPACompliancePopup();
            yield break;
        }

        Debug.Log("KONG TOUCH");

        KongregateAPI kongregate = KongregateAPI.GetAPI();
        if (kongregate != null && kongregate.IsReady())
        {
            kongregate.Mobile.OpenKongregateWindow();
        }
    }

    /// <summary>
    /// During an active tutorial, hiding the popup fires coppaComplianceComplete. If tutorial 2 is
    /// not yet complete, the tutorial container is disabled while the popup is up, and a hide
    /// callback re-enables it.
    /// </summary>
    public void ShowCOPPACompliancePopup()
    {
        COPPACompliancePopup popup = Managers.Popup.Load<COPPACompliancePopup>().Init("game_load");

        if(Managers.Tutorial.IsActive)
        {
            popup.setOnHide((a)=>
            {
                Managers.Tutorial.EventTriggered("coppaComplianceComplete");
            });

            if (!Managers.Tutorial.IsTutorialComplete(2))
            {
                Managers.Tutorial.DisableContainer();
                popup.setOnHide((a) =>
                {
                    Managers.Tutorial.EnabledContainer();
                });
            }
        }

        popup.Show();
    }
    
    public void ShowWatchAdsPopup()
    {
        _watchAdsPopup.Show();
    }

    public void ShowLootBoosterPopup()
    {
        _lootBoosterPopup.Show();
    }

    public void ShowComingSoonPopup()
    {
        string titleText = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Coming Soon!");
        string messageText = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Coming Soon Message");
        string ctaText = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/OK");
        
        CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>().Init(titleText, messageText, ctaText, null, null, false, true);
        popup.Show();
    }

    // EXIT APP

    public void ShowExitPopup()
    {
        // Handles the back button on this screen: confirming the popup quits the application.
        string title = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Quit Game?");
        string message = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Quit Game Message");
        string cta = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Quit Game CTA");
        
        CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
        popup.Init(title, message, cta, null, null, false, true);
		popup.setOnAction((CallToActionPopup x)=>
        {
            Application.Quit();
        });
        
        popup.Show();
    }

    // OTHER

    private void showSaleItem(ServiceStoreItemData item)
    {
        // Simpler two-way choice than GoToStoreItem, always using the origin "home_screen".
        if (item.DisplayRewardList)
        {
            SaleBundleListPopup popup = Managers.Popup.Load<SaleBundleListPopup>().Init(item, "home_screen");
            popup.Show();
        }
        else
        {
            SaleItemPopup popup = Managers.Popup.Load<SaleItemPopup>().Init(item, "home_screen");
            popup.Show();
        }
    }

    /// <summary>
    /// Runs at start and whenever the item inventory changes, so the button follows the config's
    /// InventoryEnabled flag.
    /// </summary>
    void ShowInventoryButton()
    {
        inventoryButton.SetActive(Managers.Player.ConfigData.InventoryEnabled);
    }

    /// <summary>
    /// Reports only the first navigation click after the tutorial. It returns early once the
    /// persisted tutorial_click flag is 1, while a tutorial is active, or when the player's
    /// TutorialSetting is 1.
    /// </summary>
    protected void TrackFirstClick(string clickTarget)
    {
        bool firstClick = PlayerPrefs.GetInt("tutorial_click", 0) == 1;

        if (firstClick == true || Managers.Tutorial.IsActive || Managers.Player.TutorialSetting == 1)
        {
            return;
        }

        PlayerPrefs.SetInt("tutorial_click", 1);

        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object> {
            { "nav_element_name", clickTarget }, 
            { "origin", "tutorial_end" }, 
            { "result", "navigation" } 
        });
    }

    /// <summary>
    /// Moves the background as a parallax layer. Its x is a sixth of the scroll range plus a third
    /// of the content offset, clamped to [-1.5, 1.5]; e.g. content 20, view 14 and offset -3 gives
    /// 1 - 1 = 0.
    /// </summary>
    private void OnMenuScroll(tk2dUIScrollableArea scroll)
    {
        float currentScroll = -scroll.contentContainer.transform.localPosition.x / (scroll.ContentLength - scroll.VisibleAreaLength);
        float newPosX = Mathf.Clamp( (scroll.ContentLength - scroll.VisibleAreaLength) / 6 + scroll.contentContainer.transform.localPosition.x / 3, -1.5f, 1.5f);

        // When the view is wider than the content there is nothing to scroll, so the background is
        // centred on half the spare width instead.
        if (scroll.VisibleAreaLength > BackgroundScroller.ContentLength)
        {
            newPosX = Mathf.Max(0.0f, (scroll.VisibleAreaLength - BackgroundScroller.ContentLength) / 2); 
        }

        ScrollBackground.transform.localPosition = new Vector3(newPosX, 0f, 0f);
    }
}
