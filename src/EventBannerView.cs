/*
 * Shows one event as a banner with its name, descriptions, a countdown to its end, a store or
 * featured card preview and optionally a picture downloaded from the web. initialize resets every
 * piece and fills it from the event data. Update then refreshes the countdown when the remaining
 * seconds change and, for full sized views, starts the web image download. OnTap either calls the
 * owner's callback or opens the event.
 */
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using System.Collections;
using UnityEngine;

public class EventBannerView : MonoBehaviour {
    public GameObject DefaultFrame;
    public GameObject SelectedFrame;
    public GameObject UnselectedFrame;
    public TMPro.TextMeshPro TimerText;
    public GameObject TimerFrame;
    public TMPro.TextMeshPro NameText;
    public TMPro.TextMeshPro DescriptionText;
    public TMPro.TextMeshPro DescriptionText2;
    public AssetPrefab StorePrefab;
    public AssetPrefab BannerPrefab;
    public AssetPrefab[] CardPrefabs;
    public SpriteRenderer WebImageBackground;
    public bool ShowFullSizedDetails;
    public GameObject NewNotification;

    /// <summary>
    /// Set when a download finishes and cleared by initialize; Update only starts LoadWebImage
    /// while it is false.
    /// </summary>
    bool webImageLoaded;

    public ServiceEventData model { get; private set; }
    public bool IsSelected {
        get {
            return SelectedFrame != null && SelectedFrame.activeSelf;
        }
        set {
            if (SelectedFrame != null) {
                SelectedFrame.SetActive(value);
            }

            if (UnselectedFrame != null) {
                UnselectedFrame.SetActive(!value);
            }
        }
    }

    private System.Action<EventBannerView> _onTap;
    /// <summary>
    /// Seconds from GameTime.seconds to the event's EndTime, negative once the event has ended.
    /// </summary>
    private long timeRemaining;

    void Start() {
        if (model != null) {
            RefreshCountdownDisplay();
        }
    }

    void Update() {
        if (model == null) {
            return;
        }

        // Skips frames where the remaining time is unchanged; once an event with an end time has
        // ended, the countdown stops updating here.
        if (timeRemaining == model.EndTime - GameTime.seconds || (timeRemaining < 0 && model.EndTime > 0)) {
            return;
        }

        timeRemaining = model.EndTime - GameTime.seconds;
        RefreshCountdownDisplay();

        // The web picture download is started only from here. It begins on the first change in
        // remaining time after initialize, and only for full sized views with a picture set.
        if (ShowFullSizedDetails) {
            if (model.LargeWebPicture != string.Empty || model.FullWebPicture != string.Empty) {
                if (WebImageBackground != null && !webImageLoaded) {
                    StartCoroutine(LoadWebImage());
                }
            }
        }
    }

    void RefreshCountdownDisplay() {
        if (TimerText == null) {
            return;
        }

        // The timer frame is shown only for events with a positive EndTime.
        TimerFrame.SetActive(model.EndTime > 0);
        ScreenUtil.ShowCountdown(TimerText, timeRemaining, LocalizationUtil.LocalizeUI("Ended"), string.Empty);
    }

    public void initialize(ServiceEventData data) {
        model = data;
        // Cancels any web image download still running for the previous event.
        StopAllCoroutines();

        if (DefaultFrame != null) {
            DefaultFrame.SetActive(true);
        }
        if (WebImageBackground != null) {
            WebImageBackground.gameObject.SetActive(false);
        }

        if (BannerPrefab != null) {
            BannerPrefab.gameObject.SetActive(false);
        }

        foreach (var cardPrefab in CardPrefabs) {
            cardPrefab.gameObject.SetActive(false);
        }

        StorePrefab.gameObject.SetActive(false);
        if (NameText != null) {
            NameText.gameObject.SetActive(true);
            NameText.text = model.Name;
        }

        if (DescriptionText != null) {
            if (ShowFullSizedDetails) {
                DescriptionText.gameObject.SetActive(true);
            }
            DescriptionText.transform.localPosition = new Vector3(DescriptionText.transform.localPosition.x, -0.9f, DescriptionText.transform.localPosition.z);
            DescriptionText.text = model.Desc;
        }

        if (DescriptionText2 != null) {
            if (ShowFullSizedDetails) {
                DescriptionText2.gameObject.SetActive(true);
            }
            DescriptionText2.text = model.Desc2;
        }

        if (ShowFullSizedDetails) {
            // Without a second description the store preview sits lower, at y -3.2 and full scale;
            // with one it moves up to -1.9 at half scale.
            StorePrefab.transform.localPosition = new Vector3(StorePrefab.transform.localPosition.x, model.Desc2 == string.Empty ? -3.2f : -1.9f, StorePrefab.transform.localPosition.z);
            StorePrefab.transform.localScale = Vector3.one * (model.Desc2 == string.Empty ? 1 : 0.5f);
        }

        if (NewNotification != null) {
            NewNotification.SetActive(false);
            // The new marker stays visible until the PlayerPrefs key "EventSeen_" plus the event
            // ID holds 1.
            if (PlayerPrefs.GetInt("EventSeen_" + model.EventID) != 1) {
                NewNotification.SetActive(true);
            }
        }

        // The preview comes from the event's own image prefab first, then from its store item. A
        // card gacha item in a full sized view, with featured cards and a banner slot, shows the
        // banner plus one card per slot and hides the name text. Any other store item shows its
        // asset prefab.
        if (model.ImagePrefab) {
            StorePrefab.LoadAsset(model.ImagePrefab);
            StorePrefab.gameObject.SetActive(true);
        }
        else if (model.StoreItem > 0) {
            ServiceStoreItemData storeItem = Managers.Store.GetStoreItemByID(model.StoreItem);
            if (storeItem != null) {
                if (ShowFullSizedDetails && storeItem.IsCardGacha && storeItem.FeaturedCards != null && BannerPrefab != null) {
                    if (NameText != null) {
                        NameText.gameObject.SetActive(false);
                    }
                    BannerPrefab.LoadAsset(storeItem.PopupBannerAssetPrefab);
                    BannerPrefab.gameObject.SetActive(true);

                    // Featured cards beyond the number of CardPrefabs slots are not shown, and
                    // each shown card is level 1 at 0.45 scale.
                    for (int i = 0; i < storeItem.FeaturedCards.Count; i++) {
                        if (CardPrefabs.Length > i) {
                            var cardPrefab = CardPrefabs[i];
                            var assetData = new ServiceAssetPrefabData();
                            assetData.assetName = "Card";
                            assetData.assetBundleID = 0;
                            assetData.assetCardLevel = 1;
                            assetData.assetCardID = storeItem.FeaturedCards[i];
                            assetData.assetScale = 0.45f;
                            cardPrefab.LoadAsset(assetData);
                            cardPrefab.gameObject.SetActive(true);
                        }
                    }

                    if (DescriptionText != null) {
                        DescriptionText.transform.localPosition = new Vector3(DescriptionText.transform.localPosition.x, -1.2f, DescriptionText.transform.localPosition.z);
                    }
                }
                else if (storeItem.AssetPrefab != null) {
                    StorePrefab.LoadAsset(storeItem.AssetPrefab);
                    StorePrefab.gameObject.SetActive(true);
                }
            }
        }

        webImageLoaded = false;
        timeRemaining = model.EndTime - GameTime.seconds;
        RefreshCountdownDisplay();

        // In full sized views, a full web picture replaces the store preview and all the texts.
        if (ShowFullSizedDetails && model.FullWebPicture != string.Empty) {
            StorePrefab.gameObject.SetActive(false);
            NameText.gameObject.SetActive(false);
            DescriptionText.gameObject.SetActive(false);
            DescriptionText2.gameObject.SetActive(false);

        }
    }

    public void SetOnTap(System.Action<EventBannerView> callback) {
        _onTap = callback;
    }

    /// <summary>
    /// Without a callback, the tap opens the event through the events manager, passing
    /// "news_popup".
    /// </summary>
    public void OnTap() {
        if (_onTap != null) {
            _onTap.Invoke(this);
        }
        else {
            Managers.Events.GoToEvent(model.EventID, "news_popup");
        }
    }

    /// <summary>
    /// Prefers the full picture over the large one. The default frame stays up and the web image
    /// stays hidden until the download coroutine completes, and then the two swap.
    /// </summary>
    System.Collections.IEnumerator LoadWebImage() {
        if (DefaultFrame != null) {
            DefaultFrame.SetActive(true);
        }
        WebImageBackground.gameObject.SetActive(false);

        string image = model.LargeWebPicture;
        if (model.FullWebPicture != string.Empty) {
            image = model.FullWebPicture;
        }
        yield return StartCoroutine(ScreenUtil.WWWDownloadImage(WebImageBackground, image));

        webImageLoaded = true;
        WebImageBackground.gameObject.SetActive(true);
        if (DefaultFrame != null) {
            DefaultFrame.SetActive(false);
        }
    }
}
