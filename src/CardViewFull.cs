/*
 * Renders a full-size card and tracks the combat numbers shown on it. initialize copies model data
 * into fields, then fills the name, art, rarity frames, backs, trait badges, level pips and skill
 * slots. The static instantiateCard helpers load the card prefab and call initialize on it. Combat
 * changes come in through SetCombatStatus, which stores values in a dictionary keyed by flag plus
 * string, redraws attack, health and skills, and pulses a skill whose value rose to a new positive
 * amount. updateSkillsDisplay fills the slots in reverse and rebuilds skillIndexMap, which the
 * highlight, pulse and GetSkillIcon methods use to turn a logical skill position into a slot
 * index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using Prime31;
using System;
using System.Linq;

/// <summary>
/// Overrides the display hooks of CardView and exposes combat status access for ICombatEntity.
/// </summary>
public class CardViewFull : CardView, ICombatEntity
{
    
    //data
    public Dictionary<string, ServiceCombatStatusData> CombatStatus { get; private set; }
    /// <summary>
    /// Reads the "base_health" entry. With no such entry, GetCombatStatus falls back to _health.
    /// The explicit empty string gives the same key as the default argument.
    /// </summary>
    public int baseHealth
    {
        get { return GetCombatStatus("base_health", ""); }
    }
    /// <summary>
    /// Reads the "base_attack" entry, falling back to _attack when the entry is absent.
    /// </summary>
    public int baseAttack
    {
        get { return GetCombatStatus("base_attack"); }
    }

    //ui
    public Animator CardFlipAnimator;
    /// <summary>
    /// Each back sprite gets a 1-based suffix on the unit type's back asset name.
    /// </summary>
    public tk2dSprite[] CardBacks;

    public TMPro.TextMeshPro NameText;
    public TMPro.TextMeshPro LevelText;
    public TMPro.TextMeshPro DefenseText;
    public TMPro.TextMeshPro AttackText;
    public tk2dSprite Picture;
    public tk2dSprite Frame;
    public tk2dSprite FusionFrame;
    public tk2dSprite FusionFrame2;
    public GameObject DustFrame;
    public tk2dSprite AttackIcon;
    public tk2dSprite DefenseIcon;
    public tk2dSprite ComboIcon;
    public tk2dSprite FinalFormIcon;
    public tk2dSprite NameFrame;
    public tk2dSprite LevelFrame;

    public GameObject TraitsPanel;
    /// <summary>
    /// Trait badge slots. Slots beyond the model's trait count are hidden.
    /// </summary>
    public tk2dSprite[] Traits;

    public tk2dSprite StatsFrame;

    /// <summary>
    /// SkillFrames.Length caps how many skills are shown. SkillTexts, SkillIcons,
    /// SkillModifierIcons and SkillIPModifierIcons are indexed with the same slot number, so each
    /// needs at least that many entries.
    /// </summary>
    public tk2dSprite[] SkillFrames;
    public tk2dSprite[] SkillIcons;
    public tk2dSprite[] SkillModifierIcons;
    public tk2dSprite[] SkillIPModifierIcons;
    public TMPro.TextMeshPro[] SkillTexts;

    /// <summary>
    /// Pips are lit from the end of the array backwards; see updateLevelDisplay.
    /// </summary>
    public tk2dSprite[] LevelPips;

    public GameObject Overlay;
    public Transform EffectsContainer;
    public Transform RarityGlowContainer;

    public GameObject InDeckBanner;
    public GameObject NeedsResearchBanner;
    public GameObject LearnedComboBanner;
    public GameObject NoComboBanner;

    public tk2dUIProgressBar FragmentsProgress;

    public GameObject UncraftedCardShimmer;

    public GameObject MythicSheen;

    /// <summary>
    /// Maps a logical skill position (skill1 = 0 … skill4 = 3) to the slot that shows it.
    /// updateSkillsDisplay rebuilds it, and it is left empty when no skill is shown, so every user
    /// checks Count first. With three skills shown, it is [2,1,0,0].
    /// </summary>
    private List<int> skillIndexMap = new List<int>();

    /// <summary>
    /// The rarity glow child found by name in initialize. It is null when the prefab has no
    /// matching child, and the glow methods then do nothing.
    /// </summary>
    private GameObject rarityGlow;
    /// <summary>
    /// The requested glow state. fadeOut hides the glow object without clearing this flag, so
    /// fadeIn can bring the glow back.
    /// </summary>
    private bool rarityGlowVisible;
    /// <summary>
    /// The Picture sprite as it was on the first initialize. Later initialize calls restore it
    /// before loading new art.
    /// </summary>
    tk2dSpriteCollectionData placeholderCollection;
    int placeholderSprite;

    /// <summary>
    /// The first fragments update sets the bar directly; later updates animate it. initialize
    /// clears the flag.
    /// </summary>
    private bool fragmentsProgressInitialized;

    //***************************************************************************************
    // Static Methods
    //***************************************************************************************

    private const float CARD_ART_WIDTH = 3.75f;
    private const float CARD_ART_HEIGHT = 5.38f;

	/// <summary>
	/// Loads the card prefab through the resource cache with no data applied.
	/// </summary>
	public static GameObject instantiateCard()
    {
        return ResourceCache.Instantiate<GameObject>("Prefabs/Card");
    }

    /// <summary>
    /// Wraps an ID and level into ServiceCardData and builds a card from it.
    /// </summary>
    public static GameObject instantiateCard(int CardID, int Level)
    {
        return instantiateCard(new ServiceCardData(CardID, Level));
    }

    /// <summary>
    /// Requires the prefab root to carry a CardViewFull component. initialize runs before the
    /// object is returned.
    /// </summary>
    public static GameObject instantiateCard(ServiceCardData cardData, CardStatus cardStatus = CardStatus.inHand, int cardIndex = 0)
    {
        GameObject card = instantiateCard();
        card.GetComponent<CardViewFull>().initialize(cardData, cardStatus, cardIndex);
        return card;
    }

    /// <summary>
    /// Copies another view's data with offScreen status. Statuses are applied after initialize
    /// because initialize sets CombatStatus to null.
    /// </summary>
    public void initialize(CardViewFull card)
    {
        // initialize clears statuses, so they must be set after this call.
        initialize(card.CardData, CardStatus.offScreen);
        SetCombatStatus(card.GetCombatStatusList());
    }

    /// <summary>
    /// Builds from card data, then applies the given status list. The order matters because
    /// initialize clears CombatStatus.
    /// </summary>
    public void initialize(ServiceCardData data, List<ServiceCombatStatusData> CombatStatus)
    {
        initialize(data, CardStatus.offScreen);
        SetCombatStatus(CombatStatus);
    }

    /// <summary>
    /// Resets the view for a new card. Upgrade-boost ("dust") cards show only DustFrame and skip
    /// art, stats, backs, traits, level and skills. Other cards get the full setup. Both paths end
    /// by setting index, status, activation, touch, banner and fragment fields.
    /// </summary>
    public override void initialize(Card model, int health, int attack, int level, int max_level, int rarity, List<ServiceSkillData> skills, int uid, CardStatus status, int index, bool isUncrafted, int fragments)
    {
        cardID = model.ID;
        cardUID = uid;
        cardName = LocalizationUtil.getLocalizedString("Strings/unit_" + cardID + "_name");
        cardDescription = LocalizationUtil.getLocalizedString("Strings/unit_" + cardID + "_desc");
        cardType = Managers.Card.GetUnitTypeByID(model.Type);
        maxLevel = max_level;
        cardRarity = rarity;
        isCombo = model.IsCombo;
        this.isFinalForm = model.IsFinalForm;
        _level = level;
        _health = health;
        _attack = attack;
        // Writes the rarity argument back into the model object, so other holders of that model
        // see the same rarity.
        model.Rarity = cardRarity;
        // Clearing statuses makes updateHealthDisplay and updateAttackDisplay below show _health
        // and _attack.
        CombatStatus = null;

        
		// Hides and forgets any glow from a previous initialize, so the old glow object does not
		// stay active after the lookup below replaces it.
		hideRarityGlow();
		rarityGlow = null;
		rarityGlowVisible = false;
		// The glow child must be named the rarity description plus "_idle".
		Transform rarityTransform = RarityGlowContainer.Find(model.RarityDescription + "_idle");
		if (rarityTransform != null)
		{
			rarityGlow = rarityTransform.gameObject;
			// The glow starts hidden; showRarityGlow turns it on.
			hideRarityGlow();
		}

		NameText.text = model.Name;

        if (model.IsUpgradeBoost)
        {
            DustFrame.SetActive(true);

            tk2dSprite DustFrameSprite = DustFrame.GetComponent<tk2dSprite>();
            // The sprite name is built from rarity; rarity 3 gives "dustCard_03", and
            // "dustCard_01" is passed as the second name.
            ScreenUtil.SetSprite(DustFrameSprite, "dustCard_0" + cardRarity, "dustCard_01");

            Picture.gameObject.SetActive(false);
            Frame.gameObject.SetActive(false);
        }

        else
        {
            DustFrame.SetActive(false);

            Picture.gameObject.SetActive(true);
            Frame.gameObject.SetActive(true);

            // On the first call, records the prefab's default art. On later calls, restores that
            // art and unit scale first, so the previous card's picture and enlarged scale do not
            // carry over.
            if (placeholderCollection == null)
            {
                placeholderCollection = Picture.Collection;
                placeholderSprite = Picture.spriteId;
            }
            else
            {
                Picture.SetSprite(placeholderCollection, placeholderSprite);
                Picture.transform.localScale = Vector3.one;
            }
            // The callback enlarges the sprite by 1.56 only when the card has a bundle (BundleID >
            // 0) and the sprite that ended up set has the requested name. Otherwise it keeps unit
            // scale.
            ScreenUtil.SetSprite(Picture, model.Picture, model.BundleID, "Cards", x => {
                if (model.BundleID > 0 && x.GetCurrentSpriteDef().name == model.Picture)
                {
                    x.transform.localScale = 1.56f * Vector3.one;

                }
                else
                {
                    x.transform.localScale = Vector3.one;
                }
            });
            
            // Both read GetCombatStatus. With CombatStatus null, those calls return _health and
            // _attack, so the values must be assigned before this point.
            updateHealthDisplay();
            updateAttackDisplay();
            
            // Rarity picks the frame set; rarity 2 gives "card_002_frame", and the rarity-1 name
            // is passed as the second name.
            ScreenUtil.SetSprite(Frame, "card_00" + cardRarity + "_frame", "card_001_frame");
            ScreenUtil.SetSprite(NameFrame, "card_00" + cardRarity + "_name", "card_001_name");
            ScreenUtil.SetSprite(LevelFrame, "card_00" + cardRarity + "_level", "card_001_level");
            ScreenUtil.SetSprite(StatsFrame, "card_00" + cardRarity + "_stats", "card_001_stats");
            // The sheen is active only at rarity 5.
            MythicSheen.SetActive(cardRarity == 5);

            // Back i uses the unit type's back asset name plus i+1; back 0 uses suffix "1".
            for (var i = 0; i < CardBacks.Length; i++)
            {
                var j = i+1;
                string backSpriteName = "" + cardType.CardBackAsset + j;
                ScreenUtil.SetSprite(CardBacks[i], backSpriteName, "cardBack" + j);
            }

            // A trait is active when any battleground effect that has a modifier names one of this
            // card's traits in its Y field. During combat the effects come from combat data;
            // elsewhere they come from the event manager. The break leaves only the inner loop,
            // but the flag stays true.
            traitIsActive = false;

            if (Managers.Screen.CurrentScreen == TScreen.Combat)
            {
                foreach (ServiceCombatBattlegroundEffectData activeEffect in Managers.Combat.CombatData.BattlegroundEffects)
                {
                    if (activeEffect.Effect.HasModifier)
                    {
                        foreach (string trait in model.Traits)
                        {
                            if (activeEffect.Effect.Y == trait)
                            {
                                traitIsActive = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (ServiceCombatBattlegroundEffectData activeEffect in Managers.Events.ActiveBattlegroundEffects)
                {
                    if (activeEffect.Effect.HasModifier)
                    {
                        foreach (string trait in model.Traits)
                        {
                            if (activeEffect.Effect.Y == trait)
                            {
                                traitIsActive = true;
                                break;
                            }
                        }
                    }
                }
            }

            // The panel is visible only when a trait is active. ShowTraits and HideTraits can
            // change it later, and HideTraits restores this state.
            if (TraitsPanel != null)
            {
                TraitsPanel.SetActive(traitIsActive);

                for (int i = 0; i < Traits.Length; i++)
                {
                    if (false == model.IsUpgradeBoost && model.Traits.Count > i)
                    {
                        Traits[i].gameObject.SetActive(true);

                        ScreenUtil.SetSprite(Traits[i], "card_00" + cardRarity + "_effect", "card_001_effect");

                        // An unknown trait ID shows "placeholderSkillIcon".
                        UnitTrait trait = Managers.Card.GetTraitByID(model.Traits[i]);
                        string skillSpriteName = trait == null ? "placeholderSkillIcon" : trait.Icon;

                        // Each trait badge needs a child named "Icon" that carries a tk2dSprite.
                        ScreenUtil.SetSprite(Traits[i].transform.FindChild("Icon").GetComponent<tk2dSprite>(), skillSpriteName, "placeholderSkillIcon");
                    }
                    else
                    {
                        Traits[i].gameObject.SetActive(false);
                    }
                }
            }

            updateLevelDisplay();

            // Skills must be assigned before updateSkillsDisplay reads them.
            _skills = skills;
            updateSkillsDisplay();

            ComboIcon.gameObject.SetActive(isCombo);
            FinalFormIcon.gameObject.SetActive(isFinalForm);

            // Combo cards hide the level frame.
            LevelFrame.gameObject.SetActive(!isCombo);
        }

        // Runs for dust cards and normal cards alike.
        this.index = index;
        this.status = status;
        this.isActivated = false;
		touchEnabled = true;
        updateCardLayering();
        this.isActivated = true;
        this.banner = Banner.none;
        // The next updateFragmentsDisplay recomputes the bar's maximum and sets its value without
        // animation.
        this.fragmentsProgressInitialized = false;
        this.isUncrafted = isUncrafted;
        this.fragments = fragments;
    }

    public override void playCardAnimation()
    {
    }

    /// <summary>
    /// The overlay tint becomes clear, which removes dimming, and every banner returns to white.
    /// </summary>
    public override void enable()
    {
        color = Color.clear;
		InDeckBanner.GetComponent<tk2dSprite>().color = Color.white;
        NeedsResearchBanner.GetComponent<tk2dSprite>().color = Color.white;
        LearnedComboBanner.GetComponent<tk2dSprite>().color = Color.white;
        NoComboBanner.GetComponent<tk2dSprite>().color = Color.white;
    }

    public override void disable()
    {
        // A half-transparent black overlay dims the card, and the banners are greyed.
        color = new Color(0f, 0f, 0f, 0.5f);
        InDeckBanner.GetComponent<tk2dSprite>().color = Color.grey;
        NeedsResearchBanner.GetComponent<tk2dSprite>().color = Color.grey;
        LearnedComboBanner.GetComponent<tk2dSprite>().color = Color.grey;
        NoComboBanner.GetComponent<tk2dSprite>().color = Color.grey;
    }

    /// <summary>
    /// Hides the glow object but leaves rarityGlowVisible set, so fadeIn restores it. Existing
    /// tweens on the Fader are killed first so a running fade-in cannot fight this fade-out. The
    /// 0.1 s base duration is stretched or shrunk by timeScale, and tweenId tags the tween.
    /// </summary>
    public override void fadeOut(float timeScale = 1, int tweenId = 0)
    {
        if (rarityGlow != null)
        {
            rarityGlow.SetActive(false);
        }
        Go.killAllTweensWithTarget(GetComponent<Fader>());
        GoTween tween = new GoTween(GetComponent<Fader>(), 0.1f, new GoTweenConfig().floatProp("alpha", 0f), null);
        tween.timeScale = timeScale;
        tween.id = tweenId;
        Go.addTween(tween);
    }

    /// <summary>
    /// The glow is re-shown only if it was requested before the fade-out. Otherwise this mirrors
    /// fadeOut, targeting alpha 1.
    /// </summary>
    public override void fadeIn(float timeScale = 1, int tweenId = 0)
    {
        if (rarityGlow != null && rarityGlowVisible)
        {
            showRarityGlow();
        }
        Go.killAllTweensWithTarget(GetComponent<Fader>());
        GoTween tween = new GoTween(GetComponent<Fader>(), 0.1f, new GoTweenConfig().floatProp("alpha", 1f), null);
        tween.timeScale = timeScale;
        tween.id = tweenId;
        Go.addTween(tween);
    }

    /// <summary>
    /// Highlight state is carried only by text color. Skill fields go through skillIndexMap and are
    /// ignored when fewer skills are shown. The level case re-runs updateLevelDisplay so the last
    /// lit pip picks up the highlight sprite and color.
    /// </summary>
    public override void highlightCardField(CardField field)
    {
        switch (field)
        {
            case CardField.level:
                LevelText.color = highlightColor;
                updateLevelDisplay();
                break;
            case CardField.attack:
                AttackText.color = highlightColor;
                break;
            case CardField.health:
                DefenseText.color = highlightColor;
                break;
            case CardField.skill1:
                if (skillIndexMap.Count > 0)
                    SkillTexts[skillIndexMap[0]].color = highlightColor;
                break;
            case CardField.skill2:
                if (skillIndexMap.Count > 1)
                    SkillTexts[skillIndexMap[1]].color = highlightColor;
                break;
            case CardField.skill3:
                if (skillIndexMap.Count > 2)
                    SkillTexts[skillIndexMap[2]].color = highlightColor;
                break;
            case CardField.skill4:
                if (skillIndexMap.Count > 3)
                    SkillTexts[skillIndexMap[3]].color = highlightColor;
                break;
        }
    }

    /// <summary>
    /// Restores white. Skill cases then re-run updateSkillsDisplay, which recolors each skill text
    /// yellow or white by its imbued state. The attack and health texts stay white until their own
    /// update runs again.
    /// </summary>
    public override void unhighlightCardField(CardField field)
    {
        switch (field)
        {
            case CardField.level:
                LevelText.color = Color.white;
                updateLevelDisplay();
                break;
            case CardField.attack:
                AttackText.color = Color.white;
                break;
            case CardField.health:
                DefenseText.color = Color.white;
                break;
            case CardField.skill1:
                if (skillIndexMap.Count > 0)
                    SkillTexts[skillIndexMap[0]].color = Color.white;
                updateSkillsDisplay();
                break;
            case CardField.skill2:
                if (skillIndexMap.Count > 1)
                    SkillTexts[skillIndexMap[1]].color = Color.white;
                updateSkillsDisplay();
                break;
            case CardField.skill3:
                if (skillIndexMap.Count > 2)
                    SkillTexts[skillIndexMap[2]].color = Color.white;
                updateSkillsDisplay();
                break;
            case CardField.skill4:
                if (skillIndexMap.Count > 3)
                    SkillTexts[skillIndexMap[3]].color = Color.white;
                updateSkillsDisplay();
                break;
            
        }
    }

    /// <summary>
    /// Clears all seven fields; each skill case rebuilds the skill display again.
    /// </summary>
    public override void unhighlightAllCardFields()
    {
        unhighlightCardField(CardField.level);
        unhighlightCardField(CardField.attack);
        unhighlightCardField(CardField.health);
        unhighlightCardField(CardField.skill1);
        unhighlightCardField(CardField.skill2);
        unhighlightCardField(CardField.skill3);
        unhighlightCardField(CardField.skill4);
    }

    /// <summary>
    /// No flag is stored. A field counts as highlighted when its text color equals highlightColor.
    /// Skill fields with no shown slot return false.
    /// </summary>
    public override bool cardFieldIsHighlighted(CardField field)
    {
        switch (field)
        {
            case CardField.level:
                return LevelText.color == highlightColor;
            case CardField.attack:
                return AttackText.color == highlightColor;
            case CardField.health:
                return DefenseText.color == highlightColor;
            case CardField.skill1:
                if (skillIndexMap.Count > 0)
                    return SkillTexts[skillIndexMap[0]].color == highlightColor;
                break;
            case CardField.skill2:
                if (skillIndexMap.Count > 1)
                    return SkillTexts[skillIndexMap[1]].color == highlightColor;
                break;
            case CardField.skill3:
                if (skillIndexMap.Count > 2)
                    return SkillTexts[skillIndexMap[2]].color == highlightColor;
                break;
            case CardField.skill4:
                if (skillIndexMap.Count > 3)
                    return SkillTexts[skillIndexMap[3]].color == highlightColor;
                break;
        }
        return false;
    }

    /// <summary>
    /// Each pulse scales to 1.5 over 0.1 s starting at delay, then back to 1 over 0.1 s starting at
    /// delay + 0.2. With delay 0.3, the peak is at 0.4 s and normal size returns at 0.6 s. Running
    /// tweens on the same transform are killed first, so a repeated pulse restarts cleanly. Skill
    /// pulses scale both the text and its icon.
    /// </summary>
    public override void pulseCardField(CardField field, float delay = 0f, Action callback = null)
    {
        GoTweenFlow tweenFlow = new GoTweenFlow();
        tweenFlow.autoRemoveOnComplete = true;
        // The callback runs when the whole flow completes.
        tweenFlow.setOnCompleteHandler(a => {
            if (callback != null)
            {
                callback();
            }
        });
        GoTweenConfig tweenConfig;

        switch (field)
        {
            case CardField.level:
                Go.killAllTweensWithTarget(LevelText.transform);

                tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                tweenFlow.insert(delay, new GoTween(LevelText.transform, 0.1f, tweenConfig));

                tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                tweenFlow.insert(delay + 0.2f, new GoTween(LevelText.transform, 0.1f, tweenConfig));

                break;
            case CardField.attack:
                Go.killAllTweensWithTarget(AttackText.transform);

                tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                tweenFlow.insert(delay, new GoTween(AttackText.transform, 0.1f, tweenConfig));

                tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                tweenFlow.insert(delay + 0.2f, new GoTween(AttackText.transform, 0.1f, tweenConfig));

                break;
            case CardField.health:
                Go.killAllTweensWithTarget(DefenseText.transform);

                tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                tweenFlow.insert(delay, new GoTween(DefenseText.transform, 0.1f, tweenConfig));

                tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                tweenFlow.insert(delay + 0.2f, new GoTween(DefenseText.transform, 0.1f, tweenConfig));

                break;
            case CardField.skill1:
                if (skillIndexMap.Count > 0)
                {
                    TMPro.TextMeshPro SkillText = SkillTexts[skillIndexMap[0]];
                    tk2dSprite SkillIcon = SkillIcons[skillIndexMap[0]];
                    Go.killAllTweensWithTarget(SkillText.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    Go.killAllTweensWithTarget(SkillIcon.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));
                }
                break;
            case CardField.skill2:
                if (skillIndexMap.Count > 1)
                {
                    TMPro.TextMeshPro SkillText = SkillTexts[skillIndexMap[1]];
                    tk2dSprite SkillIcon = SkillIcons[skillIndexMap[1]];
                    Go.killAllTweensWithTarget(SkillText.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    Go.killAllTweensWithTarget(SkillIcon.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));
                }
                break;
            case CardField.skill3:
                if (skillIndexMap.Count > 2)
                {
                    TMPro.TextMeshPro SkillText = SkillTexts[skillIndexMap[2]];
                    tk2dSprite SkillIcon = SkillIcons[skillIndexMap[2]];
                    Go.killAllTweensWithTarget(SkillText.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    Go.killAllTweensWithTarget(SkillIcon.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));
                }
                break;
            case CardField.skill4:
                if (skillIndexMap.Count > 3)
                {
                    TMPro.TextMeshPro SkillText = SkillTexts[skillIndexMap[3]];
                    tk2dSprite SkillIcon = SkillIcons[skillIndexMap[3]];
                    Go.killAllTweensWithTarget(SkillText.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillText.transform, 0.1f, tweenConfig));

                    Go.killAllTweensWithTarget(SkillIcon.transform);
                    tweenConfig = new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut);
                    tweenFlow.insert(delay, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));

                    tweenConfig = new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut);
                    tweenFlow.insert(delay + 0.2f, new GoTween(SkillIcon.transform, 0.1f, tweenConfig));
                }
                break;
        }

        tweenFlow.play();
        
    }

    /// <summary>
    /// Does nothing when initialize found no glow child. Otherwise it records the request and
    /// activates the glow.
    /// </summary>
    public override void showRarityGlow()
    {
        if (rarityGlow == null)
        {
            return;
        }
        rarityGlowVisible = true;
        rarityGlow.SetActive(true);
    }

    public override void hideRarityGlow()
    {
        if (rarityGlow == null)
        {
            return;
        }
        rarityGlowVisible = false;
        rarityGlow.SetActive(false);
    }

    /// <summary>
    /// The effect is parented under EffectsContainer and named effectId, so stopEffect can find it
    /// by that name. Without an Animator, the object stays in place with no animation. Looping
    /// effects stay until stopEffect is called, and their coroutine starts only if this GameObject
    /// is active, because Unity cannot start coroutines on inactive objects. A non-looping effect
    /// destroys itself once its state ends.
    /// </summary>
    public override void showEffect(string prefabPath, string animationName, string effectId, bool loop = true)
    {
        GameObject effect = Instantiate(Resources.Load(prefabPath)) as GameObject;
        effect.SetActive(true);
        effect.name = effectId;
        effect.transform.SetParent(EffectsContainer);
        effect.transform.localPosition = Vector3.zero;
        effect.transform.localScale = Vector3.one;

        Animator animator = effect.GetComponent<Animator>();

        if (animator == null)
        {
            return;
        }

        if (loop)
        {
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(playAnimation(animator, animationName));
            }
        }
        else
        {
            StartCoroutine(playAnimation(animator, animationName, () => {
                effect.transform.parent = null;
                Destroy(effect);
            }));
        }
    }

    /// <summary>
    /// Waits frame by frame until the base layer leaves the named state or the animator is
    /// destroyed, then runs the callback. The state is matched as "Base." plus the name, so "Hit"
    /// must be the state "Base.Hit". A looping state never leaves, so the wait lasts until the
    /// effect is destroyed.
    /// </summary>
    private IEnumerator playAnimation(Animator animator, string animationName, Action callback = null)
    {
        animator.Play(animationName);
        while (true)
        {
            yield return null;
            if (animator == null) { break; }
            AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (!animatorStateInfo.IsName("Base." + animationName))
            {
                break;
            }
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Removes the direct child with this name, if any. Unparenting first takes it out of the
    /// container at once, because Destroy is deferred to the end of the frame.
    /// </summary>
    public override void stopEffect(string effectId)
    {
        Transform existingEffect = EffectsContainer.FindChild(effectId);
        if (existingEffect == null)
        {
            return;
        }
        existingEffect.parent = null;
        Destroy(existingEffect.gameObject);
    }

	/// <summary>
	/// The four card-face states live on CardFlipAnimator. flipCard and twirlCard also set the
	/// animator speed, which then stays at that value for later states.
	/// </summary>
	public override void showCardFront()
    {
        CardFlipAnimator.Play("Front");
    }

    public override void showCardBack()
    {
        CardFlipAnimator.Play("Back");
    }

    public override void flipCard(float speed = 1f)
    {
        CardFlipAnimator.speed = speed;
        CardFlipAnimator.Play("Flip");
    }

    public override void twirlCard(float speed = 1f)
    {
        CardFlipAnimator.speed = speed;
        CardFlipAnimator.Play("Twirl");
    }
    
    //***************************************************************************************
    // Update Display
    //***************************************************************************************

    protected override void updateCardUID()
    {
    }

    /// <summary>
    /// Level, max level and fusion level come from the card manager using rarity. Pips are
    /// right-aligned: with 5 pips, a max level of 3 and level 2, unusedPips is 2, pips 2 and 3
    /// light up, and they use sprites "lvl_3" and "lvl_4". When the level is highlighted, the last
    /// lit pip uses the "card_000" sprite and the highlight color.
    /// </summary>
    protected override void updateLevelDisplay()
    {
        int level = Managers.Card.GetDisplayLevel(cardRarity, this.level);
        int maxLevel = Managers.Card.GetDisplayMaxLevel(cardRarity, this.level, this.maxLevel);
        int fusionLevel = Managers.Card.GetFusionLevel(cardRarity, this.level);

		foreach (var pip in LevelPips)
		{
			pip.gameObject.SetActive(false);
		}

        int unusedPips = LevelPips.Length - maxLevel;
        for (int i = unusedPips + level, ii = unusedPips; ii < i; ii++)
        {
            int iii = ii + 1;
            string sprite = "card_00" + cardRarity + "_lvl_" + iii;
            string placeholderSprite = "card_001_lvl_" + iii;
            if (cardFieldIsHighlighted(CardField.level) && ii == i - 1)
            {
                sprite = "card_000_lvl_" + iii;
                LevelPips[ii].color = highlightColor;
            }
            else
            {
                LevelPips[ii].color = Color.white;
            }
            ScreenUtil.SetSprite(LevelPips[ii], sprite, placeholderSprite);
            LevelPips[ii].gameObject.SetActive(true);
        }

        LevelText.text = level.ToString();
        // Fusion level 2 at rarity 4 shows "card_004_fuse_02" and "card_004_fuse_02_2".
        FusionFrame.gameObject.SetActive(fusionLevel > 0);
        FusionFrame2.gameObject.SetActive(fusionLevel > 1);
        if (fusionLevel > 0)
        {
            string sprite = "card_00" + cardRarity + "_fuse_0" + fusionLevel;
            FusionFrame.SetSprite(sprite);

            if (fusionLevel > 1)
            {
                string sprite2 = "card_00" + cardRarity + "_fuse_0" + fusionLevel + "_2";
                FusionFrame2.SetSprite(sprite2);
            }
        }
    }

    /// <summary>
    /// Keeps the current alpha, so an ongoing fade is not undone. The color is yellow above base
    /// health, red below it, and otherwise the highlight color or white. For example, base 5 and
    /// health 7 gives yellow.
    /// </summary>
    protected override void updateHealthDisplay()
    {
        int newHealth = GetCombatStatus("health");
        float alpha = DefenseText.color.a;
        DefenseText.text = newHealth.ToString();
        Color color = cardFieldIsHighlighted(CardField.health) ? highlightColor : Color.white;

        if (newHealth > baseHealth)
            color = Color.yellow;
        else if (newHealth < baseHealth)
            color = Color.red;

        DefenseText.color = new Color(color.r, color.g, color.b, alpha);
    }

    /// <summary>
    /// Same color rule as health, compared with baseAttack.
    /// </summary>
    protected override void updateAttackDisplay()
    {
        float alpha = AttackText.color.a;
        int attack = GetCombatStatus("attack");
        AttackText.text = attack.ToString();
        Color color = cardFieldIsHighlighted(CardField.attack) ? highlightColor : Color.white;

        if (attack > baseAttack)
            color = Color.yellow;
        else if (attack < baseAttack)
            color = Color.red;

        AttackText.color = new Color(color.r, color.g, color.b, alpha);
    }

    protected override void updateIndexDisplay()
    {
        updateCardLayering();
    }

    protected override void updateVersion()
    {
        updateCardLayering();
    }

	/// <summary>
	/// Lists the card's own skill IDs first, then imbued skills, then skill_value skills with a
	/// positive value not already listed. Unlike updateSkillsDisplay, it does not drop skills whose
	/// value is 0, so SetCombatStatus uses these positions to choose which skill to pulse.
	/// </summary>
	private List<string> GetCombatSkillIDs()
	{
		List<string> skillIDs = (skills == null) ? new List<string>() : skills.Select(x => x.SkillID).ToList();
        skillIDs.AddRange(GetCombatStatusList().Where(x => x.StatusFlag == "imbued_value" && x.StatusValue > 0 && !skillIDs.Contains(x.StatusString)).Select(x => x.StatusString));
        skillIDs.AddRange(GetCombatStatusList().Where(x => x.StatusFlag == "skill_value" && x.StatusValue > 0 && !skillIDs.Contains(x.StatusString)).Select(x => x.StatusString));
        return skillIDs;
	}

    /// <summary>
    /// Builds the same ID list as GetCombatSkillIDs, drops IDs whose current value is 0, and shows
    /// at most SkillFrames.Length of them. Values are collected in logical order and then reversed.
    /// With skills A, B, C, slots 0, 1, 2 show C, B, A, and skillIndexMap becomes [2,1,0,0].
    /// </summary>
    protected override void updateSkillsDisplay()
    {
		int numSkills = 0;
        List<string> skillIDs = (skills == null) ? new List<string>() : skills.Select(x => x.SkillID).ToList();
		skillIDs.AddRange(GetCombatStatusList().Where(x => x.StatusFlag == "imbued_value" && x.StatusValue > 0 && !skillIDs.Contains(x.StatusString)).Select(x => x.StatusString));
		skillIDs.AddRange(GetCombatStatusList().Where(x => x.StatusFlag == "skill_value" && x.StatusValue > 0 && !skillIDs.Contains(x.StatusString)).Select(x => x.StatusString));
		skillIDs.RemoveAll(x => GetCombatSkillValue(x) == 0);
		// The cap counts SkillFrames only.
		numSkills = Mathf.Min(skillIDs.Count, SkillFrames.Length); ///////// SKILL CARD MAX ///////////

        //Hide all skill displays
        foreach (var skillFrame in SkillFrames)
        {
            skillFrame.gameObject.SetActive(false);
        }
        foreach (var skillIcon in SkillIcons)
        {
            skillIcon.gameObject.SetActive(false);
        }
        foreach (var skillModifierIcon in SkillModifierIcons)
        {
            skillModifierIcon.gameObject.SetActive(false);
        }
        foreach (var skillIPModifierIcon in SkillIPModifierIcons)
        {
            skillIPModifierIcon.gameObject.SetActive(false);
        }
        foreach (var skillText in SkillTexts)
        {
            skillText.gameObject.SetActive(false);
        }

		List<string> skillsFlipped = new List<string>();
		List<string> skillIconsFlipped = new List<string>();
		List<bool> skillModifiersFlipped = new List<bool>();
        List<bool> skillIPModifiersFlipped = new List<bool>();
        List<bool> skillIsImbuedFlipped = new List<bool>();
		for (int i = 0; i < numSkills; ++i){
			int value = GetCombatSkillValue(skillIDs[i]);
			skillsFlipped.Add(value.ToString());
            skillIconsFlipped.Add(Managers.Card.getSkillIcon(skillIDs[i]));
            // Positions inside the card's own skill list take their trait and IP flags from that
            // entry. They count as imbued when the entry says so or when the current value exceeds
            // the base X; X 2 with value 3 shows yellow. Extra skills that come from statuses are
            // always treated as imbued.
            if (skills != null && i < skills.Count)
            {
                skillModifiersFlipped.Add(skills[i].HasTraitModifier);
                skillIPModifiersFlipped.Add(skills[i].HasIPModifier);
                skillIsImbuedFlipped.Add(skills[i].IsImbued || value > skills[i].X);
            }
            else
            {
                skillModifiersFlipped.Add(false);
                skillIPModifiersFlipped.Add(false);
                skillIsImbuedFlipped.Add(true);
            }
		}

		skillsFlipped.Reverse();
		skillIconsFlipped.Reverse();
		skillModifiersFlipped.Reverse();
        skillIPModifiersFlipped.Reverse();
        skillIsImbuedFlipped.Reverse();

		for (int i = 0; i < numSkills; ++i)
        {
			int ii = i + 1;
            SkillTexts[i].gameObject.SetActive(true);
            SkillTexts[i].text = skillsFlipped[i];
            SkillTexts[i].color = (skillIsImbuedFlipped[i]) ? Color.yellow : Color.white;
            SkillIcons[i].gameObject.SetActive(true);
			ScreenUtil.SetSprite(SkillIcons[i], skillIconsFlipped[i], "placeholderSkillIcon");

            SkillModifierIcons[i].gameObject.SetActive(skillModifiersFlipped[i]);
            SkillIPModifierIcons[i].gameObject.SetActive(skillIPModifiersFlipped[i]);

            SkillFrames[i].gameObject.SetActive(true);
            // Imbued slots use the "card_give_skill" frame; others use the rarity frame for that
            // slot number.
            string spriteName = (skillIsImbuedFlipped[i]) ? "card_give_skill_" + ii : "card_00" + cardRarity + "_skill_" + ii;
            ScreenUtil.SetSprite(SkillFrames[i], spriteName, "card_001_skill_" + ii);
		}

		// Zero skills leave the map empty. Positions past numSkills point at slot 0.
		skillIndexMap = new List<int>();
		switch (numSkills)
		{
			case 1:
				skillIndexMap.Add(0);
				skillIndexMap.Add(0);
				skillIndexMap.Add(0);
				skillIndexMap.Add(0);
				break;
			case 2:
				skillIndexMap.Add(1);
				skillIndexMap.Add(0);
				skillIndexMap.Add(0);
				skillIndexMap.Add(0);
				break;
			case 3:
				skillIndexMap.Add(2);
				skillIndexMap.Add(1);
				skillIndexMap.Add(0);
				skillIndexMap.Add(0);
				break;
			case 4:
				skillIndexMap.Add(3);
				skillIndexMap.Add(2);
				skillIndexMap.Add(1);
				skillIndexMap.Add(0);
				break;
		}
    }

    /// <summary>
    /// The name and its frame are hidden while the card is on the board, acting or dead. A dead
    /// card also loses its glow.
    /// </summary>
    protected override void updateCardStatusDisplay()
    {
        updateCardLayering();
        switch (_status)
        {
            case CardStatus.onBoard:
            case CardStatus.attackingOnBoard:
            case CardStatus.activatingEffectOnBoard:
            case CardStatus.dead:
                NameFrame.gameObject.SetActive(false);
                NameText.gameObject.SetActive(false);
                break;
            default:
                NameFrame.gameObject.SetActive(true);
                NameText.gameObject.SetActive(true);
                break;
        }

        if (_status == CardStatus.dead)
        {
            hideRarityGlow();
        }
    }

    /// <summary>
    /// Chooses the full-brightness or dimmed look from the activation flag.
    /// </summary>
    protected override void updateActivationDisplay()
    {
        if (_isActivated)
        {
            enable();
        }
        else
        {
            disable();
        }
    }

    /// <summary>
    /// learnedCombo shows both the research and learned banners. Every listed case hides
    /// InDeckBanner, and other banner values change nothing.
    /// </summary>
    protected override void updateBannerDisplay()
    {
        switch (banner)
        {
            case Banner.none:
                InDeckBanner.SetActive(false);
                NeedsResearchBanner.SetActive(false);
                LearnedComboBanner.SetActive(false);
                NoComboBanner.SetActive(false);
                break;
            case Banner.needsResearch:
                InDeckBanner.SetActive(false);
                NeedsResearchBanner.SetActive(true);
                LearnedComboBanner.SetActive(false);
                NoComboBanner.SetActive(false);
                break;
            case Banner.learnedCombo:
                InDeckBanner.SetActive(false);
                NeedsResearchBanner.SetActive(true);
                LearnedComboBanner.SetActive(true);
                NoComboBanner.SetActive(false);
                break;
            case Banner.noCombo:
                InDeckBanner.SetActive(false);
                NeedsResearchBanner.SetActive(false);
                LearnedComboBanner.SetActive(false);
                NoComboBanner.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Touch is toggled through the BoxCollider only when one exists.
    /// </summary>
    protected override void updateTouchEnabled()
    {
		if (GetComponent<BoxCollider>() != null)
		{
			GetComponent<BoxCollider>().enabled = _touchEnabled;
		}

    }

    /// <summary>
    /// Passing true includes inactive children, so hidden overlay sprites also take the tint.
    /// </summary>
    protected override void updateColor()
    {
        tk2dSprite[] sprites = Overlay.transform.GetComponentsInChildren<tk2dSprite>(true);
        foreach (tk2dSprite sprite in sprites)
        {
            sprite.color = color;
        }
    }

    /// <summary>
    /// The shimmer's particles follow the card's world scale. At lossy x scale 0.5, startSize is
    /// 0.5, maxParticles is 500 and the box is 1.5 by 2.25. A ParticleSystem must exist under the
    /// shimmer.
    /// </summary>
    protected override void updateIsUncraftedDisplay()
    {
        if (UncraftedCardShimmer == null)
        {
            return;
        }
        UncraftedCardShimmer.SetActive(isUncrafted);
        float scale = UncraftedCardShimmer.transform.lossyScale.x;
        var priticleSystem = UncraftedCardShimmer.GetComponentInChildren<ParticleSystem>();
        priticleSystem.startSize = scale;
        priticleSystem.maxParticles = Mathf.RoundToInt(1000f * scale);
        var shape = priticleSystem.shape;
        shape.box = new Vector3(3f * scale, 4.5f * scale, 0f);
    }

    /// <summary>
    /// The first call sets the bar's maximum to the upgrade cost to the next level: 0 to 1 for
    /// uncrafted cards, otherwise level to min(level + 1, maxLevel). It then sets the value
    /// directly. Later calls only animate the value through a coroutine, and the maximum is not
    /// recomputed until initialize clears the flag.
    /// </summary>
    protected override void updateFragmentsDisplay()
    {
        if (FragmentsProgress == null)
        {
            return;
        }

        if (!fragmentsProgressInitialized)
        {
            int nextLevel = isUncrafted ? 1 : Mathf.Min(level + 1, maxLevel);
            FragmentsProgress.MaxValue = Managers.Card.GetCardUpgradeCost(5, isUncrafted ? 0 : level, nextLevel);
            FragmentsProgress.Value = fragments;
            fragmentsProgressInitialized = true;
        }
        else
        {
            StartCoroutine(FragmentsProgress.ValueTo(fragments));
        }

        FragmentsProgress.gameObject.SetActive(fragmentsVisible);

    }
    
    /// <summary>
    /// Cards parented through SetCardParent (V2) use the "Default" layer with order 0. Other cards
    /// take a layer from their status, with the index appended for hand cards, so inHand at index 2
    /// uses "CardInHand2", and they get order 1. Selected states also call enable, and onBoard or
    /// dead states refresh the activation look. Any other status keeps "Default".
    /// </summary>
    private void updateCardLayering()
    {
        if (V2)
        {
            ScreenUtil.SetSortingLayer(this.gameObject, "Default");
            ScreenUtil.SetSortingOrder(this.gameObject, 0);
        }
        else
        {
            string layer = "Default";
            switch (_status)
            {
                case CardStatus.disabledInHand:
                    layer = "DisabledCardInHand" + _index;
                    break;
                case CardStatus.inHand:
                    layer = "CardInHand" + _index;
                    break;
                case CardStatus.inSlot:
                    layer = "CardInSlot";
                    break;
                case CardStatus.selected:
                case CardStatus.selectedOnBoard:
                    enable();
                    layer = "SelectedCard";
                    break;
                case CardStatus.onBoard:
                case CardStatus.dead:
                    updateActivationDisplay();
                    layer = "OnBoard";
                    break;
                case CardStatus.attackingOnBoard:
                case CardStatus.activatingEffectOnBoard:
                    layer = "CurrentlyActingOnBoard";
                    break;
            }
            ScreenUtil.SetSortingLayer(this.gameObject, layer);
			ScreenUtil.SetSortingOrder(this.gameObject, 1);
        }
    }

    /// <summary>
    /// Null clears all statuses. Otherwise the list is keyed by flag plus string, and two entries
    /// with the same key make ToDictionary throw. Only health and attack are redrawn here, not
    /// skills.
    /// </summary>
    public void SetCombatStatus(List<ServiceCombatStatusData> status)
    {
        if (status == null)
            CombatStatus = null;
        else
            CombatStatus = status.ToDictionary(x => x.StatusFlag + x.StatusString, y => y);
        updateHealthDisplay();
        updateAttackDisplay();
    }

    /// <summary>
    /// Reads the old value before overwriting, for the pulse check below. Setting an "imbued_value"
    /// to 0 removes the entry rather than storing 0.
    /// </summary>
    public void SetCombatStatus(string StatusFlag, int StatusValue, string StatusString = "")
    {
        if (CombatStatus == null)
            CombatStatus = new Dictionary<string, ServiceCombatStatusData>();
        int oldValue = GetCombatStatus(StatusFlag, StatusString);
        CombatStatus[StatusFlag + StatusString] = new ServiceCombatStatusData(cardUID, StatusFlag, StatusValue, StatusString);

        if (StatusFlag == "imbued_value" && StatusValue == 0)
        {
            CombatStatus.Remove(StatusFlag + StatusString);
        }

        // A zero imbued value then removes every imbued entry, not only the one named.
        if (StatusFlag == "imbued_value" && StatusValue == 0)
        {
            List<ServiceCombatStatusData> imbuedStatusCards = CombatStatus.Values.Where(x => x.StatusFlag == StatusFlag).ToList();
            foreach (ServiceCombatStatusData isCard in imbuedStatusCards)
            {
                CombatStatus.Remove(isCard.StatusFlag + isCard.StatusString);
            }
        }

        updateHealthDisplay();
        updateAttackDisplay();
        // Skills are rebuilt only for skill or imbued flags.
        if (StatusFlag == "skill_value" || StatusFlag == "imbued_value")
        { updateSkillsDisplay(); }
        if (StatusFlag == "imbued_value" || StatusFlag == "skill_value")
        {
            // Pulses only when the new value is positive and differs from the old one, using the
            // skill's logical position after a 0.3 s delay. Positions beyond the fourth, or IDs
            // not found, give no pulse.
            if (StatusValue > 0 && StatusValue != oldValue)
            {
                var skillIds = GetCombatSkillIDs();
                var index = skillIds.IndexOf(StatusString);
                switch (index)
                {
                    case 0: pulseCardField(CardField.skill1, .3f); break;
                    case 1: pulseCardField(CardField.skill2, .3f); break;
                    case 2: pulseCardField(CardField.skill3, .3f); break;
                    case 3: pulseCardField(CardField.skill4, .3f); break;
                }
            }
        }
    }

    /// <summary>
    /// Returns a new list on each call, empty when no statuses exist.
    /// </summary>
    public List<ServiceCombatStatusData> GetCombatStatusList()
    {
        var combatStatuses = new List<ServiceCombatStatusData>();
        if (null == CombatStatus)
            return combatStatuses;
        return CombatStatus.Values.ToList();
    }

    /// <summary>
    /// A missing "health" falls back to the "base_health" entry and then to _health; attack follows
    /// the same path. With no statuses and _health 6, health reads 6. The fallback ignores
    /// StatusString, and any other missing flag gives 0.
    /// </summary>
    public int GetCombatStatus(string StatusFlag, string StatusString = "")
    {
        if (null == CombatStatus || !CombatStatus.ContainsKey(StatusFlag + StatusString))
            if (StatusFlag == "health")
                return GetCombatStatus("base_health");
            else if (StatusFlag == "attack")
                return GetCombatStatus("base_attack");
            else if (StatusFlag == "base_health")
                return _health;
            else if (StatusFlag == "base_attack")
                return _attack;
            else
                return 0;
        else
            return CombatStatus[StatusFlag + StatusString].StatusValue;
    }

    /// <summary>
    /// Priority from low to high is the card's own skill X, then an "imbued_value" entry, then a
    /// "skill_value" entry. A skill known nowhere gives 0, and updateSkillsDisplay then drops it.
    /// </summary>
    public int GetCombatSkillValue(string SkillID)
    {
        int value = 0;

        //FIRST: Determine the default skill value if no buffs are active
        if (null != skills)
        {
            ServiceSkillData mySkillData = skills.Find(x => x.SkillID == SkillID);
            if (null != mySkillData)
                value = mySkillData.X;
        }

        //SECOND: Check for a possible buff that was granted that we don't know the default value of (so this will be showing a buff, which is indicated by a yellow value in updateSkillsDisplay())
        if (null != CombatStatus)
        {
            if (CombatStatus.ContainsKey("imbued_value" + SkillID))
                value = GetCombatStatus("imbued_value", SkillID);

            //THIRD: Check for temporary skill buff/debuffs
            if (CombatStatus.ContainsKey("skill_value" + SkillID))
                value = GetCombatStatus("skill_value", SkillID);
        }

        return value;
    }

    /// <summary>
    /// Setting V2 switches updateCardLayering to the fixed Default layer. This method does not call
    /// updateCardLayering itself. The card takes the parent's layer, keeps its local values on
    /// reparenting, and is then reset to the origin with uniform scale.
    /// </summary>
    public void SetCardParent(Transform parent, float scale = 1f)
    {
        V2 = true;
        ScreenUtil.SetLayer(gameObject, parent.gameObject.layer);
        transform.SetParent(parent, false);
        transform.localPosition = new Vector3(0, 0, 0);
        transform.localScale = scale*Vector3.one;
    }

    /// <summary>
    /// skillIndex is the 0-based logical position. It returns null when that position or its mapped
    /// slot is out of range. With two skills shown, index 0 maps to slot 1.
    /// </summary>
    public GameObject GetSkillIcon(int skillIndex)
    {
        if (skillIndexMap.Count < skillIndex + 1)
            return null;

        if (SkillIcons.Length < skillIndexMap[skillIndex] + 1)
            return null;

        return SkillIcons[skillIndexMap[skillIndex]].gameObject;
    }

    /// <summary>
    /// Set by initialize from active battleground effects; HideTraits restores the panel to this
    /// state.
    /// </summary>
    private bool traitIsActive = false;

    /// <summary>
    /// Shows the panel whatever the trait state.
    /// </summary>
    public void ShowTraits()
    {
        TraitsPanel.SetActive(true);
    }

    public void HideTraits()
    {
        TraitsPanel.SetActive(traitIsActive);
    }
}
