/*
 * Drives the research screen. A slot click opens the start popup or the progress popup, depending
 * on the slot's status. Start, instant, rush and complete requests go through Managers.Combo, and
 * their callbacks animate slot doors, refresh slots and show result popups. Input is gated by the
 * shared Managers.Screen.TouchEnabled flag, which is usually off while a request or animation
 * runs. Tutorials 200 and 201 reach the same handlers through Messenger events and tutorial
 * actions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using LanviMex.Data;
using LanviMex.Utils;

public class ResearchSceneController : MonoBehaviour
{
	public const int RESEARCH_TUTORIAL_1_ID = 200;
	public const int RESEARCH_TUTORIAL_2_ID = 201;

	/// <summary>
	/// Both popups are loaded once in Start with DontDestroyOnHide set, so every slot click reuses
	/// the same instance.
	/// </summary>
	private ResearchPopup _researchPopup;
	private ResearchProgressPopup _researchProgressPopup;

	/// <summary>
	/// Set once the player confirms spending gems. While it is true, later finish-now taps in this
	/// scene rush straight away without the prompt.
	/// </summary>
	private bool _gemsConfirmed;

	public Transform Background;
	public Animator IslandAnimator;
	public ResearchSlot[] ResearchSlots;
	public Transform[] ResearchStatusDisplays;
	public GameObject[] FrozenCharacters;
	public GameObject[] BackgroundCharacters;

	public GameObject ResearchCompletePopupPrefab;
	public GameObject ResearchProgressPopupPrefab;
	public GameObject ResearchPopupPrefab;

	/// <summary>
	/// Wraps the screen manager's flag rather than a local field, so the value is shared with
	/// everything else that uses Managers.Screen.
	/// </summary>
	private bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set {Managers.Screen.TouchEnabled = value; }
	}

	//code*Note* all "Awake" stuff gets used before "Start" stuff. 
	private void Awake() {
		Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
		Messenger.AddListener ("BACK_BUTTON_PRESSED", GoBack);

		// Entering with tutorial 200 done but 201 not done marks 201 complete, so part two only
		// starts from EndTutorial during the visit that finished part one.
		if (Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID))
			Managers.Tutorial.AutoCompleteTutorial(RESEARCH_TUTORIAL_2_ID);
	}

	private void Start(){
		IslandAnimator.Play("Far");
		_researchPopup = Managers.Popup.Load<ResearchPopup>(ResearchPopupPrefab);
		_researchPopup.DontDestroyOnHide = true;
		_researchPopup.SetOnStartResearch(OnStartResearch);
		_researchPopup.SetOnInstantResearch(OnInstantResearch);

		_researchProgressPopup = Managers.Popup.Load<ResearchProgressPopup>(ResearchProgressPopupPrefab);
		_researchProgressPopup.DontDestroyOnHide = true;


		//Code*Note* this gets used to locate research slots and put functions on them
		foreach (ResearchSlot slot in ResearchSlots)
			slot.OnClick = OnResearchSlotClick;

		// Starts at the 0.8 scale that TransitionOutAnimation tweens to, so TransitionInAnimation
		// grows it from 0.8 to 1.
		Background.localScale = Vector3.one * 0.8f;

		//Code*Note* This part causes 1 chara to become frozen.
		int index = UnityEngine.Random.Range(0, FrozenCharacters.Length-1);
		for (int i = 0; i < FrozenCharacters.Length; i++)
			FrozenCharacters[i].SetActive(i == index);

		foreach (GameObject go in BackgroundCharacters)
			go.SetActive(Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_1_ID));

		// Achievement popups stay suppressed until tutorial 201 is done; EndTutorial switches them
		// back on.
		if(!Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID))
			Managers.Achievement.AutoShowCompleted = false;
	}

	private void OnDestroy(){
		Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.RemoveListener ("BACK_BUTTON_PRESSED", GoBack);

		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
	}

	/// <summary>
	/// Touch comes back on here, not at the end of TransitionInAnimation.
	/// </summary>
	private void OnScreenLoaded(){
		touchEnabled = true;
		Messenger.Broadcast("SCENE_READY");
	}

	private void ScreenTransitionIn(){
		touchEnabled = false;
		StartCoroutine(TransitionInAnimation());
	}

	private void ScreenTransitionOut(){
		touchEnabled = false;
		StartCoroutine(TransitionOutAnimation());
	}

	/// <summary>
	/// The 0.6 second wait matches the tween duration, and the coroutine leaves the input flag
	/// alone.
	/// </summary>
	IEnumerator TransitionInAnimation(){
		IslandAnimator.Play("In");

		Go.addTween(new GoTween(
			Background,
			0.6f,
			new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadInOut)
			)
		);

		yield return new WaitForSeconds(0.6f);
	}

	IEnumerator TransitionOutAnimation(){
		IslandAnimator.Play("Out");

		Go.addTween(new GoTween(Background,
			0.6f, 
			new GoTweenConfig().scale(Vector3.one * 0.8f, false).setEaseType(GoEaseType.QuadInOut)
			)
		);

		yield return new WaitForSeconds(0.6f);
	}

	
	/// <summary>
	/// Runs whenever a tutorial deactivates. After part one it starts part two, unless 201 is
	/// already done. Once 201 is done, it re-enables the achievement popups that Start suppressed.
	/// </summary>
	private void EndTutorial(){
		if(Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID)) {
			StartCoroutine(StartResearchTutorialPart2());
		} else if(Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID)){
			Managers.Achievement.AutoShowCompleted = true;
		}
	}

	IEnumerator StartResearchTutorialPart2(){
		yield return new WaitForSeconds(1f);
		touchEnabled = true;
		Managers.Tutorial.EventTriggered ("researchInProgress");
	}

	/// <summary>
	/// Both open actions click the first slot in ResearchSlots. finishResearch rushes whichever
	/// index the progress popup was last initialised with. Unknown names are ignored.
	/// </summary>
	private void OnTutorialAction(TutorialAction action){
		switch (action.Name) {
		case "openResearch":
			OnResearchSlotClick (ResearchSlots[0]);
			break;
		case "startResearch":
			_researchPopup.StartResearch();
			break;
		case "openResearchProgress":
			OnResearchSlotClick (ResearchSlots [0]);
			break;
		case "finishResearch":
			TutorialRushResearch(_researchProgressPopup.Index);
			break;
		}
	}

	public void GoBack(){
		Managers.Screen.NavigateTo(TScreen.Home);
	}

	public void OnResearchSlotClick(ResearchSlot slot){

		// Opening a finished slot while only tutorial 200 is complete marks 201 complete, so part
		// two never starts afterwards.
		if(slot.Status == ResearchSlot.ResearchStatus.complete && Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID))
			Managers.Tutorial.AutoCompleteTutorial(RESEARCH_TUTORIAL_2_ID);

		switch(slot.Status) {
		case ResearchSlot.ResearchStatus.locked:
			string msg = LocalizationUtil.getLocalizedString("Messages/Complete Research Unlock Message", "Complete quests to unlock this research slot.");
			Managers.Popup.Message(msg, null, null, 4, 0);
			break;
		case ResearchSlot.ResearchStatus.empty:
			if(Managers.Tutorial.IsActive) {
				_researchPopup.setOnAfterShow( (Popup p) => {
					Managers.Tutorial.EventTriggered("researchOpened");
				});
			}
			_researchPopup.Index = slot.Index;
			_researchPopup.Init().Show();
			break;
		case ResearchSlot.ResearchStatus.inProgress:
			_researchProgressPopup.Init(slot.Index);
			// The finish-now handler is replaced on each open. The first tap shows a confirmation
			// with the cost for the remaining time, or 0 while a tutorial is active. Confirming
			// sets _gemsConfirmed and rushes.
			_researchProgressPopup.setOnFinishNow( (int slotIndex) => {
				if(!_gemsConfirmed) {
					int cost = (Managers.Tutorial.IsActive) ? 0 : Managers.Store.GetFinishNowCost(Managers.Combo.GetResearchTimeLeft(slotIndex));
					Managers.Popup.Load<RechargePopup>()
						.Init(LanviMex.Utils.LocalizationUtil.LocalizeMessage("Are you sure you want to use gems?", "Instant Research Confirm Title"),
							LocalizationUtil.LocalizeUI("Research"), cost, () => {
								_gemsConfirmed = true;
								RushResearch(slotIndex);
							}).Show();
				}
				else {
					RushResearch(slotIndex);
				}
			});
			_researchProgressPopup.Show();
			break;
		case ResearchSlot.ResearchStatus.complete:
			CompleteResearch(slot);
			break;
		}
	}

	/// <summary>
	/// Tutorial variant of RushResearch with no gem check or prompt. On a failed response the
	/// progress popup stays open.
	/// </summary>
	private void TutorialRushResearch(int slotIndex) {
		Managers.Combo.TutorialRushResearch(slotIndex, (RushComboResearchResponse response) => {
			if(response.Response.Result) {
				// The one-shot hide handler is registered before Hide so it runs as the popup
				// closes. It finds the slot with the matching Index (falling back to the first
				// slot), starts completion, and then clears itself.
				_researchProgressPopup.setOnHide( (Popup p) => {
					ResearchSlot slot = ResearchSlots[0];
					foreach(ResearchSlot researchSlot in ResearchSlots) {
						if(researchSlot.Index == slotIndex) {
							slot = researchSlot;
							break;
						}
					}

					StartCoroutine(CompleteResearchAfterRush(slot));

					_researchProgressPopup.setOnHide(null);
				});

				_researchProgressPopup.Hide();
			}
		});
	}

	/// <summary>
	/// The cost follows the remaining time. For example, with 10 gems and a cost of 12 the else
	/// branch runs and no request is sent.
	/// </summary>
	private void RushResearch(int slotIndex) {
		int researchTimeLeft = Managers.Combo.GetResearchTimeLeft(slotIndex);
		int cost = Managers.Store.GetFinishNowCost(researchTimeLeft);
		if(Managers.Player.HardCurrency >= cost) {
			Managers.Combo.RushResearch(slotIndex, (RushComboResearchResponse response) => {
				if(response.Response.Result) {
					_researchProgressPopup.setOnHide( (Popup p) => {
						ResearchSlot slot = ResearchSlots[0];
						foreach(ResearchSlot researchSlot in ResearchSlots) {
							if(researchSlot.Index == slotIndex) {
								slot = researchSlot;
								break;
							}
						}

						StartCoroutine(CompleteResearchAfterRush(slot));

						_researchProgressPopup.setOnHide(null);
					});
				}
				// Hides even on a failed rush, but completion starts only through the success
				// branch's hide handler.
				_researchProgressPopup.Hide();
			});
		}
		else {
			string title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
			string msg = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Research Message", "Get more gems to finish this research.");
			string btnText = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
			CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
			popup.Init(title, msg, btnText, null, "HardCurrencyIconLarge", false, true);
			// The shop opens from a hide handler that is set only after the action button is
			// pressed, so closing the popup another way does not open the shop.
			popup.setOnAction((CallToActionPopup x) => {
				popup.setOnHide((Popup p) => {
					Managers.Popup.Shop (2, "shop", "home_screen").Show();
				});
			});
			popup.Show();

			_researchProgressPopup.Hide();
			_researchProgressPopup.ShowOrQueue();
		}
	}

	/// <summary>
	/// Touch stays off through the refresh and the one second pause; CompleteResearch turns it back
	/// on once the door has opened.
	/// </summary>
	IEnumerator CompleteResearchAfterRush(ResearchSlot slot) {
		touchEnabled = false;
		slot.Refresh();
		yield return new WaitForSeconds(1);
		CompleteResearch(slot);
	}

	/// Codenote*These are the top bits that are for starting research. 
	private void OnStartResearch(int Card1ID, int Card2ID, int Index) {
		touchEnabled = false;
		Managers.Combo.StartResearch(Card1ID, Card2ID, Index, (ResearchComboResponse response) => {
			touchEnabled = true;
			if(response.Response.Result) {
				for(int i = 0; i < ResearchSlots.Length; i++) {
					if(ResearchSlots[i].Index == Index) {
						ResearchSlots[i].Refresh();
						if(ResearchSlots[i].Status == ResearchSlot.ResearchStatus.inProgress) {
							ResearchSlots[i].CloseDoor();
							if(Managers.Tutorial.IsActive) {
								touchEnabled = false;
								Managers.Tutorial.EventTriggered("researchStarted");
							}
							else if(Managers.Player.UserData.ResearchAdAvailable > 0) {
								showAdBoostPopup(ResearchSlots[i]);
							}
						}
					}
				}
			}
		});
	}

	/// <summary>
	/// Sequence: the door closes, then a loading popup and the request, then the door opens, then
	/// the result popup on success. The break stops after the first slot with a matching Index.
	/// </summary>
	private void OnInstantResearch(int Card1ID, int Card2ID, int Index) {
		touchEnabled = false;
		foreach(ResearchSlot slot in ResearchSlots) {
			if(slot.Index == Index) {
				slot.CloseDoor( (ResearchSlot a) => {
					var loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."));
					Managers.Combo.InstantResearch(Card1ID, Card2ID, Index, (CompleteResearchResponse response) => {
						loading.Hide();
						touchEnabled = true;
						slot.OpenDoor( (ResearchSlot b) => {
							if(response.Response.Result) {
								Combo combo = Managers.Combo.GetComboResult(Card1ID, Card2ID);
								showResearchCompletePopup(new ServiceComboCardData(combo, response.NewComboStats), slot);
								Managers.Achievement.recordComboResearch (Managers.Combo.ResearchedComboCount);
							}
						});
					});
				});
				break;
			}
		}
	}

	/// <summary>
	/// The combo is read before the completion request and captured by the callback. The finish
	/// sound and the door opening happen for any response; the result popup and the achievement
	/// count follow only on success.
	/// </summary>
	private void CompleteResearch(ResearchSlot slot) {
		Combo combo = Managers.Combo.GetResearchedCombo(slot.Index);
		if(combo == null) {
			Debug.LogWarning("CompleteResearch called on empty");
			return;
		}
		touchEnabled = false;
		var loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."));
		Managers.Combo.CompleteResearch(slot.Index, (CompleteResearchResponse response) => {
			Managers.Audio.PlaySound("Research/lanvimex_finish_research");
			slot.OpenDoor( (ResearchSlot s) => {
				loading.Hide();
				touchEnabled = true;
				if(response.Response.Result) {
					showResearchCompletePopup(new ServiceComboCardData(combo, response.NewComboStats), slot);
					Managers.Achievement.recordComboResearch (Managers.Combo.ResearchedComboCount);
				}
			});
		});
	}

	/// <summary>
	/// Showing the result refreshes every slot. Hiding it raises researchFinished during a
	/// tutorial.
	/// </summary>
	private void showResearchCompletePopup(ServiceComboCardData combo, ResearchSlot slot) {
		ResearchCompletePopup popup = Managers.Popup.Load<ResearchCompletePopup>(ResearchCompletePopupPrefab).Init(combo, slot.Index);
		popup.setOnShow( (Popup p) => {
			for(int i = 0; i < ResearchSlots.Length; i++)
				ResearchSlots[i].Refresh();
		});
		popup.setOnHide( (Popup p) => {
			if(Managers.Tutorial.IsActive) {
				Managers.Tutorial.EventTriggered("researchFinished");
			}
		});
		popup.Show();
	}

	private void showAdBoostPopup(ResearchSlot Slot) {
		ResearchAdBoostPopup popup = Managers.Popup.Load<ResearchAdBoostPopup>().Init(Slot);
		popup.Show();
	}


}
