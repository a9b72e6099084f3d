/*
 * Runs the on-screen card battle. It lays out and animates the player's hand, both rows of board
 * cards, the leader portraits, and the combo and play panels, and it turns taps and drags into
 * Messenger broadcasts such as COMBAT_CARD_PICKED, COMBAT_COMBO_SELECTED and COMBAT_CARD_PLAY.
 * Outside code calls initialize once, then runs coroutines such as BoardDrop, DealCards,
 * ShowCardPlay, CardAction, ArrangeBoard and EndGame as combat events arrive. Dealt and played
 * cards are registered by UID in allCards, next to the hand list and two board dictionaries keyed
 * by slot, and DestroyCard removes a card from all of them at once. A counter raised by
 * onAnimationStarted and lowered by onAnimationComplete backs isReady and broadcasts VIEW_READY
 * when it returns to zero. Two combo modes share the code and are chosen per call by
 * Managers.Player.UsingBattlefieldCombos: a two-slot combo panel, or dropping a dragged hand card
 * onto a board card.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;
using System.Linq;

using LanviMex.Data;
using LanviMex.Utils;

public class BoardView : MonoBehaviour
{
    // Background
    public Transform Background;
    /// <summary>
    /// Backdrop objects. initialize may swap each one for a matching object that already exists
    /// elsewhere in the scene, and OnDestroy destroys whichever object the field refers to at that
    /// point.
    /// </summary>
    public MapBackground mapBackground;
    public MapCampaignView mapIsland;
    public tk2dTiledSprite mapSky;

    // Board
    public tk2dUIScrollableArea Scroller;

    // Card Pieces
    public Transform CardsInHandContainer;
    /// <summary>
    /// In battlefield-combo mode this is activated instead of the slot panel. While a dragged
    /// card's position lies inside its BoxCollider, Update raises the hand and hides the combo
    /// previews instead of lowering the hand.
    /// </summary>
    public GameObject CardsInHandCollider;
    /// <summary>
    /// Parent of every card placed on the board, for both sides. Board positions from
    /// CardOnBoardPosition are local to it, and ScrollBoardToCard only scrolls to cards parented
    /// here.
    /// </summary>
    public Transform CardsOnBoardContainer;

    /// <summary>
    /// Preview of the combo result. Update shows it only while the dragged card overlaps a partner
    /// card whose combo is already researched.
    /// </summary>
    public ComboThumbnail ComboThumbnail;
    /// <summary>
    /// Banner that ShowComboTooltip reparents onto the dragged card and HideComboTooltip detaches
    /// again.
    /// </summary>
    public Transform ComboTooltip;    

    /// <summary>
    /// Awake pushes this panel 2 units right. BoardDrop slides it 2 units left back into view, and
    /// EndGame slides it 2 units right again.
    /// </summary>
    public Transform RightButtonsPanel;
    /// <summary>
    /// Awake lifts each panel by 1 unit. BoardDrop drops each one by 1, and EndGame lifts each one
    /// by 1 again.
    /// </summary>
    public Transform[] TopButtonPanels;
    /// <summary>
    /// Reflects Managers.Player.AutoPilotSetting at Awake. DisableAutoPlayButton only toggles its
    /// collider.
    /// </summary>
    public tk2dUIToggleButton AutoPlayButton;
    public tk2dUIUpDownButton SurrenderButton;
    public tk2dUIUpDownButton SkipButton;
    /// <summary>
    /// Its two icon texts are set to the form "x2" by updateBattleSpeedButton.
    /// </summary>
    public tk2dUIUpDownButton SpeedButton;
    public TMPro.TextMeshPro SpeedButtonUpIcon;
    public TMPro.TextMeshPro SpeedButtonDownIcon;
    /// <summary>
    /// DisableHeroSquadButton shows or hides this whole object, rather than greying it out like the
    /// other buttons.
    /// </summary>
    public GameObject HeroSquadButton;
    /// <summary>
    /// Awake sets its x to -4. BoardDrop moves it 4 units right to x 0, and EndGame moves it 4
    /// units left again.
    /// </summary>
    public Transform StarsPanel;
    
    // Player Panel
    public Transform PlayerSkillsPanel;
    public GameObject PlayerPortrait;
    /// <summary>
    /// BoardDrop moves this so that its own portrait's bounds centre sits on the leader portrait's
    /// bounds centre, at z 10, and then deactivates it.
    /// </summary>
    public LeaderIsland PlayerIslandGuide;
    /// <summary>
    /// Its text shows playerNumCardsRemaining, which starts at the deck size and drops by one as
    /// each dealt card finishes flipping.
    /// </summary>
    public GameObject PlayerDeckCount;
    /// <summary>
    /// Switched between the "turn_arrow_on" and "turn_arrow_off" sprites by the two turn prompt
    /// coroutines.
    /// </summary>
    public tk2dSprite PlayerTurnPromt;
    public DeckDisplay PlayerDeckDisplay;
    /// <summary>
    /// Speech bubble that CommanderMessageSkillTween fills, sizes, pops in and hides again for the
    /// player's leader.
    /// </summary>
    public GameObject PlayerCommanderMessage;

    // Enemy Panel
    public Transform OpponentSkillsPanel;
    public GameObject OpponentPortrait;
    public LeaderIsland OpponentIslandGuide;
    /// <summary>
    /// Its text shows opponentNumCardsRemaining, updated by ShowOpponentDraw.
    /// </summary>
    public GameObject OpponentDeckCount;
    public tk2dSprite OpponentTurnPrompt;
    public DeckDisplay OpponentDeckDisplay;
    /// <summary>
    /// Opponent counterpart of PlayerCommanderMessage. It is used when the action's CardUID equals
    /// OpponentUID.
    /// </summary>
    public GameObject OpponentCommanderMessage;
    /// <summary>
    /// Shown only when the combat data has an EnemyID above zero. The guild frame inside it is set
    /// up only in that case.
    /// </summary>
    public GameObject OpponentNameFrame;
    public TMPro.TextMeshPro OpponentNameText;
    public GameObject OpponentGuildFrame;
    public tk2dSprite OpponentGuildIcon;
    public TMPro.TextMeshPro OpponentGuildNameText;

    // Combo Box
    public GameObject OptionsUI;
    /// <summary>
    /// Two-slot combo panel used outside battlefield-combo mode. ShowComboUI and HideComboUI toggle
    /// it.
    /// </summary>
    public GameObject ComboUI;
    /// <summary>
    /// Its BoxCollider decides whether a released hand card goes into slot 1. Its world position
    /// and lossyScale are the target that MoveCardToSlot tweens a slot-1 card to.
    /// </summary>
    public GameObject LeftCardSlot;
    /// <summary>
    /// Slot 2 counterpart of LeftCardSlot, with the same collider and position rules.
    /// </summary>
    public GameObject RightCardSlot;
    public GameObject ComboCardSlot;
    /// <summary>
    /// Shows the combo preview passed to DisplayComboResult. Awake wires its click to OnCardClick
    /// so the result can be inspected.
    /// </summary>
    public GameObject ComboResultCard;
    /// <summary>
    /// Registered as a tutorial highlight in Awake when the tutorial is active.
    /// </summary>
    public GameObject PlayButton;

    // Play Panel
    public GameObject PlayUI;
    /// <summary>
    /// During a combo play, PlayComboResultCard copies the two source cards' views into these
    /// objects, moves the real cards onto them, destroys the real cards, and fades these objects
    /// from clear to white.
    /// </summary>
    public GameObject PlayLeftCard;
    public GameObject PlayRightCard;
    /// <summary>
    /// Target spot and world size for a card being played. ShowOpponentDraw and ShowCardPlay also
    /// start their flights from its position and scale.
    /// </summary>
    public GameObject PlayResultCard;
    /// <summary>
    /// Driven with the "Off", "NoCombo" and "Combo" states. Its speed is set to the combat speed
    /// before "Combo" plays.
    /// </summary>
    public Animator PlayComboAnimator;

    // Board scrolling
    public GameObject LeftScrollHoverArea;
    /// <summary>
    /// While a dragged card is held over this area or the left one, Update keeps accelerating the
    /// board scroll. initialize also uses this area's parent x to size the scroller's visible area.
    /// </summary>
    public GameObject RightScrollHoverArea;

    // Cards
    public GameObject CardPrefab;
    /// <summary>
    /// Dust effect spawned under a card as it lands in ShowCardPlay. It is destroyed after 4
    /// seconds.
    /// </summary>
    public GameObject FXLandingDust;
    /// <summary>
    /// Spawned by CardFadeDeathTween at the dying card's position, 0.1 in front. It is destroyed
    /// after 4 seconds.
    /// </summary>
    public GameObject FXCardDeath;
    public GameObject BoostTextPrefab;

    /// <summary>
    /// Loaded once in Awake into cardInfoPopup. That single instance is reused for every card
    /// inspection.
    /// </summary>
    public GameObject CardInfoPopupPrefab;

    // Hero Square
    public Transform BGEffectContainer;

    // Tutorial variables
    private int tutorialSkillIndex = -1;

    // BoardView Playback functions
    int playerNumCardsRemaining;
    /// <summary>
    /// Deck counters shown on the two deck labels, seeded in initialize. The player's drops by one
    /// per dealt card. The opponent's drops by one per opponent card played, unless the played card
    /// is the opponent leader's defense card.
    /// </summary>
    int opponentNumCardsRemaining;

    // Card Data
    List<GameObject> hand;
    /// <summary>
    /// Board slot index to card object, per side. Slot n is drawn at x = 2.15 * n. slideCardsLeft
    /// renumbers the keys to 0..count-1.
    /// </summary>
    Dictionary<int, GameObject> playerBoard;
    Dictionary<int, GameObject> oppBoard;
    /// <summary>
    /// Every object that combat data can address, by UID. initialize also maps both leader UIDs to
    /// their portraits and key 0 to the battleground effect container, so actions aimed at leaders
    /// resolve through the same lookup.
    /// </summary>
    Dictionary<int, GameObject> allCards;
    /// <summary>
    /// Cards currently sitting in combo slot 1 (left) and slot 2 (right). Each is null when its
    /// slot is empty.
    /// </summary>
    GameObject card1;
    GameObject card2;
    /// <summary>
    /// The first card placed into a slot since the slots were last cleared. MoveCardToSlot uses it
    /// to decide which occupant to send back when a third card arrives.
    /// </summary>
    GameObject firstSelectedCard;

    /// <summary>
    /// Leader card UIDs from initialize. Hero animations compare incoming UIDs with OpponentUID to
    /// pick a portrait, and any other UID falls back to the player portrait.
    /// </summary>
    int PlayerUID;
    int OpponentUID;

    // Combo UI Data
    bool comboUIActive;

    /// <summary>
    /// World position of the hand container before the first lowering. Vector3.zero means it has
    /// not been captured yet.
    /// </summary>
    Vector3 startHandPosition;

    // Hand dragging/scrolling
    tk2dUIItem draggedCard;
    /// <summary>
    /// Guards LowerHand and RaiseHand so repeated calls don't restart the tween. HandleCardRelease
    /// also reads it to tell a drop back into the hand zone from a drop onto the board.
    /// </summary>
    bool isHandLowered;
    /// <summary>
    /// Signed per-frame scroll step. Positive values move the content right, toward x 0, showing
    /// the left end of the board. Its size is capped at 0.3.
    /// </summary>
    float scrollSpeed;
    /// <summary>
    /// Press tracking for the empty-hand long press in Update. A press held for more than 0.25
    /// seconds lowers the hand off screen.
    /// </summary>
    bool isTouching;
    float touchStartTime;

    // Interaction Handling
    bool _handEnabled;
    /// <summary>
    /// Turning the hand on also turns the scroller's input item on, and it disables the skip
    /// button. The skip button is therefore usable only while the hand is locked.
    /// </summary>
    public bool HandEnabled
    {
        get { return _handEnabled; }
        set
        {
            _handEnabled = value;
            Scroller.GetComponent<tk2dUIItem>().enabled = _handEnabled;
            DisableSkipButton(_handEnabled);
        }
    }
    /// <summary>
    /// Hand card currently held down. It is cleared on release, and EnableCardsInHand leaves it
    /// untouched.
    /// </summary>
    public GameObject selectedCard { get; private set; }
    /// <summary>
    /// When set, the animation coroutines skip their tweens and apply only the end state: statuses,
    /// destruction and final transforms.
    /// </summary>
    [HideInInspector]
    public bool skipActions;

    /// <summary>
    /// Number of running view animations. It is raised by onAnimationStarted and lowered by
    /// onAnimationComplete.
    /// </summary>
    int _animationCount;
    public bool SurrenderDisabled
    {
        // True while the slot combo panel is open outside battlefield mode, while the play panel
        // is up, while any popup is open, or while the options UI is hidden.
        get { return (IsComboUIActive() && !Managers.Player.UsingBattlefieldCombos) || PlayUI.activeSelf || Managers.Popup.popupIsOpen || !OptionsUI.activeSelf; }
    }
    public bool isReady { get { return _animationCount == 0; } }

    // Cards
    CardInfoPopup cardInfoPopup;
    /// <summary>
    /// Created on demand by ShowRarityInfoForTutorial and hidden by HideRarityInfoForTutorial.
    /// </summary>
    CardRarityInfoPopup cardRarityInfoPopup;
    /// <summary>
    /// The card whose play fired a rarity or skill tutorial in ShowCardPlay. The tutorial popups
    /// show it and clear it once they are on screen.
    /// </summary>
    CardViewFull tutorialCard;

    /// <summary>
    /// Set by DragCard and cleared by ReleaseCard. While it is set, OnCardDown skips the enlarge
    /// tween for the scripted press.
    /// </summary>
    bool simulatingTouchForTutorial;
    /// <summary>
    /// Sibling component that plays skill effects and status changes for CardAction and
    /// CardAttackTween.
    /// </summary>
    private CombatAnimator combatAnimator;

    /// <summary>
    /// Prepares the shared collections, parks the button and star panels off their rest positions
    /// so BoardDrop can slide them in, loads the reusable info popup, and applies tutorial and
    /// settings state. It must run before initialize, which writes into allCards.
    /// </summary>
    void Awake()
    {
        hand = new List<GameObject>();
        allCards = new Dictionary<int, GameObject>();
        playerBoard = new Dictionary<int, GameObject>();
        oppBoard = new Dictionary<int, GameObject>();
        selectedCard = null;
        card1 = null;
        card2 = null;
        firstSelectedCard = null;

        combatAnimator = GetComponent<CombatAnimator>();

        // Move for burger/top bars
        RightButtonsPanel.localPosition += new Vector3(2.0f, 0, 0);
        foreach (Transform panel in TopButtonPanels)
        {
            panel.localPosition += new Vector3(0, 1, 0);
        }
        // x is set absolutely here, unlike the relative shifts above. BoardDrop's +4 relative move
        // brings the stars to x 0.
        StarsPanel.localPosition = new Vector3(-4.0f, StarsPanel.localPosition.y, StarsPanel.localPosition.z);

        isHandLowered = false;
        scrollSpeed = 0.0f;
        isTouching = false;
        touchStartTime = 0.0f;

        cardInfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
        // Kept alive when hidden because OnCardClick and the skills tutorial reuse this one
        // instance instead of loading a new popup each time.
        cardInfoPopup.DontDestroyOnHide = true;
        cardInfoPopup.ShowLevel = false; // Level is not applicable to card combat

        ComboResultCard.GetComponent<CardViewFull>().V2 = true;
        PlayResultCard.GetComponent<CardViewFull>().V2 = true;
        // Clicking the combo preview opens the info popup. OnCardClick then reads its banner and
        // status like any other card.
        ComboResultCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;

        // Paired with the RemoveListener in OnDestroy. Without that removal, the messenger would
        // keep a delegate to a destroyed view.
        Messenger.AddListener("PLAYER_SETTING_UPDATED", OnPlayerSettingsUpdated);

        // The tutorial hides the options UI, so surrender is reported disabled, and it forces
        // automatic combos on. It also marks the play panel, left slot and play button as
        // highlight targets.
        if (Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.SetHighlightable(ComboUI.transform.FindChild("PlayCardsPanel").gameObject);
            Managers.Tutorial.SetHighlightable(LeftCardSlot);
            Managers.Tutorial.SetHighlightable(PlayButton);
            OptionsUI.SetActive(false);
            Managers.Player.AutoComboSetting = true;
        }
        else
        {
            // Outside the tutorial, the options show unless tutorial missions are still active and
            // the player is below the battle speed unlock level.
            OptionsUI.SetActive(!Managers.Mission.TutorialMissionsActive || Managers.Player.Level >= Managers.Player.ConfigData.BattleSpeedUnlockLevel);
        }
        AutoPlayButton.IsOn = Managers.Player.AutoPilotSetting;
        updateBattleSpeedButton(Managers.Player.CombatSpeedSetting);
        OpponentCommanderMessage.SetActive(false);
        PlayerCommanderMessage.SetActive(false);

        // First guess at the visible width from the screen shape. For an aspect of 16/9 (about
        // 1.778): 1.778 * 6.75 - 5.5 = 6.5 units. initialize replaces this value with one based on
        // the hover areas.
        Scroller.VisibleAreaLength = ((Camera.main.aspect * 6.75f) - 5.5f);

        // Preload effects (don't take ownership)
        ResourceCache.Load<GameObject>("Prefabs/rare_cardDrop");
        // Pulls the drop and hit effect prefabs into the cache ahead of time, so the first rare
        // play or hit doesn't stall on loading.
        ResourceCache.Load<GameObject>("Prefabs/superRare_cardDrop");
        ResourceCache.Load<GameObject>("Prefabs/epic_cardDrop");
        ResourceCache.Load<GameObject>("Prefabs/NewBattleFX/CardHit");
        ResourceCache.Load<GameObject>("Prefabs/AttackBoostDisplay");
    }

    /// <summary>
    /// Unsubscribes and destroys the three backdrop objects. Those objects may have been adopted
    /// from elsewhere in the scene by initialize, so they are not under this view's hierarchy.
    /// </summary>
    void OnDestroy()
    {
        Messenger.RemoveListener("PLAYER_SETTING_UPDATED", OnPlayerSettingsUpdated);

        Destroy(mapIsland.gameObject);
        Destroy(mapBackground.gameObject);
        Destroy(mapSky.gameObject);
    }

    /// <summary>
    /// Forwards a settings change to the static speed refresh in CombatAnimator, so running combat
    /// tweens pick up a new speed.
    /// </summary>
    void OnPlayerSettingsUpdated()
    {
        CombatAnimator.OnCombatSpeedUpdated();
    }

    /// <summary>
    /// Fills both leader panels, sets the deck counts and guides, adopts or builds the backdrop,
    /// map and sky, and registers the leaders and battleground container in allCards. Call it once
    /// per battle after Awake and before any card animation, because the hero and status code looks
    /// leaders up by UID.
    /// </summary>
    public void initialize(ServiceCombatCardMapData playerModel, ServiceCombatCardMapData opponentModel, int playerDeckSize, int opponentDeckSize, Campaign campaign, int terrainBundleID = 0, string terrainImage = null, string backgroundImage = null, string skyImage = null)
    {
        // updateSkillsDisplay reverses each skill list in place, so the models passed in come back
        // with their skill order flipped.
        updateSkillsDisplay(PlayerSkillsPanel, playerModel.BaseStats.Skills);
        updateSkillsDisplay(OpponentSkillsPanel, opponentModel.BaseStats.Skills);

        PlayerPortrait.GetComponent<LeaderPortrait>().initialize(playerModel);
        PlayerDeckCount.GetComponent<TMPro.TextMeshPro>().text = playerDeckSize.ToString();
        PlayerTurnPromt.SetSprite("turn_arrow_off");

        OpponentPortrait.GetComponent<LeaderPortrait>().initialize(opponentModel);
        OpponentDeckCount.GetComponent<TMPro.TextMeshPro>().text = opponentDeckSize.ToString();
        OpponentTurnPrompt.SetSprite("turn_arrow_off");

        playerNumCardsRemaining = playerDeckSize;
        opponentNumCardsRemaining = opponentDeckSize;

        PlayerDeckDisplay.Initialize(playerDeckSize, playerModel.BaseCard.Type);
        OpponentDeckDisplay.Initialize(opponentDeckSize, opponentModel.BaseCard.Type);

        PlayerIslandGuide.Init(Managers.Card.GetCardByID(playerModel.CardID), playerModel.Level, 0);
        OpponentIslandGuide.Init(Managers.Card.GetCardByID(opponentModel.CardID), opponentModel.Level, 0);

        // A named opponent is one with EnemyID above zero. For others, the name and guild frames
        // stay hidden and their texts are left as they were.
        OpponentNameFrame.SetActive(Managers.Combat.CombatData.EnemyID > 0);
        if(OpponentNameFrame.activeSelf)
        {
            OpponentNameText.text = Managers.Combat.CombatData.EnemyName;
            OpponentGuildFrame.SetActive(Managers.Combat.CombatData.EnemyGuildName != string.Empty);
            if(OpponentGuildFrame.activeSelf)
            {
                OpponentGuildNameText.text = Managers.Combat.CombatData.EnemyGuildName;
                OpponentGuildIcon.SetSprite(Managers.Guild.GetIcon(Managers.Combat.CombatData.EnemyGuildIcon).Name);
            }
        }

        // Initialize Background
        MapBackground existingBackground = FindObjectsOfType<MapBackground>().FirstOrDefault(x => x != mapBackground);
        // A MapBackground other than this view's own, for example one kept from an earlier screen,
        // is moved into this view's slot at the same local position, and the view's own copy is
        // destroyed. Otherwise the own one is set up from the campaign, or from the image name and
        // bundle ID.
        if (existingBackground != null)
        {
            existingBackground.transform.SetParent(mapBackground.transform.parent, false);
            existingBackground.transform.localPosition = mapBackground.transform.localPosition;
            Destroy(mapBackground.gameObject);
            mapBackground = existingBackground;
        }
        else if (campaign != null)
        {
            mapBackground.Init(campaign);
        }
        else
        {
            mapBackground.Init(backgroundImage, terrainBundleID);
        }

        // Initialize Maps
        MapCampaignView existingMap = FindObjectsOfType<MapCampaignView>().FirstOrDefault(x => x != mapIsland);
        // Same adoption rule for the island map. In every branch the map ends with its nodes
        // hidden and unlocked, for use as a battle backdrop.
        if (existingMap != null)
        {
            existingMap.transform.SetParent(mapIsland.transform.parent, false);
            existingMap.transform.localPosition = mapIsland.transform.localPosition;
            Destroy(mapIsland.gameObject);
            mapIsland = existingMap;
        }
        else if (campaign != null)
        {
            mapIsland.Initialize(campaign);
        }
        else
        {
            mapIsland.Initialize(terrainImage, terrainBundleID);
        }
        mapIsland.HideNodes();
        mapIsland.IsLocked = false;

        // Initialize Skies
        tk2dTiledSprite existingSky = FindObjectsOfType<tk2dTiledSprite>().FirstOrDefault(x => x != mapSky && x.transform.parent == null);
        // Only parentless tiled sprites count as a leftover sky, so tiled sprites inside this
        // view's hierarchy are never adopted.
        if (existingSky != null)
        {
            existingSky.transform.SetParent(mapSky.transform.parent, false);
            existingSky.transform.localPosition = mapSky.transform.localPosition;
            Destroy(mapSky.gameObject);
            mapSky = existingSky;
        }
        else if (!String.IsNullOrEmpty(skyImage))
        {
            // Only the first letter of the name is lowercased: "Forest" becomes "sky_forest". The
            // IsNullOrEmpty check above guarantees that Substring(0, 1) has a character to read.
            ScreenUtil.SetSprite(mapSky, "sky_" + skyImage.Substring(0, 1).ToLower() + skyImage.Substring(1), terrainBundleID, "Islands");
        }
        
        PlayerUID = playerModel.CardUID;
        OpponentUID = opponentModel.CardUID;

        // Removing these keys before adding them lets initialize run again without Dictionary.Add
        // throwing on keys it added before.
        allCards.Remove(OpponentUID);
        allCards.Remove(PlayerUID);
        allCards.Remove(0);
        allCards.Add(OpponentUID, OpponentPortrait);
        allCards.Add(PlayerUID, PlayerPortrait);
        allCards.Add(0, BGEffectContainer.gameObject);

        // Visible width is the distance from the scroller's x to the mirror of the right hover
        // area's parent x. For example, a parent x of 5 and a scroller x of -4 give 5 * 2 + 4 = 14
        // units.
        Scroller.VisibleAreaLength = (RightScrollHoverArea.transform.parent.localPosition.x * 2f - Scroller.transform.localPosition.x);
    }

    /// <summary>
    /// Hides the three skill slots, then fills them in from the reversed list. Slot "SkillN" gets
    /// the Nth entry, and entries past the third are ignored. For example, [A, B, C, D] becomes [D,
    /// C, B, A], so the slots show D, C and B, and A is not shown.
    /// </summary>
    void updateSkillsDisplay(Transform skillsPanel, List<ServiceSkillData> skills)
    {
        skillsPanel.FindChild("Skill1").gameObject.SetActive(false);
        skillsPanel.FindChild("Skill2").gameObject.SetActive(false);
        skillsPanel.FindChild("Skill3").gameObject.SetActive(false);
        // List.Reverse changes the caller's list itself, so calling this twice with the same list
        // restores the original order.
        skills.Reverse();
        int count = 0;
        foreach (ServiceSkillData skill in skills)
        {
            count++;
            if (count > 3)
            {
                break;
            }
            Transform slot = skillsPanel.FindChild("Skill" + count);
            slot.gameObject.SetActive(true);
            var image = slot.FindChild("Image").GetComponent<tk2dSprite>();
            LanviMex.Utils.ScreenUtil.SetSprite(image, Managers.Card.getSkillIcon(skill.SkillID), "placeholderSkillIcon");
            slot.FindChild("Modifier").gameObject.SetActive(skill.HasTraitModifier);
            slot.FindChild("IPModifier").gameObject.SetActive(skill.HasIPModifier);
        }
    }

    /// <summary>
    /// Shows one icon per battleground effect and centres the row by shifting the container 0.45
    /// left per extra icon. Three effects give x = -0.9. It then activates only the "BG" frame
    /// numbered to match the count of icons filled, and with no effects the whole container is
    /// hidden.
    /// </summary>
    public void updateBGEffects(List<ServiceCombatBattlegroundEffectData> effects)
    {
        BGEffectContainer.gameObject.SetActive(effects.Count > 0);
        Vector3 loc = BGEffectContainer.transform.localPosition;
        BGEffectContainer.localPosition = new Vector3(-0.45f * (effects.Count - 1), loc.y, loc.z);

        int i = 0;
        int bgCount = 0;
        Transform contract = null;
        // The loop walks children "BGEffect1", "BGEffect2" and so on until one is missing. A
        // Transform that is not found is null and ends the loop, so the child count sets the upper
        // limit.
        while ((contract = BGEffectContainer.transform.FindChild("BGEffect" + (i + 1).ToString())))
        {
            if (effects.Count > i)
            {
                contract.gameObject.SetActive(true);
                tk2dSprite icon = contract.FindChild("Icon").GetComponent<tk2dSprite>();
                LanviMex.Utils.ScreenUtil.SetSprite(icon, effects[i].Icon, "placeholderSkillIcon");
                // bgCount ends as the smaller of the effect count and the number of BGEffect
                // children. For 5 effects and 4 children, it is 4.
                bgCount = i + 1;
            }
            else
            {
                contract.gameObject.SetActive(false);
            }
            i++;
        }

        i = 0;
        while ((contract = BGEffectContainer.transform.FindChild("BG" + (i + 1).ToString())))
        {
            // At most one "BGN" frame stays active: the one whose N equals bgCount. With no
            // effects, bgCount stays 0 and every frame is hidden.
            contract.gameObject.SetActive(bgCount == i + 1);
            i++;
        }
    }

    /// <summary>
    /// Opens the info popup on tutorialCard with the tutorial settings. If the popup is already up,
    /// the setup is postponed to its hide callback so the running view is not reconfigured
    /// mid-show. tutorialCard must already have been set by ShowCardPlay.
    /// </summary>
    public void ShowCardInfoForSkillsTutorial()
    {
        if (cardInfoPopup.IsVisible)
        {
            cardInfoPopup.setOnHide(a =>
            {
                cardInfoPopup.Init(tutorialCard.CardData, tutorialCard);
                SetUpCardInfoPopupForSkillsTutorialOnShow();
                SetUpCardInfoPopupForSkillsTutorialOnHide();
                cardInfoPopup.ShowOrQueue();
            });
        }
        else
        {
            cardInfoPopup.Init(tutorialCard.CardData, tutorialCard);
            SetUpCardInfoPopupForSkillsTutorialOnShow();
            SetUpCardInfoPopupForSkillsTutorialOnHide();
            cardInfoPopup.ShowOrQueue();
        }
    }

    /// <summary>
    /// Makes the popup non-interactive, highlights the skill at tutorialSkillIndex, and hides
    /// details and the backdrop. Once the popup is shown, the tutorial state is cleared and
    /// "cardInfoShown" tells the tutorial to continue.
    /// </summary>
    void SetUpCardInfoPopupForSkillsTutorialOnShow()
    {
        cardInfoPopup.IsTouchEnabled = false;
        cardInfoPopup.SetCardSkillHighlightableForTutorial(tutorialSkillIndex);
        cardInfoPopup.ShowDetails = false;
        cardInfoPopup.Background = Color.clear;
        cardInfoPopup.setOnAfterShow(a =>
        {
            tutorialCard = null;
            tutorialSkillIndex = -1;
            Managers.Tutorial.EventTriggered("cardInfoShown");
        });
    }

    /// <summary>
    /// Before hiding, renames each skill icon object back to "Icon". On hide, it restores the
    /// popup's normal settings and removes these callbacks so later card inspections behave
    /// normally.
    /// </summary>
    void SetUpCardInfoPopupForSkillsTutorialOnHide()
    {
        cardInfoPopup.setOnBeforeHide(a =>
        {
            foreach (var sprite in cardInfoPopup.Card.SkillIcons)
            {
                sprite.gameObject.name = "Icon";
            }
        });
        cardInfoPopup.setOnHide(a =>
        {
            // This balances the onAnimationStarted that ShowCardPlay left open when it started the
            // tutorial, so VIEW_READY is not broadcast until the tutorial popup closes.
            onAnimationComplete();
            cardInfoPopup.IsTouchEnabled = true;
            cardInfoPopup.ShowDetails = true;
            cardInfoPopup.Background = new Color(0f, 0f, 0f, 0.8f);
            cardInfoPopup.setOnAfterShow(null);
            cardInfoPopup.setOnHide(null);
        });
    }

    public void HideCardInfoForSkillsTutorial()
    {
        cardInfoPopup.Hide();
    }

    /// <summary>
    /// Builds the rarity showcase from fixed card IDs. The config flag swaps the first entry for a
    /// final one, so there are always four cards. Closing the popup calls onAnimationComplete to
    /// release the count that ShowCardPlay held for the tutorial.
    /// </summary>
    public void ShowRarityInfoForTutorial()
    {
        List<Card> cards = new List<Card>();
        if (!Managers.Player.ConfigData.MythicRarityTutorialEnabled) cards.Add(Managers.Card.GetCardByID(10006));
        cards.Add(Managers.Card.GetCardByID(30007));
        cards.Add(Managers.Card.GetCardByID(50019));
        cards.Add(Managers.Card.GetCardByID(40004));
        if (Managers.Player.ConfigData.MythicRarityTutorialEnabled) cards.Add(Managers.Card.GetCardByID(60098));
        cardRarityInfoPopup = Managers.Popup.Load<CardRarityInfoPopup>(null).Init(cards, tutorialCard);
        cardRarityInfoPopup.setOnAfterShow(a =>
        {
            tutorialCard = null;
            tutorialSkillIndex = -1;
            Managers.Tutorial.EventTriggered("rarityInfoShown");
        });
        cardRarityInfoPopup.setOnHide(a => { onAnimationComplete(); });
        cardRarityInfoPopup.Show();
    }

    public void HideRarityInfoForTutorial()
    {
        cardRarityInfoPopup.Hide();
    }

    /// <summary>
    /// Builds a hand-status card view named after its UID, for example "Card 42". It registers
    /// nothing, so callers must add the result to allCards and to a hand or board themselves.
    /// </summary>
    GameObject CreateCard(ServiceCardData data)
    {
        CardViewFull card = (Instantiate(CardPrefab) as GameObject).GetComponent<CardViewFull>();
        card.initialize(data, CardView.CardStatus.inHand);
        card.V2 = true;
        card.name = "Card " + data.CardUID;
        return card.gameObject;
    }

    /// <summary>
    /// Looks the object up by UID, removes it from whichever board dictionary holds it (searching
    /// by value), from the hand and from allCards, and then destroys it. An unknown UID only logs a
    /// warning.
    /// </summary>
    void DestroyCard(int UID)
    {
        if (!allCards.ContainsKey(UID))
        {
            Debug.LogWarning("DestroyCard on a card that's not in allCards dictionary: UID=" + UID);
            return;
        }
        GameObject card = allCards[UID];
        if (playerBoard.ContainsValue(card))
        {
            playerBoard.Remove(playerBoard.First(x => x.Value == card).Key);
        }
        if (oppBoard.ContainsValue(card))
        {
            oppBoard.Remove(oppBoard.First(x => x.Value == card).Key);
        }
        if (hand.Contains(card))
        {
            hand.Remove(card);
        }
        allCards.Remove(UID);
        Destroy(card);
    }

    /// <summary>
    /// Finds the object's UID by scanning allCards for the same object, then removes it through the
    /// UID overload.
    /// </summary>
    void DestroyCard(GameObject card)
    {
        KeyValuePair<int, GameObject> kvp = allCards.First(x => x.Value == card);
        if (kvp.Value == null)
        {
            Debug.LogWarning("DestroyCard on a card that's not in allCards dictionary: " + card.name);
            return;
        }
        DestroyCard(kvp.Key);
    }

    /// <summary>
    /// Public removal that does nothing for a UID that is not tracked.
    /// </summary>
    public void RemoveCard(int CardUID)
    {
        if(!allCards.ContainsKey(CardUID))
        {
            return;
        }
        DestroyCard(allCards[CardUID]);
    }

    /// <summary>
    /// Sizes the scroll content from the highest occupied slot on either side. If the highest slot
    /// is 3, the length is (3 + 1.75) * 2.15 = 10.2125. With both boards empty, it is 1.75 * 2.15 =
    /// 3.7625.
    /// </summary>
    void UpdateBoardSize()
    {
        int maxPosition = Mathf.Max(playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0, oppBoard.Count > 0 ? oppBoard.Keys.Max() : 0);
        Scroller.ContentLength = (maxPosition + 1.75f) * 2.15f;
    }

    /// <summary>
    /// Overloads with a tween argument let these methods be used directly as tween begin and
    /// complete handlers.
    /// </summary>
    void onAnimationStarted(AbstractGoTween tween)
    {
        onAnimationStarted();
    }

    void onAnimationStarted()
    {
        _animationCount++;
    }

    void onAnimationComplete(AbstractGoTween tween)
    {
        onAnimationComplete();
    }

    /// <summary>
    /// Each onAnimationStarted needs exactly one call here. The VIEW_READY broadcast fires only on
    /// the call that brings the count back to exactly zero.
    /// </summary>
    void onAnimationComplete()
    {
        _animationCount--;
        if (_animationCount == 0)
        {
            Messenger<MonoBehaviour>.Broadcast("VIEW_READY", this);
        }
    }

    /// <summary>
    /// A press on a hand card raises it 0.5 toward the camera and grows it to 1.25 times the hand
    /// scale: 0.4 becomes 0.5 in the fan, or 0.5 becomes 0.625 in the combo layout. It also marks
    /// the card as selected and dragged. A press on a board card only shows its traits.
    /// </summary>
    void OnCardDown(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().ShowTraits();
        if (hand.Contains(item.gameObject))
        {
            Go.addTween(new GoTween(item.transform, 0.05f, new GoTweenConfig().position(new Vector3(0, 0, -0.5f), true)));
            if (!simulatingTouchForTutorial)
            {
                Go.addTween(new GoTween(item.transform, 0.05f, new GoTweenConfig().scale(CardInHandScale(hand.IndexOf(item.gameObject), -1) * 1.25f)));
            }
            Managers.Audio.PlaySound("Combat/lanvimex_select_card");

            selectedCard = item.gameObject;

            // Announces the pick only while both slots are empty, so dragging a second card toward
            // a slot doesn't restart the selection.
            if (card1 == null && card2 == null)
            {
                Messenger<int>.Broadcast("COMBAT_CARD_PICKED", item.GetComponent<CardView>().cardUID);
            }

            draggedCard = item;

            // In battlefield mode, board partners are marked for this card's ID right away, and
            // the hand drops so the board is reachable.
            if (Managers.Player.UsingBattlefieldCombos)
            {
                HighlightComboCards(item.GetComponent<CardView>().cardID);
                LowerHand();
            }
        }
    }

    /// <summary>
    /// Clears the drag state, then settles where the released hand card goes, checking in this
    /// order: a card already in a slot, a drop on the left slot, a drop on the right slot, a
    /// battlefield drop, or back to the hand. It raises the hand at the end in every case.
    /// </summary>
    void OnCardRelease(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().HideTraits();
        if (hand.Contains(item.gameObject))
        {
            selectedCard = null;
            UnhighlightComboCards();
            draggedCard = null;

            ComboThumbnail.HideCard();

            // Snap placed cards to the slots for Combo UI
            if (item.gameObject == card1 || item.gameObject == card2)
            {
                // A slotted card is put back into its own slot while the info popup is showing.
                // Otherwise, releasing a slotted card anywhere sends it back to the hand.
                if (cardInfoPopup.IsVisible)
                {
                    StartCoroutine(SelectCard(item.GetComponent<CardView>().cardUID, item.gameObject == card1 ? 1 : 2));
                }
                else
                {
                    StartCoroutine(MoveCardToHand(item.gameObject));
                }
            }
            // Move cards in the hand to the slots for Combo UI, "anywhere but hand" or scale the card down for Battlefield Combos
            else if (ComponentContainsItem(LeftCardSlot, item))
            {
                StartCoroutine(SelectCard(item.GetComponent<CardView>().cardUID, 1));
            }
            else if (ComponentContainsItem(RightCardSlot, item))
            {
                StartCoroutine(SelectCard(item.GetComponent<CardView>().cardUID, 2));
            }
            else if (Managers.Player.UsingBattlefieldCombos)
            {
                // Resetting isTouching stops Update from reading the end of this drag as a long
                // press on the empty hand.
                isTouching = false;
                HandleCardRelease(item);
            }
            else
            {
                StartCoroutine(MoveCardToHand(item.gameObject));
            }

            RaiseHand();
        }
    }

    /// <summary>
    /// Opens the shared info popup for a card. It does nothing during the tutorial or for dead
    /// cards and cards at zero health. Bannered cards get a note naming the partner they conflict
    /// with, and cards on the opponent's board are flagged as such.
    /// </summary>
    public void OnCardClick(tk2dUIItem item)
    {
        if (Managers.Tutorial.IsActive)
        {
            return;
        }

        if (item.GetComponent<CardViewFull>().GetCombatStatus("health") <= 0)
        {
            return;
        }
        if (item.GetComponent<CardViewFull>().status == CardView.CardStatus.dead)
        {
            return;
        }

        string bannerInfo = null;
        string bannerImage = null;

        // The partner is the first-selected card if there is one, otherwise whichever slot is
        // filled. With no partner, the note reads "the other card".
        GameObject otherCard = firstSelectedCard;
        if (otherCard == null)
        {
            otherCard = (card1 == null) ? card2 : card1;
        }

        if (item.GetComponent<CardViewFull>().banner != CardView.Banner.none)
        {
            bannerInfo = (item.GetComponent<CardViewFull>().banner == CardView.Banner.noCombo) ? LocalizationUtil.LocalizeUI("Does not combo with") : LocalizationUtil.LocalizeUI("Requires research with");
            // For a noCombo banner and a partner named X, the text becomes "Does not combo with",
            // then a new line, then "X.".
            bannerInfo += (otherCard == null) ? "\n" + LocalizationUtil.LocalizeUI("the other card") + "." : "\n" + otherCard.GetComponent<CardViewFull>().cardName + ".";
            switch (item.GetComponent<CardViewFull>().banner)
            {
                case CardView.Banner.noCombo:
                    bannerImage = "banner_stop";
                    break;
                case CardView.Banner.needsResearch:
                    bannerImage = "banner_research";
                    break;
                default:
                    break;
            }
        }

        cardInfoPopup.IsOpponentCard = oppBoard.ContainsValue(item.gameObject);
        cardInfoPopup.Init(item.GetComponent<CardViewFull>().CardData, item.GetComponent<CardViewFull>(), bannerInfo, bannerImage).Show();
    }

    /// <summary>
    /// Tests the item's world x and y against the container's BoxCollider bounds. The point's z is
    /// set to the container's own z, so depth differences never fail the test. A container without
    /// a BoxCollider never contains anything.
    /// </summary>
    bool ComponentContainsItem(GameObject container, tk2dUIItem item)
    {
        BoxCollider collider = container.GetComponent<BoxCollider>();
        if (collider == null)
        {
            return false;
        }

        Bounds bounds = collider.bounds;
        return bounds.Contains(new Vector3(item.transform.position.x, item.transform.position.y, container.transform.position.z));
    }

    /// <summary>
    /// Battlefield drop. If the hand is still raised, the card goes back. Over a board card with a
    /// researched combo, it plays both UIDs together. Over a board card with a combo that is not
    /// researched, it goes back. Otherwise it plays alone, with 0 as the second UID.
    /// </summary>
    void HandleCardRelease(tk2dUIItem item)
    {
        ComboThumbnail.HideCard();
        HideComboTooltip();

        int card_uid = item.GetComponent<CardView>().cardUID;
        int card_id = item.GetComponent<CardView>().cardID;
        CardViewFull boardCard = GetBattlefieldComboCard(item);

        // If the hand isn't lowered enough, return card to the hand
        if (!isHandLowered)
        {
            StartCoroutine(MoveCardToHand(item.gameObject));
        }
        else if (boardCard != null)
        {
            if (IsResearchedCombo(card_id, boardCard.cardID))
            {
                // Combine cards
                Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", card_uid, boardCard.cardUID, false);
                if (Managers.Tutorial.IsActive)
                {
                    Managers.Tutorial.EventTriggered("cardSelected");
                }
            }
            else if (HasCombo(card_id, boardCard.cardID))
            {
                StartCoroutine(MoveCardToHand(item.gameObject));
            }
            else
            {
                // Play this card beside the card in the center of the board
                Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", card_uid, 0, false);
                if (Managers.Tutorial.IsActive)
                {
                    Managers.Tutorial.EventTriggered("cardSelected");
                }
            }
        }
        else
        {
            // Play this card beside the card in the center of the board
            Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", card_uid, 0, false);
            if (Managers.Tutorial.IsActive)
            {
                Managers.Tutorial.EventTriggered("cardSelected");
            }
        }
    }

    /// <summary>
    /// Returns the first player board card, in dictionary order, whose collider contains the item's
    /// position, skipping the item itself. It returns null for a null item or no overlap, which
    /// Update relies on while nothing is dragged.
    /// </summary>
    CardViewFull GetBattlefieldComboCard(tk2dUIItem item)
    {
        if (item == null)
        {
            return null;
        }

        int card_id = item.GetComponent<CardView>().cardID;
        foreach (GameObject gameObj in playerBoard.Values)
        {
            if (item.gameObject == gameObj)
            {
                continue;
            }

            CardViewFull card = gameObj.gameObject.GetComponent<CardViewFull>();

            if (ComponentContainsItem(gameObj, item))
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Same overlap search over the other cards in the hand. Update uses it only when no board card
    /// overlaps the dragged card.
    /// </summary>
    CardViewFull GetHandComboCard(tk2dUIItem item)
    {
        if (item == null)
        {
            return null;
        }

        int card_id = item.GetComponent<CardViewFull>().cardID;
        foreach (GameObject gameObj in hand)
        {
            if (gameObj == item.gameObject)
            {
                continue;
            }

            CardViewFull card = gameObj.gameObject.GetComponent<CardViewFull>();

            if (ComponentContainsItem(gameObj, item))
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Marks each player board card for the dragged card ID. Researched partners get the looping
    /// highlight, partners that are not researched get the research banner, and cards with no combo
    /// have their banner cleared. A researched partner's existing banner is left as it is.
    /// </summary>
    void HighlightComboCards(int card_id)
    {
        foreach (GameObject gameObj in playerBoard.Values)
        {
            CardView card = gameObj.gameObject.GetComponent<CardView>();
            if (HasCombo(card_id, card.cardID))
            {
                if (IsResearchedCombo(card_id, card.cardID))
                {
                    card.showEffect("Prefabs/comboHighlightLoop", string.Empty, "comboHighlight");
                }
                else
                {
                    card.banner = CardView.Banner.needsResearch;
                }
            }
            else
            {
                card.banner = CardView.Banner.none;
            }
        }
    }

    /// <summary>
    /// True only when a combo exists for the pair and the player owns it. A pair without a combo
    /// returns false.
    /// </summary>
    bool IsResearchedCombo(int card_id1, int card_id2)
    {
        Combo combo = Managers.Combo.GetComboResult(card_id1, card_id2);
        if (combo != null)
        {
            return Managers.Combo.IsComboInInventory(combo);
        }
        return false;
    }

    /// <summary>
    /// True when the pair has any combo result, researched or not.
    /// </summary>
    bool HasCombo(int card_id1, int card_id2)
    {
        Combo combo = Managers.Combo.GetComboResult(card_id1, card_id2);
        if (combo != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Undoes HighlightComboCards on every player board card, both the effect and the banner.
    /// </summary>
    void UnhighlightComboCards()
    {
        foreach (GameObject gameObj in playerBoard.Values)
        {
            CardView card = gameObj.gameObject.GetComponent<CardView>();
            card.stopEffect("comboHighlight");
            card.banner = CardView.Banner.none;
        }
    }

    /// <summary>
    /// Sends both slotted cards back. Each return clears its slot and calls ComboUIUpdated, and
    /// once both slots are empty that resets the combo UI.
    /// </summary>
    void ClearComboUI()
    {
        if (card1 != null)
        {
            StartCoroutine(MoveCardToHand(card1));
        }

        if (card2 != null)
        {
            StartCoroutine(MoveCardToHand(card2));
        }
    }

    /// <summary>
    /// Clears the slot references, hides the preview, re-enables and un-banners every hand card,
    /// and broadcasts COMBAT_CARD_UNSELECTED. firstSelectedCard is left as it is here.
    /// </summary>
    void ResetComboUI()
    {
        card1 = null;
        card2 = null;

        ComboResultCard.SetActive(false);
        EnableAllCardsInHand();
        RemoveAllComboStatusBanners();
        Messenger.Broadcast("COMBAT_CARD_UNSELECTED");
    }

    /// <summary>
    /// Returns the play panel to its idle state: animator "Off" and all three display cards
    /// transparent, so the next play fades in from clear.
    /// </summary>
    void ResetPlayUI()
    {
        PlayComboAnimator.Play("Off");
        PlayResultCard.GetComponent<CardView>().color = Color.clear;
        PlayLeftCard.GetComponent<CardView>().color = Color.clear;
        PlayRightCard.GetComponent<CardView>().color = Color.clear;
    }

    /// <summary>
    /// Makes every hand card visible, clickable, face up and back on the Default layer. DealCards
    /// finishes with this so newly dealt cards end up interactive even if a tween callback was
    /// skipped.
    /// </summary>
    void ResetHand()
    {
        foreach (GameObject obj in hand)
        {
            obj.SetActive(true);
            obj.GetComponent<BoxCollider>().enabled = true;
            obj.GetComponent<CardViewFull>().showCardFront();
            ScreenUtil.SetLayer(obj.gameObject, "Default", true);
        }
    }

    /// <summary>
    /// The flag changes the hand layout functions from the fan to the flat combo spread. It must be
    /// set before positions are computed, as ExpandHand does.
    /// </summary>
    void ShowComboUI()
    {
        comboUIActive = true;
        if (Managers.Player.UsingBattlefieldCombos)
        {
            CardsInHandCollider.SetActive(true);
        }
        else
        {
            ComboUI.SetActive(true);
        }
    }

    void HideComboUI()
    {
        comboUIActive = false;
        if (Managers.Player.UsingBattlefieldCombos)
        {
            CardsInHandCollider.SetActive(false);
        }
        else
        {
            ComboUI.SetActive(false);
        }
    }

    bool IsComboUIActive()
    {
        return comboUIActive;
    }

    /// <summary>
    /// Runs only in battlefield mode with no popup open. With nothing dragged, it handles the
    /// long-press lowering of the hand. With a card dragged, it raises or lowers the hand and
    /// drives edge scrolling. Then it refreshes the combo thumbnail or research tooltip for
    /// whatever the dragged card overlaps.
    /// </summary>
    void Update()
    {
        if (!Managers.Player.UsingBattlefieldCombos || Managers.Popup.popupIsOpen)
        {
            return;
        }

        if (Managers.Screen.TouchEnabled)
        {
            if (draggedCard == null)
            {
                if (HandEnabled)
                {
                    // Canceled serves as "no press change this frame". Only the first touch is
                    // read, and mouse button 0 stands in on devices without touch.
                    TouchPhase touchPhase = TouchPhase.Canceled;

                    if (Input.touchCount > 0)
                    {
                        touchPhase = Input.touches[0].phase;
                    }
                    else if (Input.GetMouseButtonDown(0))
                    {
                        touchPhase = TouchPhase.Began;
                    }
                    else if (Input.GetMouseButtonUp(0))
                    {
                        touchPhase = TouchPhase.Ended;
                    }

                    if (touchPhase == TouchPhase.Began)
                    {
                        touchStartTime = Time.time;
                        isTouching = true;
                    }
                    else if (touchPhase == TouchPhase.Ended && isTouching)
                    {
                        if (!Managers.Tutorial.IsActive)
                        {
                            RaiseHand();
                        }
                        isTouching = false;
                    }

                    // Example: a press that began at 10.0 seconds is still held at 10.3, and 0.3 >
                    // 0.25, so the hand drops off screen. LowerHand's guard makes the following
                    // frames do nothing.
                    if (isTouching && (Time.time - touchStartTime) > 0.25f && !Managers.Tutorial.IsActive)
                    {
                        LowerHandOffscreen();
                    }
                }
                return;
            }

            // Hovering back over the hand zone cancels the drop, so raising the hand and hiding
            // the previews tells the player that releasing here returns the card.
            if (ComponentContainsItem(CardsInHandCollider, draggedCard))
            {
                RaiseHand();
                ComboThumbnail.HideCard();
                HideComboTooltip();
            }
            else
            {
                LowerHand();

                // The hover areas sit at the screen edges. Between them, EndScroll decelerates any
                // scroll still in motion instead of stopping it at once.
                if (ComponentContainsItem(LeftScrollHoverArea, draggedCard))
                {
                    ScrollBoard(true);
                }
                else if (ComponentContainsItem(RightScrollHoverArea, draggedCard))
                {
                    ScrollBoard(false);
                }
                else
                {
                    EndScroll();
                }
            }
        }

        // Check for all combos before looking for specific ones.
        CardViewFull otherCard = GetBattlefieldComboCard(draggedCard);
        if (otherCard == null)
        {
            otherCard = GetHandComboCard(draggedCard);
        }

        if (otherCard == null)
        {
            ComboThumbnail.HideCard();
            HideComboTooltip();
        }
        else if (HasCombo(draggedCard.GetComponent<CardView>().cardID, otherCard.cardID))
        {
            // Researched pairs preview the actual combo result, which is fetched by the two card
            // UIDs. Pairs that are not researched show the "Research This Combo" banner instead.
            if (IsResearchedCombo(draggedCard.GetComponent<CardView>().cardID, otherCard.cardID))
            {
                HideComboTooltip();
                ServiceComboCardData combo = Managers.Combat.GetComboResult(draggedCard.GetComponent<CardView>().cardUID, otherCard.cardUID);
                ComboThumbnail.SetCard(combo, otherCard, draggedCard.transform);
            }
            else
            {
                ComboThumbnail.HideCard();
                ShowComboTooltip(LocalizationUtil.LocalizeUI("Research This Combo"), "banner_research", draggedCard.transform);
            }
        }
        else
        {
            ComboThumbnail.HideCard();
            HideComboTooltip();
        }
    }

    /// <summary>
    /// Attaches the tooltip to the card and cancels out the card's scale. For a card at scale 0.5,
    /// cardScale is 2, so the tooltip starts at local 2.5 (world 1.25) and tweens to local 2 (world
    /// 1) over 0.15 seconds for a pop-in. It sits 3.6 units above the card's centre in card space.
    /// </summary>
    void ShowComboTooltip(string msg, string bannerImage, Transform activeCard)
    {
        ComboTooltip.SetParent(activeCard.transform, false);

        // Compensate for card scale
        Vector3 cardScale = new Vector3(1.0f / activeCard.localScale.x, 1.0f / activeCard.localScale.y, 1.0f / activeCard.localScale.z);

        ComboTooltip.localPosition = new Vector3(0, 3.6f, -1);
        ComboTooltip.localScale = 1.25f * cardScale;
        ComboTooltip.GetComponentInChildren<TMPro.TextMeshPro>().text = msg;
        ComboTooltip.GetComponentInChildren<tk2dSprite>().SetSprite(bannerImage);

        ComboTooltip.gameObject.SetActive(true);

        Go.addTween(new GoTween(ComboTooltip, 0.15f, new GoTweenConfig().scale(cardScale).setEaseType(GoEaseType.QuadInOut)));
    }

    /// <summary>
    /// Detaching matters because the tooltip would otherwise be destroyed with the card it is
    /// attached to.
    /// </summary>
    void HideComboTooltip()
    {
        ComboTooltip.gameObject.SetActive(false);
        ComboTooltip.SetParent(null);
    }

    /// <summary>
    /// Drops the hand 3 units instead of the default 2, to clear the view while the player
    /// long-presses.
    /// </summary>
    void LowerHandOffscreen()
    {
        LowerHand(3);
    }

    /// <summary>
    /// Battlefield mode only, and it does nothing while the hand is already lowered. It tweens the
    /// hand container from its captured start down by offset: a start y of -4 with offset 2 ends at
    /// -6. Running tweens on the container are killed first, so a raise in progress doesn't fight
    /// the lowering.
    /// </summary>
    public void LowerHand(float offset = 2, int selectedCardUID = 0)
    {
        if (!Managers.Player.UsingBattlefieldCombos)
        {
            return;
        }

        if (isHandLowered)
        {
            return;
        }
        isHandLowered = true;

        if (startHandPosition == Vector3.zero)
        {
            // Calling this value in Start() causes it to be 0 because the tweens arent complete.
            startHandPosition = CardsInHandContainer.position;
        }
        Vector3 LowerHandPosition = startHandPosition;
        LowerHandPosition.y -= offset;

        Go.killAllTweensWithTarget(CardsInHandContainer);
        Go.addTween(new GoTween(CardsInHandContainer, 0.1f, new GoTweenConfig().localPosition(LowerHandPosition).setEaseType(GoEaseType.QuadOut)));

        // An optional UID pops that card 0.2 units up over 0.1 seconds. The UID must be a key in
        // allCards.
        if(selectedCardUID != 0)
        {
            GameObject selectedCard = allCards[selectedCardUID];
            if(selectedCard != null)
            {
                Vector3 targetPosition = selectedCard.transform.position + new Vector3(0, 0.2f, 0);
                GoTweenChain popCard = new GoTweenChain();
                popCard.autoRemoveOnComplete = true;
                popCard.append(new GoTween(selectedCard.transform, 0.1f, new GoTweenConfig().position(targetPosition).setEaseType(GoEaseType.QuadOut)));
                popCard.play();
            }
        }
    }

    /// <summary>
    /// Mirror of LowerHand: it returns the container to startHandPosition, and does nothing if the
    /// hand is not lowered or outside battlefield mode.
    /// </summary>
    void RaiseHand()
    {
        if (!Managers.Player.UsingBattlefieldCombos)
        {
            return;
        }

        if (!isHandLowered)
        {
            return;
        }
        isHandLowered = false;

        Go.killAllTweensWithTarget(CardsInHandContainer);
        Go.addTween(new GoTween(CardsInHandContainer, 0.1f, new GoTweenConfig().localPosition(startHandPosition).setEaseType(GoEaseType.QuadOut)));
    }

    /// <summary>
    /// Opens the combo layout. It needs an enabled, non-empty hand. It resets the slots and hand
    /// state, switches the layout flag, turns off the container collider so presses reach
    /// individual cards, and tweens every card into the spread at once with dragging enabled.
    /// </summary>
    public void ExpandHand()
    {
        if (!HandEnabled)
        {
            return;
        }
        if (hand.Count == 0)
        {
            return;
        }

        ResetComboUI();
        ResetHand();
        // ShowComboUI must come before the loop, because CardInHandScale, Position and Rotation
        // read the flag it sets.
        ShowComboUI();
        CardsInHandContainer.GetComponent<Collider>().enabled = false;

        GoTweenFlow dealCards = new GoTweenFlow();
        Managers.Audio.PlaySound("Combat/lanvimex_combo_menu");
        for (int i = 0; i < hand.Count; i++)
        {
            Go.killAllTweensWithTarget(hand[i].transform);
            GoTween spawnComboCard = new GoTween(hand[i].transform, 0.1f,
                new GoTweenConfig()
                    .scale(CardInHandScale(i))
                    .localPosition(CardInHandPosition(i))
                    .localEulerAngles(CardInHandRotation(i))
                    .setEaseType(GoEaseType.QuadOut));

            dealCards.insert(0, spawnComboCard);
            hand[i].GetComponent<tk2dUIDragItem>().enabled = true;
        }

        if (Managers.Tutorial.IsActive)
        {
            // The tutorial waits for "handShown" until the deal has finished moving, not just
            // started.
            dealCards.setOnCompleteHandler(c =>
            {
                Managers.Tutorial.EventTriggered("handShown");
            });
        }

        dealCards.play();
    }

    /// <summary>
    /// Closes the combo layout. It clears the flag first so the positions below are the fan layout,
    /// tweens cards back and locks dragging. After the 0.1-second tween, it turns the container
    /// collider back on so the whole hand acts as one press target.
    /// </summary>
    public IEnumerator MinimizeHand()
    {
        ResetComboUI();
        HideComboUI();

        for (int i = 0; i < hand.Count; i++)
        {
            Go.addTween(new GoTween(hand[i].transform, 0.1f,
                new GoTweenConfig()
                    .scale(CardInHandScale(i))
                    .localPosition(CardInHandPosition(i))
                    .localEulerAngles(CardInHandRotation(i))
                    .setEaseType(GoEaseType.QuadOut))
            );
            hand[i].GetComponent<tk2dUIDragItem>().enabled = false;
        }

        yield return new WaitForSeconds(0.1f);
        CardsInHandContainer.GetComponent<Collider>().enabled = true;
    }

    /// <summary>
    /// Puts a hand card into a slot while the combo UI is open. Slot 0 means the first free slot:
    /// slot 1 if it is empty, otherwise slot 2. A bannered card is refused with a 4-second message
    /// and sent back. Otherwise the card moves in, the tutorial hears "cardSelected", and the
    /// selection is broadcast.
    /// </summary>
    public IEnumerator SelectCard(int CardUID, int slot = 0)
    {
        if (!IsComboUIActive())
        {
            yield break;
        }

        GameObject card = hand.Find(x => x.GetComponent<CardView>().cardUID == CardUID);
        if (card == null)
        {
            yield break;
        }

        if (slot == 0)
        {
            slot = (card1 == null) ? 1 : 2;
        }

        if (card.GetComponent<CardViewFull>().banner != CardView.Banner.none)
        {
            GameObject otherCard = (slot == 1) ? card2 : card1;
            string msg = (card.GetComponent<CardViewFull>().banner == CardView.Banner.noCombo) ? LocalizationUtil.getLocalizedString("Messages/No Combo Battle Message") : LocalizationUtil.getLocalizedString("Messages/Research Combo Message");
            string cardName = (otherCard == null) ? LocalizationUtil.getLocalizedString("Messages/Other Card") : otherCard.GetComponent<CardViewFull>().cardName;
            // The message text's "{x}" placeholder is replaced with the other slot's card name, or
            // with the localized "Other Card" text when that slot is empty.
            msg = msg.Replace("{x}", cardName);
            Managers.Popup.Message(msg, duration: 4.0f);
            yield return StartCoroutine(MoveCardToHand(card));
        }
        else
        {
            yield return StartCoroutine(MoveCardToSlot(card, slot));
            if (Managers.Tutorial.IsActive)
            {
                Managers.Tutorial.EventTriggered("cardSelected");
            }
            ComboUIUpdated();
        }
    }

    /// <summary>
    /// First drops the card from any slot and from firstSelectedCard. Then, if it is still in the
    /// hand, it tweens the card to its hand position and scale for 0.125 seconds and re-broadcasts
    /// the selection. Cards already taken out of the hand stop after the slot clearing.
    /// </summary>
    IEnumerator MoveCardToHand(GameObject card)
    {
        if (card == card1)
        {
            card1 = null;
        }
        if (card == card2)
        {
            card2 = null;
        }
        if (firstSelectedCard == card)
        {
            firstSelectedCard = null;
        }

        int index = hand.IndexOf(card);
        if (index < 0)
        {
            yield break;
        }

        Vector3 position = CardInHandPosition(index);
        float scale = CardInHandScale(index);

        Go.addTween(new GoTween(card.transform, 0.125f,
            new GoTweenConfig()
                .localPosition(position)
                .scale(scale)
                .setEaseType(GoEaseType.QuadOut))
        );

        yield return new WaitForSeconds(0.125f);

        ComboUIUpdated();
    }

    /// <summary>
    /// Places a card in a slot and sends back any occupant it displaces. Example: card1 = A (first
    /// selected), card2 = B, and C is dropped on slot 1. B returns because A was first, A returns
    /// because slot 1 is taken, and C ends alone in slot 1 as the new first card. StartCoroutine
    /// runs each MoveCardToHand up to its first yield at once, so the slot fields are already
    /// cleared by the next line.
    /// </summary>
    IEnumerator MoveCardToSlot(GameObject card, int slot)
    {
        if (slot == 1)
        {
            if (card1 && card2 && card1 == firstSelectedCard && card != card2 && card != card1)
            {
                StartCoroutine(MoveCardToHand(card2));
            }

            if (card1 && card1 != card)
            {
                StartCoroutine(MoveCardToHand(card1));
            }

            // Moving a card from slot 2 into slot 1 vacates slot 2, so the same card never fills
            // both slots.
            if (card2 == card)
            {
                card2 = null;
            }

            card1 = card;
        }
        else
        {
            if (card1 && card2 && card2 == firstSelectedCard && card != card1 && card != card2)
            {
                StartCoroutine(MoveCardToHand(card1));
            }

            if (card2 && card2 != card)
            {
                StartCoroutine(MoveCardToHand(card2));
            }

            if (card1 == card)
            {
                card1 = null;
            }

            card2 = card;
        }

        if (firstSelectedCard == null)
        {
            firstSelectedCard = card;
        }
        
        // The slot's world position and lossyScale are used directly, so the card matches the slot
        // graphic whatever the hand container's own scale is.
        Vector3 position = slot == 2 ? RightCardSlot.transform.position : LeftCardSlot.transform.position;
        Vector3 scale = slot == 2 ? RightCardSlot.transform.lossyScale : LeftCardSlot.transform.lossyScale;

        Go.addTween(new GoTween(card.transform, 0.125f,
            new GoTweenConfig()
                .position(position)
                .scale(scale)
                .setEaseType(GoEaseType.QuadOut))
        );

        yield return new WaitForSeconds(0.125f);
    }

    /// <summary>
    /// Both slots filled broadcasts the pair. One filled broadcasts that card alone. Both empty
    /// resets the combo UI, which sends COMBAT_CARD_UNSELECTED.
    /// </summary>
    void ComboUIUpdated()
    {
        if (card1 != null && card2 != null)
        {
            Messenger<int, int>.Broadcast("COMBAT_COMBO_SELECTED", card1.GetComponent<CardView>().cardUID, card2.GetComponent<CardView>().cardUID);
        }
        else
        {
            GameObject card = (card1 == null) ? card2 : card1;

            if (card != null)
            {
                Messenger<int>.Broadcast("COMBAT_CARD_SELECTED", card.GetComponent<CardView>().cardUID);
            }
            else
            {
                ResetComboUI();
            }
        }
    }

    /// <summary>
    /// Applies combo verdicts to the other hand cards, leaving slotted cards alone. The reference
    /// card is cleared. Learned partners glow only in battlefield mode. Unlearned partners get the
    /// research banner. Invalid cards get the no-combo banner in slot mode and nothing in
    /// battlefield mode. Everything else is cleared.
    /// </summary>
    public void ShowComboStatusBannerForCardsInHand(int cardUID, List<int> learnedCardUIDs, List<int> unlearnedCardUIDs, List<int> invalidCardUIDs)
    {
        for (int i = 0; i < hand.Count; i++)
        {
            if (hand[i] == card1 || hand[i] == card2) // Don't override banner if it's in the combo slot
            {
                continue;
            }

            var card = hand[i].GetComponent<CardView>();

            if (card.cardUID == cardUID)
            {
                card.banner = CardView.Banner.none;
                card.stopEffect("comboHighlight");
            }
            else if (Managers.Player.UsingBattlefieldCombos && learnedCardUIDs.Contains(card.cardUID))
            {
                card.banner = CardView.Banner.none;
                card.stopEffect("comboHighlight");
                card.showEffect("Prefabs/comboHighlightLoop", string.Empty, "comboHighlight");
            }
            else if (unlearnedCardUIDs.Contains(card.cardUID))
            {
                card.banner = CardView.Banner.needsResearch;
                card.stopEffect("comboHighlight");
            }
            else if (invalidCardUIDs.Contains(card.cardUID))
            {
                card.banner = Managers.Player.UsingBattlefieldCombos ? CardView.Banner.none : CardView.Banner.noCombo;
                card.stopEffect("comboHighlight");
            }
            else
            {
                card.banner = CardView.Banner.none;
                card.stopEffect("comboHighlight");
            }
        }
    }

    /// <summary>
    /// A null result hides the preview. Otherwise the preview is rebuilt as a slot card and given
    /// the combo panel's sorting layer so it draws inside the panel.
    /// </summary>
    public void DisplayComboResult(ServiceCardData card)
    {
        if (card == null)
        {
            ComboResultCard.SetActive(false);
        }
        else
        {
            ComboResultCard.GetComponent<CardViewFull>().initialize(card, CardView.CardStatus.inSlot);
            ScreenUtil.SetSortingLayer(ComboResultCard, ScreenUtil.GetSortingLayer(ComboUI), true);
            ComboResultCard.SetActive(true);
        }
    }

    public void RemoveAllComboStatusBanners()
    {
        foreach (GameObject obj in hand)
        {
            obj.GetComponent<CardView>().banner = CardView.Banner.none;
            obj.GetComponent<CardView>().stopEffect("comboHighlight");
        }
    }

    /// <summary>
    /// In slot mode, only the listed UIDs stay playable and the rest are greyed out. In battlefield
    /// mode every card is enabled. The held card and both slotted cards are skipped.
    /// </summary>
    public void EnableCardsInHand(List<int> cardUIDs)
    {
        for (int i = 0; i < hand.Count; i++)
        {
            if (hand[i] == selectedCard || hand[i] == card1 || hand[i] == card2) // Don't modify if it's in the combo slot or is the selected card.
            {
                continue;
            }

            var card = hand[i].GetComponent<CardView>();

            if (cardUIDs.Contains(card.cardUID))
            {
                EnableCard(card.gameObject);
            }
            else if (Managers.Player.UsingBattlefieldCombos)
            {
                EnableCard(card.gameObject);
            }
            else
            {
                DisableCard(card.gameObject);
            }
        }
    }

    /// <summary>
    /// Enabling also turns dragging back on. DisableCard only greys the view out and leaves the
    /// drag item as it is.
    /// </summary>
    void EnableCard(GameObject o)
    {
        o.GetComponent<CardView>().enable();
        o.GetComponent<tk2dUIDragItem>().enabled = true;
    }

    void DisableCard(GameObject o)
    {
        o.GetComponent<CardView>().disable();
    }

    public void EnableAllCardsInHand()
    {
        foreach (GameObject hand_card in hand)
        {
            EnableCard(hand_card);
        }
    }

    /// <summary>
    /// Sends the slot contents as a play, with 0 for an empty slot. A lone card in slot 2 is sent
    /// as (0, uid). Nothing is sent when both slots are empty.
    /// </summary>
    public void PlayCard()
    {
        int card_uid1 = (card1 ? card1.GetComponent<CardView>().cardUID : 0);
        int card_uid2 = (card2 ? card2.GetComponent<CardView>().cardUID : 0);
        if (card_uid1 == 0 && card_uid2 == 0)
        {
            return;
        }
        Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", card_uid1, card_uid2, false);
    }

    /// <summary>
    /// The tutorial keeps its scripted selection, so the clear and cancel buttons do nothing while
    /// it runs.
    /// </summary>
    public void ClearCard()
    {
        if (Managers.Tutorial.IsActive) return;
        ClearComboUI();
    }

    public void CancelCard()
    {
        if (Managers.Tutorial.IsActive) return;
        StartCoroutine(MinimizeHand());
    }

    #region Animations
    /// <summary>
    /// Opening sequence, counted as one animation. It waits 0.5 seconds, hides the island guides
    /// over the portraits, then plays one flow: background zoom 1.4 then 1.25, overlay darkening to
    /// half-black, stars and buttons sliding in from 0.15 seconds, and deck drops at 0.5 seconds.
    /// The coroutine returns after the flow's full duration.
    /// </summary>
    public IEnumerator BoardDrop()
    {
        onAnimationStarted();
        yield return new WaitForSeconds(0.5f);

        GoTweenFlow boardDropAnim = new GoTweenFlow();
        boardDropAnim.autoRemoveOnComplete = true;

        Bounds portraitBoundsPlayer = PlayerIslandGuide.Portrait.GetBounds();
        Bounds otherPlayerBoundsPlayer = PlayerPortrait.GetComponent<LeaderPortrait>().portrait.GetBounds();
        // The offset is the difference between the two portraits' bounds centres, so the guide's
        // portrait lands exactly over the leader portrait. z 10 keeps it behind.
        PlayerIslandGuide.transform.localPosition = new Vector3(otherPlayerBoundsPlayer.center.x - portraitBoundsPlayer.center.x, otherPlayerBoundsPlayer.center.y - portraitBoundsPlayer.center.y, 10);
        PlayerIslandGuide.gameObject.SetActive(false);

        Bounds portraitBoundsOpp = OpponentIslandGuide.Portrait.GetBounds();
        Bounds otherPlayerBoundsOpp = OpponentPortrait.GetComponent<LeaderPortrait>().portrait.GetBounds();
        OpponentIslandGuide.transform.localPosition = new Vector3(otherPlayerBoundsOpp.center.x - portraitBoundsOpp.center.x, otherPlayerBoundsOpp.center.y - portraitBoundsOpp.center.y, 10);
        OpponentIslandGuide.gameObject.SetActive(false);

        // zoom in
        GoTweenChain zoomInAnim = new GoTweenChain();
        zoomInAnim.autoRemoveOnComplete = true;
        zoomInAnim.append(new GoTween(Background, 0.5f, new GoTweenConfig().scale(1.4f).setEaseType(GoEaseType.QuadIn)));
        zoomInAnim.append(new GoTween(Background, 0.2f, new GoTweenConfig().scale(1.25f).setEaseType(GoEaseType.QuadOut)));
        boardDropAnim.insert(0, zoomInAnim);

        // board overlay darken anim
        tk2dSlicedSprite overlay = Background.FindChild("Overlay").GetComponent<tk2dSlicedSprite>();
        boardDropAnim.insert(0, new GoTween(overlay, 0.5f, new GoTweenConfig().colorProp("color", new Color(0.0f, 0.0f, 0.0f, 0.5f)).setEaseType(GoEaseType.QuadInOut)));

        // stars anim
        GoTweenChain popInAnim = new GoTweenChain();
        popInAnim.autoRemoveOnComplete = true;
        // Relative +4 from the x -4 set in Awake ends the stars at x 0. The 1.35 horizontal
        // stretch settles back to 1 over 0.2 seconds.
        popInAnim.append(new GoTween(StarsPanel, 0.4f, new GoTweenConfig().localPosition(new Vector3(4, 0, 0), true).scale(new Vector3(1.35f, 1f, 1f)).setEaseType(GoEaseType.QuadIn)));
        popInAnim.append(new GoTween(StarsPanel, 0.2f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadOut)));
        boardDropAnim.insert(0.15f, popInAnim);

        // buttons anim
        GoTweenFlow buttonsInAnim = new GoTweenFlow();
        buttonsInAnim.autoRemoveOnComplete = true;
        // Relative -2 here undoes Awake's +2 shift. The top panels' -1 undoes its +1.
        buttonsInAnim.insert(0, new GoTween(RightButtonsPanel, 0.4f, new GoTweenConfig().localPosition(new Vector3(-2, 0, 0), true).scale(new Vector3(1.35f, 1f, 1f)).setEaseType(GoEaseType.QuadIn)));
        buttonsInAnim.insert(0.4f, new GoTween(RightButtonsPanel, 0.2f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadOut)));
        foreach (Transform panel in TopButtonPanels)
        {
            buttonsInAnim.insert(0, new GoTween(panel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -1, 0), true).scale(new Vector3(1.0f, 1.35f, 1f)).setEaseType(GoEaseType.QuadIn)));
            buttonsInAnim.insert(0.2f, new GoTween(panel, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadOut)));
        }
        boardDropAnim.insert(0.15f, buttonsInAnim);

        // deck anim
        boardDropAnim.insert(0.5f, PlayerDeckDisplay.DeckDropInTween());
        boardDropAnim.insert(0.5f, OpponentDeckDisplay.DeckDropInTween());

        boardDropAnim.play();
        yield return new WaitForSeconds(boardDropAnim.duration);
        onAnimationComplete();
    }

    /// <summary>
    /// Swaps the arrows with no delay. Because start and complete are paired, each call broadcasts
    /// VIEW_READY again if nothing else is running.
    /// </summary>
    public IEnumerator ShowPlayerTurnPrompt()
    {
        onAnimationStarted();
        PlayerTurnPromt.SetSprite("turn_arrow_on");
        OpponentTurnPrompt.SetSprite("turn_arrow_off");
        onAnimationComplete();
        yield break;
    }

    public IEnumerator ShowOpponentTurnPrompt()
    {
        onAnimationStarted();
        PlayerTurnPromt.SetSprite("turn_arrow_off");
        OpponentTurnPrompt.SetSprite("turn_arrow_on");
        onAnimationComplete();
        yield break;
    }

    /// <summary>
    /// Slot n sits 2.15 units right of slot 0. The opponent row is at y 1.65 and the player row at
    /// y -1.35. Slot 3 is at x 6.45.
    /// </summary>
    Vector3 CardOnBoardPosition(int position, bool isOpponent)
    {
        float spacing = 2.15f;
        float x_pos = spacing * position;
        float y_pos = isOpponent ? 1.65f : -1.35f;
        float z_pos = 0.0f; // Card z-positions are fixed.
        return new Vector3(x_pos, y_pos, z_pos);
    }

    /// <summary>
    /// Hand layout by index, centred on the middle card. Fan layout: x = offset * 3.5 / total + 0.5
    /// and y = -1.6 - 0.05 * offset², so with 5 cards, index 0 sits at (-0.9, -1.8) and index 4 at
    /// (1.9, -1.8). Combo layout is a flat row 2.04 apart, so index 0 of 5 is at x -4.08. Each
    /// later card is 0.01 nearer the camera.
    /// </summary>
    Vector3 CardInHandPosition(int position, int total = -1)
    {
        if (total < 0)
        {
            total = hand.Count;
        }
        if (total == 0)
        {
            return Vector3.zero;
        }

        // Travel toward the edge of the screen as more cards are on the table
        bool isComboUI = IsComboUIActive();
        float handPos = position - (total - 1) * 0.5f;
        float handSpacing = (isComboUI ? total * 2.04f : 3.5f);
        float xPos = (isComboUI ? handPos * handSpacing / total : handPos * handSpacing / total + 0.5f);
        float yPos = isComboUI ? 0 : -1.6f - handPos * handPos * 0.05f;
        float zPos = -position * 0.01f;
        return new Vector3(xPos, yPos, zPos);
    }
    /// <summary>
    /// Fan tilt is offset * (-30 / total): with 5 cards, index 0 gets 12 degrees and index 4 gets
    /// -12. If the card's current angle minus the target is more than 180, 360 is added. A card at
    /// 350 aimed at -12 then targets 348, so the tween takes the short way round.
    /// </summary>
    Vector3 CardInHandRotation(int position, int total = -1)
    {
        if (total < 0)
        {
            total = hand.Count;
        }

        bool isComboUI = IsComboUIActive();
        if (total == 0)
        {
            return Vector3.zero;
        }
        float rot = isComboUI ? 0 : (position - (total - 1) * 0.5f) * (-30f / total);
        if (position < hand.Count)
        {
            if (hand[position].transform.localEulerAngles.z - rot > 180)
            {
                rot += 360;
            }
        }

        return new Vector3(0, 0, rot);
    }
    /// <summary>
    /// Scale depends only on the layout: 0.5 in the combo spread and 0.4 in the fan. Both arguments
    /// are ignored.
    /// </summary>
    float CardInHandScale(int position, int total = -1)
    {
        bool isComboUI = IsComboUIActive();
        return isComboUI ? 0.5f : 0.4f;
    }

    /// <summary>
    /// Re-lays the hand for totalCount slots without changing scale, starting each card's
    /// 0.25-second tween 0.1 seconds after the previous one. DealCards passes the count including
    /// the cards still to arrive, so gaps open for them.
    /// </summary>
    public IEnumerator ShiftCardsInHand(int totalCount = -1)
    {
        if (totalCount < 0)
        {
            totalCount = hand.Count;
        }
        for (int i = 0; i < hand.Count; i++)
        {
            Vector3 updatedPos = CardInHandPosition(i, totalCount);
            Vector3 updatedRot = CardInHandRotation(i, totalCount);

            Go.addTween(new CombatAnimator.CombatGoTween(
                    hand[i].transform,
                    0.25f,
                    new GoTweenConfig()
                        .localPosition(updatedPos)
                        .localEulerAngles(updatedRot)
                        .setEaseType(GoEaseType.QuadInOut)
                ));

            yield return CombatAnimator.CombatWait(0.1f);
        }
        yield break;
    }

    /// <summary>
    /// Adds the new cards to the hand hidden and unclickable, shifts the existing ones aside, runs
    /// the deck draw, then flies each new card in 0.35 seconds apart. Each card spline-moves for
    /// 1.5 seconds, spins from -100 to 0, scales at 0.75 seconds, and flips into its fan angle at
    /// 0.95 seconds. ResetHand at the end makes everything interactive.
    /// </summary>
    public IEnumerator DealCards(List<ServiceCombatCardMapData> cards)
    {
        onAnimationStarted();
        int currentCount = hand.Count;
        int totalCount = hand.Count + cards.Count;

        List<GameObject> newCards = new List<GameObject>();
        for (int i = 0; i < cards.Count; i++)
        {
            GameObject playerCard = CreateCard(cards[i]);
            playerCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnCardDown;
            playerCard.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnCardRelease;
            playerCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
            Managers.Tutorial.SetHighlightable(playerCard);
            ScreenUtil.SetLayer(playerCard, "Effects", true);
            playerCard.GetComponent<BoxCollider>().enabled = false;
            playerCard.SetActive(false);
            allCards.Add(playerCard.GetComponent<CardView>().cardUID, playerCard);
            hand.Add(playerCard);

            newCards.Add(playerCard);
        }
        yield return StartCoroutine(ShiftCardsInHand(totalCount));

        PlayerDeckDisplay.DrawCardsTween(cards.Count, false).play();
        yield return CombatAnimator.CombatWait(0.4f);

        for (int i = 0; i < newCards.Count; i++)
        {
            GoTweenFlow dealCardsAnim = new GoTweenFlow();

            GameObject playerCard = newCards[i];
            Vector3 playerCardTargetRot = CardInHandRotation(currentCount + i, totalCount);
            Vector3 playerCardTargetPos = CardsInHandContainer.TransformPoint(CardInHandPosition(currentCount + i, totalCount));
            float playerCardTargetScale = CardInHandScale(currentCount + i, totalCount);
            // Start and middle points sit 0.8 in front of the target depth, so the flying card
            // passes over the cards already in the hand.
            Vector3 startPos = new Vector3(-10.0f, 0.0f, playerCardTargetPos.z - 0.8f);
            Vector3 startRot = new Vector3(0, 0, -100);
            Vector3 midPos = new Vector3(0, 0, playerCardTargetPos.z - 0.8f);
            Vector3 midRot = new Vector3(0, 0, 0);

            playerCard.transform.localScale = Vector3.one * 0.5f;
            playerCard.transform.position = startPos;
            playerCard.transform.eulerAngles = startRot;
            playerCard.transform.SetParent(CardsInHandContainer, true);
            playerCard.SetActive(true);
            playerCard.GetComponent<CardViewFull>().showCardBack();

            // Have to make sure we spin the right direction
            if(playerCardTargetRot.z - midRot.z > 180)
            {
                playerCardTargetRot -= new Vector3(0, 0, 360);
            }

            Vector3[] points = new Vector3[] { startPos, midPos, playerCardTargetPos };
            var path = new GoSpline(points);
            GoTween movePlayerCardAnim = new GoTween(playerCard.transform, 1.5f, new GoTweenConfig().positionPath(path, false).setEaseType(GoEaseType.QuadInOut));
            GoTween rotatePlayerCardAnim = new GoTween(playerCard.transform, 0.75f, new GoTweenConfig().localEulerAngles(midRot).setEaseType(GoEaseType.QuadIn));
            GoTween scalePlayerCardAnim = new GoTween(playerCard.transform, 0.75f, new GoTweenConfig().scale(playerCardTargetScale).setEaseType(GoEaseType.QuadIn));
            GoTween flipPlayerCardAnim = new GoTween(playerCard.transform, 0.25f,
                        new GoTweenConfig()
                            .localEulerAngles(playerCardTargetRot)
                            .setEaseType(GoEaseType.QuadIn)
                            .onComplete(t =>
                                {
                                    var transform = (t as GoTween).target as Transform;
                                    // Clears any y rotation left by the flip, then makes the card
                                    // clickable. The deck label counts down only here, when each
                                    // card actually lands.
                                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0.0f, transform.localEulerAngles.z);
                                    transform.GetComponent<BoxCollider>().enabled = true;
                                    transform.GetComponent<CardViewFull>().V2 = true;
                                    playerNumCardsRemaining -= 1;
                                    PlayerDeckCount.GetComponent<TMPro.TextMeshPro>().text = playerNumCardsRemaining.ToString();
                                    Managers.Audio.PlaySound("Combat/lanvimex_dealing_cards");
                                })
                            .onBegin(t =>
                                {
                                    // Moving the card back to the Default layer when the flip
                                    // begins puts it behind or among the hand at the moment it
                                    // turns face up.
                                    var transform = (t as GoTween).target as Transform;
                                    ScreenUtil.SetLayer(transform.gameObject, "Default", true);
                                    transform.GetComponent<CardViewFull>().flipCard(Managers.Player.CombatSpeedSetting);
                                }));

            dealCardsAnim
                .insert(0, movePlayerCardAnim)
                .insert(0, rotatePlayerCardAnim)
                .insert(0.75f, scalePlayerCardAnim)
                .insert(0.95f, flipPlayerCardAnim);

            CombatAnimator.UpdateTween(dealCardsAnim).play();            
            yield return CombatAnimator.CombatWait(0.35f);
        }

        if (cards.Count > 0)
        {
            // The extra 1.2 seconds covers the last card's flight, which is still running after
            // its 0.35-second stagger.
            yield return CombatAnimator.CombatWait(1.2f);
        }

        ResetHand();
        onAnimationComplete();
    }

    /// <summary>
    /// Starts a 0.1-unit bob made of 100 half-second ping-pong iterations, plus the rarity glow and
    /// the card's own animation. It returns after 0.5 seconds while the bob keeps going, until
    /// something kills the card's tweens.
    /// </summary>
    IEnumerator HoverCard(GameObject card)
    {
        Go.addTween(new CombatAnimator.CombatGoTween(
                card.transform,
                0.5f,
                new GoTweenConfig()
                        .localPosition(new Vector3(0, 0.1f, 0), true)
                        .setEaseType(GoEaseType.QuadInOut)
                        .setIterations(100, GoLoopType.PingPong)
            ));
        card.GetComponent<CardView>().showRarityGlow();
        card.GetComponent<CardView>().playCardAnimation();
        yield return CombatAnimator.CombatWait(0.5f);
    }

    /// <summary>
    /// Animates an opponent play. The opponent leader's defense card counts as drawing nothing, and
    /// any other card counts one draw. When skipping, only the deck counter changes. Otherwise the
    /// card is hidden during the deck draw, flies face down from the left to the play spot, flips
    /// at the end and then hovers.
    /// </summary>
    IEnumerator ShowOpponentDraw(GameObject playedCard)
    {
        int numCardsDrawn = 1;
        if (playedCard.GetComponent<CardViewFull>().cardID == OpponentPortrait.GetComponent<LeaderPortrait>().card.DefenseCardID)
        {
            numCardsDrawn = 0;
        }

        if (!skipActions)
        {
            playedCard.SetActive(false);
            ScreenUtil.SetLayer(playedCard, "Effects", true);
            playedCard.GetComponent<CardViewFull>().V2 = false;

            if (numCardsDrawn > 0)
            {
                OpponentDeckDisplay.DrawCardsTween(numCardsDrawn, true).play();
            }
            yield return CombatAnimator.CombatWait(0.4f);

            playedCard.SetActive(true);
            playedCard.GetComponent<CardViewFull>().showCardBack();
            playedCard.transform.SetParent(CardsOnBoardContainer, true);
            playedCard.transform.localScale = Vector3.one * 0.5f;
            Vector3 startPos = new Vector3(-10.0f, 2f, -4f);
            Vector3 startRot = new Vector3(0, 0, 260);
            Vector3 midPos = new Vector3(-1f, 1f, -4f);
            Vector3 midRot = new Vector3(0, 0, 360);
            Vector3 midRot2 = new Vector3(0, 0, 0);
            playedCard.transform.position = startPos;
            playedCard.transform.eulerAngles = startRot;

            Vector3 playedCardTargetRot = Vector3.zero;
            Vector3 playedCardTargetPos = new Vector3(PlayResultCard.transform.position.x, PlayResultCard.transform.position.y, -5.0f);
            // Matches world size to the play spot: a PlayResultCard lossy scale of 0.6 with a
            // board container lossy scale of 1.2 gives a local scale of 0.5.
            float playedCardTargetScale = PlayResultCard.transform.lossyScale.x / CardsOnBoardContainer.lossyScale.x;
            Vector3[] points = new Vector3[] { startPos, midPos, playedCardTargetPos };
            var path = new GoSpline(points);
            Go.addTween(
                new CombatAnimator.CombatGoTween(
                    playedCard.transform,
                    1.0f,
                    new GoTweenConfig()
                        .positionPath(path, false)
                        .scale(playedCardTargetScale)
                        .setEaseType(GoEaseType.QuadInOut)));
            Go.addTween(
                new CombatAnimator.CombatGoTween(
                    playedCard.transform,
                    0.5f,
                    new GoTweenConfig()
                            .localEulerAngles(midRot)
                            .setEaseType(GoEaseType.QuadIn)));
            yield return CombatAnimator.CombatWait(0.75f);

            StartCoroutine(Managers.Audio.PlaySoundWithDelay("Combat/lanvimex_card_opponent_flip", false, 0.31f));
            // The card rotates to 360, then is set to the equal angle 0 before the flip tween.
            // Both target 0, so the flip itself turns the card face up.
            playedCard.transform.eulerAngles = midRot2;
            playedCard.GetComponent<CardViewFull>().V2 = true;
            Go.addTween(
                new CombatAnimator.CombatGoTween(
                    playedCard.transform,
                    0.25f,
                    new GoTweenConfig()
                            .localEulerAngles(playedCardTargetRot)
                            .setEaseType(GoEaseType.QuadIn)));

            playedCard.GetComponent<CardViewFull>().flipCard(Managers.Player.CombatSpeedSetting);
            yield return CombatAnimator.CombatWait(0.25f);
            ScreenUtil.SetLayer(playedCard, "Default", true);

            yield return StartCoroutine(HoverCard(playedCard));
        }

        opponentNumCardsRemaining -= numCardsDrawn;
        OpponentDeckCount.GetComponent<TMPro.TextMeshPro>().text = opponentNumCardsRemaining.ToString();
    }

    /// <summary>
    /// Replays a press and release for the tutorial. The UID must be in allCards. The flag only
    /// suppresses the press enlargement.
    /// </summary>
    public void DragCard(int UID)
    {
        GameObject card = allCards[UID];
        simulatingTouchForTutorial = true;
        OnCardDown(card.GetComponent<tk2dUIItem>());
    }

    public void ReleaseCard(int UID)
    {
        GameObject card = allCards[UID];
        simulatingTouchForTutorial = false;
        OnCardRelease(card.GetComponent<tk2dUIItem>());
    }

    /// <summary>
    /// Lifts a card to local (0, 4, 0) at scale 0.625 over 0.25 seconds, then tells the tutorial
    /// that a card was selected.
    /// </summary>
    public IEnumerator MoveSelectedCardToCenter(int UID)
    {
        GameObject card = allCards[UID];
        // Scale the card for the update
        Go.addTween(
            new CombatAnimator.CombatGoTween(
                card.transform,
                0.25f,
                new GoTweenConfig()
                    .localPosition(new Vector3(0, 4.0f, 0))
                    .scale(0.625f)
                    .setEaseType(GoEaseType.QuadInOut)));
        yield return CombatAnimator.CombatWait(0.25f);
        if (Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.EventTriggered("cardSelected");
        }
    }

    /// <summary>
    /// Shows a play before the card heads to the board. A lone card, or a combo with a missing
    /// side, flies onto the play spot and its source cards are destroyed after "NoCombo". A pair is
    /// shown combining and both sources are destroyed. Skipping only destroys the sources.
    /// </summary>
    public IEnumerator PlayComboResultCard(ServiceCardData card, int UID1 = 0, int UID2 = 0, bool autoplay = false)
    {
        if (!allCards.ContainsKey(card.CardUID))
        {
            yield return null; // Card may not exist if we're loading battle state from mid-battle
        }
        onAnimationStarted();
        HideComboUI();
        ResetPlayUI();

        PlayResultCard.GetComponent<CardViewFull>().initialize(card, CardView.CardStatus.offScreen);
        // The result keeps the damage and weakening the two sources had taken. Example: sources at
        // 7/10 and 8/8 health make 3 damage, so a result with base health 15 starts at 12. Attack
        // works the same way.
        if (UID1 != 0 && UID2 != 0)
        {
            // Update the card's health with the damage taken but AP bonus still applies
            CardViewFull card1 = allCards[UID1].GetComponent<CardViewFull>();
            int damage = card1.baseHealth - card1.GetCombatStatus("health");
            int weaken = card1.baseAttack - card1.GetCombatStatus("attack");
            CardViewFull card2 = allCards[UID2].GetComponent<CardViewFull>();
            damage += card2.baseHealth - card2.GetCombatStatus("health");
            weaken += card2.baseAttack - card2.GetCombatStatus("attack");

            CardViewFull resultCard = PlayResultCard.GetComponent<CardViewFull>();
            resultCard.SetCombatStatus("health", resultCard.baseHealth - damage);
            resultCard.SetCombatStatus("attack", resultCard.baseAttack - weaken);
        }
        PlayUI.SetActive(true);

        // These cards will be destroyed soon, so remove them from the hand to avoid confusion
        if (UID1 != 0 && hand.Contains(allCards[UID1]))
        {
            hand.Remove(allCards[UID1]);
        }
        if (UID2 != 0 && hand.Contains(allCards[UID2]))
        {
            hand.Remove(allCards[UID2]);
        }
        if (card.CardUID != 0 && allCards.ContainsKey(card.CardUID) && hand.Contains(allCards[card.CardUID]))
        {
            hand.Remove(allCards[card.CardUID]);
        }
        // The hand is minimized after the played cards leave the list, so the remaining cards
        // close ranks around the gap.
        StartCoroutine(MinimizeHand());

        if (!skipActions)
        {
            // A plain play with no source UIDs is shown as the card itself. It then takes the
            // single-card branch and is destroyed from the hand afterwards.
            if (UID1 == 0 && UID2 == 0 && card.CardUID > 0)
            {
                UID1 = card.CardUID;
            }

            if (UID1 == 0 || UID2 == 0)
            {
                // Play the only card
                GameObject C = allCards[card.CardUID];
                C.transform.SetParent(PlayUI.transform, true);
                C.transform.localPosition = new Vector3(C.transform.localPosition.x, C.transform.localPosition.y, -0.02f);
                Vector3 targetPos = PlayResultCard.transform.position;
                // Scales the card so that its world size matches the play spot. A local scale of
                // 0.4 at lossy 0.4 with a spot at lossy 0.6 gives 0.6. Rotation heads to 360 when
                // the angle is above 180, so the card turns the short way.
                float targetScale = C.transform.localScale.x * PlayResultCard.transform.lossyScale.x / C.transform.lossyScale.x;
                float targetZRot = C.transform.eulerAngles.z > 180 ? 360 : 0;
                Go.addTween(new CombatAnimator.CombatGoTween(C.transform, 0.25f, new GoTweenConfig().position(targetPos).scale(targetScale).eulerAngles(new Vector3(0, 0, targetZRot)).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.25f);
                PlayComboAnimator.Play("NoCombo");
                if (UID1 != 0)
                {
                    DestroyCard(allCards[UID1]);
                }
                if (UID2 != 0)
                {
                    DestroyCard(allCards[UID2]);
                }
            }
            else
            {
                // Play combo result
                GameObject C1 = allCards[UID1];
                GameObject C2 = allCards[UID2];
                PlayLeftCard.GetComponent<CardViewFull>().initialize(C1.GetComponent<CardViewFull>());
                PlayRightCard.GetComponent<CardViewFull>().initialize(C2.GetComponent<CardViewFull>());

                C1.transform.SetParent(PlayUI.transform, true);
                // The two cards get different depths, -0.02 and -0.12, so the right card draws
                // over the left where they overlap.
                C1.transform.localPosition = new Vector3(C1.transform.localPosition.x, C1.transform.localPosition.y, -0.02f);
                float C1TargetScale = PlayLeftCard.transform.lossyScale.x;
                Vector3 C1TargetPos = PlayLeftCard.transform.position;
                C2.transform.SetParent(PlayUI.transform, true);
                C2.transform.localPosition = new Vector3(C2.transform.localPosition.x, C2.transform.localPosition.y, -0.12f);
                float C2TargetScale = PlayRightCard.transform.lossyScale.x;
                Vector3 C2TargetPos = PlayRightCard.transform.position;
                Go.addTween(new CombatAnimator.CombatGoTween(C1.transform, 0.25f, new GoTweenConfig().scale(C1TargetScale).position(C1TargetPos).setEaseType(GoEaseType.QuadInOut)));
                Go.addTween(new CombatAnimator.CombatGoTween(C2.transform, 0.25f, new GoTweenConfig().scale(C2TargetScale).position(C2TargetPos).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.25f);

                PlayComboAnimator.speed = Managers.Player.CombatSpeedSetting;
                PlayComboAnimator.Play("Combo");

                // The real cards can be destroyed here because the display copies on the play
                // panel now carry the animation.
                DestroyCard(C1);
                DestroyCard(C2);

                Managers.Audio.PlaySound("Combat/lanvimex_card_combine");
                yield return CombatAnimator.CombatWait(0.6667f);

                Go.addTween(new CombatAnimator.CombatGoTween(PlayLeftCard.GetComponent<CardView>(), 0.1667f, new GoTweenConfig().colorProp("color", Color.white)));
                Go.addTween(new CombatAnimator.CombatGoTween(PlayRightCard.GetComponent<CardView>(), 0.1667f, new GoTweenConfig().colorProp("color", Color.white)));
                yield return CombatAnimator.CombatWait(0.1667f);

                PlayResultCard.GetComponent<CardView>().color = Color.white;
                Go.addTween(new CombatAnimator.CombatGoTween(PlayResultCard.GetComponent<CardView>(), 0.5f, new GoTweenConfig().colorProp("color", Color.clear)));
                yield return CombatAnimator.CombatWait(0.5f);
            }
            yield return StartCoroutine(HoverCard(PlayResultCard));            
        }        
        else
        {
            if (UID1 != 0)
            {
                DestroyCard(allCards[UID1]);
            }
            if (UID2 != 0)
            {
                DestroyCard(allCards[UID2]);
            }
        }
        onAnimationComplete();
    }

    /// <summary>
    /// Moves a played card onto the board. It creates the board object, re-registers its UID, picks
    /// or uses a slot, and handles a battlefield combo that replaces the occupant. Then it lifts
    /// the card from the play spot, lands it with effects by rarity, and snaps it to its slot. A
    /// triggered tutorial keeps the animation count raised until the tutorial popup closes.
    /// </summary>
    public IEnumerator ShowCardPlay(ServiceCombatCardMapData card, bool IsOpponentCard = false, int position = -1)
    {
        onAnimationStarted();
        yield return StartCoroutine(ScrollBoardToPosition(0));

        // Move this from the combo results to the board
        GameObject playCard = CreateCard(card);
        playCard.GetComponent<CardViewFull>().SetCombatStatus(card.Status.Values.ToList());
        playCard.transform.SetParent(CardsOnBoardContainer, true);
        // Removing the key first lets Add replace any hand object still registered under the same
        // UID without throwing.
        allCards.Remove(card.CardUID);
        allCards.Add(card.CardUID, playCard);

        // Determine the position on the board it was placed
        if (position < 0)
        {
            // With no slot given, the first free key is used: a board holding slots 0, 1 and 3
            // puts the card in slot 2.
            position = 0;
            while ((IsOpponentCard ? oppBoard : playerBoard).ContainsKey(position))
            {
                position += 1;
            }
        }

        // Combo! Replace similar cards on the board
        CardViewFull comboCardToRemove = null;
        if (IsOpponentCard)
        {
            // On the opponent side the replaced card is only unlisted here. It stays on screen so
            // it can be removed after the new card lands on it.
            if (oppBoard.ContainsKey(position) && Managers.Player.UsingBattlefieldCombos)
            {
                comboCardToRemove = oppBoard[position].GetComponent<CardViewFull>();
                int cardUID = comboCardToRemove.cardUID;
                // Don't destroy the card, just remove it from the board so the animation looks nice.
                oppBoard.Remove(position);
            }
            oppBoard.Add(position, playCard);

            yield return StartCoroutine(ShowOpponentDraw(playCard));
        }
        else
        {
            // On the player side the replaced card is unlisted and destroyed at once. RemoveCard
            // then only finds it in allCards.
            if (playerBoard.ContainsKey(position) && Managers.Player.UsingBattlefieldCombos)
            {
                int cardUID = playerBoard[position].GetComponent<CardView>().cardUID;
                playerBoard.Remove(position);
                RemoveCard(cardUID);
            }
            playerBoard.Add(position, playCard);

            // Move them to their position on the board
            playCard.transform.position = PlayResultCard.transform.position;
            // Starts at the play spot's world position and world size, where PlayComboResultCard
            // left the result on show.
            playCard.transform.localScale *= PlayResultCard.transform.lossyScale.x / playCard.transform.lossyScale.x;

            Managers.Tutorial.SetHighlightable(playCard);
        }
        

        UpdateBoardSize();
        // Killing tweens stops any hover bob left by ShowOpponentDraw, so the move to the slot
        // isn't overridden.
        Go.killAllTweensWithTarget(playCard.transform);
        ResetPlayUI();
        PlayUI.SetActive(false);
        yield return StartCoroutine(ScrollBoardToPosition(position));

        Vector3 targetScale = Vector3.one * 0.5f;
        Vector3 targetPos = CardOnBoardPosition(position, IsOpponentCard);

        if (!skipActions)
        {
            if (comboCardToRemove != null)
            {
                Managers.Audio.PlaySound("Combat/lanvimex_card_combine");
                playCard.GetComponent<CardViewFull>().showEffect("Prefabs/comboHighlightLoop", string.Empty, "comboHighlight");
            }

            // Lifts the card 6 units toward the camera at 1.5 times its slot scale, level, over
            // 0.3 seconds. Common cards then drop straight into place, and rarer cards wait for
            // their flash sequence below.
            Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.3f, new GoTweenConfig().localPosition(targetPos + new Vector3(0, 0, -6)).scale(targetScale * 1.5f).localEulerAngles(new Vector3(0, 0, 0)).setEaseType(GoEaseType.QuadInOut)));
            yield return CombatAnimator.CombatWait(0.3f);

            // Sequence for common cards
            if (playCard.GetComponent<CardView>().cardRarity < 2)
            {
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1.0f).localPosition(targetPos).setEaseType(GoEaseType.QuadIn)));
                yield return CombatAnimator.CombatWait(0.2f);
            }

            // Input handlers are attached here, only after the card has landed.
            playCard.GetComponent<CardView>().isActivated = false;
            playCard.GetComponent<BoxCollider>().enabled = true;
            playCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnCardDown;
            playCard.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnCardRelease;
            playCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;

            if (comboCardToRemove != null)
            {
                playCard.GetComponent<CardViewFull>().stopEffect("comboHighlight");
                RemoveCard(comboCardToRemove.cardUID);
            }

            // Sequence for rare cards.
            if (playCard.GetComponent<CardView>().cardRarity < 2)
            {
                Managers.Audio.PlaySound("Combat/Basic_Drop");
            }
            // Rarity 2 pulses the scale 1, 1.25, 1 with a light shake (0.1). Rarity 3 adds a twirl
            // and shakes at 0.2. Rarity 4 and above pulse up to 1.5 and shake at 0.5. Each tier
            // spawns its own drop effect beside the card, destroyed after 4 seconds.
            if (playCard.GetComponent<CardView>().cardRarity == 2)
            {
                StartCoroutine(Managers.Audio.PlaySoundWithDelay("Combat/Rare_Drop", false, 0.3f));

                // flash
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.1f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.1f);

                // flash extend
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.25f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.4f);

                // flash retract
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.2f);

                GameObject cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/rare_cardDrop");
                Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
                cardDrop.transform.SetParent(CardsOnBoardContainer, false);
                cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);

                GameObject.Destroy(cardDrop, 4);
            }

            if (playCard.GetComponent<CardView>().cardRarity == 3)
            {
                Managers.Audio.PlaySound("Combat/Super_Rare_Drop");

                // flash
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.1f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.1f);

                // flash extend
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.25f).setEaseType(GoEaseType.QuadInOut)));
                playCard.GetComponent<CardViewFull>().twirlCard(Managers.Player.CombatSpeedSetting);
                yield return CombatAnimator.CombatWait(0.4f);

                // flash retract
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.2f);

                GameObject cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/superRare_cardDrop");
                Camera.main.GetComponent<CameraShake>().Shake(0.2f, 0.2f);
                cardDrop.transform.SetParent(CardsOnBoardContainer, false);
                cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);

                GameObject.Destroy(cardDrop, 4);
            }

            if (playCard.GetComponent<CardView>().cardRarity == 4)
            {
                Managers.Audio.PlaySound("Combat/Epic_Drop");

                // flash
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.1f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.1f);

                // flash extend
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.5f).setEaseType(GoEaseType.QuadInOut)));
                playCard.GetComponent<CardViewFull>().twirlCard(Managers.Player.CombatSpeedSetting);
                yield return CombatAnimator.CombatWait(0.4f);

                // flash retract
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.2f);

                GameObject cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/epic_cardDrop");
                Camera.main.GetComponent<CameraShake>().Shake(0.5f, 0.2f);
                cardDrop.transform.SetParent(CardsOnBoardContainer, false);
                cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);

                GameObject.Destroy(cardDrop, 4);
            }
            
            if (playCard.GetComponent<CardView>().cardRarity >= 5)
            {
                Managers.Audio.PlaySound("Combat/Epic_Drop");

                // flash
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.1f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.1f);

                // flash extend
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.5f).setEaseType(GoEaseType.QuadInOut)));
                playCard.GetComponent<CardViewFull>().twirlCard(Managers.Player.CombatSpeedSetting);
                yield return CombatAnimator.CombatWait(0.4f);

                // flash retract
                Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
                yield return CombatAnimator.CombatWait(0.2f);

                GameObject cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/mythic_cardDrop");
                Camera.main.GetComponent<CameraShake>().Shake(0.5f, 0.2f);
                cardDrop.transform.SetParent(CardsOnBoardContainer, false);
                cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);

                GameObject.Destroy(cardDrop, 4);
            }

            // The leader portrait celebrates for 2 combat seconds when the card's rarity is above
            // 2, on whichever side played it.
            if (card.Stats.Rarity > 2)
            {
                (IsOpponentCard ? OpponentPortrait : PlayerPortrait).GetComponent<LeaderPortrait>().playAnimation("happy", CombatAnimator.CombatTime(2.0f));
            }

            playCard.GetComponent<CardView>().showRarityGlow();

            // Drop shadow and land at target scale            
            GameObject dust = GameObject.Instantiate(FXLandingDust) as GameObject;
            dust.transform.SetParent(CardsOnBoardContainer, false);
            dust.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, 1);
            dust.transform.localScale = Vector3.one * 3.0f;
            dust.GetComponent<ParticleSystem>().playbackSpeed = Managers.Player.CombatSpeedSetting;
            GameObject.Destroy(dust, 4);

            Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.1f, new GoTweenConfig().scale(targetScale).setEaseType(GoEaseType.QuadOut)));
            // The wait is longer than the 0.1-second landing tween, which gives the landing
            // effects time before the next step.
            yield return CombatAnimator.CombatWait(0.3f);
        }
        else if (comboCardToRemove != null)
        {
            // When skipping, the combo-replaced opponent card is removed at once because there is
            // no landing to wait for.
            RemoveCard(comboCardToRemove.cardUID);
        }

        // Force the destination scale and position in case a tween fails (or it's being simulated or skipped)
        playCard.transform.localScale = targetScale;
        playCard.transform.localPosition = targetPos;

        // The rarity tutorial, for rarity above 1, is checked first. Otherwise each skill is
        // checked in order, and the first that triggers records its index for the skills popup.
        // When a tutorial starts, onAnimationComplete is left to that popup's hide handler.
        bool tutorialActivated = false;

        if (playCard.GetComponent<CardViewFull>().CardData.Stats.Rarity > 1)
        {
            if (Managers.Tutorial.EventTriggered("rarityPlayed", playCard.GetComponent<CardViewFull>().CardData.Stats.Rarity.ToString()))
            {
                tutorialActivated = true;
                tutorialCard = playCard.GetComponent<CardViewFull>();
            }
        }

        if (!tutorialActivated && playCard.GetComponent<CardViewFull>().CardData.Stats.Skills.Count > 0)
        {
            for (int i = 0; i < playCard.GetComponent<CardViewFull>().CardData.Stats.Skills.Count; i++)
            {
                string skillID = playCard.GetComponent<CardViewFull>().CardData.Stats.Skills[i].SkillID;
                if (Managers.Tutorial.EventTriggered("skillPlayed", skillID))
                {
                    tutorialActivated = true;
                    tutorialCard = playCard.GetComponent<CardViewFull>();
                    tutorialSkillIndex = i;
                    break;
                }
            }
        }

        if (!tutorialActivated)
        {
            onAnimationComplete();
        }
    }

    /// <summary>
    /// Flags each listed card as activated. Every UID must be a key in allCards.
    /// </summary>
    public void activateCards(List<int> cards)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            allCards[cards[i]].GetComponent<CardView>().isActivated = true;
        }
    }

    /// <summary>
    /// Re-lays both boards. It snaps scales and compacts each row's slots, then scrolls home and
    /// resizes the content. slideCardsLeft holds its own animation count until its tweens finish,
    /// so readiness also waits for the slide.
    /// </summary>
    public IEnumerator ArrangeBoard(bool slideCardsOver = true)
    {
        onAnimationStarted();
        // Card tweens are killed before the slide, so a leftover pulse or hover can't fight the
        // new positions.
        resetCardScale(true);
        resetCardScale(false);
        removeDeadCardsFromBoard(true);
        removeDeadCardsFromBoard(false);

        if (slideCardsOver)
        {
            slideCardsLeft(true, 0);
            slideCardsLeft(false, 0);
        }

        yield return StartCoroutine(ScrollBoardToPosition(0));

        UpdateBoardSize();

        onAnimationComplete();
        yield break;
    }

    /// <summary>
    /// Accelerates 0.02 per call up to 0.3, positive toward the left end. Moving left stops at the
    /// far content limit. Moving right stops at the player row's last slot: a last slot of 4 and a
    /// visible width of 6.5 give -((4 + 1.75) * 2.15 - 6.5) = -5.8625.
    /// </summary>
    void ScrollBoard(bool scrollLeft)
    {
        float maxSpeed = 0.3f;
        float acceleration = 0.02f;
        scrollSpeed = scrollLeft ? Mathf.Min(scrollSpeed + acceleration, maxSpeed) : Mathf.Max(scrollSpeed - acceleration, -maxSpeed);
        int maxPosition = playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0;
        float maxScrollerX = scrollLeft ? -(Scroller.ContentLength - Scroller.VisibleAreaLength) : -(((maxPosition + 1.75f) * 2.15f) - Scroller.VisibleAreaLength);
        float newScrollerX = Scroller.contentContainer.transform.localPosition.x + scrollSpeed;
        newScrollerX = Mathf.Min(Mathf.Max(newScrollerX, maxScrollerX), 0.0f);

        // Rightward moves are applied only if they actually move the content further right. If the
        // content was already past the player-row limit, clamping would pull it back, and that
        // step is skipped.
        if (Scroller.contentContainer.transform.localPosition.x > newScrollerX || scrollLeft)
        {
            Scroller.contentContainer.transform.localPosition = new Vector3(newScrollerX, Scroller.contentContainer.transform.localPosition.y, Scroller.contentContainer.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Slows an unfinished scroll by 0.02 per call and stops it below 0.02. Speed 0.05 goes to
    /// 0.03, then to 0.01, which becomes 0. It uses the same limits and rightward rule as
    /// ScrollBoard.
    /// </summary>
    void EndScroll()
    {
        if (scrollSpeed == 0.0f)
        {
            return;
        }

        bool scrollLeft = scrollSpeed > 0.0f;
        float acceleration = 0.02f;
        scrollSpeed = scrollSpeed < 0.0f ? scrollSpeed + acceleration : scrollSpeed - acceleration;

        if (Mathf.Abs(scrollSpeed) < acceleration)
        {
            scrollSpeed = 0.0f;
        }

        int maxPosition = playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0;
        float maxScrollerX = scrollLeft ? -(Scroller.ContentLength - Scroller.VisibleAreaLength) : -(((maxPosition + 1.75f) * 2.15f) - Scroller.VisibleAreaLength);
        float newScrollerX = Scroller.contentContainer.transform.localPosition.x + scrollSpeed;
        newScrollerX = Mathf.Min(Mathf.Max(newScrollerX, maxScrollerX), 0.0f);

        if (Scroller.contentContainer.transform.localPosition.x > newScrollerX || scrollLeft)
        {
            Scroller.contentContainer.transform.localPosition = new Vector3(newScrollerX, Scroller.contentContainer.transform.localPosition.y, Scroller.contentContainer.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Only cards parented to the board container are scrolled to. Hand cards and portraits are
    /// ignored.
    /// </summary>
    public IEnumerator ScrollBoardToCard(GameObject card)
    {
        if (card.transform.parent != CardsOnBoardContainer)
        {
            // Don't scroll into the hand or something.
            yield break;
        }
        float x = card.transform.localPosition.x;
        yield return StartCoroutine(ScrollBoardToX(x));
    }

    public IEnumerator ScrollBoardToPosition(int position)
    {
        float x = CardOnBoardPosition(position, false).x;
        yield return StartCoroutine(ScrollBoardToX(x));
    }

    /// <summary>
    /// Tweens the content by the shortfall when a card x is outside the visible window. It does
    /// nothing while the player is touching the scroller, so an automatic scroll never fights a
    /// drag.
    /// </summary>
    IEnumerator ScrollBoardToX(float cardX)
    {
        if (Scroller.GetComponent<tk2dUIItem>().IsPressed)
        {
            yield break;
        }

        float scrollerOffset = -Scroller.contentContainer.transform.localPosition.x;
        float scrollerLength = Scroller.VisibleAreaLength;
        float deltaX = 0.0f;
        // Example: window at offset 0 with width 6.5, card at x 8.6 (slot 4). deltaX is -(8.6 -
        // 6.5) = -2.1, so the content moves 2.1 left.
        if (cardX > scrollerLength + scrollerOffset)
        {
            // Card is off right side
            deltaX = -(cardX - scrollerLength - scrollerOffset);
        }
        else if (cardX < scrollerOffset)
        {
            // Card is off left side
            deltaX = scrollerOffset - deltaX;
        }

        if (deltaX != 0.0f)
        {
            Go.addTween(
                new CombatAnimator.CombatGoTween(
                    Scroller.contentContainer.transform,
                    0.25f,
                    new GoTweenConfig().localPosition(new Vector3(deltaX, 0, 0), true).setEaseType(GoEaseType.QuadInOut)));

            yield return CombatAnimator.CombatWait(0.25f);
        }
    }

    /// <summary>
    /// Closing sequence. It locks input, closes popups, scrolls home, fades the hand, slides every
    /// board card off to the left in a cascade, then pops the stars and buttons back off screen.
    /// Touch is re-enabled only after the whole flow.
    /// </summary>
    public IEnumerator EndGame(bool isWinner)
    {
        Managers.Screen.TouchEnabled = false;
        HandEnabled = false;

        if(Managers.Popup.popupIsOpen)
        {
            Managers.Popup.HideAllPopups();
            yield return new WaitForSeconds(0.25f);
        }

        yield return StartCoroutine(ScrollBoardToPosition(0));

        // Fade out the cards
        GoTweenFlow endGameAnim = new GoTweenFlow();
        endGameAnim.autoRemoveOnComplete = true;
        foreach (GameObject card in hand)
        {
            card.GetComponent<CardView>().hideRarityGlow();
            endGameAnim.insert(0.0f, new GoTween(card.GetComponent<Fader>(), 0.5f, new GoTweenConfig().floatProp("alpha", 0.0f)));
            endGameAnim.insert(0.0f, new GoTween(card.GetComponent<CardView>(), 0.5f, new GoTweenConfig().colorProp("color", Color.clear)));
        }

        int maxPosition = Mathf.Max(playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0, oppBoard.Count > 0 ? oppBoard.Keys.Max() : 0);
        float cardSlideDuration = 0.1f;
        float cardSlideDistance = -1.95f;
        foreach (int position in playerBoard.Keys.ToList())
        {
            GameObject card = playerBoard[position];
            // Cards nearer slot 0 are pushed nearer the camera, 0.01 per slot from the highest.
            // With a highest slot of 3, slot 0 moves 0.03 forward, so cards sliding left pass
            // behind it.
            card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, card.transform.localPosition.z + -0.01f * (maxPosition - position));

            // The highest slot starts first, and each lower slot 0.1 later. A card steps 1.95 left
            // per slot it is from slot 0, then moves 6 more units. With a highest slot of 3, slot
            // 1 starts at 0.2 seconds and finishes at 0.2 + 0.1 + 0.3 = 0.6.
            float delay = cardSlideDuration * (maxPosition - position);
            Vector3 targetScale = new Vector3(card.transform.localScale.x * 0.8f, card.transform.localScale.y, card.transform.localScale.z);
            endGameAnim.insert(delay, new GoTween(card.transform, 0.1f, new GoTweenConfig().scale(targetScale).setEaseType(GoEaseType.Linear)));
            
            GoTweenChain cardSlideOutAnim = new GoTweenChain();
            cardSlideOutAnim.autoRemoveOnComplete = true;
            cardSlideOutAnim.appendDelay(delay);

            for (int i = position; i > 0; i--)
            {
                cardSlideOutAnim.append(new GoTween(card.transform, cardSlideDuration, new GoTweenConfig().localPosition(new Vector3(cardSlideDistance, 0, 0), true).setEaseType(GoEaseType.QuadIn)));
            }
            cardSlideOutAnim.append(new GoTween(card.transform, cardSlideDuration * 3, new GoTweenConfig().localPosition(new Vector3(-6.0f, 0.0f, 0.0f), true).setEaseType(GoEaseType.QuadIn)));
            endGameAnim.insert(0.0f, cardSlideOutAnim);
        }

        foreach (int position in oppBoard.Keys.ToList())
        {
            GameObject card = oppBoard[position];
            card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, card.transform.localPosition.z + -0.01f * (maxPosition - position));

            float delay = cardSlideDuration * (maxPosition - position);
            Vector3 targetScale = new Vector3(card.transform.localScale.x * 0.8f, card.transform.localScale.y, card.transform.localScale.z);
            endGameAnim.insert(delay, new GoTween(card.transform, 0.1f, new GoTweenConfig().scale(targetScale).setEaseType(GoEaseType.Linear)));

            GoTweenChain cardSlideOutAnim = new GoTweenChain();
            cardSlideOutAnim.autoRemoveOnComplete = true;
            cardSlideOutAnim.appendDelay(delay);

            for (int i = position; i > 0; i--)
            {
                // Opponent steps take 1.25 times as long, so the two rows slide slightly out of
                // step.
                cardSlideOutAnim.append(new GoTween(card.transform, cardSlideDuration * 1.25f, new GoTweenConfig().localPosition(new Vector3(cardSlideDistance, 0, 0), true).setEaseType(GoEaseType.QuadIn)));
            }
            cardSlideOutAnim.append(new GoTween(card.transform, cardSlideDuration * 3, new GoTweenConfig().localPosition(new Vector3(-6.0f, 0.0f, 0.0f), true).setEaseType(GoEaseType.QuadIn)));
            endGameAnim.insert(0.0f, cardSlideOutAnim);
        }

        // The panels leave only after every card has left, and no earlier than 0.5 seconds in.
        float animDelay = Mathf.Max(endGameAnim.duration, 0.5f);

        // STARS AND BUTTONS
        GoTweenChain popOutAnim = new GoTweenChain();
        popOutAnim.autoRemoveOnComplete = true;
        popOutAnim.append(new GoTween(StarsPanel, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut)));
        popOutAnim.append(new GoTween(StarsPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(-4, 0, 0), true).scale(1f).setEaseType(GoEaseType.QuadIn)));
        endGameAnim.insert(animDelay, popOutAnim);

        GoTweenFlow buttonsOutAnim = new GoTweenFlow();
        buttonsOutAnim.autoRemoveOnComplete = true;
        buttonsOutAnim.insert(0, new GoTween(RightButtonsPanel, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut)));
        buttonsOutAnim.insert(0.1f, new GoTween(RightButtonsPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(2, 0, 0), true).scale(1f).setEaseType(GoEaseType.QuadIn)));
        foreach (Transform panel in TopButtonPanels)
        {
            buttonsOutAnim.insert(0, new GoTween(panel, 0.1f, new GoTweenConfig().scale(new Vector3(1.0f, 1.1f, 1f)).setEaseType(GoEaseType.QuadOut)));
            buttonsOutAnim.insert(0.1f, new GoTween(panel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, 1, 0), true).scale(1f).setEaseType(GoEaseType.QuadIn)));
        }
        endGameAnim.insert(animDelay, buttonsOutAnim);

        endGameAnim.play();
        yield return new WaitForSeconds(endGameAnim.duration);
        Managers.Screen.TouchEnabled = true;
    }

    /// <summary>
    /// Plays one combat action as a counted animation, chosen by SkillID. "0" is a plain attack.
    /// "counter" first waits 0.3 seconds, plus 1.3 more if the previous action blocked this card
    /// with armor or a barrier. A plain attack or counter on a poisoned target that is still alive
    /// adds a poison effect. Statuses are then applied, except for shrapnel and leech.
    /// </summary>
    public IEnumerator CardAction(ServiceCombatActionData action, ServiceCombatActionData previousAction)
    {
        onAnimationStarted();

        GoTweenChain actionAnim = new GoTweenChain();

        if (!skipActions)
        {
            switch (action.SkillID)
            {
                case "0":
                case "counter":
                    if(action.SkillID == "counter")
                    {
                        float waitDuration = 0.3f;
                        if(previousAction != null)
                        {
                            if(previousAction.CardBlock(action.CardUID, "armored") != null || previousAction.CardBlock(action.CardUID, "barrier") != null)
                            {
                                waitDuration += 1.3f;
                            }
                        }

                        yield return CombatAnimator.CombatWait(waitDuration);
                    }

                    if (action.SkillID == "counter")
                    {
                        yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    }
                    else
                    {
                        yield return StartCoroutine(CardAttackTween(action));
                    }

                    ServiceCombatStatusData poison = action.CardStatus(action.Targets[0], "poison");
                    ServiceCombatStatusData healthStatus = action.CardStatus(action.Targets[0], "health");
                    // A target with no health status in this action counts as not alive, so no
                    // poison follow-up is played for it.
                    bool poisonTargetIsAlive = healthStatus != null && healthStatus.StatusValue > 0;

                    if (poison != null && poison.StatusValue > 0 && poisonTargetIsAlive)
                    {
                        // The follow-up is a copy of the action renamed "poison", with the same
                        // targets, value, statuses and blocks, so the animator treats it as a
                        // separate poison hit.
                        ServiceCombatActionData poisonAction = new ServiceCombatActionData();
                        poisonAction.CardUID = action.CardUID;
                        poisonAction.SkillID = "poison";
                        poisonAction.Targets.AddRange(action.Targets);
                        poisonAction.Value = action.Value;
                        poisonAction.Status.AddRange(action.Status);
                        poisonAction.Block.AddRange(action.Block);

                        yield return CombatAnimator.CombatWait(0.2f);
                        yield return StartCoroutine(combatAnimator.PlaySkillEffect(poisonAction));
                    }
                    break;
                case "berserk":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "rally":
                case "rallyall":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "invigorate":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "inspire":
                    // An inspire with a value of 0 or below plays nothing. Its statuses are still
                    // applied after the switch.
                    if (action.Value > 0)
                    {
                        yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    }
                    break;
                case "weaken": // Intentional fallthrough
                case "weakenall":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "strike":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "armored":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "shrapnel":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "poison":
                    // The poison skill itself is replayed as "poisonstatus", keeping the data the
                    // same and changing only the effect name.
                    ServiceCombatActionData poisonStatusAction = new ServiceCombatActionData();
                    poisonStatusAction.CardUID = action.CardUID;
                    poisonStatusAction.SkillID = "poisonstatus";
                    poisonStatusAction.Targets.AddRange(action.Targets);
                    poisonStatusAction.Value = action.Value;
                    poisonStatusAction.Status.AddRange(action.Status);
                    poisonStatusAction.Block.AddRange(action.Block);

                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(poisonStatusAction));
                    break;
                case "barrier": // Intentional fallthrough
                case "barrierall":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "leech":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "heal": // Intentional fallthrough
                case "healall":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "outlast":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "pierce":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "hijack":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "bodyguard":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "give":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "skill_value":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "commanderMessage":
                    yield return StartCoroutine(CommanderMessageSkillTween(action));
                    break;
                case "healthboost":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                case "attackboost":
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
                default:
                    yield return StartCoroutine(combatAnimator.PlaySkillEffect(action));
                    break;
            }

            if (action.SkillID != "shrapnel" && action.SkillID != "leech")
            {
                UpdateCardStatus(action.Status);
            }
        }
        else
        {
            // When skipping, the data still lands on the cards so the board stays in step with the
            // combat state.
            UpdateCardStatus(action.Status);
        }
        onAnimationComplete();
    }

    /// <summary>
    /// Applies each status to its tracked object through ICombatEntity, which covers board cards
    /// and the leader portraits registered in initialize. A non-zero CardUID limits the update to
    /// that one card. Statuses for untracked UIDs are skipped.
    /// </summary>
    public void UpdateCardStatus(List<ServiceCombatStatusData> statusData, int CardUID = 0)
    {
        foreach (ServiceCombatStatusData status in statusData)
        {
            if (CardUID != 0 && status.CardUID != CardUID)
            {
                continue;
            }

            if(allCards.ContainsKey(status.CardUID))
            {
                allCards[status.CardUID].GetComponent<ICombatEntity>().SetCombatStatus(status.StatusFlag, status.StatusValue, status.StatusString);
            }
        }
        return;
    }

    /// <summary>
    /// Plays the death chain as a counted animation and returns when it ends.
    /// </summary>
    public IEnumerator HeroDeath(int HeroID)
    {
        onAnimationStarted();
        GoTweenChain heroAnim = new GoTweenChain();

        heroAnim.append(HeroDeathTween(HeroID));

        heroAnim.play();
        yield return new WaitForSeconds(heroAnim.duration);
        onAnimationComplete();
    }

    /// <summary>
    /// Plays the leader's "happy" animation with no duration and no animation count. It returns at
    /// once.
    /// </summary>
    public IEnumerator HeroVictory(int heroID)
    {
        GameObject hero = heroID == OpponentUID ? OpponentPortrait : PlayerPortrait;
        hero.GetComponent<LeaderPortrait>().playAnimation("happy", 0f);
        yield break;
    }

    /// <summary>
    /// Waits 0.5 seconds, starts the "dead" animation, then knocks the portrait up 0.15, down to
    /// -0.15, up to 0.15 and back to where it was when the tween was built. Any UID other than
    /// OpponentUID animates the player's portrait.
    /// </summary>
    AbstractGoTween HeroDeathTween(int HeroID)
    {

        GameObject defendingHero = HeroID == OpponentUID ? OpponentPortrait : PlayerPortrait;

        float delay = 0.5f;
        GoTweenChain heroDeathAnim = new GoTweenChain();
        heroDeathAnim.autoRemoveOnComplete = true;
        heroDeathAnim.setOnBeginHandler(delegate { defendingHero.GetComponent<LeaderPortrait>().playAnimation("dead", 0.0f); });

        Vector3 heroDeathTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + 0.15f, defendingHero.transform.localPosition.z);
        Vector3 heroShakeTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y - 0.15f, defendingHero.transform.localPosition.z);
        Vector3 heroShakeTargetPos2 = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + 0.15f, defendingHero.transform.localPosition.z);

        GoTween heroKnockBack = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(heroDeathTargetPos).setEaseType(GoEaseType.QuadOut));
        GoTween heroShake1 = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(heroShakeTargetPos).setEaseType(GoEaseType.QuadIn));
        GoTween heroShake2 = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(heroShakeTargetPos2).setEaseType(GoEaseType.QuadOut));
        GoTween heroShake3 = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(defendingHero.transform.localPosition).setEaseType(GoEaseType.QuadInOut));

        heroDeathAnim.appendDelay(delay).append(heroKnockBack).append(heroShake1).append(heroShake2).append(heroShake3);
        return heroDeathAnim;
    }

    /// <summary>
    /// Plain attack. A live attacker steps back 0.5 while tilting +30 degrees, lunges to 0.5 short
    /// of the target while tilting -70, then settles with +40, for a net turn of 0. The hit effect,
    /// hit shake and status change start together. With trample, the attacker carries on to the
    /// second target before returning. Without a live attacker, only the hits play.
    /// </summary>
    IEnumerator CardAttackTween(ServiceCombatActionData action)
    {
        GoTweenChain attackingCardAnim = new GoTweenChain();
        attackingCardAnim.autoRemoveOnComplete = true;
        Vector3 attackingCardOrigPos = Vector3.zero;
        Vector3 attackStartPos = new Vector3(0, 0, -3.0f);

        // A missing or dead attacker is treated as absent. The defender, however, must be a key in
        // allCards.
        GameObject attackingCard = allCards.ContainsKey(action.CardUID) ? allCards[action.CardUID] : null;
        GameObject defendingCard = allCards[action.Targets[0]];
        Vector3 defendingCardWorldPos = defendingCard.transform.position;

        if (attackingCard != null && attackingCard.GetComponent<CardView>().status == CardView.CardStatus.dead)
        {
            attackingCard = null;
        }

        if (attackingCard != null)
        {
            // Move the board over to the attacking card
            yield return StartCoroutine(ScrollBoardToCard(attackingCard));

            // set up variables for attacking card
            attackingCardOrigPos = attackingCard.transform.localPosition;
            // Lifting to z -3 keeps the attacker in front of every card it passes. The original
            // local position, depth included, is restored at the end.
            attackingCard.transform.localPosition = new Vector3(attackingCardOrigPos.x, attackingCardOrigPos.y, -3.0f);
            attackStartPos = attackingCard.transform.localPosition;
            Vector3 attackDirection = Vector3.Normalize(defendingCard.transform.position - attackingCard.transform.position);
            Vector3 MoveBackTargetAngle = new Vector3(0, 0, 30);
            Vector3 MoveBackTargetPos = attackingCard.transform.position - attackDirection * 0.5f;
            MoveBackTargetPos = new Vector3(MoveBackTargetPos.x, MoveBackTargetPos.y, attackingCard.transform.position.z);

            // Move attackingCard backwards
            Go.addTween(new CombatAnimator.CombatGoTween(
                    attackingCard.transform,
                    0.2f,
                    new GoTweenConfig().localEulerAngles(MoveBackTargetAngle, true).position(MoveBackTargetPos).setEaseType(GoEaseType.QuadOut)));
            yield return CombatAnimator.CombatWait(0.2f);

            // Move attackingCard forwards            
            attackDirection = Vector3.Normalize(defendingCard.transform.position - attackingCard.transform.position);
            Vector3 MoveForwardTargetAngle = new Vector3(0, 0, -70);
            Vector3 MoveForwardTargetPos = defendingCard.transform.position - attackDirection * 0.5f;
            MoveForwardTargetPos = new Vector3(MoveForwardTargetPos.x, MoveForwardTargetPos.y, attackingCard.transform.position.z);

            Go.addTween(new CombatAnimator.CombatGoTween(
                    attackingCard.transform,
                    0.2f,
                    new GoTweenConfig().localEulerAngles(MoveForwardTargetAngle, true).position(MoveForwardTargetPos).setEaseType(GoEaseType.QuadIn)));
            yield return CombatAnimator.CombatWait(0.2f);
        }

        Vector3 SettleTargetAngle = new Vector3(0, 0, 40);

        Managers.Audio.PlaySound("Combat/lanvimex_card_take_damage");
        GameObject attackSparks = ResourceCache.Instantiate<GameObject>("Prefabs/NewBattleFX/CardHit");
        attackSparks.transform.SetParent(defendingCard.transform.parent);
        attackSparks.transform.position = new Vector3(defendingCard.transform.position.x, defendingCard.transform.position.y, -2f);
        GameObject.Destroy(attackSparks, 2);

        StartCoroutine(CardHitTween(action, action.Targets[0]));

        // The status change starts immediately, in parallel with the hit shake, so the numbers
        // move while the defender reacts.
        StartCoroutine(combatAnimator.StatusChange(action, 0f, action.Targets[0], null));

        if (action.Trample > 0)
        {
            if (attackingCard != null)
            {
                // Move attackingCard to trample target
                GameObject trampleObject = allCards[action.TrampleCardUID];
                Vector3 trampleObjectPos = new Vector3(trampleObject.transform.position.x, trampleObject.transform.position.y, attackingCard.transform.position.z);
                Vector3 trampleDirection = Vector3.Normalize(trampleObjectPos - attackingCard.transform.position);
                Vector3 trampleTargetPos = trampleObjectPos - trampleDirection * 0.5f;

                Go.addTween(new CombatAnimator.CombatGoTween(
                        attackingCard.transform,
                        0.3f,
                        new GoTweenConfig().position(trampleTargetPos).setEaseType(GoEaseType.QuadIn)));
                yield return CombatAnimator.CombatWait(0.3f);

                attackSparks = ResourceCache.Instantiate<GameObject>("Prefabs/NewBattleFX/CardHit");
                attackSparks.transform.SetParent(trampleObject.transform.parent);
                attackSparks.transform.position = new Vector3(trampleObject.transform.position.x, trampleObject.transform.position.y, -2f);
                GameObject.Destroy(attackSparks, 2);

                StartCoroutine(CardHitTween(action, action.TrampleCardUID));

                // Move attackingCard back to its starting position
                Go.addTween(new CombatAnimator.CombatGoTween(
                        attackingCard.transform,
                        0.5f,
                        new GoTweenConfig().localEulerAngles(SettleTargetAngle, true).localPosition(attackStartPos).setEaseType(GoEaseType.QuadOut)));
                yield return CombatAnimator.CombatWait(0.5f);
            }
            else
            {
                // With no attacker to move, the trample hit is waited on directly so the action
                // still takes time.
                yield return StartCoroutine(CardHitTween(action, action.TrampleCardUID));
            }
        }
        else if (attackingCard != null)
        {
            // Move attackingCard back to its starting position
            Go.addTween(new CombatAnimator.CombatGoTween(
                    attackingCard.transform,
                    0.3f,
                    new GoTweenConfig().localEulerAngles(SettleTargetAngle, true).localPosition(attackStartPos).setEaseType(GoEaseType.QuadOut)));
            yield return CombatAnimator.CombatWait(0.3f);
        }

        if (attackingCard != null)
        {
            attackingCard.transform.localPosition = attackingCardOrigPos;
        }
    }

    /// <summary>
    /// Shows a leader speech bubble. A Value of 1 also plays "happy" and a Value of 2 plays "hurt"
    /// for 2 combat seconds. The bubble pops in, holds for 2 combat seconds and pops out, then
    /// deactivates itself. The caller waits only 0.5 seconds, so the bubble overlaps the following
    /// actions.
    /// </summary>
    IEnumerator CommanderMessageSkillTween(ServiceCombatActionData action)
    {
        var go = action.CardUID == OpponentUID ? OpponentCommanderMessage : PlayerCommanderMessage;

        string anim = null;
        switch (action.Value)
        {
            case 1:
                anim = "happy";
                break;
            case 2:
                anim = "hurt";
                break;
        }
        if (anim != null)
        {
            (action.CardUID == OpponentUID ? OpponentPortrait : PlayerPortrait).GetComponent<LeaderPortrait>().playAnimation(anim, CombatAnimator.CombatTime(2.0f));
        }

        TMPro.TextMeshPro messageText = go.GetComponentInChildren<TMPro.TextMeshPro>();
        tk2dSlicedSprite bubble = go.GetComponentInChildren<tk2dSlicedSprite>();

        messageText.text = action.Message;
        go.SetActive(true);
        // The text height is the top and bottom margins plus each line's extent. The container is
        // at least 1.6, and the bubble height is the larger of 160 and 100 times that height: a
        // text height of 2.1 gives a 210-unit bubble.
        float textHeight = messageText.textContainer.margins.y + messageText.textContainer.margins.w;
        for (int i = 0; i < messageText.textInfo.lineInfo.Length; i++)
        {
            textHeight += messageText.textInfo.lineInfo[i].lineExtents.max.y - messageText.textInfo.lineInfo[i].lineExtents.min.y;
        }

        messageText.textContainer.height = Mathf.Max(1.6f, textHeight);
        messageText.ForceMeshUpdate();      
        bubble.dimensions = new Vector2(bubble.dimensions.x, Mathf.Max(160f, textHeight * 100f));

        go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        GoTweenChain chain = new GoTweenChain();
        chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn)));
        chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.075f, new GoTweenConfig().scale(new Vector3(1, 1, 1)).setEaseType(GoEaseType.QuadOut)));
        chain.appendDelay(CombatAnimator.CombatTime(2.0f));
        chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn)));
        chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 1.0f)).setEaseType(GoEaseType.QuadOut)));
        chain.setOnCompleteHandler(delegate
        {
            go.SetActive(false);
        });
        chain.play();
        yield return CombatAnimator.CombatWait(0.5f);
    }

    /// <summary>
    /// Picks the block effect and sound from the first block this action lists for the card,
    /// checking armored, then barrier, then bodyguard. The effect is shown 2 units in front of the
    /// card for 2 combat seconds. With no matching block, nothing plays.
    /// </summary>
    IEnumerator CardBlockTween(ServiceCombatActionData action, int CardUID)
    {
        GameObject card = allCards[CardUID];
        string prefab = null;
        string sound = null;

        if (action.CardBlock(CardUID, "armored") != null)
        {
            prefab = "Prefabs/NewBattleFX/Sturdy_Blocking";
            sound = "Combat/sfx_throwdown_sturdy_appear";
        }
        else if (action.CardBlock(CardUID, "barrier") != null)
        {
            prefab = "Prefabs/NewBattleFX/Shield_Blocking";
            sound = "Combat/sfx_shield_card_hit";
        }
        else if (action.CardBlock(CardUID, "bodyguard") != null)
        {
            prefab = "Prefabs/NewBattleFX/Bodyguard_Blocking";
            sound = "Combat/sfx_bodyguard_impact";
        }

        if (prefab == null)
        {
            yield break;
        }

        Managers.Audio.PlaySound(sound);
        GameObject block = ResourceCache.Instantiate<GameObject>(prefab);
        block.transform.SetParent(card.transform.parent, true);
        block.transform.position = card.transform.position + new Vector3(0, 0, -2);
        CombatAnimator.ApplySpeed(block);

        yield return CombatAnimator.CombatWait(2.0f);
        Destroy(block);
    }

    /// <summary>
    /// Builds the fade-out for a dying card: alpha and colour go to clear over 0.5 seconds. When
    /// the tween begins, it spawns the death effect and marks the card dead. The sound plays as
    /// soon as the tween is built, not when it starts.
    /// </summary>
    AbstractGoTween CardFadeDeathTween(int CardUID)
    {
        Managers.Audio.PlaySound("Combat/sfx_throwdown_destroy-card");

        GameObject card = allCards[CardUID];
        GoTweenFlow effect = new GoTweenFlow();
        effect.autoRemoveOnComplete = true;
        effect.insert(0.0f, new GoTween(card.GetComponent<Fader>(), 0.5f, new GoTweenConfig().floatProp("alpha", 0.0f)));
        effect.insert(0.0f, new GoTween(card.GetComponent<CardView>(), 0.5f, new GoTweenConfig().colorProp("color", Color.clear)));
        effect.setOnBeginHandler(delegate
        {
            GameObject dieFX = GameObject.Instantiate(FXCardDeath) as GameObject;
            dieFX.transform.SetParent(CardsOnBoardContainer, false);
            dieFX.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, card.transform.localPosition.z - 0.1f);
            GameObject.Destroy(dieFX, 4);
            card.GetComponent<CardView>().status = CardView.CardStatus.dead;
        });

        return CombatAnimator.UpdateTween(new GoTweenChain().append(effect));
    }

    /// <summary>
    /// Reacts to one hit. It starts any block effect, then works out damage as current health minus
    /// the health the action reports, falling back to action.Value when either is missing: health 7
    /// reported as 3 is 4 damage. Negative UIDs go to the leader hit. A card that survives, or has
    /// no reported health, shakes away from the centre and takes its new status at impact.
    /// </summary>
    IEnumerator CardHitTween(ServiceCombatActionData action, int CardUID)
    {
        // Find who was actually hit, and play an animation based on the amount of damage taken and who was the attacker
        GameObject card = allCards[CardUID];
        CardViewFull cardView = card.GetComponent<CardViewFull>();

        bool isOpponent = oppBoard.ContainsValue(card);

        if (action.Block.Count > 0)
        {
            StartCoroutine(CardBlockTween(action, CardUID));
        }

        // Get status of target card
        ServiceCombatStatusData status = action.CardStatus(CardUID, "health");
        // Damage of 0 or less plays no shake and updates no status here. CardAction then applies
        // the statuses afterwards.
        int damage = cardView == null || status == null ? action.Value : cardView.GetCombatStatus("health") - status.StatusValue;

        if (damage > 0)
        {
            if (CardUID < 0)
            {
                HeroHitTween(CardUID, action).play();
            }
            else
            {
                if (Managers.Tutorial.IsActive)
                {
                    Managers.Tutorial.EventTriggered("cardHit");
                }

                // update any other status and health values
                // card isn't surviving hit so don't update our health (for animation reasons)
                if (status == null || status.StatusValue > 0)
                {
                    // Nothing is destroyed yet so animate it by some amount
                    Vector3 cardSettleTargetPos = card.transform.localPosition;
                    Vector3 cardHitTargetPos;
                    Vector3 cardReboundTargetPos;
                    Vector3 cardRebound2TargetPos;
                    // Opponent cards jolt 0.3 up and player cards 0.3 down, each then rebounding
                    // 0.15 either side before settling where they were.
                    if (isOpponent)
                    {
                        cardHitTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y + 0.3f, card.transform.localPosition.z);
                        cardReboundTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - 0.15f, card.transform.localPosition.z);
                        cardRebound2TargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y + 0.15f, card.transform.localPosition.z);
                    }
                    else
                    {
                        cardHitTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - 0.3f, card.transform.localPosition.z);
                        cardReboundTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y + 0.15f, card.transform.localPosition.z);
                        cardRebound2TargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - 0.15f, card.transform.localPosition.z);
                    }

                    Go.addTween(new CombatAnimator.CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardHitTargetPos).setEaseType(GoEaseType.QuadOut)));
                    yield return CombatAnimator.CombatWait(0.1f);


                    UpdateCardStatus(action.Status, CardUID);

                    Go.addTween(new CombatAnimator.CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardReboundTargetPos).setEaseType(GoEaseType.QuadIn)));
                    yield return CombatAnimator.CombatWait(0.1f);

                    Go.addTween(new CombatAnimator.CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardRebound2TargetPos).setEaseType(GoEaseType.QuadOut)));
                    yield return CombatAnimator.CombatWait(0.1f);

                    Go.addTween(new CombatAnimator.CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardSettleTargetPos).setEaseType(GoEaseType.QuadInOut)));
                    yield return CombatAnimator.CombatWait(0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Builds a leader's hit reaction. The action must carry a health status for this UID. When the
    /// knockback begins, the camera shake is scaled by the health lost: a loss of 6 or more gives
    /// 0.6 for 0.6 seconds, 4 to 5 gives 0.3 for 0.4 seconds, and less gives 0.1 for 0.2 seconds.
    /// The displayed health is updated then, never below 0.
    /// </summary>
    AbstractGoTween HeroHitTween(int CardUID, ServiceCombatActionData action)
    {
        bool isOpponent = CardUID == OpponentUID;

        GameObject defendingHero = (isOpponent) ? OpponentPortrait : PlayerPortrait;
        GoTweenChain heroHitAnim = new GoTweenChain();
        heroHitAnim.autoRemoveOnComplete = true;

        Vector3 heroHitTargetPos;
        Vector3 heroReBoundTargetPos;
        Vector3 heroReBound2TargetPos;
        if (isOpponent)
        {
            heroHitTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y - 0.3f, defendingHero.transform.localPosition.z);
            heroReBoundTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + 0.15f, defendingHero.transform.localPosition.z);
            heroReBound2TargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y - 0.15f, defendingHero.transform.localPosition.z);
        }
        else
        {
            heroHitTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + 0.3f, defendingHero.transform.localPosition.z);
            heroReBoundTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y - 0.15f, defendingHero.transform.localPosition.z);
            heroReBound2TargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + 0.15f, defendingHero.transform.localPosition.z);
        }

        Managers.Audio.PlaySound("Combat/lanvimex_leader_take_damage");
        GoTween heroKnockBack = new GoTween(
                        defendingHero.transform,
                        0.1f,
                        new GoTweenConfig()
                            .localPosition(heroHitTargetPos)
                            .setEaseType(GoEaseType.QuadOut));

        int curHealth = action.CardStatus(CardUID, "health").StatusValue;

        heroKnockBack.setOnBeginHandler((a) =>
        {
            int prevHealth = defendingHero.GetComponent<LeaderPortrait>().health;
            // Example: a portrait showing 20 hit down to 15 gives a difference of -5, which is at
            // most -4 but above -6, so the shake is 0.3 for 0.4 seconds.
            int dif = curHealth - prevHealth;
            float intensity = dif <= -6 ? 0.6f : (dif <= -4 ? 0.3f : 0.1f);
            float duration = dif <= -6 ? 0.6f : (dif <= -4 ? 0.4f : 0.2f);


            Camera.main.GetComponent<CameraShake>().Shake(intensity, duration);
            defendingHero.GetComponent<LeaderPortrait>().playAnimation("hurt", 0.0f);
            defendingHero.GetComponent<LeaderPortrait>().health = Mathf.Max(curHealth, 0);
        });

        heroHitAnim
            .append(heroKnockBack)
            .append(new GoTween(
                        defendingHero.transform,
                        0.1f,
                        new GoTweenConfig()
                            .localPosition(heroReBoundTargetPos)
                            .setEaseType(GoEaseType.QuadIn)))
            .append(new GoTween(
                        defendingHero.transform,
                        0.1f,
                        new GoTweenConfig()
                            .localPosition(heroReBound2TargetPos)
                            .setEaseType(GoEaseType.QuadOut)))
            .append(new GoTween(
                        defendingHero.transform,
                        0.1f,
                        new GoTweenConfig()
                            .localPosition(defendingHero.transform.localPosition)
                            .setEaseType(GoEaseType.QuadInOut)))
            ;
        if (Managers.Tutorial.IsActive)
        {
            heroHitAnim.setOnBeginHandler((a) =>
            {
                Managers.Tutorial.EventTriggered("heroHit");
            });
            // The first-combat tutorial is marked complete while the chain is being built, as soon
            // as the opponent's reported health is 0 or less, without waiting for the animation.
            if (isOpponent && curHealth <= 0)
            {
                Managers.Tutorial.SetFirstCombatTutorialComplete();
            }
        }

        heroHitAnim.setOnCompleteHandler((a) =>
        {
            // A surviving leader returns to "default" when the chain ends, over 1 / combat speed
            // seconds, which is 0.5 at speed 2.
            if (curHealth > 0)
            {
                // Legacy implementation -- really shouldn't be read from playerconfig
                defendingHero.GetComponent<LeaderPortrait>().playAnimation("default", 1.0f / Managers.Player.CombatSpeedSetting);
            }
        });

        AbstractGoTween abstractTween = CombatAnimator.UpdateTween(heroHitAnim);

        return abstractTween;
    }

    /// <summary>
    /// Renumbers a row to slots 0..n-1 in the order its Values enumerate, storing each card's new
    /// index, and slides each card to its slot for 0.5 seconds, 0.1 seconds apart. The returned
    /// delay is 0.1 per card plus one slide: 0.8 for three cards. An empty row returns 0 and
    /// doesn't touch the animation count.
    /// </summary>
    float slideCardsLeft(bool forOpponent, float delay)
    {
        // combine the card references into a list, and reset the list of references
        List<GameObject> cardList = (forOpponent ? oppBoard.Values : playerBoard.Values).ToList();
        if (cardList.Count == 0)
        {
            return 0.0f;
        }

        onAnimationStarted();
        Dictionary<int, GameObject> board = forOpponent ? oppBoard : playerBoard;
        board.Clear();
        for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].GetComponent<CardView>().index = i;
            board.Add(i, cardList[i]);
        }

        // assign positions
        float finalDelay = 0.0f;
        GoTweenFlow slideCards = new GoTweenFlow();
        slideCards.autoRemoveOnComplete = true;
        for (int i = 0; i < cardList.Count; i++)
        {
            int pos = i;
            Vector3 targetPos = CardOnBoardPosition(pos, forOpponent);
            GoTween cardSlideAnim = new CombatAnimator.CombatGoTween(
                cardList[pos].transform,
                0.5f,
                new GoTweenConfig()
                    .localPosition(targetPos)
                    .setEaseType(GoEaseType.QuadInOut));

            slideCards.insert(delay + finalDelay, cardSlideAnim);
            finalDelay += 0.1f;

            if (i == cardList.Count - 1)
            {
                finalDelay += cardSlideAnim.duration;
            }
        }

        // The count raised above is released only when the whole slide flow finishes.
        slideCards.setOnCompleteHandler(onAnimationComplete);
        slideCards.play();
        return finalDelay;
    }

    void removeDeadCardsFromBoard(bool forOpponent)
    {
        // remove dead cards from the list
        List<GameObject> cardList = (forOpponent ? oppBoard.Values : playerBoard.Values).ToList();
        
        for (int i = 0; i < cardList.Count; )
        {
            if (cardList[i].GetComponent<CardView>().status == CardView.CardStatus.dead)
            {
                cardList.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        cardList = cardList.OrderBy((c) => c.GetComponent<CardView>().index).ToList();
    }

    /// <summary>
    /// Kills each board card's tweens and snaps it to its resting scale: 0.5 for full card views
    /// and 1 for anything else.
    /// </summary>
    void resetCardScale(bool forOpponent)
    {
        List<GameObject> cardList = (forOpponent ? oppBoard.Values : playerBoard.Values).ToList();
        foreach (GameObject card in cardList)
        {
            Go.killAllTweensWithTarget(card.transform);
            card.transform.localScale = Vector3.one * ((card.GetComponent<CardViewFull>() == null) ? 1.0f : 0.5f);
        }
    }

    /// <summary>
    /// Drops the turn arrow to half size, pulses it 1.25, 0.75, 1.25 and settles it over 0.7
    /// seconds. For the player, it also grows and settles each hand card, 0.1 seconds apart. The
    /// callback runs when the whole flow completes, and may be null.
    /// </summary>
    void pulseTurnPrompt(bool forOpponent, Action callback)
    {
        GoTweenFlow pulseAnim = new GoTweenFlow();

        // pulse turn prompt
        pulseAnim.autoRemoveOnComplete = true;
        Transform turnPrompt = forOpponent ? OpponentTurnPrompt.transform : PlayerTurnPromt.transform;
        Vector3 baseScale = turnPrompt.localScale;
        turnPrompt.localScale = baseScale * 0.5f;
        GoTween growPromptInAnim = new GoTween(turnPrompt, 0.2f, new GoTweenConfig().scale(baseScale * 1.25f).setEaseType(GoEaseType.QuadIn));
        GoTween shrinkPromptInAnim = new GoTween(turnPrompt, 0.2f, new GoTweenConfig().scale(baseScale * 0.75f).setEaseType(GoEaseType.QuadOut));
        GoTween growPromptInAnim2 = new GoTween(turnPrompt, 0.2f, new GoTweenConfig().scale(baseScale * 1.25f).setEaseType(GoEaseType.QuadIn));
        GoTween settlePromptInAnim = new GoTween(turnPrompt, 0.1f, new GoTweenConfig().scale(baseScale).setEaseType(GoEaseType.QuadOut));

        pulseAnim
            .insert(0, growPromptInAnim)
            .insert(0.2f, shrinkPromptInAnim)
            .insert(0.4f, growPromptInAnim2)
            .insert(0.6f, settlePromptInAnim);

        if (!forOpponent)
        {
            // pulse hand
            for (int i = 0; i < hand.Count; i++)
            {
                Vector3 scale = hand[i].transform.localScale;
                GoTween growIn = new GoTween(hand[i].transform, 0.2f, new GoTweenConfig().scale(scale * 1.25f).setEaseType(GoEaseType.QuadIn));
                GoTween shrinkIn = new GoTween(hand[i].transform, 0.2f, new GoTweenConfig().scale(scale * 0.75f).setEaseType(GoEaseType.QuadOut));
                GoTween growIn2 = new GoTween(hand[i].transform, 0.2f, new GoTweenConfig().scale(scale * 1.25f).setEaseType(GoEaseType.QuadIn));
                GoTween settleDown = new GoTween(hand[i].transform, 0.1f, new GoTweenConfig().scale(scale).setEaseType(GoEaseType.QuadOut));
                float delay = 0.1f * i;

                pulseAnim
                    .insert(delay, growIn)
                    .insert(delay + 0.2f, settleDown);
            }
        }

        pulseAnim.setOnCompleteHandler(delegate { if (callback != null) { callback(); } });
        pulseAnim.play();
    }

    /// <summary>
    /// Both button states show the same label, for example "x2" for speed 2.
    /// </summary>
    public void updateBattleSpeedButton(int battleSpeed)
    {
        string speedText = "x" + battleSpeed;
        SpeedButtonUpIcon.text = speedText;
        SpeedButtonDownIcon.text = speedText;
    }

    #endregion

    #region  Board Button States
    /// <summary>
    /// Each Disable method greys its button by setting the up-state frame to the sprite name with
    /// "_dis" added, and re-enables it with the plain name. The component and its input item are
    /// switched together.
    /// </summary>
    public void DisableSkipButton(bool isDisabled)
    {
        SkipButton.enabled = !isDisabled;
        SkipButton.GetComponent<tk2dUIItem>().enabled = !isDisabled;
        SkipButton.upStateGO.transform.FindChild("Frame").GetComponent<tk2dSlicedSprite>().SetSprite(!isDisabled ? "btn_green" : "btn_green_dis");
    }

    public void DisableSpeedButton(bool isDisabled)
    {
        SpeedButton.enabled = !isDisabled;
        SpeedButton.GetComponent<tk2dUIItem>().enabled = !isDisabled;
        SpeedButton.upStateGO.transform.FindChild("Frame").GetComponent<tk2dSlicedSprite>().SetSprite(!isDisabled ? "btn_blue" : "btn_blue_dis");
    }

    /// <summary>
    /// Only the collider is switched, so the toggle keeps its look while it ignores taps.
    /// </summary>
    public void DisableAutoPlayButton(bool isDisabled)
    {
        AutoPlayButton.GetComponent<BoxCollider>().enabled = !isDisabled;
    }

    public void DisableSurrenderButton(bool isDisabled)
    {
        SurrenderButton.enabled = !isDisabled;
        SurrenderButton.GetComponent<tk2dUIItem>().enabled = !isDisabled;
        SurrenderButton.upStateGO.transform.FindChild("Frame").GetComponent<tk2dSlicedSprite>().SetSprite(!isDisabled ? "btn_red" : "btn_red_dis");
    }

    public void DisableHeroSquadButton(bool isDisabled)
    {
        HeroSquadButton.SetActive(!isDisabled);
    }
    #endregion

    /// <summary>
    /// Returns null for an unknown UID. Leader UIDs and key 0 resolve to the portraits and the
    /// battleground container registered in initialize.
    /// </summary>
    public GameObject GetCardByUID(int cardUID)
    {
        GameObject card = allCards.ContainsKey(cardUID) ? allCards[cardUID] : null;
        return card;
    }

    /// <summary>
    /// An object counts as the opponent's if it sits on the opponent board or is the opponent
    /// portrait. Opponent cards still in flight or on the play panel are not yet on that board.
    /// </summary>
    public bool IsOpponent(GameObject obj)
    {
        return oppBoard.ContainsValue(obj) || obj == OpponentPortrait;
    }

    public bool IsLeader(GameObject obj)
    {
        return obj == PlayerPortrait || obj == OpponentPortrait;
    }
}
