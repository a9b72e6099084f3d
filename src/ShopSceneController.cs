/*
 * Runs the shop screen around a ShopPopup already placed in the scene. Start registers the popup
 * with the popup manager, and it is shown 0.3 seconds after the screen loads. Hiding it returns
 * home when no other popup is queued. Finished achievements are shown by hiding the shop briefly
 * and then showing it again.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;

public class ShopSceneController : MonoBehaviour
{
    public Transform Background;
	public Animator IslandAnimator;
    public Transform UIContainer;
    public ShopPopup ShopPopup;
    public GameObject SaleItemPopupPrefab;

	public bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set {Managers.Screen.TouchEnabled = value; }
	}

	private void Start () {
		Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);

		// The popup cannot be closed until its after-show callback sets CanClose; the before-hide
		// callback clears it again.
		ShopPopup.DontDestroyOnHide = true;
		ShopPopup.CanClose = false;
		Managers.Popup.Add<ShopPopup>(ShopPopup.gameObject);
        ShopPopup.Init(0, "shop", "home_screen", true);
        ShopPopup.setOnBeforeHide( (Popup a) => {
            ShopPopup.CanClose = false;
            if(Managers.Popup.queueIsEmpty) {
                GoBack();
            }
        });
        ShopPopup.setOnHide( (Popup a) => {
            // UIContainer sits at z -21 while the shop is shown and at -10 otherwise.
            UIContainer.localPosition = new Vector3(0, 0, -10);
        });
        ShopPopup.setOnShow( (Popup a) => {
            UIContainer.localPosition = new Vector3(0, 0, -21);
            StartCoroutine(ShowCompletedQuests());
        });
        ShopPopup.setOnAfterShow((Popup a) =>{
            ShopPopup.CanClose = true;
        });

		Background.localScale = Vector3.one * 0.8f;

		KongregateAPI kongregate = KongregateAPI.GetAPI();
		// The store-open analytics event is sent only when the API exists and reports ready.
		if(kongregate != null && kongregate.IsReady()) {
			kongregate.Analytics.AddEvent("swrve.store_open", new Dictionary<string, object>());
		}
	}

    private void OnDestroy()
    {
		Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
    }

    private void OnScreenLoaded() {
        // Achievement auto-show is turned off here because ShowCompletedQuests displays finished
        // achievements itself.
        Managers.Achievement.AutoShowCompleted = false;
        StartCoroutine(StartRoutine());
    }

    private IEnumerator StartRoutine() {
        touchEnabled = false;
        yield return new WaitForSeconds(0.3f);
        ShopPopup.Show();
        touchEnabled = true;
        Messenger.Broadcast("SCENE_READY");
    }

    private void ScreenTransitionIn() {
        touchEnabled = false;
        StartCoroutine(TransitionInAnimation());
    }

    private void ScreenTransitionOut() {
        touchEnabled = false;
        StartCoroutine(TransitionOutAnimation());
    }

    private IEnumerator TransitionInAnimation() {
		IslandAnimator.Play("In");

		Go.addTween(new GoTween(Background,
            0.6f,
            new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadInOut)
            )
        );

		yield return new WaitForSeconds(0.6f);
    }

    private IEnumerator TransitionOutAnimation() {
        IslandAnimator.Play("Out");
        // Unlike the research screen, leaving does not tween the background back down; the popup
        // is told to navigate away instead.
        ShopPopup.NavigateAway();
        yield return new WaitForSeconds(0.6f);
    }

    public void GoBack() {
        Managers.Screen.NavigateTo(TScreen.Home);
    }

    private void EndTutorial()
    {
        StartCoroutine(ShowCompletedQuests(true));
    }

    /// <summary>
    /// Acts only when tutorial 401 is complete and there are finished achievements. The before-hide
    /// callback is swapped for a no-op so this Hide does not navigate home, then restored before
    /// the achievements play. After a tutorial, the 0.2 second offset step is skipped.
    /// </summary>
    private IEnumerator ShowCompletedQuests(bool showAfterTutorial = false)
	{
		if(Managers.Tutorial.IsTutorialComplete(401) && Managers.Achievement.GetFinishedAchievements().Count > 0)
		{
			touchEnabled = false;
			if(!showAfterTutorial)
            {
                ShopPopup.transform.localPosition = new Vector3(0,100,0);
                yield return new WaitForSeconds(0.2f);
            }
            ShopPopup.setOnBeforeHide( (Popup a) => { return; } );
            ShopPopup.Hide();
            ShopPopup.setOnBeforeHide( (Popup a) => {
                if(Managers.Popup.queueIsEmpty) {
                    GoBack();
                }
            });
			yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
            ShopPopup.transform.localPosition = Vector3.zero;
            ShopPopup.Show();
			touchEnabled = true;
		}
		else
			yield return null;
	}
}
