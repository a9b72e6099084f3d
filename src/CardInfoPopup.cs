/*
 * Shows a full-size card with its details in a popup: level, rarity, traits, skills, combat status
 * effects, and a second tab listing combos or recipes. Init stores the card data, builds the card
 * view, fills every widget through RefreshInfo and RefreshUpgradeDisplay, and picks the pop
 * animation. OnShow then applies the Show* flags. NextLevel and PreviousLevel swap in a copy of
 * the card data at another level and highlight the stats that differ from the level just below.
 * The upgrade, instant upgrade, craft and fragment buttons check the player's currencies. They
 * then open child popups, and the child popups' show and hide callbacks update the inventory lists
 * through Messenger broadcasts.
 */
using LanviMex.Data;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LanviMex.Utils;

public class CardInfoPopup : Popup
{
    /// <summary>
    /// Proxy for the card prefab. Init instantiates it on first use and reuses the resulting
    /// CardViewFull on later Init calls.
    /// </summary>
    public PrefabProxy CardProxy;
    public GameObject CardContainer;
    public GameObject Details;

    public GameObject InfoTabContents;
    public GameObject CombosTabContents;
    /// <summary>
    /// Index 0 is the info tab and index 1 is the combos/recipes tab. Init hides button 1 when
    /// combos are not shown for the card.
    /// </summary>
    public tk2dUIToggleButtonGroup Tabs;

    public tk2dUIScrollableArea SkillsScroller;
    public tk2dUILayoutContainerSizer SkillsList;
    public tk2dUILayoutContainerSizer TraitsList;

    public tk2dUIScrollableArea CombosScroller;
    public tk2dUILayoutContainerSizer CombosContainer;
    public TextMeshPro FinalFormMessageText;

    public GameObject PreviousLevelButton;
    public GameObject NextLevelButton;

    #region widget declarations

    public tk2dSprite Logo;
    public TextMeshPro Description;
    public TextMeshPro Rarity;
    public tk2dSprite RarityIcon;
    public TextMeshPro CombosText;

    public GameObject Level;
    public TextMeshPro LevelText;

    public GameObject RecycleMessage;
    public GameObject NoSkillsMessage;
    /// <summary>
    /// Fixed pools of trait rows, skill rows and effect widgets. Data beyond their lengths is never
    /// displayed, and unused rows are deactivated.
    /// </summary>
    public GameObject[] Traits;
    public GameObject[] Skills;
    /// <summary>
    /// RefreshInfo fills these in order from Card.CombatStatus, then stops once every widget is
    /// used.
    /// </summary>
    public CardInfoStatusEffect[] Effects;
    public GameObject EffectsContainer;

    public GameObject ComboMessageContainer;
    public TextMeshPro ComboMessage;
    public tk2dSlicedSprite ComboMessageBanner;

    public GameObject Lock;

    public GameObject UpgradeContainer;
    public GameObject UpgradeButton;
    public TextMeshPro[] UpgradeButtonTexts;
    public TextMeshPro[] UpgradeCostTexts;
    public Transform[] UpgradeButtonIcons;

    public GameObject InstantUpgradeButton;
    public TextMeshPro[] InstantUpgradeButtonTexts;
    public TextMeshPro[] InstantUpgradeCostTexts;
    public Transform[] InstantUpgradeButtonIcons;

    public tk2dUIProgressBar FragmentsProgress;
    public CardFragment FragmentIcon;
    public GameObject FragmentInfoButton;
    #endregion

    public GameObject UpgradeCardPopupPrefab;
    public GameObject CraftCardPopupPrefab;
    public GameObject ComboDisplayPrefab;
    public GameObject RecipeDisplayPrefab;

    private UpgradeCardPopup _UpgradeCardPopup;
    /// <summary>
    /// Loaded lazily from its prefab on first access and flagged DontDestroyOnHide. The same
    /// instance is reused for every upgrade from this popup and is destroyed in OnDestroy.
    /// </summary>
    public UpgradeCardPopup UpgradeCardPopup
    {
        get
        {
            if (_UpgradeCardPopup == null)
            {
                _UpgradeCardPopup = Managers.Popup.Load<UpgradeCardPopup>(UpgradeCardPopupPrefab);
                _UpgradeCardPopup.DontDestroyOnHide = true;                
            }
            return _UpgradeCardPopup;
        }
        private set
        {
            _UpgradeCardPopup = value;
        }
    }

    private CraftCardPopup _CraftCardPopup;
    /// <summary>
    /// Lazily created crafting popup. It follows the same load-once, keep-on-hide pattern as
    /// UpgradeCardPopup.
    /// </summary>
    public CraftCardPopup CraftCardPopup
    {
        get
        {
            if (_CraftCardPopup == null)
            {
                _CraftCardPopup = Managers.Popup.Load<CraftCardPopup>(CraftCardPopupPrefab);
                _CraftCardPopup.DontDestroyOnHide = true;
            }
            return _CraftCardPopup;
        }
        private set
        {
            _CraftCardPopup = value;
        }
    }

    /// <summary>
    /// Checks the backing fields rather than the properties, so a child popup that was never opened
    /// is not loaded just to be destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (_UpgradeCardPopup != null)
        {
            Destroy(_UpgradeCardPopup.gameObject);
        }
        if (_CraftCardPopup != null)
        {
            Destroy(_CraftCardPopup.gameObject);
        }        
    }

    /// <summary>
    /// The popup's own card view, separate from any source card. It is animated between the source
    /// card's position and the popup.
    /// </summary>
    public CardViewFull Card { get; private set; }
    /// <summary>
    /// Card view the popup was opened from, or null. When set, the popup animates out of and back
    /// into its spot and uses its live skill list and combat statuses.
    /// </summary>
    private CardViewFull _sourceCard;
    /// <summary>
    /// Data as passed to Init. The level text turns yellow when the browsed level differs from this
    /// one.
    /// </summary>
    private ServiceCardData _initialCardData;
    /// <summary>
    /// Data currently displayed. NextLevel and PreviousLevel replace it with a new object, and it
    /// is reassigned after an upgrade or craft.
    /// </summary>
    private ServiceCardData _cardData;
    /// <summary>
    /// Baseline for the upgrade highlights. When it equals _cardData, nothing counts as upgraded.
    /// </summary>
    private ServiceCardData _prevLevelCardData;

    private int _upgradeCost;
    private int _instantUpgradeCost;
    /// <summary>
    /// Fragment count needed for the next level. It is only non-zero for rarity 5, where
    /// updateUpgradeCost reads it from the card manager.
    /// </summary>
    private int _numFragmentsToUpgrade;

    /// <summary>
    /// Makes LoadCombos build the combos tab once per Init. Init resets it, so reopening for
    /// another card rebuilds the list.
    /// </summary>
    private bool _combosLoaded;

    public bool ShowLogo             { get; set; }
    public bool ShowDescription      { get; set; }
    public bool ShowCombos           { get; set; }

    public bool ShowLevel            { get; set; }
    public bool ShowTraits           { get; set; }
    public bool ShowSkills           { get; set; }
    public bool ShowStatusEffects    { get; set; }

    public bool ShowRarity           { get; set; }
    public bool ShowDetails          { get; set; }

    public bool ShowUpgrade          { get; set; }

    public bool IsRewardCard         { get; set; }
    public bool IsOpponentCard       { get; set; }

    /// <summary>
    /// Defaults show every section except the upgrade area, and the card counts as neither a reward
    /// nor an opponent card. Init does not reset these flags, so values set before one Init carry
    /// over to the next.
    /// </summary>
    public CardInfoPopup()
    {
        ShowLogo             = true;
        ShowDescription      = true;
        ShowCombos           = true;

        ShowLevel            = true;
        ShowTraits           = true;
        ShowSkills           = true;
        ShowStatusEffects    = true;

        ShowRarity           = true;
        ShowDetails          = true;

        ShowUpgrade          = false;

        IsRewardCard         = false;
        IsOpponentCard       = false;
    }

    /// <summary>
    /// Must be called before Show. The order matters: the card view and its combat statuses are set
    /// up first, then the tab header, and only then RefreshInfo and RefreshUpgradeDisplay, which
    /// read all of these.
    /// </summary>
    public CardInfoPopup Init(ServiceCardData cardData, CardViewFull SourceCard = null, string ComboMessageText = null, string ComboMessageBannerImageName = null)
    {
        base.Init();

        if (Card == null)
        {
            Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        // Always opens on the info tab, whatever tab was selected the last time this popup was
        // used.
        Tabs.SelectedIndex = 0;
        ShowInfoTab();        

        _initialCardData = cardData;
        _cardData = cardData;
        // All three data fields start as the same object, so no stat or skill counts as upgraded
        // until the level is changed.
        _prevLevelCardData = cardData;
        _sourceCard = SourceCard;

        _upgradeCost = 0;
        _instantUpgradeCost = 0;
        _numFragmentsToUpgrade = 0;

        _combosLoaded = false;

        Card.V2 = true;        
        Card.initialize(_cardData, CardView.CardStatus.offScreen);

        // Copies the source card's current skill list into the popup's card view. A
        // battle-modified list then shows instead of the base skills for the level.
        if (SourceCard != null && SourceCard.skills != null)
        {
            Card.skills = new List<ServiceSkillData>(SourceCard.skills);
        }
        Card.touchEnabled = false;
        Card.unhighlightAllCardFields();

        if (_sourceCard && _sourceCard.CombatStatus != null)
        {
            foreach (var status in _sourceCard.CombatStatus)
            {
                Card.SetCombatStatus(status.Value.StatusFlag, status.Value.StatusValue, status.Value.StatusString);
            }
        }

        // Without a source card, the popup plays its standard settle animation, with the card
        // visible and the details already in place. With a source, PopInAnimation flies the card
        // in from the source and slides the details from x = -8 to 0.
        if (_sourceCard == null)
        {
            PopAnimation = TPopAnimation.PopSettle;

            Card.gameObject.SetActive(true);
            Details.transform.localPosition = new Vector3(0f, -0.3f, 0f);
        }
        else
        {
            PopAnimation = TPopAnimation.Custom;           
            ShowSound = "UI/lanvimex_swipe";
            HideSound = "UI/lanvimex_swipe";

            Card.gameObject.SetActive(false);
            Details.transform.localPosition = new Vector3(-8f, -0.3f, 0f);
        }

        // These containers stay hidden during the pop-in. Its completion handler turns them on, so
        // they don't show up mid-animation.
        EffectsContainer.SetActive(false);
        ComboMessageContainer.SetActive(false);
        ComboMessage.text = ComboMessageText != null ? ComboMessageText : string.Empty;
        if (ComboMessageBannerImageName != null)
        {
            ComboMessageBanner.SetSprite(ComboMessageBannerImageName);
        }

        UpgradeContainer.SetActive(false);                          
        
        // Upgrade boosts and defense cards never get a combos tab. If the card is the result of at
        // least one combo, the tab is titled "Recipes", which matches the branch LoadCombos takes.
        var combosVisible = ShowCombos && !_cardData.IsUpgradeBoost && !_cardData.IsDefenseCard;
        var hasCombos = Managers.Combo.GetCombosByResultCardID(_cardData.CardID).Count > 0;

        if (combosVisible)
        {
            Tabs.ToggleBtns[1].gameObject.SetActive(true);

            var comboTabHeaderTexts = Tabs.ToggleBtns[1].GetComponentsInChildren<TextMeshPro>(true);
            foreach (var comboTabHeaderText in comboTabHeaderTexts)
            {
                comboTabHeaderText.text = hasCombos ? LocalizationUtil.LocalizeUI("Recipes") : LocalizationUtil.LocalizeUI("Combos");
            }
        }
        else
        {
            Tabs.ToggleBtns[1].gameObject.SetActive(false);
        }
        
        RefreshInfo();
        RefreshUpgradeDisplay();

        if (FragmentInfoButton != null)
        {
            // The fragment info button only appears when the data says where to find the card.
            FragmentInfoButton.SetActive(_cardData.WhereToFind != null);
        }

        return this;
    }    
    
    /// <summary>
    /// Both chains start at time 0 and run 0.15s plus 0.1s. The card overshoots to scale 0.9, then
    /// settles at 0.8, while the details move past x = 1 and settle back at x = 0.
    /// </summary>
    public override AbstractGoTween PopInAnimation()
    {
        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Card.transform);
        // The card container sits 2.9 to the right of center when details are shown and 2.9 to the
        // left otherwise.
        var xPosOffset = ShowDetails ? 2.9f : -2.9f;
        CardContainer.transform.localPosition = new Vector3(xPosOffset, CardContainer.transform.localPosition.y, CardContainer.transform.localPosition.z);

        if (_sourceCard != null)
        {
            // The source card is hidden while the popup's copy is up, so only one copy is on
            // screen. PopOutAnimation turns it back on when the card has flown back.
            _sourceCard.gameObject.SetActive(false);
            // Starts the popup's card at the source card's world x/y and on-screen scale. The card
            // then appears to lift out of the source before tweening to its local position.
            Card.transform.position = new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y, Card.transform.parent.position.z);
            Card.transform.localScale = _sourceCard.transform.lossyScale;
        }
        else
        {
            Card.transform.localPosition = Vector3.zero;
            Card.transform.localScale = Vector3.one * 0.5f;
        }
        Card.gameObject.SetActive(true);

        var cardPos = Vector3.zero;
        // With the upgrade area shown for a rarity 5 card, the card settles 1.1 units higher
        // instead of at the container's center.
        if (ShowUpgrade && _cardData.BaseCard.Rarity == 5)
        {
            cardPos = new Vector3(0f, 1.1f, 0f);
        }

        var anim1 = new GoTweenChain();
        anim1.autoRemoveOnComplete = true;                
        anim1.append(new GoTween(
            Card.transform,
            0.15f,
            new GoTweenConfig()
                .scale(0.9f, false)
                .localPosition(cardPos, false)
                .setEaseType(GoEaseType.QuadIn)));
        anim1.append(new GoTween(
            Card.transform,
            0.1f,
            new GoTweenConfig()
                .scale(0.8f, false)
                .localPosition(cardPos, false)
                .setEaseType(GoEaseType.QuadOut)));
        flow.insert(0f, anim1);

        Go.killAllTweensWithTarget(Details.transform);

        var anim2 = new GoTweenChain();
        anim2.autoRemoveOnComplete = true;
        anim2.append(new GoTween(
            Details.transform,
            0.15f,
            new GoTweenConfig()
                .localPosition(new Vector3(1f, -0.3f, 0f), false)
                .setEaseType(GoEaseType.QuadIn)));
        anim2.append(new GoTween(
            Details.transform,
            0.1f,
            new GoTweenConfig()
                .localPosition(new Vector3(0f, -0.3f, 0f), false)
                .setEaseType(GoEaseType.QuadOut)));

        anim2.setOnCompleteHandler((a) =>
        {                        
            EffectsContainer.SetActive(true);
            ComboMessageContainer.SetActive(ComboMessage.text != string.Empty);
            // The upgrade area only appears when the popup was asked to show it, and never for
            // upgrade boosts.
            UpgradeContainer.SetActive(ShowUpgrade && !_cardData.IsUpgradeBoost);
        });
        flow.insert(0f, anim2);

        return flow;
    }

    /// <summary>
    /// Mirrors the pop-in. The card pulses to scale 0.9, then flies back to the source's world
    /// position and scale, while the details slide out to x = -8, where Init places them for a
    /// source card.
    /// </summary>
    public override AbstractGoTween PopOutAnimation()
    {
        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Card.transform);

        var anim1 = new GoTweenChain();
        anim1.autoRemoveOnComplete = true;
        
        // save targets since GoTweens don't like null targets when started.
        bool hasSource = _sourceCard != null && _sourceCard.transform != null;
        var cardPos = hasSource ? new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y, Card.transform.parent.position.z) : Card.transform.position;
        var cardScale = hasSource ? _sourceCard.transform.lossyScale : Vector3.one * 0.5f;
        // The scale tween is local, while lossyScale is a world scale, so it is divided by the
        // container's scale. For example, a source at world scale 0.4 inside a container at 0.8
        // gives a target local scale of 0.5.
        cardScale /= CardContainer.transform.localScale.x;

        // Once the card has landed, the source card is shown again and the scroller is told to
        // redraw. Only then is the popup's copy hidden, so there is no frame where neither is
        // visible.
        anim1.setOnCompleteHandler((a) =>
        {
            if (_sourceCard != null)
            {
                _sourceCard.gameObject.SetActive(true);
                Messenger.Broadcast("REFRESH_CARD_SCROLLER_DISPLAY");
            }
            Card.gameObject.SetActive(false);            
        });
        anim1.append(new GoTween(
            Card.transform, 
            0.1f,
            new GoTweenConfig()
                .scale(0.9f, false)
                .setEaseType(GoEaseType.QuadOut)));
        anim1.append(new GoTween(
            Card.transform,
            0.15f,
            new GoTweenConfig()
                .scale(cardScale, false)
                .position(cardPos, false)
                .setEaseType(GoEaseType.QuadInOut)));

        // The effects, combo message and upgrade area are hidden as soon as the card starts moving
        // back.
        anim1.setOnBeginHandler((a) =>
        {
            EffectsContainer.SetActive(false);
            ComboMessageContainer.SetActive(false);
            UpgradeContainer.gameObject.SetActive(false);
        });

        Go.killAllTweensWithTarget(Details.transform);

        var anim3 = new GoTweenChain();
        anim3.autoRemoveOnComplete = true;
        anim3.append(new GoTween(
            Details.transform,
            0.1f,
            new GoTweenConfig()
                .localPosition(new Vector3(1f, -0.3f, 0f), false)
                .setEaseType(GoEaseType.QuadOut)));
        anim3.append(new GoTween(
            Details.transform,
            0.15f,
            new GoTweenConfig()
                .localPosition(new Vector3(-8f, -0.3f, 0f), false)
                .setEaseType(GoEaseType.QuadIn)));

        flow.insert(0f, anim1);
        flow.insert(0f, anim3);

        return flow;
    }		

    /// <summary>
    /// SetVisibilityOfElements runs here, after Init's refreshes, so the Show* flags override
    /// whatever RefreshInfo switched on.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        SetVisibilityOfElements();
        
        // The skills list is measured again at show time and its scroll position reset to the top,
        // so the scroll length matches the list as it now stands.
        SkillsScroller.ContentLength = SkillsList.GetInnerSize().y;
        SkillsScroller.contentContainer.transform.localPosition = new Vector3(SkillsScroller.contentContainer.transform.localPosition.x, 0f, SkillsScroller.contentContainer.transform.localPosition.z);

        // Skills only scroll when the level is hidden. Even then, the collider is only enabled
        // when the content is longer than the visible area, for example content 6 against a
        // visible length of 4.
        SkillsScroller.enabled = !ShowLevel;
        SkillsScroller.GetComponent<BoxCollider>().enabled = SkillsScroller.ContentLength > SkillsScroller.VisibleAreaLength && !ShowLevel;        
    }

    public void OnTabChange()
    {
        // Any selected index other than 0 opens the combos tab.
        if (Tabs.SelectedIndex == 0)
        {
            ShowInfoTab();
        }
        else
        {
            ShowCombosTab();
        }
    }

    private void ShowInfoTab()
    {
        InfoTabContents.SetActive(true);
        CombosTabContents.SetActive(false);

        SkillsScroller.contentContainer.transform.localPosition = new Vector3(SkillsScroller.contentContainer.transform.localPosition.x, 0f, SkillsScroller.contentContainer.transform.localPosition.z);
    }

    /// <summary>
    /// Viewing combos on a final-form card fires a tutorial event. The combo list itself is built
    /// lazily on first view through LoadCombos.
    /// </summary>
    private void ShowCombosTab()
    {
        if (_cardData.BaseCard.IsFinalForm)
        {
            Managers.Tutorial.EventTriggered("finalFormCardCombosViewed");
        }

        InfoTabContents.SetActive(false);
        CombosTabContents.SetActive(true);

        CombosScroller.contentContainer.transform.localPosition = new Vector3(CombosScroller.contentContainer.transform.localPosition.x, 0f, CombosScroller.contentContainer.transform.localPosition.z);

        LoadCombos();
    }

    private void SetVisibilityOfElements()
    {
        // The logo is hidden when the flag is off, and also when the card's unit type has an empty
        // logo name.
        Logo.gameObject.SetActive(ShowLogo && Managers.Card.GetUnitTypeByID(_cardData.BaseCard.Type).Logo != string.Empty);
        Description.gameObject.SetActive(ShowDescription);

        Rarity.gameObject.SetActive(ShowRarity);
        RarityIcon.gameObject.SetActive(ShowRarity);

        Details.gameObject.SetActive(ShowDetails);
        Level.gameObject.SetActive(ShowLevel && !_cardData.IsUpgradeBoost);        
        // Traits are forced off for upgrade boosts even when ShowTraits is true. RefreshInfo
        // applies the same rule.
        if (!ShowTraits || _cardData.IsUpgradeBoost)
        {
            for (int ii = 0; ii < Traits.Length; ++ii)
            {
                Traits[ii].SetActive(false);
            }            
        }        
        if (!ShowSkills)
        {
            for (int ii = 0; ii < Skills.Length; ++ii)
            {
                Skills[ii].SetActive(false);
            }
        }
        if (!ShowStatusEffects)
        {
            for (int ii = 0; ii < Effects.Length; ++ii)
            {
                Effects[ii].gameObject.SetActive(false);
            }
        }
    }    

    /// <summary>
    /// Recomputes costs first, because every label, colour and icon position below reads
    /// _upgradeCost, _instantUpgradeCost and _numFragmentsToUpgrade.
    /// </summary>
    private void RefreshUpgradeDisplay()
    {        
        updateUpgradeCost();

        // Only rarity 5 cards show the fragment bar. It is filled from the fragment count that
        // updateUpgradeCost has just refreshed, against the fragments needed for the next level.
        if (_cardData.Stats.Rarity == 5)
        {            
            FragmentsProgress.gameObject.SetActive(true);
            FragmentsProgress.MaxValue = _numFragmentsToUpgrade;
            FragmentsProgress.Value = _cardData.Fragments;            
            FragmentIcon.initialize(_cardData.BaseCard);
            FragmentIcon.gameObject.SetActive(true);
        }
        else
        {            
            FragmentsProgress.gameObject.SetActive(false);
            FragmentIcon.gameObject.SetActive(false);
        }
        
        // At max level, neither upgrade button is shown. Below max, only the regular button is
        // shown, and ShowUpgradePopup can still send the player on to the instant upgrade.
        if (_cardData.Level == _cardData.Stats.MaxLevel)
        {
            UpgradeButton.SetActive(false);
            InstantUpgradeButton.SetActive(false);
        }
        else
        {
            UpgradeButton.SetActive(true);
            InstantUpgradeButton.SetActive(false);

            // For a fusion-ready card, the button carries only its label. The cost text is
            // cleared, the currency icons are hidden, and the right margin shrinks to 0.15 so the
            // label centers across the whole button.
            if (Managers.Card.IsFusionReady(_cardData))
            {
                foreach (var text in UpgradeButtonTexts)
                {
                    text.textContainer.margins = new Vector4(text.textContainer.margins.x, text.textContainer.margins.y, 0.15f, text.textContainer.margins.w);
                    text.alignment = TextAlignmentOptions.Center;
                }
                foreach (var text in UpgradeCostTexts)
                {
                    text.text = string.Empty;
                }
                foreach (var icon in UpgradeButtonIcons)
                {
                    icon.gameObject.SetActive(false);
                }
            }
            else
            {
                foreach (var text in UpgradeButtonTexts)
                {
                    // A 1.6 right margin leaves room for the cost and currency icon. Costs of 1000
                    // and above are left-aligned to fit: a cost of 1200 is left-aligned, while 950
                    // stays centered.
                    text.textContainer.margins = new Vector4(text.textContainer.margins.x, text.textContainer.margins.y, 1.6f, text.textContainer.margins.w);
                    text.alignment = _upgradeCost < 1000 ? TextAlignmentOptions.Center : TextAlignmentOptions.Left;
                    text.text = _cardData.IsUncrafted ? LocalizationUtil.LocalizeUI("Craft") : LocalizationUtil.LocalizeUI("Upgrade");
                }
                foreach (var text in InstantUpgradeButtonTexts)
                {
                    text.textContainer.margins = new Vector4(text.textContainer.margins.x, text.textContainer.margins.y, 1.6f, text.textContainer.margins.w);
                    text.alignment = _upgradeCost < 1000 ? TextAlignmentOptions.Center : TextAlignmentOptions.Left;
                    text.text = _cardData.IsUncrafted ? LocalizationUtil.LocalizeUI("Craft") : LocalizationUtil.LocalizeUI("Upgrade");
                }

                foreach (var text in UpgradeCostTexts)
                {
                    text.text = _upgradeCost.ToString();
                    // Yellow means the player can afford the upgrade and red means they cannot.
                    // The check uses the same currency as hasEnoughToUpgrade: soft currency for
                    // rarity 5, salvage points otherwise.
                    text.color = hasEnoughToUpgrade() ? Color.yellow : Color.red;
                }
                foreach (var text in InstantUpgradeCostTexts)
                {
                    text.text = _instantUpgradeCost.ToString();
                    text.color = hasEnoughToUpgrade(true) ? Color.yellow : Color.red;
                }
                foreach (var icon in UpgradeButtonIcons)
                {
                    icon.gameObject.SetActive(true);

                    // The icon moves left as the cost gains digits. A cost of 7 puts it at x 0.9,
                    // 45 at 0.74 and 250 at 0.58.
                    if (_upgradeCost < 10)
                    {
                        icon.localPosition = new Vector3(0.9f, icon.localPosition.y, icon.localPosition.z);
                    }
                    else if (_upgradeCost < 100)
                    {
                        icon.localPosition = new Vector3(0.74f, icon.localPosition.y, icon.localPosition.z);
                    }
                    else
                    {
                        icon.localPosition = new Vector3(0.58f, icon.localPosition.y, icon.localPosition.z);
                    }

                    // Exactly one child icon is shown: the salvage icon for other rarities, the
                    // soft currency icon for rarity 5.
                    icon.FindChild("SalvagePointsIcon").gameObject.SetActive(_cardData.Stats.Rarity != 5);
                    icon.FindChild("SoftCurrencyIcon").gameObject.SetActive(_cardData.Stats.Rarity == 5);
                }

                foreach (var icon in InstantUpgradeButtonIcons)
                {
                    icon.gameObject.SetActive(true);

                    if (_instantUpgradeCost < 10)
                    {
                        icon.localPosition = new Vector3(0.9f, icon.localPosition.y, icon.localPosition.z);
                    }
                    else if (_instantUpgradeCost < 100)
                    {
                        icon.localPosition = new Vector3(0.74f, icon.localPosition.y, icon.localPosition.z);
                    }
                    else
                    {
                        icon.localPosition = new Vector3(0.58f, icon.localPosition.y, icon.localPosition.z);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes every data-driven widget from _cardData. It runs again after each level change,
    /// upgrade and craft, and it highlights skills by comparing values against _prevLevelCardData.
    /// </summary>
    private void RefreshInfo()
    {        
        Logo.SetSprite(Managers.Card.GetUnitTypeByID(_cardData.BaseCard.Type).Logo);
        Description.text = _cardData.BaseCard.Desc;

        Rarity.text = LocalizationUtil.LocalizeUI(_cardData.BaseCard.RarityDescriptionCamelCase);
        Rarity.color = Managers.Card.getRarityColor(_cardData.Stats.Rarity);
        // The sprite name is built from the rarity, for example rarity 3 gives "icon_rare_03". If
        // no sprite has that name, "icon_rare_01" is used instead.
        RarityIcon.SetSprite("icon_rare_0" + _cardData.Stats.Rarity, "icon_rare_01");
        
        if (ShowLevel)
        {
            // The level turns yellow when browsing away from the level the popup opened with. For
            // example, display level 5 with fusion level 2 becomes "Level:
            // <color=yellow>5**</color>".
            var levelChanged = _cardData.Level != _initialCardData.Level;

            var displayText = LocalizationUtil.LocalizeUI("Level:") + " ";
            if (levelChanged)
            {
                displayText += "<color=yellow>";
            }
            displayText += _cardData.Stats.DisplayLevel.ToString() + new string('*', _cardData.Stats.FusionLevel);
            if (levelChanged)
            {
                displayText += "</color>";
            }

            LevelText.text = displayText;
        }
        
        ServiceSkillData skill;
        SkillType skillType;

        CardView.CardField cardField;
        string skillName;
        string cardSkillName;
        int skillDisplayValue;

        var showNoSkillsMessage = true;
            
        if (ShowTraits)
        {
            for (int ii = 0; ii < Traits.Length; ++ii)
            {
                // A trait row is shown only if the base card has a trait at that index. An ID the
                // card manager cannot resolve shows a placeholder icon and "Unknown".
                if (_cardData.IsUpgradeBoost || _cardData.BaseCard.Traits.Count <= ii)
                {
                    Traits[ii].SetActive(false);
                }
                else
                {
                    Traits[ii].SetActive(true);
                    var baseTrait = Managers.Card.GetTraitByID(_cardData.BaseCard.Traits[ii]);

                    var icon = baseTrait == null ? "placeholderSkillIcon" : baseTrait.Icon;                    
                    var text = baseTrait == null ? "Unknown" : baseTrait.Name;
                    
                    Traits[ii].transform.FindChild("Icon").GetComponent<tk2dSprite>().SetSprite(icon, "placeholderSkillIcon");
                    Traits[ii].transform.FindChild("Text").GetComponent<TextMeshPro>().text = text;
                }
            }
        }
        if (ShowSkills)
        {            
            // With a source card and the level hidden, the source card's live skills are listed
            // and valued as X plus ImbuedValue. Otherwise the skills for the current level are
            // valued through the card manager.
            var showPreviousSkills = _sourceCard != null && !ShowLevel;
            var skillsToUse = showPreviousSkills ? _sourceCard.skills : _cardData.Stats.Skills;
            for (int ii = 0; ii < Skills.Length; ++ii)
            {
                if (_cardData.IsUpgradeBoost || skillsToUse.Count <= ii)
                {
                    Skills[ii].SetActive(false);
                }
                else
                {
                    Skills[ii].SetActive(true);
                    var skillIndex = ii;
                    // Maps row index 0–3 to the card's skill1–skill4 fields, so the highlight
                    // lands on the matching field of the card view. Any other index maps to
                    // skill1.
                    switch (skillIndex)
                    {
                        case 0:
                            cardField = CardView.CardField.skill1;
                            break;
                        case 1:
                            cardField = CardView.CardField.skill2;
                            break;
                        case 2:
                            cardField = CardView.CardField.skill3;
                            break;
                        case 3:
                            cardField = CardView.CardField.skill4;
                            break;
                        default:
                            cardField = CardView.CardField.skill1;
                            break;
                    }

                    skill = skillsToUse[ii];
                    skillType = Managers.Card.GetSkillTypeByID(skill.SkillID);

                    Skills[ii].transform.FindChild("Icon").GetComponent<tk2dSprite>().SetSprite(skillType.Icon, "placeholderSkillIcon");
                    Skills[ii].transform.FindChild("Modifier").gameObject.SetActive(skill.HasTraitModifier);
                    Skills[ii].transform.FindChild("IPModifier").gameObject.SetActive(skill.HasIPModifier);

                    // Imbued skills open a yellow tag before the name, and it is closed after the
                    // value.
                    skillName = skill.IsImbued ? "<color=yellow>" : string.Empty;
                    skillName += Managers.Card.getCardSkillName(skill);
                    cardSkillName = Managers.Card.getCardSkillName(skill).ToUpper();

                    skillDisplayValue = showPreviousSkills ? skill.X + skill.ImbuedValue : Managers.Card.getCardSkillValue(_cardData, skill.SkillID);
                    if (skillDisplayValue > 0)
                    {                        
                        // A skill counts as upgraded when its value is higher than at
                        // _prevLevelCardData. Its value turns yellow, and the matching field on
                        // the card and the row's icon pulse. When browsing live source skills,
                        // nothing counts as upgraded.
                        var isUpgraded = !showPreviousSkills && Managers.Card.getCardSkillValue(_prevLevelCardData, skill.SkillID) < skillDisplayValue;
                        if (isUpgraded)
                        {
                            skillName += "<color=yellow>";
                        }
                        // The value follows the name after two spaces. For example, a skill worth
                        // 3 that rose from 2 reads "Name<color=yellow>  3</color>".
                        skillName += "  " + skillDisplayValue;
                        cardSkillName += "  " + skillDisplayValue;
                        if (isUpgraded)
                        {
                            skillName += "</color>";
                        }

                        if (skill.IsImbued)
                        {
                            skillName += "</color>";
                        }

                        if (isUpgraded)
                        {                            
                            Card.highlightCardField(cardField);
                            Card.pulseCardField(cardField);
                            pulseIcon(Skills[ii].transform.FindChild("Icon"));
                        }
                        else
                        {
                            Card.unhighlightCardField(cardField);
                        }
                    }
                    else
                    {
                        Card.unhighlightCardField(cardField);
                    }

                    Skills[ii].transform.FindChild("TitleText").GetComponent<TextMeshPro>().text = skillName;
                    Skills[ii].transform.FindChild("BodyText").GetComponent<TextMeshPro>().text = Managers.Card.getSkillDisplay(skill, false);

                    // Any skill row shown suppresses the "no skills" message further down.
                    showNoSkillsMessage = false;
                }
            }

            // The scroll length is recomputed and the scroll reset to the top, because the set of
            // visible rows may have just changed.
            SkillsScroller.ContentLength = SkillsList.GetInnerSize().y;
            SkillsScroller.contentContainer.transform.localPosition = new Vector3(SkillsScroller.contentContainer.transform.localPosition.x, 0f, SkillsScroller.contentContainer.transform.localPosition.z);

            SkillsScroller.enabled = !ShowLevel;
            SkillsScroller.GetComponent<BoxCollider>().enabled = SkillsScroller.ContentLength > SkillsScroller.VisibleAreaLength && !ShowLevel;
        }

        if (_cardData.IsUpgradeBoost)
        {
            RecycleMessage.SetActive(true);
            NoSkillsMessage.SetActive(false);
        }
        else
        {
            RecycleMessage.SetActive(false);
            // Opponent cards never show the no-skills hint. Reward cards get different wording and
            // no icon.
            NoSkillsMessage.SetActive(showNoSkillsMessage && !IsOpponentCard);
            NoSkillsMessage.transform.FindChild("Icon").gameObject.SetActive(!IsRewardCard);

            var noSkillsMessage = IsRewardCard ? LocalizationUtil.LocalizeMessage("Fight this boss for a chance to win this card!", "Card Info No Skill Text 1") : LocalizationUtil.LocalizeMessage("Upgrade this card to improve your stats!", "Card Info No Skill Text 2");
            NoSkillsMessage.GetComponent<TextMeshPro>().text = noSkillsMessage;
        }

        if (ShowStatusEffects)
        {
            // Every effect widget is cleared first, so effects from an earlier refresh don't
            // linger when there are fewer now.
            for (int ii = 0; ii < Effects.Length; ++ii)
            {
                Effects[ii].gameObject.SetActive(false);
            }
            var numEffects = 0;
            ServiceCombatStatusData status;
            if (Card.CombatStatus != null)
            {
                foreach (var combatStatus in Card.CombatStatus)
                {
                    if (numEffects >= Effects.Length)
                    {
                        break;
                    }

                    status = combatStatus.Value;
                    // Skips the "health" entry, statuses with no originating skill, and zero
                    // values. Only those remaining fill widgets, in the dictionary's enumeration
                    // order.
                    if (combatStatus.Key != "health" && status.OriginatingSkill != null && status.StatusValue != 0)
                    {
                        Effects[numEffects].gameObject.SetActive(true);

                        Effects[numEffects].transform.FindChild("Text").GetComponent<TextMeshPro>().text = status.StatusValue.ToString();

                        var skillicon = Managers.Card.getSkillIcon(status.OriginatingSkill);
                        Effects[numEffects].transform.FindChild("Icon").GetComponent<tk2dSprite>().SetSprite(skillicon, "placeholderSkillIcon");

                        var statusSkillName = Managers.Card.getSkillName(status.OriginatingSkill) + " " + status.StatusValue.ToString();

                        var statusCardSkillName = status.OriginatingSkill.Substring(0, 1).ToUpper() + status.OriginatingSkill.Substring(1, status.OriginatingSkill.Count() - 1) + " " + status.StatusValue.ToString();
                        // statusSkillName is declared inside the loop body, so each widget's tap
                        // handler shows its own skill name and value.
                        Effects[numEffects].SetOnTap(() => {
                            Managers.Popup.Message(statusSkillName);
                        });
                        numEffects++;
                    }
                }
            }
        }

        if (_cardData.IsDefenseCard)
        {
            // A player whose defense card level is 0 sees a lock and an unlock hint in place of
            // the card's description.
            if (Managers.Arena.PlayerPvPLevelData.DefenseCardLevel == 0)
            {                
                Description.text = LocalizationUtil.LocalizeMessage("Unlock defense cards\n at Arena Level 6", "Card Info Defense Text");
                Lock.SetActive(true);
            }
            else
            {
                Lock.SetActive(false);
            }
        }
        else
        {
            Lock.SetActive(false);
        }

        TraitsList.Refresh();
        // Shifts the traits list left by half its width to center it. For example, an inner width
        // of 3 puts it at x = -1.5.
        TraitsList.transform.localPosition = new Vector3(-TraitsList.GetInnerSize().x / 2f, TraitsList.transform.localPosition.y, TraitsList.transform.localPosition.z);

        SkillsList.margin = new Vector2(0f, ShowLevel ? 0.55f : 0.1f);
        SkillsList.Refresh();

        // The level arrows only appear where a lower or higher level exists.
        PreviousLevelButton.SetActive(_cardData.Level > 1);
        NextLevelButton.SetActive(_cardData.Level < _cardData.MaxLevel);
    }

    /// <summary>
    /// Runs only once per Init. Later tab switches reuse the list, and the scroller is sized to the
    /// list and reset to the top afterwards.
    /// </summary>
    private void LoadCombos()
    {
        if (_combosLoaded)
        {
            return;
        }
        _combosLoaded = true;

        // remove previously added entries
        var layoutItems = CombosContainer.layoutItems.ToList();
        foreach (var layoutItem in layoutItems)
        {
            if (layoutItem.layout != null)
            {
                CombosContainer.RemoveLayout(layoutItem.layout);
            }
            Destroy(layoutItem.gameObj);
        }

        FinalFormMessageText.gameObject.SetActive(_cardData.BaseCard.IsFinalForm);

        // don't show combos for final form cards
        if (_cardData.BaseCard.IsFinalForm)
        {
            CombosText.text = string.Empty;
            return;
        }

        // A card that results from at least one combo lists the recipes that produce it. Otherwise
        // it lists the combos it takes part in. Both headers read "discovered/total", for example
        // "2/5".
        var isRecipe = Managers.Combo.GetCombosByResultCardID(_cardData.CardID).Count > 0;
        if (isRecipe)
        {
            var allRecipes = Managers.Combo.GetCombosByResultCardID(_cardData.CardID);
            var discoveredRecipes = Managers.Combo.GetCombosByResultCardID(_cardData.CardID, true);

            CombosText.text = LocalizationUtil.LocalizeUI("Recipes Discovered") + ": " + discoveredRecipes.Count + "/" + allRecipes.Count;
            CombosContainer.margin = new Vector2(0f, 0.15f);
            for (int ii = 0; ii < allRecipes.Count; ++ii)
            {
                var recipe = allRecipes[ii];
                var recipeDisplay = Instantiate(RecipeDisplayPrefab).GetComponent<RecipeDisplay>();                
                // The second argument is true for every recipe except the last. With 3 recipes,
                // the flags are true, true, false.
                recipeDisplay.Init(recipe, ii < allRecipes.Count - 1);
                recipeDisplay.transform.SetParent(CombosContainer.transform, false);
                CombosContainer.AddLayout(recipeDisplay.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
        }
        else
        {
            var allCombos = Managers.Combo.GetCombosByComboCardID(_cardData.CardID);
            var discoveredCombos = Managers.Combo.GetCombosByComboCardID(_cardData.CardID, true);

            CombosText.text = LocalizationUtil.LocalizeUI("Combos Discovered") + ": " + discoveredCombos.Count + "/" + allCombos.Count;

            CombosContainer.margin = new Vector2(0f, 0.3f);
            for (int ii = 0; ii < allCombos.Count; ++ii)
            {
                var combo = allCombos[ii];
                // Each combo display holds two combos, and ii is advanced to consume the second.
                // For example, 5 combos give displays for pairs (0,1), (2,3) and (4, none), since
                // the last one gets null as its partner.
                var ii2 = (ii + 1) >= allCombos.Count ? null : allCombos[++ii];
                var comboDisplay = Instantiate(ComboDisplayPrefab).GetComponent<ComboDisplay>();
                comboDisplay.Init(combo, ii2);
                comboDisplay.transform.SetParent(CombosContainer.transform, false);
                CombosContainer.AddLayout(comboDisplay.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
        }
        
        CombosScroller.ContentLength = CombosContainer.GetInnerSize().y;
        CombosScroller.contentContainer.transform.localPosition = new Vector3(CombosScroller.contentContainer.transform.localPosition.x, 0f, CombosScroller.contentContainer.transform.localPosition.z);
    }

    /// <summary>
    /// The new level is clamped by updateCardDataLevel. The baseline becomes the level just below
    /// only while the player is above the starting level; at or below it, the baseline equals the
    /// current data and nothing is highlighted.
    /// </summary>
    public void NextLevel()
    {
        if (_cardData.Level == _cardData.Stats.MaxLevel) return;

        updateCardDataLevel(_cardData.Level + 1);        
        Card.initialize(_cardData, CardView.CardStatus.offScreen);

        // For example, opening at level 3 and stepping to 5 builds a fresh level-4 baseline.
        // Level, attack and health then pulse wherever they differ from level 4.
        _prevLevelCardData = _cardData.Level > _initialCardData.Level ? new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1)) : _cardData;
        if (_cardData.Level != _prevLevelCardData.Level)
        {
            Card.highlightCardField(CardView.CardField.level);
            Card.pulseCardField(CardView.CardField.level);
        }
        else
        {
            Card.unhighlightCardField(CardView.CardField.level);
        }

        if (_cardData.Stats.Attack != _prevLevelCardData.Stats.Attack)
        {
            Card.highlightCardField(CardView.CardField.attack);
            Card.pulseCardField(CardView.CardField.attack);
        }
        else
        {
            Card.unhighlightCardField(CardView.CardField.attack);
        }

        if (_cardData.Stats.Health != _prevLevelCardData.Stats.Health)
        {
            Card.highlightCardField(CardView.CardField.health);
            Card.pulseCardField(CardView.CardField.health);
        }
        else
        {
            Card.unhighlightCardField(CardView.CardField.health);
        }
        
        RefreshInfo();
    }

    /// <summary>
    /// Uses the same baseline rule as NextLevel, so the highlight always compares against one level
    /// below, never the level just left. For example, going from 5 down to 4 (start level 3)
    /// compares against 3.
    /// </summary>
    public void PreviousLevel()
    {
        if (_cardData.Level == 1) return;

        updateCardDataLevel(_cardData.Level - 1);
        Card.initialize(_cardData, CardView.CardStatus.offScreen);

        // At or below the starting level, the baseline is the current data itself, so all three
        // fields below are unhighlighted.
        _prevLevelCardData = _cardData.Level > _initialCardData.Level ? new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1)) : _cardData;
        if (_cardData.Level != _prevLevelCardData.Level)
        {
            Card.highlightCardField(CardView.CardField.level);
            Card.pulseCardField(CardView.CardField.level);
        }
        else
        {
            Card.unhighlightCardField(CardView.CardField.level);
        }

        if (_cardData.Stats.Attack != _prevLevelCardData.Stats.Attack)
        {
            Card.highlightCardField(CardView.CardField.attack);
            Card.pulseCardField(CardView.CardField.attack);
        }
        else
        {
            Card.unhighlightCardField(CardView.CardField.attack);
        }

        if (_cardData.Stats.Health != _prevLevelCardData.Stats.Health)
        {
            Card.highlightCardField(CardView.CardField.health);
            Card.pulseCardField(CardView.CardField.health);
        }
        else
        {
            Card.unhighlightCardField(CardView.CardField.health);
        }

        RefreshInfo();
    }
	    
    /// <summary>
    /// Any running tween on the icon is killed first, so repeated pulses restart cleanly. The icon
    /// grows to 1.5x over 0.1s, holds until 0.2s, then returns to 1x by 0.3s.
    /// </summary>
    void pulseIcon(Transform icon)
    {
        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;
        
        Go.killAllTweensWithTarget(icon);
        
        flow.insert(
            0f,
            new GoTween(
                icon,
                0.1f,
                new GoTweenConfig()
                    .scale(1.5f, false)
                    .setEaseType(GoEaseType.QuadOut))       
        );

        flow.insert(
            0.2f,
            new GoTween(
                icon,
                0.1f, 
                new GoTweenConfig()
                    .scale(1f, false)
                    .setEaseType(GoEaseType.QuadInOut))
        );

        flow.play();
    }

    /// <summary>
    /// Does nothing if the card view has no icon at that index. Otherwise it registers the icon
    /// with the tutorial, renames it so it can be found by that name, and enables its collider so
    /// it can be tapped.
    /// </summary>
    public void SetCardSkillHighlightableForTutorial(int skillIndex)
    {
        var skillIcon = Card.GetSkillIcon(skillIndex);
        if (skillIcon == null)
        {
            return;
        }          

        Managers.Tutorial.SetHighlightable(skillIcon);

        skillIcon.name = "TutorialSkillIcon";
        skillIcon.GetComponent<BoxCollider>().enabled = true;
    }

    /// <summary>
    /// Uncrafted cards are sent to the craft popup instead. Otherwise the upgrade popup is
    /// reinitialised on each call, and its show and hide callbacks are replaced each time.
    /// </summary>
    void OnShowUpgradePopup(bool instant)
    {
        if (_cardData.IsUncrafted)
        {
            ShowCraftCardPopup();
            return;
        }

        UpgradeCardPopup.Init(_cardData.UnitIndex, Card, instant);
        // While the upgrade popup is up, this popup hides itself and its card, and the card is
        // taken out of the matching inventory list: the fragment list if the source card shows
        // fragments, the regular one otherwise.
        UpgradeCardPopup.setOnShow((Popup a) =>
        {
            CardContainer.SetActive(false);
            Details.SetActive(false);
            Hide();

            if (_sourceCard != null && _sourceCard.fragmentsVisible)
            {
                Messenger<ServiceCardData>.Broadcast("REMOVE_CARD_FROM_MYTHICS_INVENTORY", (ServiceCardData)UpgradeCardPopup.cardData);
            }
            else
            {
                Messenger<ServiceDeckCardData>.Broadcast("REMOVE_CARD_FROM_INVENTORY", UpgradeCardPopup.cardData);
            }
        });
        UpgradeCardPopup.setOnHide((Popup a) =>
        {
            CardContainer.SetActive(true);
            Details.SetActive(true);

            // After an upgrade, the popup adopts the returned data, clears highlights and resets
            // the baseline so nothing shows as upgraded, then refreshes. The card is then put back
            // and updated in the matching inventory list. If the upgrade popup asks for it, the
            // whole inventory is refreshed instead.
            if (UpgradeCardPopup.changesMade)
            {
                _cardData = UpgradeCardPopup.cardData;
                Card.initialize(_cardData, CardView.CardStatus.offScreen);

                Card.unhighlightAllCardFields();
                _prevLevelCardData = _cardData;

                RefreshInfo();
                RefreshUpgradeDisplay();

                if (UpgradeCardPopup.needCardScrollerUpdate)
                {
                    Messenger.Broadcast("REFRESH_CARD_INVENTORY");
                }
                else if (_sourceCard != null && _sourceCard.fragmentsVisible)
                {
                    Messenger<ServiceCardData>.Broadcast("ADD_CARD_TO_MYTHICS_INVENTORY", (ServiceCardData)UpgradeCardPopup.cardData);
                    Messenger<ServiceCardData>.Broadcast("UPDATE_CARD_IN_MYTHICS_INVENTORY", (ServiceCardData)UpgradeCardPopup.cardData);
                }
                else
                {
                    Messenger<ServiceDeckCardData>.Broadcast("ADD_CARD_TO_INVENTORY", UpgradeCardPopup.cardData);
                    Messenger<ServiceDeckCardData>.Broadcast("UPDATE_CARD_IN_INVENTORY", UpgradeCardPopup.cardData);
                }
            }
            else if (_sourceCard != null && _sourceCard.fragmentsVisible)
            {
                Messenger<ServiceCardData>.Broadcast("ADD_CARD_TO_MYTHICS_INVENTORY", (ServiceCardData)UpgradeCardPopup.cardData);
            }
            else
            {
                Messenger<ServiceDeckCardData>.Broadcast("ADD_CARD_TO_INVENTORY", UpgradeCardPopup.cardData);
            }
        });
        UpgradeCardPopup.Show();
    }

    /// <summary>
    /// If the regular upgrade can't be paid, in currency or fragments, a non-rarity-5 card falls
    /// back to the instant upgrade when hard currency covers it. For example, 50 salvage against a
    /// cost of 80 with 100 gems against an instant cost of 30 opens the instant popup. Any other
    /// shortfall shows a message.
    /// </summary>
    public void ShowUpgradePopup()
    {
        if (!hasEnoughToUpgrade() || !hasEnoughFragmentsToUpgrade())
        {
            if (hasEnoughToUpgrade(true) && _cardData.Stats.Rarity != 5)
            {
                ShowInstantUpgradePopup();
            }
            else
            {
                Managers.Popup.Message(notEnoughToUpgradeMessage());
            }
        }
        else
        {
            OnShowUpgradePopup(false);
        }
    }

    public void ShowInstantUpgradePopup()
    {
        if (!hasEnoughToUpgrade(true))
        {
            Managers.Popup.Message(notEnoughToUpgradeMessage(true));
        }
        else
        {
            OnShowUpgradePopup(true);
        }
    }

    void ShowCraftCardPopup()
    {
        // Crafting adds a card, so it is refused when cards plus upgrade boosts already reach the
        // limit. With a limit of 100, 95 cards plus 5 boosts blocks it.
        var currentInventoryCount = (Managers.Deck.GetCardsInInventory().Count + Managers.Deck.GetUpgradeBoostsInInventory().Count);
        if (currentInventoryCount >= Managers.Player.MaxCards)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Your inventory is full. Recycle cards in your inventory before crafting.", "Crafting Will Exceed Inventory Max Message"));
            return;
        }

        CraftCardPopup.Init(_cardData, Card);
        CraftCardPopup.setOnShow((Popup a) =>
        {
            CardContainer.SetActive(false);
            Details.SetActive(false);
            Hide();

            Messenger<ServiceCardData>.Broadcast("REMOVE_CARD_FROM_MYTHICS_INVENTORY", _cardData);
        });
        CraftCardPopup.setOnHide((Popup a) =>
        {
            CardContainer.SetActive(true);
            Details.SetActive(true);

            // A successful craft marks the data as crafted and re-reads the fragment count before
            // refreshing. Either way, the card goes back into the fragment inventory list or the
            // inventory is refreshed.
            if (CraftCardPopup.cardCrafted)
            {                
                _cardData.IsUncrafted = false;
                _cardData.Fragments = Managers.Items.GetNumItem(_cardData.CardID);

                Card.initialize(_cardData, CardView.CardStatus.offScreen);
                Card.unhighlightAllCardFields();
                _prevLevelCardData = _cardData;

                RefreshInfo();
                RefreshUpgradeDisplay();
                Messenger.Broadcast("REFRESH_CARD_INVENTORY");

            }
            else
            {
                Messenger<ServiceCardData>.Broadcast("ADD_CARD_TO_MYTHICS_INVENTORY", _cardData);
            }
        });
        CraftCardPopup.Show();
    }

    /// <summary>
    /// A fresh ServiceCardData is built for the clamped level, with level 0 becoming 1 and anything
    /// above max becoming the max. The UID, unit index, crafted state and fragment count are copied
    /// over because the new object is built from only the ID and level.
    /// </summary>
    private void updateCardDataLevel(int level)
    {
        var uid = _cardData.CardUID;
        var unitIndex = _cardData.UnitIndex;
        var isUncrafted = _cardData.IsUncrafted;
        var fragments = _cardData.Fragments;

        _cardData = new ServiceCardData(_cardData.CardID, Mathf.Max(1, Mathf.Min(level, _cardData.Stats.MaxLevel)));

        _cardData.CardUID = uid;
        _cardData.UnitIndex = unitIndex;
        _cardData.IsUncrafted = isUncrafted;
        _cardData.Fragments = fragments;
    }

    private void updateUpgradeCost()
    {
        // Rarity 5 cards pay soft currency plus fragments and have no instant price; uncrafted
        // ones use the level 0 to 1 price. Other rarities pay salvage points, may have an instant
        // price, and their fragment count is zeroed.
        if (_cardData == null) return;
        
        if (_cardData.Stats.Rarity == 5)
        {
            // Fragments are read from the item inventory on each call, so the counts stay current
            // after crafts and upgrades elsewhere.
            _cardData.Fragments = Managers.Items.GetNumItem(_cardData.CardID);
            if (_cardData.IsUncrafted)
            {
                _upgradeCost = Managers.Card.GetCardUpgradeSoftCurrencyCost(_cardData.Stats.Rarity, 0, 1);
                _instantUpgradeCost = 0;
                _numFragmentsToUpgrade = Managers.Card.GetCardUpgradeCost(_cardData.Stats.Rarity, 0, 1);
            }
            else
            {
                _upgradeCost = Managers.Card.GetCardUpgradeSoftCurrencyCost(_cardData.Stats.Rarity, _cardData.Level, _cardData.Level + 1);
                _instantUpgradeCost = 0;
                _numFragmentsToUpgrade = Managers.Card.GetCardUpgradeCost(_cardData.Stats.Rarity, _cardData.Level, _cardData.Level + 1);
            }
        }
        else
        {
            _cardData.Fragments = 0;
            _upgradeCost = Managers.Card.GetCardUpgradeCost(_cardData.Stats.Rarity, _cardData.Level, _cardData.Level + 1);
            _instantUpgradeCost = Managers.Card.GetInstantCardUpgradeCost(_cardData.Stats.Rarity, _cardData.Level, _cardData.Level + 1);
            _numFragmentsToUpgrade = 0;
        }
    }

    /// <summary>
    /// Picks the currency to check: hard currency for an instant upgrade, soft currency for rarity
    /// 5, salvage points otherwise. It returns false when there is no card data.
    /// </summary>
    private bool hasEnoughToUpgrade(bool instantUpgrade = false)
    {
        if (_cardData == null) return false;

        if (instantUpgrade)
        {
            return Managers.Player.HardCurrency >= _instantUpgradeCost;
        }

        if (_cardData.Stats.Rarity == 5)
        {
            return Managers.Player.SoftCurrency >= _upgradeCost;
        }

        return Managers.Player.SalvagePoints >= _upgradeCost;
    }

    /// <summary>
    /// Only rarity 5 needs fragments. Every other rarity passes.
    /// </summary>
    private bool hasEnoughFragmentsToUpgrade()
    {
        if (_cardData == null) return false;

        if (_cardData.Stats.Rarity == 5)
        {
            return _cardData.Fragments >= _numFragmentsToUpgrade;
        }

        return true;
    }    

    /// <summary>
    /// For rarity 5, a fragment shortfall is reported before a coin shortfall, and the instant flag
    /// is ignored. Other rarities report gems for an instant upgrade and salvage otherwise.
    /// </summary>
    private string notEnoughToUpgradeMessage(bool instantUpgrade = false)
    {
        if (_cardData == null) return string.Empty;

        if (_cardData.Stats.Rarity == 5)
        {
            if (_cardData.Fragments < _numFragmentsToUpgrade)
            {
                if (_cardData.IsUncrafted)
                {
                    return LocalizationUtil.LocalizeMessage("Not enough fragments to craft this card.", "Not Enough Fragments To Craft Message");
                }
                return LocalizationUtil.LocalizeMessage("Not enough fragments to upgrade this card.", "Not Enough Fragments To Upgrade Message");
            }

            if (_cardData.IsUncrafted)
            {
                return LocalizationUtil.LocalizeMessage("Not enough coins to craft this card.", "Not Enough Coins To Craft Message");
            }
            return LocalizationUtil.LocalizeMessage("Not enough coins to upgrade this card.", "Not Enough Coins To Upgrade Message");
        }

        if (instantUpgrade)
        {
            return LocalizationUtil.LocalizeMessage("Not enough gems to upgrade this card.", "Not Enough Gems Instant Upgrade Message");
        }

        return LocalizationUtil.LocalizeMessage("Not enough Giggitywatts. Recycle some cards to get more.", "Not Enough Salvage Message");
    }

    public void ShowFragmentInfo()
    {
        // While the fragment popup is up, this popup's card and details are hidden. Taking the
        // fragment popup's action closes this popup as well.
        var popup = Managers.Popup.Load<FragmentCallToActionPopup>(null).Init(_cardData, false, true);
        popup.setOnShow((Popup a) =>
        {
            CardContainer.SetActive(false);
            Details.SetActive(false);
        });
        popup.setOnHide((Popup a) =>
        {
            CardContainer.SetActive(true);
            Details.SetActive(true);
        });
        popup.setOnAction(() =>
        {
            Hide();
        });
        popup.Show();
    }
}
