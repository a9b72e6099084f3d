/*
 * Builds and plays an animated reward reveal. Init turns reward data, or a plain list of card IDs,
 * into one wrapped display object per reward, parks them hidden under the scroll area's content
 * container, and starts loading an opening animation. On the first OnAfterShow after Init,
 * ShowRoutine waits for that load, plays the opening effect, then scrolls to and reveals each item
 * in turn with rarity-dependent animation and sound, and finally enables a button set chosen from
 * the store item and flow flags. OnScroll sizes and layers items by their distance from the scroll
 * position, and OnHide can delay the base hide until a leader unlock sequence ends.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;
using Spine;
using Spine.Unity;

public class RewardPopup : Popup
{
    public TextMeshPro Title;
    public AssetPrefab BannerAsset;
    public tk2dUIScrollableArea ScrollArea;
    public AssetPrefab OpenAnimationContainer;
    public GameObject ContinueContainer;
    public GameObject BuyContinueContainer;
    public GameObject CloseContainer;

    public GameObject OpenBoxPrefab;
    public GameObject ItemDropPrefab;
    public GameObject CardPrefab;
    public GameObject ItemPrefab;
    public GameObject XPPrefab;
    public GameObject SalvagePrefab;
    public GameObject SoftCurrencyPrefab;
    public GameObject HardCurrencyPrefab;
    public GameObject ArenaRatingPrefab;
    public GameObject EventPointsPrefab;
    public GameObject LeaderTokenPrefab;
    public GameObject MythicFragmentPrefab;
    public GameObject CardInfoPopupPrefab;

    private CardInfoPopup _InfoPopup;
    /// <summary>
    /// Created on first access from CardInfoPopupPrefab and marked to survive hiding, so one
    /// instance is reused for every card tap; OnDestroy destroys it together with this popup.
    /// </summary>
    public CardInfoPopup InfoPopup
    {
        get
        {
            if (_InfoPopup == null)
            {
                _InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
                _InfoPopup.DontDestroyOnHide = true;
            }
            return _InfoPopup;
        }
        private set
        {
            _InfoPopup = value;
        }
    }

    /// <summary>
    /// Indexed directly by a card's rarity value; a null entry means that rarity gets no glow
    /// effect, but the array must still be long enough for every rarity a reward can carry.
    /// </summary>
    public GameObject[] CardRarityPrefabs;

    /// <summary>
    /// Wrapper containers made by AddItem, in reveal order; an item's index also fixes its x
    /// position (index * _itemLength) and the scroll value it is centered at.
    /// </summary>
    private List<GameObject> _items = new List<GameObject>();
    private ServiceStoreItemData _storeItem;
    private ServiceAnimatedPrefabData _openEffect;
    private bool _spawnBox;
    private string _boxOpenSound;
    /// <summary>
    /// Width of one reward slot in scroll units; ShowRoutine sets content length to count times
    /// this and the visible length to one slot.
    /// </summary>
    private float _itemLength = 3.3f;
    /// <summary>
    /// Guards ShowRoutine so the reveal runs only once per Init, even if OnAfterShow is called
    /// again later.
    /// </summary>
    private bool _isFirstShow = true;
    private bool _closeOnContinue;
    private bool _showOpenEffect;

    public bool isTutorialFlow { get; set;} 
    public bool isPostBattleFlow { get; set;} 
    public bool buyMoreClicked { get; private set; }
    /// <summary>
    /// Set by the OpenAnimationContainer load callback; ShowRoutine polls it before starting any
    /// animation.
    /// </summary>
    private bool _openBoxPrefabLoaded = false;

    private void OnDestroy()
    {
        if (_InfoPopup != null)
            Object.Destroy(_InfoPopup.gameObject);
    }

    /// <summary>
    /// Wraps each ID as a level-1 card reward and hands off to the main Init; duplicate IDs are
    /// kept, so [5, 5, 9] gives three card slots.
    /// </summary>
    public RewardPopup Init(List<int> CardIDs, ServiceStoreItemData StoreItem = null, bool SpawnBox = true, string BoxOpenSound = null, string TitleText = "", bool CloseOnContinue = true, bool ShowOpenEffect = true)
    {
        var data = new ServiceRewardData();
        foreach (var card in CardIDs)
        {
            var carddata = new ServiceRewardUnitData();
            carddata.ID = card;
            carddata.Level = 1;
            data.Cards.Add(carddata);
        }
        return Init(data, StoreItem, SpawnBox, BoxOpenSound, TitleText, CloseOnContinue, ShowOpenEffect);
    }

    /// <summary>
    /// Resets every per-show field, so a reused popup starts clean, then rebuilds all reward
    /// objects and leaves them hidden for ShowRoutine.
    /// </summary>
    public RewardPopup Init(ServiceRewardData rewardData, ServiceStoreItemData StoreItem = null, bool SpawnBox = true, string BoxOpenSound = null, string TitleText = "", bool CloseOnContinue = true, bool ShowOpenEffect = true)
    {
        base.Init();
        // Show and hide sounds are cleared because the reveal plays its own box and drop sounds.
        ShowSound = string.Empty;
        HideSound = string.Empty;
        isTutorialFlow = false;
        isPostBattleFlow = false;
        _storeItem = StoreItem;
        _spawnBox = SpawnBox;
        _boxOpenSound = BoxOpenSound;
        _isFirstShow = true;
        _closeOnContinue = CloseOnContinue;
        _showOpenEffect = ShowOpenEffect;

        Title.text = TitleText;
        // The open effect is taken from the reward data first, then from the store item; null
        // selects the default OpenBoxPrefab and the crate animation path in ShowRoutine.
        if (rewardData.OpenEffect != null)
        {
            _openEffect = rewardData.OpenEffect;
        }
        else if (_storeItem != null && _storeItem.OpenEffect != null)
        {
            _openEffect = _storeItem.OpenEffect;
        }
        else
        {
            _openEffect = null;
        }
        // The flag is cleared and the callback set before LoadAsset, so only this load's
        // completion lets ShowRoutine proceed.
        _openBoxPrefabLoaded = false;
        OpenAnimationContainer.SetCallback((GameObject a)=>{
            _openBoxPrefabLoaded = true;
        });

        if (_openEffect != null)
        {
            OpenAnimationContainer.LoadAsset(_openEffect.PrefabName, _openEffect.BundleID, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            OpenAnimationContainer.LoadAsset(OpenBoxPrefab);
        }

        // Children left from a previous Init are destroyed; Unity destroys them at the end of the
        // frame, so they still exist briefly.
        _items = new List<GameObject>();
        foreach (var itemTransform in ScrollArea.contentContainer.transform)
        {
            var item = ((Transform) itemTransform).gameObject;
            Destroy(item);
        }

        GameObject reward;

        // The order of these blocks is the reveal order: XP, soft currency, hard currency,
        // salvage, event points, leader tokens, items, then cards.
        if (rewardData.XP > 0)
        {
            var xpReward = Instantiate(XPPrefab).GetComponent<XPReward>();
            xpReward.init(rewardData.XP, Managers.Player.UserData);
            AddItem(xpReward.gameObject);
        }

        if (rewardData.SoftCurrency > 0)
        {
            reward = Instantiate(SoftCurrencyPrefab);
            // The prefab must have a Scale/Text child path; the amount is shown with a leading
            // plus, so 250 becomes "+250".
            reward.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.SoftCurrency;
            AddItem(reward);
        }

        if (rewardData.HardCurrency > 0)
        {
            reward = Instantiate(HardCurrencyPrefab);
            reward.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.HardCurrency;
            AddItem(reward);
        }

        if (rewardData.SalvagePoints > 0)
        {
            reward = Instantiate(SalvagePrefab);
            reward.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.SalvagePoints;
            AddItem(reward);
        }

        // Event points are shown only when the amount is positive, the event is not a challenge
        // event and the event can be found; otherwise they are skipped.
        if (rewardData.EventPoints != null && rewardData.EventPoints.Number > 0 && !Managers.Events.IsChallengeEvent(rewardData.EventPoints.ID))
        {
            var eventData = Managers.Events.GetEvent(rewardData.EventPoints.ID);
            if (eventData != null)
            {
                reward = Instantiate(EventPointsPrefab);
                reward.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.EventPoints.Number;
                reward.transform.Find("Scale").Find("Asset").GetComponent<AssetPrefab>().LoadAsset(eventData.PointsRewardAsset, "Prefabs/", "Prefabs/LoadWheel");
                AddItem(reward);
            }
        }

        // Banner loading starts here, but the Title state this sets is overridden at the end of
        // Init; ShowRoutine decides Title visibility after the reveal.
        SetBanner(rewardData.BannerPrefab);

        for (int i = 0; i < rewardData.LeaderTokens.Count; i++)
        {
            // A token ID is first looked up as a commander, then as a card; if neither lookup
            // finds it, the token is not shown.
            var deckData = Managers.Deck.GetCommander(rewardData.LeaderTokens[i].ID);
            if (deckData != null)
            {
                var LeaderReward = Instantiate(LeaderTokenPrefab).GetComponent<LeaderTokenReward>();
                LeaderReward.init(deckData, rewardData.LeaderTokens[i].Number);
                AddItem(LeaderReward.gameObject);
            }
            else
            {
                var cardData = Managers.Card.GetCardByID(rewardData.LeaderTokens[i].ID);
                if(cardData != null)
                {
                    var LeaderReward = Instantiate(LeaderTokenPrefab).GetComponent<LeaderTokenReward>();
                    LeaderReward.init(cardData, rewardData.LeaderTokens[i].Number);
                    AddItem(LeaderReward.gameObject);
                }
            }
        }

        if (rewardData.Items != null)
        {
            foreach (var item in rewardData.Items)
            {
                var itemData = Managers.Items.GetItem(item.ItemID);
                if (itemData.IsMythicFragment)
                {
                    reward = Instantiate(MythicFragmentPrefab);
                    MythicFragmentReward mythicFragment = reward.GetComponent<MythicFragmentReward>();
                    Card cardData = Managers.Card.GetCardByID(itemData.ItemID);
                    mythicFragment.init(cardData, item.Number);
                    // Each handler is removed before it is added, so every event keeps exactly one
                    // subscription even if the handler was already attached.
                    mythicFragment.Card.GetComponent<tk2dUIItem>().OnDownUIItem -= onCardDown;
                    mythicFragment.Card.GetComponent<tk2dUIItem>().OnDownUIItem += onCardDown;
                    mythicFragment.Card.GetComponent<tk2dUIItem>().OnUpUIItem -= onCardUp;
                    mythicFragment.Card.GetComponent<tk2dUIItem>().OnUpUIItem += onCardUp;
                    mythicFragment.Card.GetComponent<tk2dUIItem>().OnClickUIItem -= onCardClick;
                    mythicFragment.Card.GetComponent<tk2dUIItem>().OnClickUIItem += onCardClick;
                    if (CardRarityPrefabs[cardData.Rarity] != null)
                    {
                        var cardRarityEffect = Instantiate(CardRarityPrefabs[cardData.Rarity]);
                        cardRarityEffect.name = "RarityEffect";
                        cardRarityEffect.transform.SetParent(reward.transform, false);
                        // The glow sits at the Card child's x and y, 0.1 in front of it, at the
                        // same scale, and stays inactive until ShowRoutine turns it on after the
                        // drop.
                        cardRarityEffect.transform.localPosition = new Vector3(reward.transform.Find("Card").transform.localPosition.x, reward.transform.Find("Card").transform.localPosition.y, -.1f);
                        cardRarityEffect.transform.localScale = reward.transform.Find("Card").transform.localScale;
                        cardRarityEffect.SetActive(false);
                    }
                }
                else
                {
                    reward = Instantiate(ItemPrefab);
                    ItemView itemView = reward.GetComponent<ItemView>();
                    itemView.initialize(itemData);
                    reward.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + item.Number;
                }

                AddItem(reward);
            }
        }

        // Cards are sorted by ascending rarity so the rarest appear last; OrderBy is stable, so
        // equal rarities keep their input order. Every card ID must resolve through GetCardByID.
        foreach (var cardRewardData in rewardData.Cards.OrderBy(x => Managers.Card.GetCardByID(x.ID).Rarity))
        {
            reward = Instantiate(CardPrefab);
            var cardData = new ServiceCardData(cardRewardData.ID, cardRewardData.Level);
            if (cardData != null)
            {
                // The card view comes from the prefab the PrefabProxy child loads; its tk2dUIItem
                // drives traits on press and the info popup on click.
                var card = reward.GetComponentInChildren<PrefabProxy>().LoadPrefab ().GetComponent<CardViewFull>();
                card.initialize(cardData, CardView.CardStatus.offScreen);
                card.GetComponent<tk2dUIItem>().OnDownUIItem -= onCardDown;
                card.GetComponent<tk2dUIItem>().OnDownUIItem += onCardDown;
                card.GetComponent<tk2dUIItem>().OnUpUIItem -= onCardUp;
                card.GetComponent<tk2dUIItem>().OnUpUIItem += onCardUp;
                card.GetComponent<tk2dUIItem>().OnClickUIItem -= onCardClick;
                card.GetComponent<tk2dUIItem>().OnClickUIItem += onCardClick;
                if (CardRarityPrefabs[cardData.Stats.Rarity] != null)
                {
                    var cardRarityEffect = Instantiate(CardRarityPrefabs[cardData.Stats.Rarity]);
                    cardRarityEffect.name = "RarityEffect";
                    cardRarityEffect.transform.SetParent(reward.transform, false);
                    // Unlike the fragment glow, this one sits at the reward's origin rather than
                    // at the Card child's position.
                    cardRarityEffect.transform.localPosition = new Vector3(0, 0, -.1f);
                    cardRarityEffect.transform.localScale = reward.transform.Find("Card").transform.localScale;
                    cardRarityEffect.SetActive(false);
                }
                AddItem(reward);
            }
        }

        // Everything the reveal will turn on starts hidden, and touch stays off until ShowRoutine
        // finishes.
        ScrollArea.Value = 0;

        Title.gameObject.SetActive(false);
        ContinueContainer.SetActive(false);
        BuyContinueContainer.SetActive(false);
        CloseContainer.SetActive(false);
        OpenAnimationContainer.gameObject.SetActive(false);
        ScreenUtil.SetLayer(OpenAnimationContainer.gameObject, gameObject.layer);

        IsTouchEnabled = false;

        return this;
    }

    /// <summary>
    /// Hides the card's glow while the info popup is up and turns it back on when that popup hides;
    /// the glow is looked up as a sibling named RarityEffect.
    /// </summary>
    private void onCardClick (tk2dUIItem item)
    {
        var rarityEffect = item.transform.parent.FindChild("RarityEffect");
        if (rarityEffect != null)
        {
            rarityEffect.gameObject.SetActive(false);
        }
        InfoPopup.Init(item.GetComponent<CardViewFull>().CardData, item.GetComponent<CardViewFull>());
        InfoPopup.setOnHide(a=>{
            if (rarityEffect != null)
            {
                rarityEffect.gameObject.SetActive(true);
            }
        });
        InfoPopup.Show();
    }

    /// <summary>
    /// Press and release bracket trait display: traits show while the card is held down and hide on
    /// release.
    /// </summary>
    private void onCardUp(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().HideTraits();
    }

    private void onCardDown (tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().ShowTraits();
    }

    /// <summary>
    /// With no BannerAsset nothing changes; a null banner hides the banner and shows the title, and
    /// a given banner is loaded and shown while the title is hidden.
    /// </summary>
    private void SetBanner(ServiceAssetPrefabData banner)
    {
        if (BannerAsset == null)
        {
            return;
        }
        if (banner == null)
        {
            BannerAsset.gameObject.SetActive(false);
            Title.gameObject.SetActive(true);
        }
        else
        {
            BannerAsset.LoadAsset(banner.assetName, banner.assetBundleID, "Prefabs/", "Prefabs/LoadWheel");
            BannerAsset.gameObject.SetActive(true);
            Title.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Puts a reward inside a new ItemDropPrefab container under its first Objects slot, at unit
    /// scale and 0.1 forward; ShowRoutine later reaches the reward again as child 0 of that slot.
    /// </summary>
    private void AddItem(GameObject item)
    {
        var itemContainer = Instantiate(ItemDropPrefab).GetComponent<SkeletonObjectContainer>();
        item.transform.SetParent(itemContainer.Objects[0], false);
        item.SetActive(true);
        item.transform.localScale = Vector3.one;
        item.transform.localPosition = new Vector3(0, 0, -.1f);
        // The container stays inactive and joins the popup's layer and scroll content; ShowRoutine
        // activates it when its turn comes.
        itemContainer.gameObject.SetActive(false);
        ScreenUtil.SetLayer(itemContainer.gameObject, gameObject.layer);
        itemContainer.transform.SetParent(ScrollArea.contentContainer.transform, false);

        _items.Add(itemContainer.gameObject);
    }

    public override void OnShow()
    {
        base.OnShow();

        // PopAnimation is None while showing and becomes PopSettle in OnAfterShow.
        PopAnimation = TPopAnimation.None;
        buyMoreClicked = false;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        PopAnimation = TPopAnimation.PopSettle;

        if (_isFirstShow)
        {
            _isFirstShow = false;
            StartCoroutine(ShowRoutine());
        }
    }

    /// <summary>
    /// Waits for the opening prefab, sizes the scroll area, then loops over items. Item 0 plays the
    /// opening effect, or a 0.3 s pause if effects are off, and later items are scrolled to first.
    /// Each item is then placed, activated and drop-animated, with extra per-type animations or
    /// tutorial pauses before the next one.
    /// </summary>
    private IEnumerator ShowRoutine()
    {
        while (!_openBoxPrefabLoaded)
        {
            yield return null;
        }

        // With 4 items the content length is 13.2 and the visible length is 3.3, one slot.
        ScrollArea.ContentLength = _items.Count * _itemLength;
        ScrollArea.VisibleAreaLength = _itemLength;
        ScrollArea.Value = 0;

        SkeletonAnimation skeleton = null;
        Animator anim = null;

        for (int i = 0; i < _items.Count; i++)
        {
            // The reward object itself, not its wrapper container; it is the target of the
            // component checks below.
            var item = _items[i].GetComponent<SkeletonObjectContainer>().Objects[0].GetChild(0).gameObject;

            if (i == 0 && _showOpenEffect)
            {
                OpenAnimationContainer.gameObject.SetActive(true);

                skeleton = OpenAnimationContainer.transform.GetComponentInChildren<SkeletonAnimation>();
                anim = OpenAnimationContainer.transform.GetComponentInChildren<Animator>();
                // Four cases: a skeleton with a configured effect plays that animation; a skeleton
                // without one optionally spawns the crate and then opens it; an Animator is
                // triggered and waited on; with neither, the container is hidden and a fixed 1.1 s
                // passes.
                if (skeleton != null)
                {
                    if (_openEffect != null)
                    {
                        if (_boxOpenSound != null)
                        {
                            Managers.Audio.PlaySound(_boxOpenSound);
                        }

                        yield return StartCoroutine(ScreenUtil.Play(skeleton, _openEffect.AnimationName));
                    }
                    else
                    {
                        if (_spawnBox)
                        {
                            yield return StartCoroutine(ScreenUtil.Play(skeleton, "Crate_V2_Spawn"));
                        }

                        // Not yielded, so the first item's drop overlaps the end of the opening
                        // animation; the sound comes 0.3 s in and the wait totals 1 s, or 1.3 s
                        // with a sound.
                        StartCoroutine(ScreenUtil.Play(skeleton, "Crate_V2_Opening"));

                        if (_boxOpenSound != null)
                        {
                            yield return new WaitForSeconds(.3f);
                            Managers.Audio.PlaySound(_boxOpenSound);
                        }

                        yield return new WaitForSeconds(1f);
                    }
                }
                else if (anim != null)
                {
                    if (_boxOpenSound != null)
                    {
                        Managers.Audio.PlaySound(_boxOpenSound);
                    }

                    anim.SetTrigger(_openEffect.AnimationName);
                    // Waits for the length of the clip playing on layer 0 at this moment.
                    yield return new WaitForSeconds(anim.GetCurrentAnimatorClipInfo(0)[0].clip.length);
                }
                else
                {
                    OpenAnimationContainer.gameObject.SetActive(false);
                    yield return new WaitForSeconds(1.1f);
                }
            }
            else if (i == 0)
            {
                yield return new WaitForSeconds(.3f);
            }
            else
            {
                // Only i of 1 or more reaches here, so Count - 1 is at least 1; with 5 items, i =
                // 2 tweens Value to 0.5 over 0.3 s.
                Go.addTween(new GoTween(ScrollArea, .3f, new GoTweenConfig()
                    .floatProp("Value", i / (_items.Count - 1f))
                    .setEaseType(GoEaseType.QuadOut)));

                yield return new WaitForSeconds(.3f);

                // Only the newest revealed container carries the name "LastItemDrop"; the previous
                // one is renamed back.
                _items[i - 1].name = "ItemDrop";
            }

            // Item i sits at x = i * 3.3, so i = 2 lands at 6.6, matching the scroll slot the
            // tween just moved to.
            _items[i].transform.localPosition = new Vector3(i * _itemLength, -1.5f, -.5f);
            _items[i].SetActive(true);
            _items[i].name = "LastItemDrop";
            Managers.Tutorial.SetHighlightable(_items[i]);

            // Applies the distance-based scale and depth to the item that was just activated.
            OnScroll();

            // Defaults for non-card rewards; a card's rarity replaces them, and a CardFragment
            // component forces the yellow, legendary-sound pair.
            var itemDropAnimName = "Card-Reward Animation Light Blue";
            var itemDropSoundName = "Store/lanvimex_reveal_reward";

            if (item.GetComponentInChildren<CardViewFull>() != null)
            {
                switch (item.GetComponentInChildren<CardViewFull>().cardRarity)
                {
                    case (int)ECardRarity.common:
                        itemDropAnimName = "Card-Reward Animation Light Blue";
                        itemDropSoundName = "Store/lanvimex_pack_open_common";
                        break;
                    case (int)ECardRarity.rare:
                        itemDropAnimName = "Card-Reward Animation Green";
                        itemDropSoundName = "Store/lanvimex_pack_open_rare";
                        break;
                    case (int)ECardRarity.epic:
                        itemDropAnimName = "Card-Reward Animation Blue";
                        itemDropSoundName = "Store/lanvimex_pack_open_epic";
                        break;
                    case (int)ECardRarity.legendary:
                        itemDropAnimName = "Card-Reward Animation Purple";
                        itemDropSoundName = "Store/lanvimex_pack_open_legendary";
                        break;
                    case (int)ECardRarity.mythic:
                        itemDropAnimName = "Card-Reward Animation Yellow";
                        itemDropSoundName = "Store/lanvimex_pack_open_legendary";
                        break;
                }
            }

            if (item.GetComponent<CardFragment>() != null)
            {
                itemDropAnimName = "Card-Reward Animation Yellow";
                itemDropSoundName = "Store/lanvimex_pack_open_legendary";
            }

            Managers.Audio.PlaySound(itemDropSoundName);
            StartCoroutine(ScreenUtil.Play(_items[i].GetComponent<SkeletonAnimation>(), itemDropAnimName));

            //wait for card to 'drop'
            yield return new WaitForSeconds(.4f);

            // The glow appears 0.4 s into the drop animation, after the card has landed.
            var rarity = item.transform.FindChild("RarityEffect");
            if (rarity != null)
            {
                rarity.gameObject.SetActive(true);
            }

            //wait for anim to end
            yield return new WaitForSpineAnimationComplete(_items[i].GetComponent<SkeletonAnimation>().state.GetCurrent(0));

            // Type-specific count-up animations run one after another, each finishing before the
            // next reward drops.
            if (item.GetComponent<RatingReward>() != null)
            {
                yield return StartCoroutine(item.GetComponent<RatingReward>().AnimateRoutine());
            }
            if (item.GetComponent<XPReward>() != null)
            {
                yield return StartCoroutine(item.GetComponent<XPReward>().AnimateRoutine());
            }
            if (item.GetComponent<LeaderTokenReward>() != null)
            {
                yield return StartCoroutine(item.GetComponent<LeaderTokenReward>().AnimateRoutine());
            }
            if (item.GetComponent<MythicFragmentReward>() != null)
            {
                yield return StartCoroutine(item.GetComponent<MythicFragmentReward>().AnimateRoutine());
            }
            // Stones, mythic fragments and deck slots each fire a tutorial event, and the reveal
            // pauses while the tutorial is active.
            if (item.GetComponent<ItemView>() != null)
            {
                if (item.GetComponent<ItemView>().model.IsStone)
                {
                    Managers.Tutorial.EventTriggered("rewardDropStones");
                    yield return StartCoroutine(Managers.Tutorial.WaitWhileActive());
                }
                else if (item.GetComponent<ItemView>().model.IsMythicFragment)
                {
                    Managers.Tutorial.EventTriggered("rewardDropMythicFragments");
                    yield return StartCoroutine(Managers.Tutorial.WaitWhileActive());
                }
                else if (item.GetComponent<ItemView>().model.IsDeckSlot)
                {
                    Managers.Tutorial.EventTriggered("rewardDropDeckSlot");
                    yield return StartCoroutine(Managers.Tutorial.WaitWhileActive());
                }
            }
        }

        // The title is shown only when no banner is visible.
        if (BannerAsset == null || !BannerAsset.gameObject.activeSelf)
        {
            Title.gameObject.SetActive(true);
        }

        // With no store item only Continue appears; tutorial flow or a discounted box shows only
        // Close and leaves CanClose unchanged; otherwise Buy/Continue appears.
        if (_storeItem == null)
        {
            CanClose = true;
            ContinueContainer.SetActive(true);
        }
        else if (isTutorialFlow || _storeItem.BoxDiscountID != 0)
        {
            CloseContainer.SetActive(true);
        }
        else
        {
            CanClose = true;
            BuyContinueContainer.SetActive(true);
        }

        IsTouchEnabled = true;
    }

    /// <summary>
    /// For each active item, dist = |i - Value * (Count - 1)|. Scale is clamp(1.3 - 0.3 * dist,
    /// 0.8, 1.1) * 0.7, giving 0.77 at dist 0, 0.7 at dist 1 and 0.56 from dist 2. Depth is min(0,
    /// -0.5 + round(dist) / 10): -0.5 in front at dist 0, -0.2 at dist 3, 0 from dist 5.
    /// </summary>
    public void OnScroll()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i].activeSelf == false)
            {
                continue;
            }

            var dist = Mathf.Abs(i - ScrollArea.Value * (_items.Count - 1));
            float itemScaleFactor = Mathf.Clamp(1.3f - .3f * dist, .8f, 1.1f) * .7f;
            _items[i].transform.localScale = Vector3.one * itemScaleFactor;
            _items[i].transform.localPosition = new Vector3(_items[i].transform.localPosition.x, _items[i].transform.localPosition.y, Mathf.Min(0, -.5f + Mathf.Round(dist) / 10));
        }
    }

    /// <summary>
    /// Upgrade-boost cards open nothing; for others the sibling glow is hidden while the info popup
    /// shows and restored when it hides.
    /// </summary>
    public void OnCardTap(tk2dUIItem item)
    {
        var cardView = item.GetComponent<CardViewFull>();
        if (cardView.CardData.IsUpgradeBoost)
        {
            return;
        }

        InfoPopup.Init(cardView.CardData, cardView);
        var rarityEffect = item.transform.parent.FindChild("RarityEffect");
        InfoPopup.setOnShow(a=>{
            if (rarityEffect != null)
            {
                rarityEffect.gameObject.SetActive(false);
            }
        });
        InfoPopup.setOnHide(a=>{
            if (rarityEffect != null)
            {
                rarityEffect.gameObject.SetActive(true);
            }
        });
        InfoPopup.Show();
    }

    /// <summary>
    /// Touch is disabled against repeat taps, and buyMoreClicked is set before Hide so that OnHide
    /// skips the leader unlock sequence.
    /// </summary>
    public void OnBuyMoreClick()
    {
        IsTouchEnabled = false;
        buyMoreClicked = true;
        Managers.Store.BuyItem(_storeItem, "buy_more", null);
        Hide();
    }

    public void OnShowCardpoolClick()
    {
        Managers.Popup.Load<CardpoolPopup>(null).Init(_storeItem, string.Empty).Show();
    }

    /// <summary>
    /// When the popup should stay open, only the hide handling runs (tutorial event, leader unlock,
    /// base OnHide), without Hide being called.
    /// </summary>
    public void OnContinue()
    {
        if (_closeOnContinue)
        {
            Hide();
        }
        else
        {
            OnHide();
        }
    }

    public override void OnHide()
    {
        // The tutorial is told the screen closed whenever it is active, before the rest of the
        // hide handling.
        if (Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.EventTriggered("rewardsScreenClosed");
        }

        // Only outside buy-more, tutorial and post-battle flows, the base hide waits until the
        // leader unlock sequence calls back; otherwise it runs at once.
        if (buyMoreClicked == false && Managers.Tutorial.IsActive == false && isPostBattleFlow == false)
        {
            Managers.Deck.ShowLeaderUnlockAndWait(() =>
            {
                base.OnHide();
            });
        }
        else
        {
            base.OnHide();
        }
    }
}
