/*
 * Shows the in-game shop popup, which builds one item view per store item, filters those views by
 * the selected tab and sends each purchase click to a handler chosen from the item's type. Init
 * records the analytics sources, reloads the items, picks a tab and then runs the tab-change path,
 * which tracks the tab and refilters. The store-update, currency-update and tutorial messages
 * re-enter the same reload, currency-refresh and tab-refresh methods. Full-screen mode swaps the
 * pop animations for slides, and NavigateAway decides which exit animation runs. Every tab change
 * and every hide sends a "nav_actions" analytics event that carries the click and origin sources
 * given to Init.
 */
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class ShopPopup : Popup
{
    // Integers required for tutorials
    public const int SHOP_TUTORIAL_1_ID = 400;
    /// <summary>
    /// Awake auto-completes the second tutorial once the first is complete.
    /// </summary>
    public const int SHOP_TUTORIAL_2_ID = 401;

    // Inspector variables
    public TextMeshPro NoItemsMessage;
    public TextMeshPro RegularBalance;
    public TextMeshPro PremiumBalance;
    public TextMeshPro MetaBalance;
    public tk2dUIScrollableArea ItemsScrollArea;
    public tk2dUILayoutContainer ItemsContainer;
    public tk2dUIToggleButtonGroup Tabs;
    public GameObject SoftCurrencyDisplay;
    public GameObject MetaCurrencyDisplay;

    // Prefabs
    public GameObject CardpoolPopupPrefab;
    public GameObject SaleItemPopupPrefab;

    /// <summary>
    /// Init sets this to true before it calls OnTabChange, so the first tab shown is tracked as
    /// well.
    /// </summary>
    private bool beginTracking;

    /// <summary>
    /// Holds Tabs.SelectedIndex as of the last RefreshTab, and is -1 until then, a value that hides
    /// every item.
    /// </summary>
    private int currentCategoryId = -1;

    /// <summary>
    /// Only ReloadItems writes this, and only ever to true. Init reads it after reloading to decide
    /// whether the featured tab can open.
    /// </summary>
    private bool hasFeaturedItems = false;
    private string clickTracking;
    private string originTracking;
    /// <summary>
    /// OnHide reports this as the element left when it is non-null. Init and OnTabChange reset it
    /// to null.
    /// </summary>
    private string selectedItem;

    /// <summary>
    /// These three flags choose the animations: fullScreen together with firstOpen gives the
    /// slide-in, and fullScreen together with navigatingAway gives the slide-out.
    /// </summary>
    private bool fullScreen = false;
    private bool firstOpen = false;
    private bool navigatingAway = false;

    private void Awake()
    {
        // Each listener added here must be removed with the same handler in OnDestroy, or a
        // destroyed popup would still receive messages.
        Messenger.AddListener("STORE_ITEMS_UPDATED", ReloadItems);
        Messenger.AddListener("PLAYER_CURRENCY_UPDATED", RefreshCurrency);
        Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

        if (Managers.Tutorial.IsTutorialComplete(SHOP_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(SHOP_TUTORIAL_2_ID))
        {
            Managers.Tutorial.AutoCompleteTutorial(SHOP_TUTORIAL_2_ID);
        }
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("STORE_ITEMS_UPDATED", ReloadItems);
        Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", RefreshCurrency);
        Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
    }

    private void StartTutorial()
    {
        // Tab 1 filters on the "cards" shop tab. RefreshTab applies the new filter at once,
        // because setting the index alone does not refilter here.
        Tabs.SelectedIndex = 1;
        RefreshTab();
    }

    private void OnTutorialAction(TutorialAction action)
    {
        switch (action.Name)
        {
            case "buyItem":
                // int.Parse throws on a non-numeric id. An id that has no view in the container
                // leaves itemView null, and the action is then ignored.
                var itemView = GetShopItemByID(int.Parse(action.Args["itemId"]));
                if (itemView != null)
                {
                    itemView.BuyClicked();
                }
                break;
        }
    }

    /// <summary>
    /// The items must be reloaded before the tab is chosen, because the fallback reads
    /// hasFeaturedItems. For example, tab 0 with no featured item opens tab 1 instead.
    /// </summary>
    public ShopPopup Init(int tab = 0, string clickSource = "shop", string originSource = "home_screen", bool fullScreen = false)
    {
        base.Init();
        clickTracking = clickSource;
        originTracking = originSource;
        beginTracking = true;
        selectedItem = null;

        this.fullScreen = fullScreen;
        firstOpen = true;
        navigatingAway = false;

        if (fullScreen)
        {
            // Full-screen mode drops the dimmed background and uses the custom slide in
            // PopInAnimation and PopOutAnimation.
            Background = Color.clear;
            PopAnimation = TPopAnimation.Custom;
            ShowSound = "UI/lanvimex_swipe";
            HideSound = "UI/lanvimex_swipe";
        }
        
        RefreshCurrency();
        
        if (Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.SetHighlightable(SoftCurrencyDisplay);
        }
        
        ReloadItems();
        if (tab == 0 && !hasFeaturedItems)
        {
            Tabs.SelectedIndex = 1;
        }
        else
        {
            Tabs.SelectedIndex = tab;
        }
        
        // This is called directly so that the opening tab gets the same tracking, tutorial event
        // and filtering as a user tab change.
        OnTabChange();

        return this;
    }

    public override AbstractGoTween PopInAnimation()
    {
        var chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;
        // The tweens are relative, so the popup starts at y=8, drops by 9 to y=-1 and then rises
        // by 1 to rest at y=0. Clearing firstOpen makes later shows of this instance use the scale
        // pop instead.
        if (fullScreen && firstOpen)
        {
            transform.localPosition = new Vector3(0, 8f, 0f);
            var full1 = new GoTween(transform, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -9f, 0f), true).setEaseType(GoEaseType.QuadIn));
            var full2 = new GoTween(transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, 1f, 0f), true).setEaseType(GoEaseType.QuadOut));
            chain.append(full1).append(full2);
            firstOpen = false;
        }
        else
        {
            // The popup scales from 0.5 up to 1.1 over 0.1s, then settles to 1 over 0.075s.
            transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            var scaleIn = new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f), false).setEaseType(GoEaseType.QuadIn));
            var scaleOut = new GoTween(transform, 0.075f, new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadOut));
            chain.append(scaleIn).append(scaleOut);
        }
        return chain;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        var chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;

        // The relative move slides the popup down by 8 over 0.2s. The flag is set only by
        // NavigateAway and is reset only by Init.
        if (fullScreen && navigatingAway)
        {
            var pos = new GoTween(transform, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -8f, 0f), true).setEaseType(GoEaseType.QuadIn));
            chain.append(pos);
        }
        else
        {
            // This reverses the pop-in: the popup grows to 1.1 and then shrinks to 0.5.
            var scaleOut = new GoTween(transform, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f), false).setEaseType(GoEaseType.QuadOut));
            var scaleIn = new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f), false).setEaseType(GoEaseType.QuadIn));
            chain.append(scaleOut).append(scaleIn);
        }

        return chain;
    }

    public void NavigateAway()
    {
        // The flag must be set before Hide so that PopOutAnimation, run during hiding, picks the
        // slide-out.
        navigatingAway = true;
        Hide();
    }

    public override void OnShow()
    {
        base.OnShow();
        // Balances and filters are reread on each show, because child popups opened from here can
        // change them while this one stays loaded.
        RefreshCurrency();
        RefreshTab();
    }

    private void RefreshCurrency()
    {
        RegularBalance.text = Managers.Player.SoftCurrency.ToString();
        PremiumBalance.text = Managers.Player.HardCurrency.ToString();

        // The meta balance panel shows only for a positive currency ID, but its text is updated
        // either way.
        MetaCurrencyDisplay.SetActive(Managers.Player.ConfigData.MetaCurrencyID > 0);
        MetaBalance.text = Managers.Items.GetNumItem(Managers.Player.ConfigData.MetaCurrencyID).ToString();
    }

    public void OnTabChange()
    {
        if (beginTracking)
        {
            trackNavAction("navigate", getTabName(Tabs.SelectedIndex), originTracking);
            // Only the featured tab and the cards tab raise the "shopOpened" tutorial event.
            if (Tabs.SelectedIndex == 0 || Tabs.SelectedIndex == 1)
            {
                Managers.Tutorial.EventTriggered("shopOpened", null);
            }
        }
        selectedItem = null;
        RefreshTab();
    }

    /// <summary>
    /// Rebuilds every view from the store data. Items are sorted by ascending Priority, and OrderBy
    /// keeps equal priorities in store order.
    /// </summary>
    private void ReloadItems()
    {
        var items = Managers.Store.GetAllItems();

        ItemsContainer.Clear();

        // Order by priority
        items = items.OrderBy(x => x.Priority).ToList();

        // Create new items
        foreach (ServiceStoreItemData item in items)
        {
            var view = ShopItemView.Instantiate(item);

            view.name = "ShopItem " + item.ItemID;

            if (Managers.Tutorial.IsActive)
            {
                Managers.Tutorial.SetHighlightable(view.gameObject);
            }

            // The first matching branch wins. For example, an item that is both a card gacha and
            // premium opens the cardpool popup, not the sale item popup.
            if (item.IsCardGacha)
            {
                view.OnBuyClick = ShowCardpool;
            }
            else if (item.IsOfferwall)
            {
                view.OnBuyClick = ShowOfferwall;
            }
            else if (item.DisplayRewardList)
            {
                view.OnBuyClick = ShowSaleBundle;
            }
            else if (item.HeroXPID > 0)
            {
                view.OnBuyClick = ShowHeroInfo;
            }
            else if (item.IsPremium || item.IsIAP || item.IsItemCost)
            {
                view.OnBuyClick = ShowSaleItem;
            }
            else
            {
                view.OnBuyClick = OnBuyItemClick;
            }

            // Every view is created whatever its tab, and RefreshTab later hides the views that do
            // not belong to the current tab.
            if (item.IsFeatured)
            {
                hasFeaturedItems = true;    
            }
            
            view.transform.SetParent(ItemsContainer.transform, false);
            ItemsContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // Passing false keeps the scroll position, so a background store update does not jump the
        // list back to the start.
        RefreshTab(false);
    }

    /// <summary>
    /// Shows only the children whose item belongs to the current tab. Index 4 and above show
    /// everything, and the counted total drives the empty message.
    /// </summary>
    void RefreshTab(bool scrollerToFront = true)
    {
        currentCategoryId = Tabs.SelectedIndex;

        // Count how many items in this tab
        int itemCount = 0;
        foreach (Transform child in ItemsContainer.transform)
        {
            if (Managers.Tutorial.IsActive)
            {
                Managers.Tutorial.SetHighlightable(child.gameObject);
            }

            var view = child.GetComponent<ShopItemView>();
            // This assumes each child of the container carries a ShopItemView.
            ServiceStoreItemData item = view.model;

            bool show;

            switch (currentCategoryId)
            {
                case -1:
                    show = false;
                    break;
                case 0:
                {
                    show = item.InShopTab("featured");
                    break;
                }
                case 1:
                    show = item.InShopTab("cards");
                    break;
                case 2:
                    show = item.InShopTab("gems");
                    break;
                case 3:
                    show = item.InShopTab("items");
                    break;
                default:
                    show = true;
                    break;
            }

            if (show)
            {
                itemCount++;
            }

            child.gameObject.SetActive(show);
        }

        NoItemsMessage.gameObject.SetActive(itemCount == 0);

        // The visible set has changed, so the container layout and the scroll length must be
        // recomputed.
        RefreshScrollers(scrollerToFront);
    }

    void RefreshScrollers(bool scrollerToFront)
    {
        ItemsContainer.Refresh();
        // The scroll length comes from the container's inner width, which counts only the views
        // still active.
        ItemsScrollArea.ContentLength = ItemsContainer.GetInnerSize().x;

        if (scrollerToFront)
        {
            // Only x is reset, which returns a horizontal list to its start and keeps y and z.
            var pos = ItemsScrollArea.contentContainer.transform.localPosition;
            pos.x = 0;
            ItemsScrollArea.contentContainer.transform.localPosition = pos;
        }

    }

    /// <summary>
    /// A linear scan returns the first view whose ItemID matches, hidden views included, or null
    /// when none does.
    /// </summary>
    ShopItemView GetShopItemByID(int itemID)
    {
        ShopItemView result = null;
        foreach (Transform child in ItemsContainer.transform)
        {
            var view = child.GetComponent<ShopItemView>();

            if (view.model.ItemID == itemID)
            {
                result = view;
                break;
            }
        }
        return result;
    }

    void ShowOfferwall(ServiceStoreItemData item)
    {
        // The offerwall opens only from the message's callback, after the player dismisses the
        // delay notice.
        Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Offerwall Gems may be delayed. Please be patient.", "Offerwall Delay Message"), null, (x) => Managers.Supersonic.OpenOfferwall());
    }

    void OnBuyItemClick(ServiceStoreItemData item)
    {
        Managers.Store.BuyItem(item, getTabName(Tabs.SelectedIndex));
    }

    void ShowHeroInfo(ServiceStoreItemData item)
    {
        LeaderSalePopup popup = Managers.Popup.Load<LeaderSalePopup>(null).Init(new ServiceCardData(item.HeroXPID, 10), item);
        // The hero popup's purchase goes back through OnBuyItemClick, so it is bought with the
        // current tab name like a direct buy.
        popup.OnBuyClick = OnBuyItemClick;
        popup.Show();
    }

    void ShowCardpool(ServiceStoreItemData item)
    {
        // Each sub-popup logs the item name as the element and the current tab as its origin.
        trackNavAction("navigate", item.Name, getTabName(Tabs.SelectedIndex));
        var popup = Managers.Popup.Load<CardpoolPopup>(CardpoolPopupPrefab).Init(item, getTabName(Tabs.SelectedIndex));
        popup.Show();
    }

    void ShowSaleBundle(ServiceStoreItemData item)
    {
        trackNavAction("navigate", item.Name, getTabName(Tabs.SelectedIndex));
        var popup = Managers.Popup.Load<SaleBundleListPopup>(null).Init(item, getTabName(Tabs.SelectedIndex));
        popup.Show();
    }

    void ShowSaleItem(ServiceStoreItemData item)
    {
        trackNavAction("navigate", item.Name, getTabName(Tabs.SelectedIndex));
        var popup = Managers.Popup.Load<SaleItemPopup>(SaleItemPopupPrefab).Init(item, getTabName(Tabs.SelectedIndex));
        popup.Show();
    }

    /// <summary>
    /// The scroll length is recomputed before the exit event is sent. With a selected item, the
    /// item is the element and the tab is the origin; otherwise the tab is the element and the Init
    /// origin is used.
    /// </summary>
    public override void OnHide()
    {
        RefreshScrollers(false);
        if( selectedItem != null )
        {
            trackNavAction("exit", selectedItem, getTabName(Tabs.SelectedIndex));
        }
        else
        {
            trackNavAction("exit", getTabName(Tabs.SelectedIndex), originTracking);
        }
        base.OnHide();
    }

    /// <summary>
    /// Tab 3 and every other index map to an empty string.
    /// </summary>
    string getTabName(int tabIndex)
    {
        switch (tabIndex)
        {
            case 0:
                return "featured_items";
            case 1:
                return "card_packs";
            case 2:
                return "gems";
            default:
                return string.Empty;
        }
    }

    void trackNavAction(string actionStr, string elementName, string origin)
    {
        // clickTracking from Init is always sent as the top-level element name.
        Managers.Analytics.SendBasicEvent("nav_actions", 
                                               new Dictionary<string, object> { 
                                                    {"nav_element_name", clickTracking}, 
                                                    {"sub_nav_element_name", elementName},
                                                    {"origin", origin},
                                                    {"result", actionStr}
                                               });
    }
}
