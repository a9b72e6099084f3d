/*
 * Shows a two-tab popup: one tab lists challenge events as tappable entries, and the other lists
 * store items flagged as challenge items, with currency bars for the distinct currencies those
 * items cost. Awake subscribes ReloadRewards and RefreshChallenges to messenger events so each
 * list rebuilds itself when store items or events change, and OnDestroy removes the same two
 * listeners. Init builds both lists and then applies the current tab, while OnShow rebuilds only
 * the challenge list. Each reward entry's buy click goes to one of three handlers, chosen by the
 * item's kind.
 */
using Soomla.Store;
using System.Collections.Generic;
using LanviMex.Data;
using System.Linq;
using UnityEngine;
using System;

public class ChallengesPopup : Popup
{    
    public TMPro.TextMeshPro NoChallengesMessage;
    public TMPro.TextMeshPro NoRewardsMessage;
    public tk2dUIScrollableArea ChallengesScroller;
    public tk2dUILayoutContainerSizer ChallengesContainer;
    public tk2dUIScrollableArea RewardsScroller;
    public tk2dUILayoutContainerSizer RewardsContainer;
    public ChallengeCurrencyBar[] CurrencyBars;
    public tk2dUIToggleButtonGroup Tabs;
    public GameObject ChallengesPanel;
    public GameObject RewardsPanel;
    public GameObject ChallengeEntryPrefab;
    public GameObject CardpoolPopupPrefab;
    /// <summary>
    /// Distinct ItemCostID values of the listed challenge items, in order of first appearance after
    /// sorting by priority; rebuilt on every reload and matched by index to CurrencyBars.
    /// </summary>
    List<int> currencyItemIDs;

    void Awake()
    {
        // Each listener added here is removed in OnDestroy with the same method, so the
        // subscriptions stay balanced over the popup's life.
        Messenger.AddListener("STORE_ITEMS_UPDATED", ReloadRewards);
        Messenger.AddListener("EVENTS_UPDATED", RefreshChallenges);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("STORE_ITEMS_UPDATED", ReloadRewards);
        Messenger.RemoveListener("EVENTS_UPDATED", RefreshChallenges);
    }

    new public ChallengesPopup Init()
    {
        base.Init();
        RefreshChallenges();
        ReloadRewards();
        // Runs after both lists are filled, so the panel for the current Tabs.SelectedIndex is
        // shown with its content already built.
        OnTabChange();
        return this;
    }

    public void OnTabChange()
    {
        // Index 0 shows challenges and 1 shows rewards; any other index leaves both panels as they
        // were.
        switch(Tabs.SelectedIndex)
        {
            case 0:
                showChallenges();
                break;
            case 1:
                showRewards();
                break;
        }
    }
    
    void showChallenges()
    {
        hideAllPanels();
        ChallengesPanel.SetActive(true);
    }
    
    void showRewards()
    {
        hideAllPanels();
        RewardsPanel.SetActive(true);
    }
    
    void hideAllPanels()
    {
        // Both panels are turned off first, so after showChallenges or showRewards exactly one
        // panel is active.
        ChallengesPanel.SetActive(false);
        RewardsPanel.SetActive(false);
    }
    
    void ReloadRewards()
    {
        // Recreated so currency IDs from an earlier reload do not carry over.
        currencyItemIDs = new List<int>();
        List<ServiceStoreItemData> items = Managers.Store.GetAllItems();
        RewardsContainer.Clear();
        // Sorted ascending by Priority before building; OrderBy is stable, so items with equal
        // priority keep the store's order, and this order also sets which currency gets the first
        // bar.
        items = items.OrderBy(x => x.Priority).ToList();
        int numRewards = 0;
        foreach (ServiceStoreItemData item in items)
        {
            if (item.IsChallengeItem)
            {
                if (!currencyItemIDs.Contains(item.ItemCostID))
                {
                    currencyItemIDs.Add(item.ItemCostID);
                }
                ShopItemView entry = ShopItemView.Instantiate(item); 
                entry.name = "ShopItem " + item.ItemID;
                // The gacha check comes first, so an item that is a card gacha and also has
                // HeroXPID above zero opens the card pool, not the hero info.
                if (item.IsChallengeCardGacha)
                {
                    entry.OnBuyClick = ShowCardpool;
                }
                else if (item.HeroXPID > 0)
                {
                    entry.OnBuyClick = ShowHeroInfo;
                }
                else
                {
                    entry.OnBuyClick = OnBuyItemClick;
                }
                entry.transform.SetParent(RewardsContainer.transform, false);
                RewardsContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                numRewards++;
            }
        }
        // The scroll length is taken from the container's inner width once all entries are added.
        RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x;
        
        NoRewardsMessage.gameObject.SetActive(numRewards==0);
        foreach(ChallengeCurrencyBar bar in CurrencyBars)
        {
            bar.gameObject.SetActive(false);
        }
        // Every bar is hidden first, then only the first min(currencies, bars) are initialized:
        // with 3 currencies and 2 bars the third currency gets no bar, and with 1 currency and 2
        // bars the second bar stays hidden.
        int currencyMin = Mathf.Min(currencyItemIDs.Count, CurrencyBars.Length);
        for(int i = 0; i < currencyMin; ++i)
        {
            CurrencyBars[i].initialize(currencyItemIDs[i]);
        }
    }
    
    void RefreshChallenges()
    {
        ChallengesContainer.Clear();
        
        int numChallenges = 0;
        foreach(ServiceEventData evt in Managers.Challenge.GetChallengeEvents())
        {
            // An expired cycling event triggers a cycling update whose callback rebuilds the whole
            // list, but the expired event is still added in this pass.
            if (evt.IsCycling && evt.EndTime < DorvaDex.AbstractManagers.GameTime.seconds)
            {
                Managers.Events.UpdateCyclingChallenges(()=>
                    {
                        RefreshChallenges();
                    });
            }
            GameObject entryObj = Instantiate(ChallengeEntryPrefab);
            ChallengeEntry entry = entryObj.GetComponent<ChallengeEntry>();
            entry.initialize(evt);
            // The lambda captures this iteration's entry, so each tap opens EventInfoPopup for its
            // own entry's model.
            entry.SetOnTap(()=>
                {
                    Managers.Popup.Load<EventInfoPopup>().Init(entry.model).Show();                    
                });
            ChallengesContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            numChallenges++;
        }
        ChallengesScroller.ContentLength = ChallengesContainer.GetInnerSize().x;
        NoChallengesMessage.gameObject.SetActive(numChallenges==0);
        // The message text is replaced whenever the player is below the unlock level, though it is
        // visible only when the list is empty; for example, an unlock level of 5 gives "Reach
        // level 5 to unlock challenges!" after localization.
        int levelRequirement = Managers.Player.ConfigData.ChallengeUnlockLevel;
        if (Managers.Player.Level < levelRequirement)
        {
            string message = LanviMex.Utils.LocalizationUtil.LocalizeMessage("Reach level {x} to unlock challenges!", "Challenge Level Message");
            message = message.Replace("{x}", levelRequirement.ToString());
            NoChallengesMessage.text = message;
        }
    }
    
    void OnBuyItemClick(ServiceStoreItemData item)
    {
        if (item.DisplayRewardList)
        {
            Managers.Popup.Load<SaleBundleListPopup>().Init(item, "challenges_popup").Show();
        }
        else
        {
            Managers.Popup.Load<SaleItemPopup>().Init(item, "challenges_popup").Show();
        }
    }

    void ShowHeroInfo(ServiceStoreItemData item)
    {
        trackNavAction("navigate", item.Name, string.Empty);
        LeaderSalePopup heroPopup = Managers.Popup.Load<LeaderSalePopup>().Init(new ServiceCardData(item.HeroXPID, 10), item, string.Empty);
        // The buy handler ignores its argument, hides the hero popup, then buys the item captured
        // from this call.
        heroPopup.OnBuyClick = (itemData) =>
        {
            heroPopup.Hide();
            Managers.Store.BuyItem(item, "challenges_popup");
        };
        heroPopup.Show();
    }

    void ShowCardpool(ServiceStoreItemData item)
    {
        trackNavAction("navigate", item.Name, string.Empty);
        CardpoolPopup pop = Managers.Popup.Load<CardpoolPopup>(CardpoolPopupPrefab).Init(item, string.Empty);
        pop.Show();
    }
    
    void trackNavAction(string actionStr, string elementName, string origin)
    {
        // All navigation events are reported under "challenges_popup", with the tapped element's
        // name as the sub element.
        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object> { { "nav_element_name", "challenges_popup" },
            { "sub_nav_element_name", elementName }, { "origin", origin }, { "result", actionStr } });
    }

    public override void OnShow()
    {
        // The challenge list is rebuilt before the base show logic runs, so it reflects current
        // events each time the popup appears.
        RefreshChallenges();
        base.OnShow();
    }
}
