/*
 * Shows one sale item in a popup in one of two layouts. Init fills the name and sizes its frame to
 * the text, then shows costs and description. It then builds either the feature layout, which
 * filters and sorts all known cards into a list and shows a random one, or the plain layout with a
 * loaded prefab or sprite. When shown, coroutines cycle the featured card and redraw the rotation
 * countdown, each only if the model calls for it. Tapping the featured card lists all featured
 * cards; tapping a card in the plain prefab opens a preview popup that is loaded once in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using LanviMex.Utils;
using LanviMex.Data;
using System.Linq;
using static DorvaDex.AbstractManagers;

public class SaleItemPopup : Popup
{
	/// <summary>
	/// Set by Init; OnShow reads it, so Init must run before the popup is shown.
	/// </summary>
	public ServiceStoreItemData model { get; private set; }
    public TextMeshPro ItemNameText;
    public tk2dSlicedSprite ItemNameFrame;
    public TextMeshPro ItemDescription;
    public ShopCostDisplay[] CostDisplays;
    public tk2dSprite ItemImage;
    public AssetPrefab Prefab;
    public tk2dSlicedSprite Frame;
    public GameObject MaxFusionPreviewPopupPrefab;
    public GameObject Content, ContentV2, NewTag;
    public TextMeshPro PackDescription, PackDescription2;
    public AssetPrefab PackAsset;
    public TextMeshPro RotationTimeText;

	private string originTracking;
	private MaxFusionPreviewPopup maxPreviewPopup;

    void Awake()
    {
        maxPreviewPopup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
        maxPreviewPopup.DontDestroyOnHide = true;
    }

    void OnDestroy()
    {
        Destroy(maxPreviewPopup.gameObject);
    }

    public SaleItemPopup Init(ServiceStoreItemData item, string shopTabName = "")
	{
        base.Init();

		model = item;
		this.originTracking = shopTabName;

        this.ItemNameText.text = model.Name;
        // Lays the text out now so the first line's extents are current. The width is that line's
        // extent plus the left and right margins, times 100, with a floor of 105: 1.5 gives 150,
        // 0.8 gives 105.
        this.ItemNameText.ForceMeshUpdate();
        float textSize = this.ItemNameText.textInfo.lineInfo[0].lineExtents.max.x - this.ItemNameText.textInfo.lineInfo[0].lineExtents.min.x;
        textSize += this.ItemNameText.textContainer.margins.x + this.ItemNameText.textContainer.margins.z;
        this.ItemNameFrame.dimensions = new Vector2(Mathf.Max(textSize * 100, 105.0f), this.ItemNameFrame.dimensions.y);
        this.ItemDescription.text = model.Desc;

		foreach(ShopCostDisplay costDisplay in CostDisplays)
		{
			costDisplay.ShowCost(model);
		}
        // Hidden by default; only the feature layout turns it on.
        NewTag.gameObject.SetActive(false);
        if (model.IsDisplayV2 && model.Feature != null)
        {
            Content.gameObject.SetActive(false);
            ContentV2.gameObject.SetActive(true);
            PackDescription.text = model.Desc;
            PackDescription2.text = model.Desc2;
            // The frame sits at y 3.0 in the feature layout and at y 2.0 in the plain one.
            Frame.transform.localPosition = new Vector3(0, 3.0f, 0);

            PackAsset.LoadAsset(new ServiceAssetPrefabData() { assetName = "Card", assetScale = 0.5f }, "Prefabs/", "Prefabs/LoadWheel");

            if (model.RotationTime > 0)
            {
                RotationTimeText.gameObject.SetActive(true);
                RotationTimeText.text = LocalizationUtil.LocalizeUI("Cards will rotate in:");
            }
            else
            {
                RotationTimeText.gameObject.SetActive(false);
            }

            _featureCard = PackAsset.GetComponentInChildren<CardViewFull>();
            // A card qualifies if its rarity lies within RarityMin and RarityMax, where a bound of
            // 0 or less is ignored. When Sets is non-empty its set must be listed, and when Traits
            // is non-empty it must share at least one trait.
            _featureCards = Managers.Card.GetAllCards().Where(x=> 
            {
                if (model.Feature.RarityMin > 0 && x.Rarity < model.Feature.RarityMin)
                {
                    return false;
                }
                if (model.Feature.RarityMax > 0 && x.Rarity > model.Feature.RarityMax)
                {
                    return false;
                }
                if (model.Feature.Sets.Count > 0 && !model.Feature.Sets.Contains(x.CardSet))
                {
                    return false;
                }
                if (model.Feature.Traits.Count > 0 && model.Feature.Traits.Intersect(x.Traits).Count() == 0)
                {
                    return false;
                }
                return true;
            }).OrderBy(x=> {
                if (model.Feature.Traits.Count > 0)
                {
                    var middle = model.Feature.Traits.Intersect(x.Traits).First();
                    var index = model.Feature.Traits.IndexOf(middle);
                    return (10 + index)  + "-" + (99 - x.Rarity) + "-" + x.Name;
                }
                else
                {
                    var isNew = (DorvaDex.AbstractManagers.GameTime.seconds - x.ReleaseTime) < (2 * 7 * 86400);                    
                    return (isNew ? "new-" : "old-") + (99 - x.Rarity) + "-" + x.Name;
                }
            }).ToList();
            _featureCard.GetComponent<tk2dUIItem>().OnClick += OnFeatureClick;

            // Random.Range with ints excludes the upper bound, so the list must be non-empty for
            // this index to be valid.
            var r = _featureCards[UnityEngine.Random.Range(0, _featureCards.Count)];
            _featureCard.initialize(r);
            // The tag shows only for cards released less than 2*7*86400 seconds (14 days) ago.
            NewTag.gameObject.SetActive((DorvaDex.AbstractManagers.GameTime.seconds - r.ReleaseTime) < (2 * 7 * 86400));
        }
        else 
        {
            Content.gameObject.SetActive(true);
            ContentV2.gameObject.SetActive(false);

            Frame.transform.localPosition = new Vector3(0, 2.0f, 0);
            // Plain layout: a loaded prefab whose card view opens the preview on tap, or else the
            // Picture sprite.
            if (model.AssetPrefab != null)
            {
                this.Prefab.gameObject.SetActive(true);
                this.ItemImage.gameObject.SetActive(false);

                this.Prefab.SetCallback((go) =>
                {
                    CardViewFull cardView = go.GetComponentInChildren<CardViewFull>();
                    if (cardView != null)
                    {
                        cardView.GetComponent<BoxCollider>().enabled = true;
                        cardView.GetComponent<tk2dUIItem>().OnClickUIItem += this.OnCardClick;
                    }
                });
                this.Prefab.LoadAsset(model.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
            }
            else
            {
                this.Prefab.gameObject.SetActive(false);
                this.ItemImage.gameObject.SetActive(true);
                ScreenUtil.SetSprite(this.ItemImage, model.Picture, "pack1");
            }
        }

		ScreenUtil.ChangeLayerWithChildren(this.Prefab.gameObject, this.Prefab.gameObject.layer);

		this.trackNavAction("navigate");

		return this;
    }

	/// <summary>
	/// Touch is disabled and the popup hidden before the activate event is logged and the purchase
	/// is handed to the store with the origin tab.
	/// </summary>
	public void OnBuyItem()
    {
		this.IsTouchEnabled = false;
		Hide();
		this.trackNavAction("activate");
		Managers.Store.BuyItem(model, this.originTracking, (response)=>
		{
		});
    }

	private string getNavIdentifier()
	{
		if(model.ItemID > 0)
		{
			return "item_id=" + model.ItemID;
		}
		else if(!string.IsNullOrEmpty(model.ProductID))
		{
			return model.ProductID;
		}

		return model.Name;
	}

	private void trackNavAction(string actionStr)
	{			
		var data = new Dictionary<string, object>();
		data.Add("nav_element_name", "sale_item_popup");
		data.Add("sub_nav_element_name", this.getNavIdentifier());
		data.Add("origin", this.originTracking);
		data.Add("result", actionStr);

		Managers.Analytics.SendBasicEvent("nav_actions", data);
	}

	public void OnCardClick(tk2dUIItem item)
	{
		var cardView = item.GetComponent<CardViewFull>();

		if(cardView != null)
		{
			maxPreviewPopup.Init(new ServiceCardData(cardView.cardID, cardView.level), cardView).Show();
		}
	}

    /// <summary>
    /// Feature cycling uses the same condition Init used to pick the feature layout, so the
    /// featured card fields are set whenever it starts.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        if (model.IsDisplayV2 && model.Feature != null) 
        {
            StartCoroutine(FeatureCycle());
        }
        if (model.RotationTime > 0)
        {
            StartCoroutine(RotationTimer());
        }
    }

    private CardViewFull _featureCard;
    private List<LanviMex.Data.Card> _featureCards;
    /// <summary>
    /// Every two seconds it picks a random featured card, which may be the same one again. It
    /// requests that card's asset bundle and waits for loading before showing it, so each step
    /// takes two seconds plus the load time.
    /// </summary>
    private System.Collections.IEnumerator FeatureCycle()
    {
        while (true)
        {
            yield return new WaitForSeconds(2.0f);
            var card = _featureCards[UnityEngine.Random.Range(0, _featureCards.Count)];
            Managers.Assets.loadBundle(card.BundleID);
            yield return StartCoroutine(Managers.Assets.WaitForLoading());
            _featureCard.initialize(card);
            NewTag.gameObject.SetActive((DorvaDex.AbstractManagers.GameTime.seconds - card.ReleaseTime) < (2 * 7 * 86400));
        }
    }

    /// <summary>
    /// Lists the ids of every featured card, in sorted order.
    /// </summary>
    private void OnFeatureClick()
    {
        Managers.Popup.Load<CardListPopup>().Init(_featureCards.ConvertAll(x=>x.ID)).Show();
    }

    /// <summary>
    /// RotationTime is treated as an absolute game time, e.g. 5000 at time 4400 shows 600 seconds
    /// left, with "Cards will rotate in:" as the prefix.
    /// </summary>
    private System.Collections.IEnumerator RotationTimer() 
    {
        while (true) 
        {
            ScreenUtil.ShowCountdown(this.RotationTimeText, model.RotationTime - GameTime.seconds, string.Empty, LocalizationUtil.LocalizeUI("Cards will rotate in:") + " ", false, false);
            yield return new WaitForSeconds(1f);
        }
    }
}
