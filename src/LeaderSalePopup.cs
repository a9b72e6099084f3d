/*
 * Shows a leader offered in the store, using the same island and details layout as the info popup,
 * plus cost displays and a buy button. Init loads the card, may swap the portrait for a fight-pose
 * prefab, fills every cost display from the store item and always uses PopSettle. Refresh and
 * level stepping follow the same _initialCardData, _cardData and _prevLevelCardData scheme. Here
 * the description comes from the store item, the top level shows a preview label, and the XP bar
 * depends on the locked message. BuyClicked either shows that message or hides the popup and
 * passes the item to OnBuyClick.
 */
using UnityEngine;
using System;
using TMPro;
using LanviMex.Data;

public class LeaderSalePopup : Popup
{
    //components
    public LeaderIsland Island;
    public GameObject IslandContainer;
    public GameObject Details;
    public tk2dSprite Logo;
    public TextMeshPro Description;
    public GameObject Level;
    public TextMeshPro LevelText;
    public TextMeshPro HealthText;
    public tk2dSprite HealthIcon;
    public GameObject[] Skills;
    public GameObject DefenseCard;
    public HeroXPProgressBar XPProgress;
    public ShopCostDisplay[] CostDisplays;

    //optional components
    public GameObject PreviousLevelButton;
    public GameObject NextLevelButton;

    /// <summary>
    /// Level the popup opened at; the level text turns yellow when the shown level differs from it.
    /// </summary>
    private ServiceCardData _initialCardData;
    private ServiceCardData _cardData;
    /// <summary>
    /// Highlight baseline: one level below the shown level when above the opening level, otherwise
    /// the shown data itself.
    /// </summary>
    private ServiceCardData _prevLevelCardData;
    /// <summary>
    /// Store entry whose text, cost and asset prefab this popup shows, and which is passed to
    /// OnBuyClick.
    /// </summary>
    private ServiceStoreItemData _storeItem;
    /// <summary>
    /// An empty string means the item can be bought. Any other text blocks BuyClicked and hides the
    /// XP bar.
    /// </summary>
    private string _lockedMessage;

    //optional settings
    public bool ShowLogo { get; set; }
    public bool ShowDescription { get; set; }
    public bool ShowLevel { get; set; }
    public bool ShowSkills { get; set; }
    public bool ShowProgress { get; set; }
    public bool ShowTaunt { get; set; }
    public bool ShowDefenseCard { get; set; }
    public bool ShowXPProgress { get; set; }
    public bool ShowSourceIslandOnClose { get; set; }

    //event handlers
    public Action<ServiceStoreItemData> OnBuyClick { get; set; }

    public LeaderSalePopup()
    {
        ShowLogo = true;
        ShowDescription = true;
        ShowLevel = true;
        ShowSkills = true;
        ShowProgress = false;
        ShowTaunt = false;
        ShowDefenseCard = true;
        ShowXPProgress = false;
        ShowSourceIslandOnClose = true;
    }

    /// <summary>
    /// Returns this for chaining. The island is initialised with 0 as its third argument, with no
    /// source island.
    /// </summary>
    public LeaderSalePopup Init(ServiceCardData cardData, ServiceStoreItemData item, string lockedMessage = "")
    {
        base.Init();

        _initialCardData = cardData;
        _cardData = cardData;
        _prevLevelCardData = cardData;
        _storeItem = item;
        _lockedMessage = lockedMessage;

        //init the island
        Island.Init(Managers.Card.GetCardByID(cardData.CardID), cardData.Level, 0);

        Island.SetLockedMessage(lockedMessage);

        // When the item has its own prefab, the portrait is hidden and the fight pose loads that
        // asset instead.
        if (item.AssetPrefab != null)
        {
            Island.Portrait.gameObject.SetActive(false);
            Island.FightPose.gameObject.SetActive(true);
            Island.FightPose.LoadAsset(item.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
        }

        // Every cost display gets the same item.
        foreach (var display in CostDisplays)
        {
            display.ShowCost(_storeItem);
        }
        
        // Always PopSettle with the island visible. Details keep whatever local position they
        // already have.
        PopAnimation = TPopAnimation.PopSettle;
        Island.gameObject.SetActive(true);

        // Must come after Island.Init, because Refresh uses Island.Portrait.
        Refresh();

        return this;
    }

    public void OnIslandClick()
    {
        StartCoroutine(Island.ShowExpression(LeaderIsland.Expression.victory, 2));
    }

    /// <summary>
    /// Both chains start at time 0 and take 0.25 s; the flow is returned unplayed.
    /// </summary>
    public override AbstractGoTween PopInAnimation()
    {
        StartCoroutine(Island.ShowExpression(LeaderIsland.Expression.victory, 1));

        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        //animate the island into the popup
        Go.killAllTweensWithTarget(Island.transform);

        // There is no source island, so the flight always starts at the world origin at half size.
        Island.transform.position = Vector3.zero;
        Island.transform.localScale = Vector3.one * 0.5f;
        Island.gameObject.SetActive(true);

        var islandPop = new GoTweenChain();
        islandPop.autoRemoveOnComplete = true;

        // The island overshoots to 1.1 in 0.15 s, then settles at 1.0 at its local origin.
        islandPop.append(
            new GoTween(
                Island.transform,
                0.15f,
                new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)
            )
        );
        islandPop.append(
            new GoTween(
                Island.transform,
                0.1f,
                new GoTweenConfig().scale(1.0f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)
            )
        );

        flow.insert(0.0f, islandPop);

        //animate the details from the offscreen to popup
        Go.killAllTweensWithTarget(Details.transform);

        // Init does not move the details, so they slide from their current spot, such as x 8 after
        // a previous pop-out, to x -1, then settle at (0, -0.1).
        var detailsPop = new GoTweenChain();
        detailsPop.autoRemoveOnComplete = true;

        detailsPop.append(
            new GoTween(
                Details.transform,
                0.15f,
                new GoTweenConfig().localPosition(new Vector3(-1.0f, 0.0f, 0.0f)).setEaseType(GoEaseType.QuadIn)
            )
        );
        detailsPop.append(
            new GoTween(
                Details.transform,
                0.1f,
                new GoTweenConfig().localPosition(new Vector3(0.0f, -0.1f, 0.0f)).setEaseType(GoEaseType.QuadOut)
            )
        );

        flow.insert(0.0f, detailsPop);

        return flow;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        //animate the island out of the popup
        Go.killAllTweensWithTarget(Island.transform);

        var islandPop = new GoTweenChain();
        islandPop.autoRemoveOnComplete = true;

        // Fixed targets: the island shrinks back to half size at the world origin.
        Vector3 islandPosition = Vector3.zero;
        Vector3 islandScale = Vector3.one * 0.5f;

        // The island is hidden only after its chain ends.
        islandPop.setOnCompleteHandler(
            (a) =>
            {
                Island.gameObject.SetActive(false);
            }
        );
        islandPop.append(
            new GoTween(
                Island.transform,
                0.1f,
                new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut)
            )
        );
        islandPop.append(
            new GoTween(
                Island.transform,
                0.15f,
                new GoTweenConfig().scale(islandScale).position(islandPosition).setEaseType(GoEaseType.QuadInOut)
            )
        );

        flow.insert(0.0f, islandPop);

        //animate the details from the popup to offscreen
        Go.killAllTweensWithTarget(Details.transform);

        var detailsPop = new GoTweenChain();
        detailsPop.autoRemoveOnComplete = true;

        // The details nudge left to x -1, then leave to x 8.
        detailsPop.append(
            new GoTween(
                Details.transform,
                0.1f,
                new GoTweenConfig().localPosition(new Vector3(-1.0f, 0.0f, 0.0f)).setEaseType(GoEaseType.QuadOut)
            )
        );
        detailsPop.append(
            new GoTween(
                Details.transform,
                0.15f,
                new GoTweenConfig().localPosition(new Vector3(8.0f, 0.0f, 0.0f)).setEaseType(GoEaseType.QuadIn)
            )
        );

        flow.insert(0.0f, detailsPop);

        return flow;
    }

    /// <summary>
    /// Toggles the optional parts, then fills only the active ones; also sets health, skills, taunt
    /// collider, XP bar and level buttons.
    /// </summary>
    private void Refresh()
    {
        //update optional parts
        Logo.gameObject.SetActive(ShowLogo);
        Description.gameObject.SetActive(ShowDescription);
        Level.gameObject.SetActive(ShowLevel);
        foreach (var skill in Skills)
        {
            skill.SetActive(ShowSkills);
        }

        //update the logo
        if (Logo.gameObject.activeSelf)
        {
            Logo.SetSprite(Managers.Card.GetUnitTypeByID(_cardData.BaseCard.Type).Logo);
        }

        //update the description
        if (Description.gameObject.activeSelf)
        {
            // Uses the store item's text, always in yellow, instead of the card description.
            Description.text = "<color=yellow>" + _storeItem.Desc + "</color>";
        }

        //update the level
        if (Level.gameObject.activeSelf)
        {
            // Below the max level, the number is shown, in yellow when it differs from the opening
            // level. At the max, a localized preview label replaces the number.
            if (_cardData.Level < _cardData.MaxLevel)
            {
                bool highlight = _cardData.Level != _initialCardData.Level;
                string levelText = LanviMex.Utils.LocalizationUtil.LocalizeUI("Level:") + " ";
                if (highlight) levelText += "<color=yellow>";
                levelText += _cardData.Level;
                if (highlight) levelText += "</color>";
                LevelText.text = levelText;
            }
            else
            {
                string levelText = "<color=yellow>";
                levelText += LanviMex.Utils.LocalizationUtil.LocalizeUI("Max Level Preview");
                levelText += "</color>";
                LevelText.text = levelText;
            }
        }

        // Health is highlighted only when it differs from the baseline, one level below above the
        // opening level. At or below the opening level it never lights up.
        bool highlightHealth = _cardData.Stats.Health != _prevLevelCardData.Stats.Health;
        string healthText = LanviMex.Utils.LocalizationUtil.LocalizeUI("Max Health") + " ";
        if (highlightHealth) healthText += "<color=yellow>";
        healthText += _cardData.Stats.Health;
        if (highlightHealth) healthText += "</color>";
        HealthText.text = healthText;
        if (highlightHealth)
        {
            pulseIcon(HealthIcon.transform);
        }

        //update the skills
        if (ShowSkills)
        {
            // Slots beyond the card's skill count are hidden; the others get icon, badge, title
            // and body.
            for (int i = 0; i < Skills.Length; i++)
            {
                if (_cardData.Stats.Skills.Count <= i)
                {
                    Skills[i].SetActive(false);
                    continue;
                }

                var cardSkill = _cardData.Stats.Skills[i];
                var skillType = Managers.Card.GetSkillTypeByID(cardSkill.SkillID);

                LanviMex.Utils.ScreenUtil.SetSprite(Skills[i].transform.FindChild("Icon").GetComponent<tk2dSprite>(), skillType.Icon, "placeholderSkillIcon");
                // A single modifier badge, driven by HasModifier.
                Skills[i].transform.FindChild("Modifier").gameObject.SetActive(_cardData.Stats.Skills[i].HasModifier);

                string titleText = Managers.Card.getCardSkillName(cardSkill);
                string titleTTText = titleText.ToUpper();

                int newSkillValue = Managers.Card.getCardSkillValue(_cardData, cardSkill.SkillID);

                // A value is added only when positive. It goes yellow if it rose against the
                // baseline; the name goes yellow if the skill is new at this level.
                if (newSkillValue > 0)
                {
                    bool highlightSkill = Managers.Card.getCardSkillValue(_prevLevelCardData, cardSkill.SkillID) < newSkillValue;
                    bool newSkill = Managers.Card.getCardSkill(_prevLevelCardData, cardSkill.SkillID) == null;
                    if (newSkill) titleText = "<color=yellow>" + titleText + "</color>";
                    if (highlightSkill) titleText += "<color=yellow>";
                    titleText += "  " + newSkillValue;
                    titleTTText += "  " + newSkillValue;
                    if (highlightSkill) titleText += "</color>";
                    if (highlightSkill)
                    {
                        pulseIcon(Skills[i].transform.FindChild("Icon"));
                    }
                }
                Skills[i].transform.FindChild("TitleText").GetComponent<TextMeshPro>().text = titleText;
                Skills[i].transform.FindChild("BodyText").GetComponent<TextMeshPro>().text = Managers.Card.getSkillDisplay(cardSkill, false);
            }
        }

        //update the taunt
        Island.Portrait.GetComponent<BoxCollider>().enabled = ShowTaunt;

        // The bar is shown only when the locked message is empty, but it is initialised either
        // way.
        XPProgress.gameObject.SetActive(_lockedMessage == string.Empty);

        ServiceDeckCommanderData commander = Managers.Deck.GetCommander(_cardData.CardID);
        if (commander != null)
        {
            XPProgress.Init(commander.Level, commander.XP, Managers.Card.GetCardByID(_cardData.CardID).maxLevel);
        }
        else
        {
            // With no owned commander, the bar shows level 1 with 0 XP and a max of 0.
            XPProgress.Init(1, 0, 0);
        }

        // Level switching buttons
        if (PreviousLevelButton != null) PreviousLevelButton.SetActive(_cardData.Level > 1);
        // The buttons hide at level 1 and at the card's max level.
        if (NextLevelButton != null) NextLevelButton.SetActive( _cardData.Level < _cardData.MaxLevel );
    }

    /// <summary>
    /// Does nothing at Stats.MaxLevel. Otherwise it builds the next level from the card ID alone.
    /// </summary>
    public void NextLevel()
    {
        if (_cardData.Level == _cardData.Stats.MaxLevel)
        {
            return;
        }

        ServiceCardData newData = new ServiceCardData(_cardData.CardID, Mathf.Min(_cardData.Level + 1, _cardData.Stats.MaxLevel));

        // Remember the card level before next or previous was tapped
        _cardData = newData;
        // Opened at 1: Next to 2 compares with level 1 and highlights the gains. Returning to 1
        // compares 1 with itself and clears them.
        _prevLevelCardData = _cardData.Level > _initialCardData.Level ? new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1)) : _cardData;

        Refresh();
    }

    /// <summary>
    /// Does nothing at level 1; the Mathf.Max below keeps the level at 1 or more.
    /// </summary>
    public void PreviousLevel()
    {
        if (_cardData.Level == 1)
        {
            return;
        }

        ServiceCardData newData = new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1));
        // Remember the card level before next or previous was tapped
        _cardData = newData;
        // Same baseline rule as NextLevel.
        _prevLevelCardData = _cardData.Level > _initialCardData.Level ? new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1)) : _cardData;

        Refresh();
    }

    /// <summary>
    /// Kills running tweens on the icon, then scales it to 1.5 in 0.1 s and back to 1.0 from 0.2 to
    /// 0.3 s. It plays right away.
    /// </summary>
    void pulseIcon(Transform icon)
    {
        GoTweenFlow pulse = new GoTweenFlow();
        pulse.autoRemoveOnComplete = true;
        Go.killAllTweensWithTarget(icon);
        pulse.insert(0.0f, new GoTween(icon, 0.1f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut)));
        pulse.insert(0.2f, new GoTween(icon, 0.1f, new GoTweenConfig().scale(1.0f).setEaseType(GoEaseType.QuadInOut)));
        pulse.play();
    }

    /// <summary>
    /// Opens a level-1 popup for the defense card and copies three display flags onto it.
    /// </summary>
    public void OnDefenseCardClick()
    {
        CardInfoPopup cardPopup = Managers.Popup.Load<CardInfoPopup>().Init(new ServiceCardData(_cardData.BaseCard.DefenseCardID, 1));
        cardPopup.ShowLevel = ShowLevel;
        cardPopup.ShowLogo = ShowLogo;
        cardPopup.ShowDescription = ShowDescription;

        // Saved so the current animation is restored once this popup reappears.
        var popAnim = this.PopAnimation;

        // While the card popup is up, this one hides with PopSettle.
        cardPopup.setOnShow((a) =>
        {
            this.PopAnimation = LeaderSalePopup.TPopAnimation.PopSettle;
            this.Hide();
        });

        // When the card popup hides, this popup shows again and gets its saved animation back
        // after it has appeared.
        cardPopup.setOnHide((a) =>
        {
            this.setOnAfterShow((b) => { this.PopAnimation = popAnim; });
            this.Show();
        });

        cardPopup.Show();
    }

    /// <summary>
    /// A non-empty locked message shows a message popup and leaves this popup open. Otherwise the
    /// popup hides first, then hands the store item to OnBuyClick if one is set.
    /// </summary>
    public void BuyClicked()
    {
        if (_lockedMessage != string.Empty)
        {
            Managers.Popup.Message(_lockedMessage, null, null, 4, 0);
        }
        else
        {
            Hide();
            if (OnBuyClick != null)
            {
                OnBuyClick.Invoke(_storeItem);
            }
        }
    }
}
