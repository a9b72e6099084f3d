/*
 * Displays popups on a dedicated camera, inside a container that survives scene loads. Load and
 * Add create popups inactive and Hidden under that container, and Show, ShowOrQueue and ShowNext
 * bring them up. The set of visible popups is rebuilt on every access from the container's active
 * children, and the last one is the topmost. A linked-list queue holds pending popups, and an
 * unstackable popup displaces the visible unstackable one, which is queued to return after it.
 * Each finished hide refreshes the background and blocker and then shows the next queued popup
 * once nothing is visible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[AddComponentMenu("Tyrant/Managers/Popup Manager")]
public class PopupManager : GameManager {

    public GameObject V2Container;
    public tk2dTiledSprite V2Background;
    public Camera V2Camera;
    public GameObject V2Blocker;
    public GameObject MessagePopupPrefab;
    public GameObject LoadingPopupPrefab;
    public GameObject ShopPopupPrefab;

    private Camera _currentCamera;
    /// <summary>
    /// Toggles the tk2dUICamera on the current popup camera, so it needs OnEnable to have assigned
    /// _currentCamera first.
    /// </summary>
    public bool TouchEnabled {
        get { return _currentCamera.GetComponent<tk2dUICamera>().enabled; }
        set { _currentCamera.GetComponent<tk2dUICamera>().enabled = value;}
    }

    public Camera CurrentCamera { get { return _currentCamera; } }

    private bool fadingBackground = false;
    private float backgroundFadeDelay = 0.25f;



    /// <summary>
    /// Pending popups, with the front shown next. Only Startup creates it, and Show and
    /// ShowNextInQueue use it without a null check.
    /// </summary>
    private LinkedList<Popup> popupQueue;
    private Queue<Popup> queuedPopups;
    private ShopPopup _shopPopup;

    public bool popupIsOpen {
        get { return visiblePopups.Length > 0; }
    }

    public bool queueIsEmpty {
        get { return popupQueue == null || popupQueue.Count == 0 ? true : false; }
    }

    public int openPopupCount {
        get { return visiblePopups.Length; }
    }

    private int V2PopupCount {
        get { return V2Container.GetComponentsInChildren<Popup>(false).Length; }
    }

    /// <summary>
    /// Active Popup children in hierarchy order. Shown popups are moved to last sibling and hidden
    /// ones to first, so Last() is the topmost. Popups that are loaded but never shown are inactive
    /// and not counted.
    /// </summary>
    private Popup[] visiblePopups {
        get {
            List<Popup> popupList = V2Container.GetComponentsInChildren<Popup>(false).ToList<Popup>();
            return popupList.ToArray();
        }
    }

    // Initialize the manager
    public override void Startup ()
    {
        popupQueue = new LinkedList<Popup>();

        fadingBackground = false;
        _status = TManagerStatus.Started;
    }

    void OnEnable() {
        // Keeps the container and the camera's object across scene loads. OnDisable destroys them
        // explicitly.
        DontDestroyOnLoad(V2Container);
        DontDestroyOnLoad(V2Camera);

        _currentCamera = V2Camera;

        // StartPopupCoroutine and StopAllPopupCoroutines find this runner by GetComponent on the
        // container.
        V2Container.AddComponent<PopupCoroutineRunner>(); // needed for showing and hiding popups on a separate camera

        // ScreenManager.LoadScreen broadcasts this just before it loads a new scene.
        Messenger.AddListener("SCREEN_NAVIGATING_AWAY", unloadAllPopups);
    }

    void OnDisable() {
        if (V2Camera != null) {
            Destroy(V2Camera.gameObject);
        }
        Destroy(V2Container);

        Messenger.RemoveListener("SCREEN_NAVIGATING_AWAY", unloadAllPopups);
    }

    public override void Shutdown ()
    {
        _status = TManagerStatus.Shutdown;
    }

    /// <summary>
    /// After a scene loads, the new main camera is stopped from drawing both popup layers so only
    /// V2Camera renders them. Background and blocker start hidden, and popup touch is re-enabled.
    /// </summary>
    void OnLevelWasLoaded() {
        V2Background.gameObject.SetActive(false);
        V2Blocker.SetActive(false);

        Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("Popups"));
        Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("Disabled Popups"));

        _currentCamera = V2Camera;
        TouchEnabled = true;
    }

    public void unloadAllPopups() {
        // Stops show, hide, background and auto-hide coroutines started on this manager so none of
        // them touch destroyed popups. Coroutines on the container's runner keep running.
        StopAllCoroutines();

        if (popupQueue != null)
        {
            popupQueue.Clear();
        }

        // Destroy all popups in container
        foreach (Popup popup in V2Container.GetComponentsInChildren<Popup>(true)) {
            // Destroy takes effect at the end of the frame, so detaching first drops the popup
            // from container lookups immediately.
            popup.transform.SetParent(null);
            Destroy(popup.gameObject);
        }

        V2Background.gameObject.SetActive(false);
        V2Blocker.gameObject.SetActive(false);
    }

    public T Add<T>(GameObject obj) where T : Popup {
        // Inactive and Hidden means the popup is not counted as visible and ShowCoroutine will
        // accept it. The cast returns null if the Popup component is not a T.
        obj.SetActive(false);
        obj.transform.SetParent(V2Container.transform, false);
        obj.GetComponent<Popup>().State = Popup.TState.Hidden;
        return obj.GetComponent<Popup>() as T;
    }

    /// <summary>
    /// Without a prefab it loads Resources "Prefabs/Popups/" plus the type name, for example
    /// "Prefabs/Popups/CallToActionPopup". The instance is renamed to the type name.
    /// </summary>
    public T Load<T>(UnityEngine.GameObject prefab = null) where T : Popup, new() {
        string typeName = typeof(T).Name;

        if (prefab == null) {
            prefab = Resources.Load<GameObject>("Prefabs/Popups/" + typeName);
        }

        if (prefab == null) { Debug.Log(typeName + " prefab not found"); }

        GameObject tmp = GameObject.Instantiate(prefab) as GameObject;
        tmp.name = typeName;

        return Add<T>(tmp);
    }

    public void Show (Popup popup) {

        // Stackable popups open directly over whatever is visible. Example: unstackable A is
        // visible and B is shown. The queue becomes [B, A] and A hides; when A's hide ends, B is
        // shown, and A returns after B closes. If A is already hiding, only B is queued, and A's
        // running hide advances the queue.
        if (popup.Stackable == false) {
            Popup lastVisibleUnstackablePopup = visiblePopups.LastOrDefault(x => x.Stackable == false);
            if (lastVisibleUnstackablePopup != null)
            {
                popupQueue.AddFirst(popup);

                if (lastVisibleUnstackablePopup.State != Popup.TState.Hiding) {
                    popupQueue.AddAfter(popupQueue.First, lastVisibleUnstackablePopup);

                    StartCoroutine(HideCoroutine(lastVisibleUnstackablePopup));
                }

                return;
            }
        }

        StartCoroutine(ShowCoroutine(popup));
    }

    IEnumerator ShowCoroutine(Popup popup) {
        if (popup.State == Popup.TState.Visible || popup.State == Popup.TState.Showing) {
            Debug.LogWarning("Trying to show popup that's already visible"); yield break;
        }

        // Each new popup sits one unit lower in z than the current top. For example, a top at z -2
        // puts the new popup at -3, and the first popup goes to 0.
        popup.transform.localPosition = new Vector3(0, 0, visiblePopups.Length > 0 ?
            visiblePopups.Last().transform.localPosition.z - 1 : 0);
        popup.transform.SetAsLastSibling();

        popup.gameObject.SetActive(true);

        popup.OnShow();

        // The popup is already active here, so ShowBackground already counts it as the top popup.
        StartCoroutine(ShowBackground());

        switch (popup.PopAnimation) {
            case Popup.TPopAnimation.PopSettle:

                // The popup grows from 0.5 to 1.1 scale in 0.1 s, then settles to 1.0 in 0.075 s,
                // and the coroutine waits the chain's full duration. With no animation it goes
                // straight to OnAfterShow.
                popup.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                var popIn = new GoTween(popup.transform, 0.1f, new GoTweenConfig()
                    .scale(new Vector3(1.1f, 1.1f, 1.1f))
                    .setEaseType(GoEaseType.SineOut));

                var settle = new GoTween(popup.transform, 0.075f, new GoTweenConfig()
                     .scale(new Vector3(1f, 1f, 1f))
                     .setEaseType(GoEaseType.SineIn));

                var popInAnim = new GoTweenChain();
                popInAnim.append(popIn).append(settle);

                // The tween starts one frame after the popup is activated.
                yield return null;
                popInAnim.play();

                Managers.Audio.PlaySound(popup.ShowSound);

                yield return new WaitForSeconds(popInAnim.duration);
                break;

            case Popup.TPopAnimation.Custom:

                // A null custom tween means no animation, no sound and no wait.
                AbstractGoTween customPopInAnim = popup.PopInAnimation();

                if (customPopInAnim != null) {
                    yield return null;
                    customPopInAnim.play();

                    Managers.Audio.PlaySound(popup.ShowSound);

                    yield return new WaitForSeconds(customPopInAnim.duration);
                }
                break;
        }

        popup.OnAfterShow();
    }

    private void ShowNextInQueue() {
        // Every finished hide calls this method, so an empty queue is where POPUP_HIDDEN is
        // broadcast.
        if (popupQueue.Count == 0) {
            Messenger.Broadcast("POPUP_HIDDEN");
            return;
        }
        // While anything is visible the queue waits, and the next finished hide tries again.
        if (visiblePopups.Length > 0) { return; }

        Popup nextInQueue = popupQueue.First();
        popupQueue.RemoveFirst();

        Show(nextInQueue);
    }

    public void ShowOrQueue(Popup popup) {
        // FIFO. The popup shows at once only if the queue was empty and nothing is visible.
        popupQueue.AddLast(popup); // stick in back of the queue
        // pop first popup in queue
        ShowNextInQueue();
    }

    public void ShowNext(Popup popup) {
        // The popup jumps the queue but still waits for visible popups to close.
        popupQueue.AddFirst(popup); // stick in front of the queue
        // pop first popup in queue
        ShowNextInQueue();
    }

    public void Hide(Popup popup) {
        // Removing the popup from the queue stops it from being shown later. A popup that is still
        // Hidden (loaded or queued) is destroyed here, and HideCoroutine then only logs because
        // its state is Hidden.
        popupQueue.Remove(popup);

        if (popup.State == Popup.TState.Hidden && popup.DontDestroyOnHide == false) {
            Destroy(popup.gameObject);
        }

        StartCoroutine(HideCoroutine(popup));
    }

    IEnumerator HideCoroutine(Popup popup) {
        // OnBeforeHide runs before the animation and OnHide after the popup is deactivated.
        if (popup.State == Popup.TState.Hidden || popup.State == Popup.TState.Hiding) {
            Debug.LogWarning("Trying to hide popup that's already hidden"); yield break;
        }

        popup.OnBeforeHide();

        switch (popup.PopAnimation) {
            case Popup.TPopAnimation.PopSettle:

                GoTweenChain popOut = new GoTweenChain();

                // The reverse of the show animation: 1.1 scale in 0.075 s, then 0.5 in 0.1 s,
                // 0.175 s in total.
                GoTween scaleUp = new GoTween(popup.transform, 0.075f, new GoTweenConfig()
                    .scale(new Vector3(1.1f, 1.1f, 1.1f))
                    .setEaseType(GoEaseType.SineIn));

                GoTween scaleDown = new GoTween(popup.transform, 0.1f, new GoTweenConfig()
                    .scale(new Vector3(0.5f, 0.5f, 0.5f))
                    .setEaseType(GoEaseType.SineOut));

                popOut.append(scaleUp).append(scaleDown);

                yield return null;
                popOut.play();

                Managers.Audio.PlaySound(popup.HideSound);

                yield return new WaitForSeconds(popOut.duration);
                break;

            case Popup.TPopAnimation.Custom:

                AbstractGoTween customPopOutAnim = popup.PopOutAnimation();

                if (customPopOutAnim != null) {
                    yield return null;
                    customPopOutAnim.play();

                    Managers.Audio.PlaySound(popup.HideSound);

                    yield return new WaitForSeconds(customPopOutAnim.duration);
                }
                break;

            case Popup.TPopAnimation.None:
                break;
        }

        // Moving the popup to the front and deactivating it takes it out of visiblePopups and
        // keeps the active popups in show order.
        popup.transform.SetAsFirstSibling();
        popup.gameObject.SetActive(false);

        popup.OnHide();

        // A displaced unstackable popup that Show put back in the queue is kept so it can be shown
        // again.
        if (popup.DontDestroyOnHide == false && !popupQueue.Contains(popup)) {
            Destroy(popup.gameObject);
        }

        // The background is recomputed for the remaining popups before the queue advances. If
        // nothing is left visible or queued, the background fades out.
        StartCoroutine(ShowBackground());

        ShowNextInQueue();
    }

    public void HideTopPopup() {
        if (!popupIsOpen) { Debug.LogWarning("Trying to hide popup when none are visible"); return; }

        // Only the topmost popup is hidden, and only when it can close and both the popup camera
        // and the popup accept touch. ScreenManager.NavigateBack calls this for the back key.
        if (visiblePopups.Last().CanClose && TouchEnabled && visiblePopups.Last().IsTouchEnabled) {
            visiblePopups.Last().Hide();
        }
    }

    public void HideAllPopups() {
        if (!popupIsOpen) { Debug.LogWarning("Trying to hide popup when none are visible"); return; }

        // visiblePopups returns a fresh array, so hiding popups during the loop does not change
        // what is iterated.
        foreach (Popup pop in visiblePopups) {
            if (pop.CanClose && TouchEnabled && pop.IsTouchEnabled) {
                pop.Hide();
            }
        }
    }

    /// <summary>
    /// Places the blocker and background 0.02 behind the top popup; a top at z -3 gives -2.98. They
    /// are only reconfigured when the background is off, still tweening, a different color, or a
    /// different pattern. An empty BackgroundPattern means "solid_pattern".
    /// </summary>
    IEnumerator ShowBackground() {
        if (visiblePopups.Length == 0) {
            if (popupQueue.Count == 0) {
                yield return StartCoroutine(HideBackground());
            }
            yield break;
        }

        Popup popup = visiblePopups.LastOrDefault();
        V2Blocker.transform.localPosition = new Vector3(0, 0, popup.transform.localPosition.z + 0.02f);
        V2Blocker.gameObject.SetActive(true);

        // show screen background, or animate if background color changed
        V2Background.transform.localPosition = new Vector3(0, 0, popup.transform.localPosition.z + 0.02f);

        string oldBackgroundTexture = V2Background.CurrentSprite.name;
        string newBackgroundTexture = string.IsNullOrEmpty(popup.BackgroundPattern) ? "solid_pattern" : popup.BackgroundPattern;

        bool backgroundTextureChanged = newBackgroundTexture != oldBackgroundTexture;

        if (V2Background.gameObject.activeSelf == false || Go.tweensWithTarget(V2Background).Count > 0 || V2Background.color != popup.Background || backgroundTextureChanged) { // need to set background

            // search for first popup that's visible with a background
            popup = visiblePopups.LastOrDefault(x => x.Background != Color.clear);

            if (popup != null) {

                if (V2Background.gameObject.activeSelf) {
                    // Any running fade is stopped before a new one starts, so two color tweens
                    // never run together.
                    Go.killAllTweensWithTarget(V2Background);

                    if (backgroundTextureChanged) {
                        // Leaving the solid pattern swaps the sprite and then fades the color.
                        // Moving between two other patterns fades the color first and swaps the
                        // sprite at the end. Each fade takes 0.1 s.
                        if (oldBackgroundTexture == "solid_pattern") {
                            V2Background.SetSprite(newBackgroundTexture);
                            V2Background.Build();
                            Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                            yield return new WaitForSeconds(0.1f);

                        } else {
                            Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                            yield return new WaitForSeconds(0.1f);
                            V2Background.SetSprite(newBackgroundTexture);
                            V2Background.Build();
                        }
                    } else {
                        Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                        yield return new WaitForSeconds(0.1f);
                    }


                } else {
                    // An inactive background starts clear and fades in to the popup's color over
                    // 0.1 s.
                    V2Background.SetSprite(newBackgroundTexture);
                    V2Background.Build();

                    V2Background.color = Color.clear;
                    V2Background.gameObject.SetActive(true);

                    Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                    yield return new WaitForSeconds(0.1f);
                }

            } else { // this should never happen (if no background exists, there must be at least one background-less popup)
                // Reached when every visible popup has a clear Background, so the background is
                // turned on at once with the top popup's clear color.
                popup = visiblePopups.LastOrDefault();

                V2Background.SetSprite(newBackgroundTexture);
                V2Background.Build();

                V2Background.color = popup.Background;
                V2Background.gameObject.SetActive(true);
            }
        }
    }

    IEnumerator HideBackground() {
        if (V2Background.gameObject.activeSelf) {
            // Killing tweens first stops a pending fade-in from fighting the fade-out. The
            // completion callback deactivates background and blocker only after the 0.1 s fade.
            Go.killAllTweensWithTarget(V2Background);

            Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig()
                .colorProp("color", Color.clear),
                (x) => {
                    V2Background.gameObject.SetActive(false);
                    V2Blocker.SetActive(false);
                }));
            yield return new WaitForSeconds(0.1f);
        } else {
            V2Blocker.SetActive(false);
        }
    }
    
    #region Predefined Popups

    /// <summary>
    /// A positive duration schedules AutoHidePopup; the default hides after 4 seconds, and 0 or
    /// less leaves the popup open until hidden elsewhere.
    /// </summary>
    public MessagePopup Message(string Message, System.Action<Popup> OnShow = null, System.Action<Popup> OnHide = null, float duration = 4f, float verticalOffset = 0) {
        // create popup, send message, show 
        MessagePopup popup = Load<MessagePopup>(MessagePopupPrefab);
        popup.Init(Message, verticalOffset);
        popup.setOnShow(OnShow);
        popup.setOnHide(OnHide);

        popup.Show();

        if (duration > 0) {
            StartCoroutine(AutoHidePopup(popup, duration));
        }

        return popup;
    }

    public LoadingPopup Loading(string Message = "", System.Action<Popup> OnShow = null, System.Action<Popup> OnHide = null, bool isStackable = false) {
        // create popup, send message, show 
        LoadingPopup popup = Load<LoadingPopup>(LoadingPopupPrefab);
        popup.Init(Message);
        popup.setOnShow(OnShow);
        popup.setOnHide(OnHide);
        // Unstackable by default, which is the flag Show uses to decide whether the popup
        // displaces the visible unstackable one.
        popup.Stackable = isStackable;

        popup.Show();

        return popup;
    }

    public ShopPopup Shop(int tab = 0, string clickSource = "shop", string originSource = "home_screen") {
        // One ShopPopup instance is cached and re-initialised on each call. Once destroyed it
        // compares equal to null, so a new one is loaded. The caller is left to show it.
        if (_shopPopup == null) {
            _shopPopup = Managers.Popup.Load<ShopPopup>(ShopPopupPrefab);
        }
        _shopPopup.Init(tab, clickSource, originSource);
        return _shopPopup;
    }
    
        
    #endregion

    /// <summary>
    /// The null check covers a popup destroyed during the delay. Because this runs on the manager,
    /// unloadAllPopups cancels pending auto-hides.
    /// </summary>
    public IEnumerator AutoHidePopup(Popup popup, float delay) {
        yield return new WaitForSeconds(delay);
        if (popup != null) {
            popup.Hide();
        }
    }


    #region View Coroutine Management

    public void StartPopupCoroutine(IEnumerator coroutine)
    {
        // Runs the coroutine on the container's runner rather than on this manager.
        V2Container.GetComponent<PopupCoroutineRunner>().StartCoroutine(coroutine);
    }

    public void StopAllPopupCoroutines()
    {
        V2Container.GetComponent<PopupCoroutineRunner>().StopAllCoroutines();
    }

    #endregion
}
