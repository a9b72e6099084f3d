/*
 * Displays the player's inventory as a scrollable list of item views with a detail panel and a use
 * button, rebuilt in full whenever the "ITEM_INVENTORY_UPDATED" message fires. Refresh destroys
 * the old views, sorts items by their Order value, moves certain stones to the front while their
 * tutorial is unfinished, builds one view per item and selects the first. ShowItemDetails records
 * the selected item ID, which UseItem later reads to choose how to use it: through an ad or loot
 * boost for ad crates, by moving to the research screen for research boosts, or by a direct use
 * request for anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemsPopup : Popup
{
    public tk2dUIScrollableArea ItemsScroller;
    public tk2dUILayoutContainerSizer ItemsContainer;
    public ItemView SelectedItemView;
    public GameObject UseItemButton;
    public GameObject ItemPrefab;

    /// <summary>
    /// Views currently in the container, in display order; rebuilt by each Refresh.
    /// </summary>
    private List<ItemView> items;
    /// <summary>
    /// Set by ShowItemDetails and read by UseItem.
    /// </summary>
    private int selectedItemID;


    /// <summary>
    /// Each stone item ID below is paired with the tutorial ID of the same rarity; the pair decides
    /// both tutorial events and the front-of-list promotion.
    /// </summary>
    const int EPIC_STONE_TUTORIAL_ID = 701;
    const int LEGENDARY_STONE_TUTORIAL_ID = 702;
    const int MYTHIC_STONE_TUTORIAL_ID = 703;

    const int EPIC_STONE_ITEM_ID = 200002;
    const int LEGENDARY_STONE_ITEM_ID = 200003;
    const int MYTHIC_STONE_ITEM_ID = 200001;

    /// <summary>
    /// Subscribing in Awake means every inventory change rebuilds the list, even while the popup is
    /// hidden; OnDestroy removes the listener so a destroyed popup is never called.
    /// </summary>
    void Awake()
    {
        Messenger.AddListener("ITEM_INVENTORY_UPDATED", this.Refresh);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", this.Refresh);
    }

    void SetupItemsList()
    {
        if (items == null)
        {
            items = new List<ItemView>();
        }
    }

    /// <summary>
    /// Removes each view from the layout before destroying its object, then empties the list, so
    /// the container and items stay in step.
    /// </summary>
    void ClearItemsList()
    {
        if (items != null)
        {
            for (var i = 0; i < items.Count; i++)
            {
                var itemView = items[i];
                ItemsContainer.RemoveLayout(itemView.GetComponent<tk2dUILayout>());

                UnityEngine.Object.Destroy(itemView.gameObject);
            }

            items.Clear();
        }
    }

    /// <summary>
    /// Builds the list straight away so the content is ready before the popup is shown.
    /// </summary>
    public ItemsPopup Init(int highlightedItemID = -1)
    {
        // call parent class implementation of Init()
        base.Init();
        Refresh();
        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();
        // Opening the popup clears the new-items marker.
        Managers.Items.HasNewItems = false;
        Managers.Tutorial.EventTriggered("inventoryOpened");

        // Each stone check fires its tutorial event only when the player holds at least one stone
        // of that kind and the matching tutorial is not complete.
        if (Managers.Items.GetNumItem(MYTHIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(MYTHIC_STONE_TUTORIAL_ID))
        {
            Managers.Tutorial.EventTriggered("inventoryHasMythicStones");
        }

        if (Managers.Items.GetNumItem(EPIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(EPIC_STONE_TUTORIAL_ID))
        {
            Managers.Tutorial.EventTriggered("inventoryHasEpicStones");
        }

        if (Managers.Items.GetNumItem(LEGENDARY_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(LEGENDARY_STONE_TUTORIAL_ID))
        {
            Managers.Tutorial.EventTriggered("inventoryHasLegendaryStones");
        }
    }

    void Refresh()
    {
        // Clear first and then make sure the list exists, so a first call with no list yet works
        // too.
        this.ClearItemsList();
        this.SetupItemsList();

        var sortedItems = Managers.Items.GetAllUserItems().OrderBy(x => x.Order).ToList();

        //Force show stones first if user has them but didn't complete their tutorial
        if (Managers.Items.GetNumItem(MYTHIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(MYTHIC_STONE_TUTORIAL_ID))
        {
            // The break after moving the item is needed: going on with this loop after Remove and
            // Insert would change the list during enumeration and throw.
            foreach (var userItem in sortedItems)
            {
                if (userItem.ItemID == MYTHIC_STONE_ITEM_ID)
                {
                    sortedItems.Remove(userItem);
                    sortedItems.Insert(0, userItem);
                    break;
                }
            }
        }

        // Later promotions are inserted ahead of earlier ones, so with all three pending the front
        // order ends as legendary, epic, mythic, then the rest by Order.
        if (Managers.Items.GetNumItem(EPIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(EPIC_STONE_TUTORIAL_ID))
        {
            foreach (var userItem in sortedItems)
            {
                if (userItem.ItemID == EPIC_STONE_ITEM_ID)
                {
                    sortedItems.Remove(userItem);
                    sortedItems.Insert(0, userItem);
                    break;
                }
            }
        }

        if (Managers.Items.GetNumItem(LEGENDARY_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(LEGENDARY_STONE_TUTORIAL_ID))
        {
            foreach (var userItem in sortedItems)
            {
                if (userItem.ItemID == LEGENDARY_STONE_ITEM_ID)
                {
                    sortedItems.Remove(userItem);
                    sortedItems.Insert(0, userItem);
                    break;
                }
            }
        }

        //Display the items
        foreach (var item in sortedItems)
        {
            // Mythic fragments never get a view of their own.
            if (item.IsMythicFragment)
                continue;

            var itemView = (Instantiate(ItemPrefab) as GameObject).GetComponent<ItemView>();
            itemView.initialize(item);
            // Tapping a view's info shows that item in the detail panel.
            itemView.SetOnShowInfo(delegate(ServiceItemData itemData)
            {
                ShowItemDetails(itemData);
            });
            // The name includes the item ID, and each view is registered with the tutorial system
            // for highlighting.
            itemView.name = "Item " + item.ItemID;

            Managers.Tutorial.SetHighlightable(itemView.gameObject);
            ItemsContainer.AddLayout(itemView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            items.Add(itemView);
        }

        // Scroll length is the container's inner height after all views are added.
        ItemsScroller.ContentLength = ItemsContainer.GetInnerSize().y;

        if (items.Count > 0)
        {
            // Selects the first view in display order; an empty inventory clears the detail panel
            // and hides the use button.
            items[0].ShowInfo();
        }
        else
        {
            ShowItemDetails(null);
        }
    }

    public void ShowItemDetails(ServiceItemData itemData)
    {
        if (itemData == null)
        {
            // The null case empties the detail view and leaves selectedItemID unchanged.
            SelectedItemView.initialize((ServiceItemData)null);
            UseItemButton.SetActive(false);
            return;
        }

        selectedItemID = itemData.ItemID;

        SelectedItemView.initialize(itemData);
        // The use button is shown only for items marked usable.
        UseItemButton.SetActive(itemData.IsUsable);

        foreach (var item in items)
        {
            // Marks the selection: the view whose ID matches gets a yellow frame and all others
            // blue.
            item.Frame.SetSprite(item.itemID == itemData.ItemID ? "btn_yellow" : "btn_blue");
        }
    }

    public void HideItemDetails()
    {
    }

    /// <summary>
    /// Each branch returns, so exactly one path runs per tap.
    /// </summary>
    public void UseItem()
    {
        var item = Managers.Items.GetItem(selectedItemID);
        if (item.IsAdCrate)
        {
            //check if user has boost, if has boost, activate
            if (Managers.Player.UserData.LootBoostActive)
            {
                var loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Processing...", "Processing"));
                Managers.Items.UseAdLockedItem(item.ItemID, (a) =>
                {
                    loading.Hide();
                });
                return;
            }

            //check if user has ad available, if available, activate
            if (Managers.Supersonic.rewardedVideoAvailability)
            {
                // pause music
                Managers.Audio.PauseMusic(); // Pauses the current music

                // show ad offer if player Supersonic Rewarded Video Ad is availability.
                Managers.Supersonic.StartRewardVideo("Items Popup", "AdRewardCrate", () =>
                {
                    Managers.Audio.ResumeMusic();
                    Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.LocalizeMessage("Thanks for watching! Your reward has been unlocked!", "Ad Crate Unlocked Message"), null, (a) =>
                    {
                        var loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Processing...", "Processing"));
                        Managers.Items.UseAdLockedItem(item.ItemID, (b) =>
                        {
                            loading.Hide();
                        });

                    }, 0f, 0f);
                });
                return;
            }

            //user doesn't have boost nor ad, notify user
            Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty));
            return;
        }

        //research boost, go to the research screen
        if (item.IsResearchBoost)
        {
            // Touch stays off here because the popup is left for the research screen.
            this.IsTouchEnabled = false;
            Managers.Screen.NavigateTo(TScreen.Research);
            return;
        }

        {
            var loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Processing...", "Processing"));
            // Any other item uses one unit; the loading popup is hidden when the reply arrives,
            // and the inventory message then rebuilds the list.
            Managers.Items.UseItem(selectedItemID, 1, (a) =>
            {
                loading.Hide();
            });
        }
    }
}
