using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine.UI;
using LanviMex.Data;

/// <summary>
/// Abstract base class for card views
/// </summary>
public abstract class CardView : MonoBehaviour
{
    #region Enums

    /// <summary>
    /// The order of these members sets their int values, and a default status is offScreen.
    /// Reordering changes any stored or serialized values.
    /// </summary>
    public enum CardStatus
    {
        offScreen,
        onBoard,
        attackingOnBoard,
        activatingEffectOnBoard,
        disabledInHand,
        inHand,
        inSlot,
        selected,
        selectedOnBoard,
        dead,
        ui
    }

    /// <summary>
    /// Skill fields are numbered 1 to 4, so at most four skills can be highlighted.
    /// </summary>
    public enum CardField
    {
        level,
        attack,
        health,
        skill1,
        skill2,
        skill3,
        skill4
    }

    public enum Banner
    {
        /// <summary>
        /// none comes first so a new card shows no banner by default.
        /// </summary>
        none,
        needsResearch,
        learnedCombo,
        noCombo
    }

    #endregion

    #region Events


    #endregion

    #region Fields

    /// <summary>
    /// Serialized so the version can be chosen per prefab. Setting it in the inspector bypasses the
    /// V2 setter and calls no updateVersion.
    /// </summary>
    [SerializeField]
    protected bool _v2 = false;

    private bool _isUncrafted = false;
    private int _fragments;
    private bool _fragmentsVisible = false;

    protected int _cardUID;

    protected int _level;
    protected int _health;
    protected int _attack;
    protected List<ServiceSkillData> _skills;

    protected int _index;

    protected CardStatus _status;
    protected bool _isActivated;

    protected Banner _banner;
    protected bool _touchEnabled;

    /// <summary>
    /// Default highlight is an opaque yellow (RGBA 1, 0.92, 0.17, 1).
    /// </summary>
    protected Color _highlightColor = new Color(1f, .92f, .17f, 1f);
    /// <summary>
    /// A clear blend means no tint is applied until color is set.
    /// </summary>
    protected Color _color = Color.clear;
    #endregion

    #region Public Properties

    /// <summary>
    /// Meta data from server
    /// </summary>
    public ServiceCardData CardData { get; protected set; }
    
    /// <summary>
    /// The id of this card
    /// </summary>
    public int cardID { get; protected set; }

    /// <summary>
    /// The name of this card
    /// </summary>
    public string cardName { get; protected set; }

    /// <summary>
    /// The description of this card
    /// </summary>
    public string cardDescription { get; protected set; }

    /// <summary>
    /// The unit type of this card
    /// </summary>
    public LanviMex.Data.UnitType cardType { get; protected set; }

    /// <summary>
    /// The maximum level of this card
    /// </summary>
    public int maxLevel { get; protected set; }

    public int cardRarity { get; protected set; }

    public bool isCombo { get; protected set; }

    public bool isFinalForm { get; protected set; }

    public bool V2
    {
        get
        {
            return _v2;
        }

        set
        {
            if (_v2 != value)
            {
                _v2 = value;
                updateVersion();
            }
        }
    }

    public bool isUncrafted
    {
        get
        {
            return _isUncrafted;
        }

        set
        {
            _isUncrafted = value;
            updateIsUncraftedDisplay();
        }
    }

    public int fragments
    {
        get
        {
            return _fragments;
        }

        set
        {
            // The count and visibility both redraw through updateFragmentsDisplay, so that method
            // must handle any order of the two being set.
            _fragments = value;
            updateFragmentsDisplay();
        }
    }

    public bool fragmentsVisible
    {
        get
        {
            return _fragmentsVisible;
        }

        set
        {
            _fragmentsVisible = value;
            updateFragmentsDisplay();
        }
    }

    /// <summary>
    /// The unique id for this card
    /// </summary>
    public int cardUID
    {
        get { return _cardUID; }
        set
        {
            _cardUID = value;
            updateCardUID();
        }
    }

    /// <summary>
    /// The current level of this card.
    /// </summary>
    public int level
    {
        get { return _level; }
        set
        {
            // Level, health, attack, skills, banner, color, uid, uncrafted and fragment setters
            // always call their update, even when the value is the same. Setting one of these is
            // therefore a way to force a redraw.
            _level = value;
            updateLevelDisplay();
        }
    }

    /// <summary>
    /// The current health of this card.
    /// </summary>
    public int health
    {
        get { return _health; }
        set
        {
            _health = value;
            updateHealthDisplay();
        }
    }

    /// <summary>
    /// The current attack of this card.
    /// </summary>
    public int attack
    {
        get { return _attack; }
        set
        {
            _attack = value;
            updateAttackDisplay();
        }
    }

    public List<ServiceSkillData> skills
    {
        get { return _skills; }
        set
        {
            // The list reference is stored as given, not copied. A null list reaches
            // updateSkillsDisplay as is.
            _skills = value;
            updateSkillsDisplay();
        }
    }

    /// <summary>
    /// Armor, barrier and poison are plain values with no display update. Changing them does not
    /// redraw the card.
    /// </summary>
    public int armor { get; set; }

    public int barrier { get; set; }

    public int poison { get; set; }

    /// <summary>
    /// The index of this card (used in the player's hand)
    /// </summary>
    public int index
    {
        get { return _index; }
        set
        {
            // Index, status, activation, touch and V2 only trigger their update when the value
            // changes. Setting the same value again does not refresh the display, so a subclass
            // must draw its initial state itself.
            if (_index != value)
            {
                _index = value;
                updateIndexDisplay();
            }
        }
    }

    /// <summary>
    /// The current status/state of this card (is it on the board, in the hand, etc.)
    /// </summary>
    public CardStatus status
    {
        get { return _status; }
        set
        {
            if (_status != value)
            {
                _status = value;
                updateCardStatusDisplay();
            }
        }
    }

    /// <summary>
    /// Is this card activated?
    /// </summary>
    public bool isActivated
    {
        get { return _isActivated; }
        set
        {
            if (_isActivated != value)
            {
                _isActivated = value;
                updateActivationDisplay();
            }
        }
    }

    /// <summary>
    /// The current banner (hiding banner is the default)
    /// </summary>
    public Banner banner
    {
        get { return _banner; }
        set
        {
            _banner = value;
            updateBannerDisplay();
        }
    }

    /// <summary>
    /// Enables/disables touch control on the card
    /// </summary>
    public bool touchEnabled
    {
        get { return _touchEnabled; }
        set
        {
            if (_touchEnabled != value)
            {
                _touchEnabled = value;
                updateTouchEnabled();
            }
        }
    }

    /// <summary>
    /// The highlight color.
    /// </summary>
    public Color highlightColor
    {
        get
        {
            return _highlightColor;
        }

        set
        {
            // Unlike color, changing the highlight color calls no update. It only takes effect the
            // next time a field is highlighted.
            _highlightColor = value;
        }
    }

    /// <summary>
    /// The color blend applied to the card.
    /// </summary>
    public Color color
    {
        get
        {
            return _color;
        }

        set
        {
            _color = value;
            updateColor();
        }
    }

    #endregion

    #region Event Handlers

    #endregion

    #region Public Methods

    /// <summary>
    /// Initializes the CardView with the given level/stats and a fake UID.  Useful in shops.
    /// </summary>
    public void initialize(LanviMex.Data.Card model, int cardLevel = 1)
    {
        var levelStats 	= model.getLevel(cardLevel);
        // Shop cards get uid 0, index 0, status offScreen, crafted and zero fragments. Health,
        // attack and skills come from the model's stats for cardLevel, not from the server.
        initialize(model, levelStats.Health, levelStats.Attack, cardLevel, model.maxLevel, model.Rarity, levelStats.Skills, 0, CardView.CardStatus.offScreen, 0, false, 0);
    }

    /// <summary>
    /// Initializes the CardView with the given uid and stats.
    /// </summary>
    public void initialize(LanviMex.Data.Card model, int uid, int cardLevel, int cardHealth, int cardAttack, CardView.CardStatus status, int index)
    {
        // Health and attack come from the caller, but skills are always read from the model at
        // cardLevel. Passing stats from another level can leave the skills out of step with them.
        var skills 		= model.getLevel(cardLevel).Skills;
        initialize(model, cardHealth, cardAttack, cardLevel, model.maxLevel, model.Rarity, skills, uid, status, index, false, 0);
    }

    /// <summary>
    /// Initializes the CardView from the server card data.
    /// </summary>
    public void initialize(ServiceCardData data, CardView.CardStatus status = default(CardView.CardStatus), int index = 0)
    {
        LanviMex.Data.Card model 	= Managers.Card.GetCardByID(data.CardID);
        // Cards without a positive CardUID fall back to UnitIndex, so a UID of 0 or below never
        // reaches the view. Two cards can then share a uid if a unit index matches another card's
        // real UID.
        int uid = data.CardUID > 0 ? data.CardUID : data.UnitIndex;
        CardData = data;
        // CardData is set before the abstract initialize runs, so an override can read it. The
        // other two overloads never set it, so it keeps whatever was there before, possibly null.
        initialize(model, data.Stats.Health, data.Stats.Attack, data.Stats.Level, data.Stats.MaxLevel, data.Stats.Rarity, data.Stats.Skills, uid, status, index, data.IsUncrafted, data.Fragments);
    }

    /// <summary>
    /// All three public overloads end here, so every init path goes through this one override.
    /// Argument order is health before attack, unlike the uid overload, which takes level, health
    /// and attack in that order.
    /// </summary>
    public abstract void initialize(LanviMex.Data.Card model, int health, int attack, int level, int max_level, int rarity, List<ServiceSkillData> skills, int uid, CardView.CardStatus status, int index, bool isUncrafted, int fragments);

    /// <summary>
    /// Plays the most relevant card animation
    /// </summary>
    public abstract void playCardAnimation();

    /// <summary>
    /// Enables the card view.
    /// </summary>
    public abstract void enable();

    /// <summary>
    /// Disables the card view.
    /// </summary>
    public abstract void disable();

    /// <summary>
    /// tweenId lets a caller tell its fade tweens apart. timeScale scales the fade speed, with 1 as
    /// normal.
    /// </summary>
    public abstract void fadeOut(float timeScale = 1f, int tweenId = 0);
    public abstract void fadeIn(float timeScale = 1f, int tweenId = 0);

    /// <summary>
    /// Highlights the indicated card UI field.
    /// </summary>
    public abstract void highlightCardField(CardView.CardField field);

    /// <summary>
    /// Unhighlights the indicated card UI field.
    /// </summary>
    public abstract void unhighlightCardField(CardView.CardField field);

    /// <summary>
    /// Unhighlights all card UI fields.
    /// </summary>
    public abstract void unhighlightAllCardFields();

    /// <summary>
    /// Whether the given card UI field is highlighted.
    /// </summary>
    public abstract bool cardFieldIsHighlighted(CardView.CardField field);

    /// <summary>
    /// The callback defaults to null, so an implementation must allow for no callback.
    /// </summary>
    public abstract void pulseCardField(CardField field, float delay = 0f, Action callback = null);

    public abstract void showRarityGlow();

    public abstract void hideRarityGlow();

    /// <summary>
    /// Displays the indicated card effect via an animation.
    /// </summary>
    public abstract void showEffect(string prefabPath, string animationName, string effectId, bool loop = true);

    /// <summary>
    /// Hides the indicated effect.
    /// </summary>
    public abstract void stopEffect(string effectId);
    #region Card 3D effects

    /// <summary>
    /// Shows the card's front face.
    /// </summary>
    public abstract void showCardFront();

    /// <summary>
    /// Shows the card's back face.
    /// </summary>
    public abstract void showCardBack();

    /// <summary>
    /// Flips the card to the opposite of its current face with the given speed.
    /// </summary>
    public abstract void flipCard(float speed = 1f);

    /// <summary>
    /// Makes the card twirl around like a coin.
    /// </summary>
    public abstract void twirlCard(float speed = 1f);
    #endregion

    #endregion

    #region Private Methods

    /// <summary>
    /// Updates the card UID
    /// </summary>
    protected abstract void updateCardUID();

    protected abstract void updateVersion();

    /// <summary>
    /// Updates the level display
    /// </summary>
    protected abstract void updateLevelDisplay();

    /// <summary>
    /// Updates the health display
    /// </summary>
    protected abstract void updateHealthDisplay();

    /// <summary>
    /// Updates the attack display
    /// </summary>
    protected abstract void updateAttackDisplay();

    /// <summary>
    /// Update the skills display
    /// </summary>
    protected abstract void updateSkillsDisplay();

    /// <summary>
    /// Updates the card order display
    /// </summary>
    protected abstract void updateIndexDisplay();

    /// <summary>
    /// Updates the card status display
    /// </summary>
    protected abstract void updateCardStatusDisplay();

    /// <summary>
    /// Updates whether a card needs the activated or deactivated look
    /// </summary>
    protected abstract void updateActivationDisplay();

    /// <summary>
    /// Updates the banner (if any)
    /// </summary>
    protected abstract void updateBannerDisplay();

    /// <summary>
    /// Updates whether the player can touch the card
    /// </summary>
    protected abstract void updateTouchEnabled();

    protected abstract void updateColor();
    protected abstract void updateIsUncraftedDisplay();

    protected abstract void updateFragmentsDisplay();

    #endregion
}
