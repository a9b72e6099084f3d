/*
 * Drives the hero squad screen: it builds a horizontally scrolling row of hero slots from the
 * attainable commander cards, shows the current training task and the event countdown, and opens
 * the training, progress, completion and info popups. Screen messages set the order of events:
 * SCREEN_LOADED runs StartRoutine, which broadcasts SCENE_READY to start the entrance animation,
 * and SCREEN_TRANSITION_OUT plays the exit. Training actions go through the hero training manager
 * and, on server success, broadcast HERO_TRAINING_UPDATED, which re-reads commander data, reorders
 * the slots and refreshes the training panel. Touch input is a shared flag switched off around
 * animations and server calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class HeroSquadSceneController : MonoBehaviour
{
    public Transform Background;
    public Transform BottomUIContainer;

    public Transform RotatingWheelsContainer;

    public TextMeshPro TimerText;

    public GameObject HeroSquadSlotPrefab;
    public tk2dUILayoutContainerSizer HeroesContainer;
    public tk2dUIScrollableArea HeroesScroller;

    public GameObject StartTrainingMessage;
    public TrainingStatus TrainingProgressDisplay;
    public LeaderCardSmall LeaderInTraining;
    public TextMeshPro TrainingTimeRemainingText;

    public GameObject LeaderTrainingPopupPrefab;
    public GameObject LeaderTrainingProgressPopupPrefab;
    public GameObject LeaderTrainingCompletePopupPrefab;
    public GameObject HeroSquadInfoPopupPrefab;

    private LeaderTrainingPopup _leaderTrainingPopup;
    private LeaderTrainingProgressPopup _leaderTrainingProgressPopup;
    private LeaderTrainingCompletePopup _leaderTrainingCompletePopup;
    private HeroSquadInfoPopup _infoPopup;

    /// <summary>
    /// Slots in their display order, rebuilt by initializeSquadDisplay and re-sorted by
    /// updateSquadDisplay; ShowTrainingPopup with no slot reads element 0, so that call needs at
    /// least one slot.
    /// </summary>
    private List<HeroSquadSlot> _heroes;
    private HeroSquadSlot _heroInTraining;

    /// <summary>
    /// Seconds until the hero squad event ends, counted down in Update; a value at or below 0 stops
    /// the countdown.
    /// </summary>
    private float _eventTimeRemaining;
    
    /// <summary>
    /// Container x from the previous frame, so that Update can turn the scroll distance into wheel
    /// rotation.
    /// </summary>
    private float _lastHeroesContainerPosX;

	/// <summary>
	/// Proxies the screen manager's shared touch flag, so each path that turns it off here must
	/// turn it back on later or the whole screen stays unresponsive.
	/// </summary>
	private bool touchEnabled{get{return Managers.Screen.TouchEnabled;} set{Managers.Screen.TouchEnabled = value;}}

    /// <summary>
    /// Each popup is loaded once and kept alive across hides, so the same instances are
    /// re-initialised and shown again and again. Remaining event time is the end time minus current
    /// game seconds, e.g. end 1000 and now 940 gives 60 s, or 0 with no event. The six listeners
    /// added here are removed one for one in OnDestroy.
    /// </summary>
    void Awake()
    {
        _leaderTrainingPopup = Managers.Popup.Load<LeaderTrainingPopup>(LeaderTrainingPopupPrefab);
        _leaderTrainingPopup.DontDestroyOnHide = true;
        _leaderTrainingProgressPopup = Managers.Popup.Load<LeaderTrainingProgressPopup>(LeaderTrainingProgressPopupPrefab);
        _leaderTrainingProgressPopup.DontDestroyOnHide = true;
        _leaderTrainingCompletePopup = Managers.Popup.Load<LeaderTrainingCompletePopup>(LeaderTrainingCompletePopupPrefab);
        _leaderTrainingCompletePopup.DontDestroyOnHide = true;
        _infoPopup = Managers.Popup.Load<HeroSquadInfoPopup>(HeroSquadInfoPopupPrefab).Init();
        _infoPopup.DontDestroyOnHide = true;
        
        _heroes = new List<HeroSquadSlot>();
        _heroInTraining = null;

        ServiceEventData events = Managers.Events.CurrentHeroSquadEvent;
        _eventTimeRemaining = (events != null ? events.EndTime - (long)DorvaDex.AbstractManagers.GameTime.seconds : 0f);

        _lastHeroesContainerPosX = 0f;

		Messenger.AddListener("SCENE_READY", ScreenTransitionIn);
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
        Messenger.AddListener("HERO_TRAINING_UPDATED", OnHeroTrainingUpdated);
    }

    void Start()
    {
        // Scale 0.8 and y -2 are the same values TransitionOutAnimation tweens to, so the scene
        // starts in its "out" pose and TransitionInAnimation animates from there.
        Background.localScale = Vector3.one * 0.8f;
        BottomUIContainer.localPosition = new Vector3(0f, -2f, 0f);

        initializeSquadDisplay();
        updateTrainingDisplay();
        showEventTimeRemaining();
    }

    void Update()
    {
        Vector3 heroesContainerTransform = HeroesContainer.transform.localPosition;
        float pos_x = heroesContainerTransform.x;
        float delta_x = (_lastHeroesContainerPosX - pos_x);
        _lastHeroesContainerPosX = pos_x;

        // Scrolling the container 0.5 units to the left gives delta_x 0.5 and turns every child
        // wheel 90 degrees about z; scrolling right turns them the other way.
        float angle = delta_x * 360f / 2f;
        foreach (Transform t in RotatingWheelsContainer.transform)
        {
            t.localEulerAngles += new Vector3(0f, 0f, angle);
        }

        // With no event, or after expiry, the countdown stops and the timer keeps its last drawn
        // text.
        if (_eventTimeRemaining <= 0f)
            return;

        _eventTimeRemaining -= Time.deltaTime;
        // Redraws only when one more frame of the same length would fall below the current whole
        // second, e.g. 10.02 with deltaTime 0.03 gives floor(9.99) = 9 < 10, so the text changes
        // about once a second instead of every frame.
        if (Mathf.Floor(_eventTimeRemaining - Time.deltaTime) < Mathf.Floor(_eventTimeRemaining))
            showEventTimeRemaining();
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("SCENE_READY", ScreenTransitionIn);
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
        Messenger.RemoveListener("HERO_TRAINING_UPDATED", OnHeroTrainingUpdated);
    }

	void OnScreenLoaded()
	{
        // Automatic achievement display is turned off because StartRoutine shows completed
        // achievements itself before the scene is declared ready.
        Managers.Achievement.AutoShowCompleted = false;
		StartCoroutine(StartRoutine());
	}

    void EndTutorial()
    {
            
    }

    /// <summary>
    /// Touch is blocked while completed achievements play, except during a tutorial, where they are
    /// skipped. The SCENE_READY broadcast reaches ScreenTransitionIn here, which blocks touch again
    /// until the entrance animation finishes.
    /// </summary>
    IEnumerator StartRoutine()
    {
		touchEnabled = false;

        if (!Managers.Tutorial.IsActive)
        {
		    yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
        }

        touchEnabled = true;
		Messenger.Broadcast("SCENE_READY");
    }

    void ScreenTransitionIn()
    {
		touchEnabled = false;
		StartCoroutine(TransitionInAnimation());
    }

    void ScreenTransitionOut()
    {
		touchEnabled = false;
		StartCoroutine(TransitionOutAnimation());
    }

    /// <summary>
    /// The background grows to full size over 0.6 s; at 0.4 s the bottom UI rises past its rest
    /// position to y 0.3, then settles at 0 over 0.2 s, about 1.0 s in all before touch returns.
    /// </summary>
    IEnumerator TransitionInAnimation()
    {
        Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadInOut)));
        yield return new WaitForSeconds(0.4f);

        Go.addTween(new GoTween(BottomUIContainer, 0.4f, new GoTweenConfig().localPosition(new Vector3(0f, 0.3f, 0f)).setEaseType(GoEaseType.QuadIn)));
        yield return new WaitForSeconds(0.4f);

        Go.addTween(new GoTween(BottomUIContainer, 0.2f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
        yield return new WaitForSeconds(0.2f);

        touchEnabled = true;
    }

    /// <summary>
    /// Both tweens start together and the coroutine waits for the longer 0.6 s one; touch is not
    /// turned back on here.
    /// </summary>
    IEnumerator TransitionOutAnimation()
    {
        Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().scale(Vector3.one * 0.8f).setEaseType(GoEaseType.QuadInOut)));

        Go.addTween(new GoTween(BottomUIContainer, 0.4f, new GoTweenConfig().localPosition(new Vector3(0f, -2f, 0f)).setEaseType(GoEaseType.QuadIn)));


        yield return new WaitForSeconds(0.6f); 
    }

	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}

    public void ShowInfoPopup()
    {
        _infoPopup.Show();
    }

    public void ShowTrainingPopup()
    {
        ShowTrainingPopup(null);
    }

    /// <summary>
    /// A null slot falls back to the first slot in the current order. For a locked commander, a
    /// reward unlock gets the premium message with the card name put in {x}, and any other unlock
    /// gets its PvP level requirement. For an unlocked one, the slot's level and bonus badges are
    /// hidden while the popup is up.
    /// </summary>
    public void ShowTrainingPopup(HeroSquadSlot slot)
    {
        ServiceDeckCommanderData commander = (slot != null ? slot.model : _heroes[0].model);
        if (!commander.IsUnlocked)
        {
            string loc = string.Empty;
            ServiceCommanderUnlockData unlock_data = Managers.Card.GetCommanderUnlockData(commander.CardID);
            if (unlock_data.IsReward)
            {
                loc = LocalizationUtil.getLocalizedString("Messages/Arena Unlock Premium Leader Message", string.Empty);
                loc = loc.Replace("{x}", commander.BaseCard.Name);
            }
            else
            {
                loc = LocalizationUtil.getLocalizedString("Messages/Arena Unlock Leader Message", string.Empty);
                loc = loc.Replace("{x}", unlock_data.PVPLevelReq.ToString());
            }
            Managers.Popup.Message(loc);
        }
        else
        {
            _leaderTrainingPopup.Init(commander, slot != null ? slot.Leader : null);
            _leaderTrainingPopup.setOnShow(delegate(Popup a)
            {
                if (slot != null)
                {
                    slot.TrainingLevel.gameObject.SetActive(false);
                    slot.SquadBonus.gameObject.SetActive(false);
                }
            });
            _leaderTrainingPopup.setOnHide(delegate(Popup a)
            {
                // Badges return only when no other popup is open or queued, so they stay hidden
                // while a chained popup follows this one.
                if (slot != null
                && !Managers.Popup.popupIsOpen
                && Managers.Popup.queueIsEmpty)
                {
                    slot.TrainingLevel.gameObject.SetActive(true);
                    slot.SquadBonus.gameObject.SetActive(true);
                }
            });
            _leaderTrainingPopup.Show();
        }
    }

    /// <summary>
    /// Only the first current task is looked at. If its end time is still ahead, the progress popup
    /// opens; otherwise the training is already over and goes straight to completion.
    /// </summary>
    public void ShowTrainingProgressPopup()
    {
        List<ServiceUserTaskData> tasks = Managers.HeroTraining.GetCurrentTrainingTasks();
        if (tasks.Count == 0)
        {
            return;
        }

        ServiceDeckCommanderData commander = Managers.Deck.GetCommander(tasks[0].TaskID1);
        if (tasks[0].EndTime - (long)DorvaDex.AbstractManagers.GameTime.seconds > 0)
        {
            // When no slot matches the task's commander, trainingSlot is null, so no badges are
            // toggled and the popup gets no leader.
            HeroSquadSlot trainingSlot = _heroes.Find(x => (x.model.CardID == tasks[0].TaskID1));
            _leaderTrainingProgressPopup.Init(commander, tasks[0], trainingSlot != null ? trainingSlot.Leader : null);
            _leaderTrainingProgressPopup.setOnShow(delegate(Popup a)
            {
                if (trainingSlot != null)
                {
                    trainingSlot.TrainingLevel.gameObject.SetActive(false);
                    trainingSlot.SquadBonus.gameObject.SetActive(false);
                }
            });
            _leaderTrainingProgressPopup.setOnHide(delegate(Popup a)
            {
                if (trainingSlot != null)
                {
                    trainingSlot.TrainingLevel.gameObject.SetActive(true);
                    trainingSlot.SquadBonus.gameObject.SetActive(true);
                }
            });
            _leaderTrainingProgressPopup.setOnFinishNow(
                delegate(int taskIndex)
                {
                    // If the player has at least the popup's finish-now cost in hard currency, the
                    // rush request is sent; otherwise a call-to-action popup offers the shop.
                    if (Managers.Player.HardCurrency >= _leaderTrainingProgressPopup.FinishNowCost)
                    {
                        _leaderTrainingProgressPopup.Hide();
						touchEnabled = false;
						LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
                        Managers.HeroTraining.RushHeroTraining(taskIndex,
                        delegate(GameServiceResponse response)
                        {
                            // On success, the completion popup waits until the loading popup has
                            // hidden so the two never overlap; on failure only loading is hidden
                            // and touch restored.
                            if (response.Response.Result)
                            {
                                loading.setOnHide(delegate(Popup a)
                                {
                                    ShowTrainingCompletePopup();
                                    Messenger.Broadcast("HERO_TRAINING_UPDATED");
                                });
                            }
                            loading.Hide();
                            touchEnabled = true;
                        });
                    }
                    else
                    {
						string header = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
                        string msg = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Training Message", "Get more gems to finish this training.");
                        string btn = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
                        CallToActionPopup cta_popup = Managers.Popup.Load<CallToActionPopup>();
                        cta_popup.Init(header, msg, btn, null, "HardCurrencyIconLarge");
                        cta_popup.setOnAction(delegate(CallToActionPopup x)
                        {
                            // The shop opens only after the call-to-action popup has finished
                            // hiding, which chains the two popups.
                            cta_popup.setOnHide(delegate(Popup a)
                            {
                                Managers.Popup.Shop(2, "shop", "home_screen").Show();
                            });
                        });
                        cta_popup.Show();

                        // The progress popup is hidden and then handed to ShowOrQueue, so it goes
                        // through the popup manager's queue rather than opening on top of the
                        // call-to-action popup.
                        _leaderTrainingProgressPopup.Hide();
                        _leaderTrainingProgressPopup.ShowOrQueue();
                    }
                }
            );
            _leaderTrainingProgressPopup.Show();
        }
        else
        {
            ShowTrainingCompletePopup();
        }
    }

    /// <summary>
    /// The popup is set up with the commander before any request. Two requests run in order,
    /// completing the task by its index and then reloading the hero squad, so the popup and
    /// HERO_TRAINING_UPDATED listeners see fresh data. Every branch hides loading and turns touch
    /// back on, and a failed squad reload shows no popup.
    /// </summary>
    public void ShowTrainingCompletePopup()
    {
        List<ServiceUserTaskData> tasks = Managers.HeroTraining.GetCurrentTrainingTasks();
        if (tasks.Count == 0)
        {
            return;
        }

		touchEnabled = false;
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));

        ServiceDeckCommanderData commander = Managers.HeroTraining.GetCommander(tasks[0].TaskID1);
        _leaderTrainingCompletePopup.Init(commander);
        
        Managers.HeroTraining.CompleteHeroTraining(tasks[0].Index,
        delegate(GameServiceResponse response)
        {
            if (response.Response.Result)
            {
                Managers.HeroTraining.GetHeroSquad(
                delegate(HeroSquadResponse response2)
                {
					loading.Hide();
		            touchEnabled = true;

                    if (response2.Response.Result)
                    {
                        _leaderTrainingCompletePopup.Show();
                        Messenger.Broadcast("HERO_TRAINING_UPDATED");
                    }
                });
            }
            else
            {
                loading.Hide();
                touchEnabled = true;
            }
        });
    }

    void showEventTimeRemaining()
    {
        // Remaining time is rounded to whole seconds, e.g. 59.6 shows as 60.
        ScreenUtil.ShowCountdown(TimerText, Mathf.RoundToInt(_eventTimeRemaining), 
            LocalizationUtil.LocalizeUI("Event expired"), 
            LocalizationUtil.LocalizeUI("Event ends in:") + " ");
    }

    /// <summary>
    /// Existing slots are destroyed first, then one slot is built per attainable commander card; a
    /// card with no commander data gets a placeholder locked model, so each card still gets a slot.
    /// </summary>
    void initializeSquadDisplay()
    {
        foreach (HeroSquadSlot slot in _heroes)
        {
            HeroesContainer.RemoveLayout(slot.GetComponent<tk2dUILayout>());
            Destroy(slot.gameObject);
        }
        _heroes.Clear();

        List<Card> heroes = Managers.Card.GetAttainableCommanderCards();
        foreach (Card hero in heroes)
        {
            ServiceDeckCommanderData commander = Managers.HeroTraining.GetCommander(hero.ID);
            if (commander == null)
            {
                commander = new ServiceDeckCommanderData();
                commander.CardID = hero.ID;
                commander.IsUnlocked = false;
            }

            HeroSquadSlot slot = (Instantiate(HeroSquadSlotPrefab) as GameObject).GetComponent<HeroSquadSlot>();
            slot.Init(commander, 0);
            slot.SetOnClick(delegate(){ ShowTrainingPopup(slot); } );
            _heroes.Add(slot);
        }

        // OrderByDescending is a stable sort, so the second sort puts unlocked heroes first and
        // keeps the training level order within each group, e.g. (level 3 locked, 5 unlocked, 2
        // unlocked) ends up as 5, 2, 3.
        _heroes = _heroes.OrderByDescending(x => x.model.TrainingLevel).OrderByDescending(x => x.model.IsUnlocked).ToList();

        List<ServiceUserTaskData> tasks = Managers.HeroTraining.GetCurrentTrainingTasks();
        // The commander in training is inserted at index 0 so it leads the row, while the rest are
        // appended in sorted order; the ID is 0 when there is no task.
        int training_commander = (tasks.Count == 0 ? 0 : tasks[0].TaskID1);
        for (int i = 0; i < _heroes.Count; ++i)
        {
            if (_heroes[i].model.CardID == training_commander)
            {
                HeroesContainer.AddLayoutAtIndex(_heroes[i].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), 0);
            }
            else
            {
                HeroesContainer.AddLayout(_heroes[i].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
        }

        // World-space width of the camera view, taken as the x gap between the screen's left and
        // right edges.
        float screen_width = (Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, 0f, 0f)) 
            - Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 0f))).x;
        HeroesScroller.VisibleAreaLength = screen_width;
        HeroesScroller.ContentLength = HeroesScroller.MeasureContentLength();
        // Content narrower than the view is shifted left by half its own length, e.g. 6 units in a
        // 10-unit view gives x -3; wider content is shifted by half the view width, -5, and
        // scrolls.
        if (HeroesScroller.ContentLength < screen_width)
        {
            HeroesScroller.transform.localPosition = new Vector3(-HeroesScroller.ContentLength / 2f, 0f, 0f);
        }
        else
        {
            HeroesScroller.transform.localPosition = new Vector3(-screen_width / 2f, 0f, 0f);
        }
    }

    /// <summary>
    /// Reuses the existing slot objects: each is re-initialised with fresh commander data and taken
    /// out of the layout, then all are added back in the new order, which here sorts by training
    /// level alone.
    /// </summary>
    void updateSquadDisplay()
    {
        foreach (HeroSquadSlot slot in _heroes)
        {
            ServiceDeckCommanderData commander = Managers.HeroTraining.GetCommander(slot.model.CardID);
            if (commander == null)
            {
                commander = new ServiceDeckCommanderData();
                commander.CardID = slot.model.CardID;
                commander.IsUnlocked = false;
            }
            slot.Init(commander, 0);
            HeroesContainer.RemoveLayout(slot.GetComponent<tk2dUILayout>());
        }

        _heroes = _heroes.OrderByDescending(x => x.model.TrainingLevel).ToList();

        List<ServiceUserTaskData> tasks = Managers.HeroTraining.GetCurrentTrainingTasks();
        int training_commander = (tasks.Count == 0 ? 0 : tasks[0].TaskID1);
        for (int i = 0; i < _heroes.Count; ++i)
        {
            if (_heroes[i].model.CardID == training_commander)
            {
                HeroesContainer.AddLayoutAtIndex(_heroes[i].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), 0);
            }
            else
            {
                HeroesContainer.AddLayout(_heroes[i].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
        }
    }

    /// <summary>
    /// Switches between the start message and the progress display. The required time is the one
    /// for the commander's next level, e.g. level 4 reads the entry for level 5, and a missing
    /// entry gives 0.
    /// </summary>
    void updateTrainingDisplay()
    {
        List<ServiceUserTaskData> tasks = Managers.HeroTraining.GetCurrentTrainingTasks();
        if (tasks.Count == 0)
        {
            StartTrainingMessage.SetActive(true);
            TrainingProgressDisplay.gameObject.SetActive(false);
        }
        else
        {
            StartTrainingMessage.SetActive(false);
            TrainingProgressDisplay.gameObject.SetActive(true);

            ServiceDeckCommanderData commander = Managers.HeroTraining.GetCommander(tasks[0].TaskID1);
            ServiceHeroTrainingCostData nextLvlReq = Managers.HeroTraining.GetTrainingReqForLevel(commander.TrainingLevel+1);
            int trainingReqTime = (nextLvlReq != null ? nextLvlReq.TimeRequired : 0);
            TrainingProgressDisplay.Init(tasks[0], trainingReqTime);
            _heroInTraining = _heroes.Find(x => x.model.CardID == tasks[0].TaskID1);
        }
    }

    /// <summary>
    /// Runs on every HERO_TRAINING_UPDATED broadcast, including those sent by the rush and
    /// completion paths above, and rebuilds the slot order and training panel from the manager's
    /// current data.
    /// </summary>
    void OnHeroTrainingUpdated()
    {
        updateSquadDisplay();
        updateTrainingDisplay();
        
        // Reset the initialized flag so the info popup recalculates its contents next time it is shown.
        _infoPopup.Initialized = false;
    }
}
