/*
 * Shows a leader card in a popup: an animated island figure next to a details panel with logo,
 * description, level, health, skills, defense card and XP bar. Init sets all three card-data
 * fields to the given card and picks the pop style based on whether a source island was passed.
 * Refresh then draws the panel from _cardData, marking values in yellow when they differ from
 * _initialCardData or _prevLevelCardData. NextLevel and PreviousLevel swap in a newly built level
 * and redraw. PopInAnimation and PopOutAnimation fly the island between the source island's spot
 * and the popup while the details slide in from the right and back out.
 */
using UnityEngine;
using System;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class LeaderInfoPopup : Popup
{
    //components
    public LeaderIsland Island;
    public GameObject IslandContainer;
    public GameObject Details;
    public tk2dUILayoutContainerSizer ItemList;
    public tk2dSprite Logo;
    public TextMeshPro Description;
    public GameObject Level;
    public TextMeshPro LevelText;
    public TextMeshPro HealthText;
    public tk2dSprite HealthIcon;
    public GameObject[] Skills;
    public GameObject DefenseCard;
    public HeroXPProgressBar XPProgress;

    //optional components
    public GameObject PreviousLevelButton;
    public GameObject NextLevelButton;

    /// <summary>
    /// Island on the underlying screen that was tapped to open the popup. It is hidden while the
    /// popup is open and serves as the start and end point of the island flight.
    /// </summary>
    private LeaderIsland _sourceIsland;
    /// <summary>
    /// Level the popup opened at. Refresh shows the level number in yellow whenever the displayed
    /// level differs from it.
    /// </summary>
    private ServiceCardData _initialCardData;
    /// <summary>
    /// Level currently on display; NextLevel and PreviousLevel replace it with a new object rather
    /// than changing it.
    /// </summary>
    private ServiceCardData _cardData;
    /// <summary>
    /// Baseline for the health and skill highlights. It is the same object as _cardData at or below
    /// the opening level, so nothing lights up there.
    /// </summary>
    private ServiceCardData _prevLevelCardData;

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

    /// <summary>
    /// Display defaults. Refresh reads these flags and runs inside Init, so flags changed after
    /// Init take effect only on the next level step.
    /// </summary>
    public LeaderInfoPopup()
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
    /// Returns this so it can be chained after loading. All three data fields start as the same
    /// instance, so the first Refresh highlights no value.
    /// </summary>
    public LeaderInfoPopup Init(ServiceCardData cardData, LeaderIsland SourceIsland = null)
    {
        base.Init();

        _initialCardData = cardData;
        _cardData = cardData;
        _prevLevelCardData = cardData;
        _sourceIsland = SourceIsland;

        //init the island
        Island.Init(Managers.Card.GetCardByID(cardData.CardID), cardData.Level, _sourceIsland == null ? 0 : _sourceIsland.island);

        // Without a source island, the popup uses PopSettle with the island visible and the
        // details in place. With one, it switches to Custom with swipe sounds, hides the island
        // until PopInAnimation places it, and parks the details 8 units right, where the slide-in
        // starts.
        if (SourceIsland == null)
        {
            PopAnimation = TPopAnimation.PopSettle;
            Island.gameObject.SetActive(true);
            Details.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        }
        else
        {
            PopAnimation = TPopAnimation.Custom;
            ShowSound = "UI/lanvimex_swipe";
            HideSound = "UI/lanvimex_swipe";
            Island.gameObject.SetActive(false);
            Details.transform.localPosition = new Vector3(8.0f, 0.0f, 0.0f);
        }

        // Copy locked state from source island
        if (_sourceIsland) 
        {
            Island.IsLocked = _sourceIsland.IsLocked;
        }

        // Must come after Island.Init, because Refresh reaches into Island.Portrait to toggle its
        // collider.
        Refresh();

        return this;
    }

    public void OnIslandClick()
    {
        // Runs as a coroutine on this popup's MonoBehaviour.
        StartCoroutine(Island.ShowExpression(LeaderIsland.Expression.victory, 2));
    }

    /// <summary>
    /// Builds the flow without playing it. Both chains are inserted at time 0, so island and
    /// details animate together for 0.25 s in total.
    /// </summary>
    public override AbstractGoTween PopInAnimation()
    {
        StartCoroutine(Island.ShowExpression(LeaderIsland.Expression.victory, 1));

        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        //animate the island from source island to popup
        Go.killAllTweensWithTarget(Island.transform);

        // The source island is hidden and the popup island takes its x and y, keeping the z of its
        // own parent. Its local scale is the source's lossyScale divided by the parent's
        // localScale: a source at 0.6 under a parent scaled 2 gives 0.3.
        if (_sourceIsland != null)
        {
            _sourceIsland.gameObject.SetActive(false);
            Island.transform.position = new Vector3(_sourceIsland.transform.position.x, _sourceIsland.transform.position.y, Island.transform.parent.position.z);
            Island.transform.localScale = new Vector3(_sourceIsland.transform.lossyScale.x / Island.transform.parent.localScale.x, _sourceIsland.transform.lossyScale.y / Island.transform.parent.localScale.y, _sourceIsland.transform.lossyScale.z / Island.transform.parent.localScale.z);
        }
        else
        {
            // Without a source, the island starts at the world origin at half size.
            Island.transform.position = Vector3.zero;
            Island.transform.localScale = Vector3.one * 0.5f;
        }
        Island.gameObject.SetActive(true);

        // The island overshoots to 1.1 in 0.15 s, then settles at 1.0 in 0.1 s, ending at its
        // container's local origin.
        var islandPop = new GoTweenChain();
        islandPop.autoRemoveOnComplete = true;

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

        // The details move from where Init left them (x 8 or 0) to x -1, then settle at (0, -0.1).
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

    /// <summary>
    /// Mirrors PopInAnimation: both chains start at 0 and run 0.25 s, and the flow is returned
    /// unplayed.
    /// </summary>
    public override AbstractGoTween PopOutAnimation()
    {
        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        //animate the island from popup back to source island
        Go.killAllTweensWithTarget(Island.transform);

        var islandPop = new GoTweenChain();
        islandPop.autoRemoveOnComplete = true;

        // Checks the transform as well as the island before reading its position.
        bool hasSourceIsland = _sourceIsland != null && _sourceIsland.transform != null;
        Vector3 islandPosition = hasSourceIsland ? new Vector3(_sourceIsland.transform.position.x, _sourceIsland.transform.position.y, Island.transform.parent.position.z) : Vector3.zero;
        // Same size-matching scale as in PopInAnimation. Without a source, the island shrinks back
        // to half size at the origin.
        Vector3 islandScale = hasSourceIsland ? new Vector3(_sourceIsland.transform.lossyScale.x / Island.transform.parent.localScale.x, _sourceIsland.transform.lossyScale.y / Island.transform.parent.localScale.y, _sourceIsland.transform.lossyScale.z / Island.transform.parent.localScale.z) : Vector3.one * 0.5f;

        // The source island's visibility is set only after the flight ends, so the two islands
        // never show at once. ShowSourceIslandOnClose false leaves it hidden.
        islandPop.setOnCompleteHandler(
            (a) =>
            {
                if (_sourceIsland != null)
                {
                    _sourceIsland.gameObject.SetActive(ShowSourceIslandOnClose);
                }
                Island.gameObject.SetActive(false);
            }
        );
        // A quick grow to 1.1, then a 0.15 s shrink and move onto the source island.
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

        // The details nudge left to x -1, then leave to x 8, the same off-screen spot Init uses.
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
    /// Toggles the optional parts first, then fills each one only if its object is active, so
    /// hidden parts are not looked up.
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
            Description.text = _cardData.BaseCard.Desc;
        }

        //update the level
        if (Level.gameObject.activeSelf)
        {
            // The level turns yellow when it differs from the opening level: opened at 3 and
            // stepped to 5, it shows a yellow 5, and stepping back to 3 clears it.
            bool highlight = _cardData.Level != _initialCardData.Level;
            string levelText = LocalizationUtil.LocalizeUI("Level:") + " ";
            if (highlight) levelText += "<color=yellow>";
            levelText += _cardData.Level;
            if (highlight) levelText += "</color>";
            LevelText.text = levelText;
        }

        // Health is compared with the baseline, not the opening level. At levels above the opening
        // one, this flags a change from the level just below; at or below it, both sides match and
        // nothing is flagged.
        bool highlightHealth = _cardData.Stats.Health != _prevLevelCardData.Stats.Health;
        string healthText = LocalizationUtil.LocalizeUI("Max Health") + " ";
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
            // Slots beyond the card's skill count are hidden. A card with 2 skills and 4 slots
            // fills slots 0 and 1 and turns off 2 and 3.
            for (int i = 0; i < Skills.Length; i++)
            {
                if (_cardData.Stats.Skills.Count <= i)
                {
                    Skills[i].SetActive(false);
                    continue;
                }

                var cardSkill = _cardData.Stats.Skills[i];
                var skillType = Managers.Card.GetSkillTypeByID(cardSkill.SkillID);

                ScreenUtil.SetSprite(Skills[i].transform.FindChild("Icon").GetComponent<tk2dSprite>(), skillType.Icon, "placeholderSkillIcon");
                // The two modifier badges are shown or hidden separately from the skill's own
                // flags.
                Skills[i].transform.FindChild("Modifier").gameObject.SetActive(_cardData.Stats.Skills[i].HasTraitModifier);
                Skills[i].transform.FindChild("IPModifier").gameObject.SetActive(_cardData.Stats.Skills[i].HasIPModifier);

                string titleText = Managers.Card.getCardSkillName(cardSkill);
                string titleTTText = titleText.ToUpper();

                int newSkillValue = Managers.Card.getCardSkillValue(_cardData, cardSkill.SkillID);

                // The value is added only when positive; a zero-value skill shows just its name.
                if (newSkillValue > 0)
                {
                    // The value goes yellow if it rose against the baseline. The whole name goes
                    // yellow if the baseline lacks the skill, as when stepping from 3 to 4 unlocks
                    // it.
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
                // The body text is set even when no value was added.
                Skills[i].transform.FindChild("TitleText").GetComponent<TextMeshPro>().text = titleText;
                Skills[i].transform.FindChild("BodyText").GetComponent<TextMeshPro>().text = Managers.Card.getSkillDisplay(cardSkill, false);
            }
        }

        //update the taunt
        Island.Portrait.GetComponent<BoxCollider>().enabled = ShowTaunt;

        //update the defense card
        DefenseCard.SetActive(ShowDefenseCard && _cardData.BaseCard.DefenseCardID != 0);

        //update xp progress
        if (ShowXPProgress)
        {
            // The bar shows the player's owned commander progress, not the previewed level.
            ServiceDeckCommanderData commander = Managers.Deck.GetCommander(_cardData.CardID);
            if (commander != null)
            {
                XPProgress.Init(commander.Level, commander.XP, Managers.Card.GetCardByID(_cardData.CardID).maxLevel);
            }
            else
            {
                // With no owned commander, the bar is reset to level 1 with 0 XP and hidden.
                XPProgress.Init(1, 0, 0);
                XPProgress.gameObject.SetActive(false);
            }
        }
        else
        {
            XPProgress.gameObject.SetActive(false);
        }

        // Level switching buttons
        if (PreviousLevelButton != null) PreviousLevelButton.SetActive(_cardData.Level > 1);
        // The buttons hide at the ends of the range, level 1 and the card's max level.
        if (NextLevelButton != null) NextLevelButton.SetActive( _cardData.Level < _cardData.MaxLevel );

        // Called last, after slots and parts have been shown or hidden.
        ItemList.Refresh();
    }

    /// <summary>
    /// Does nothing at Stats.MaxLevel. The new data is built from the card ID and level alone, so
    /// the opening card's other state is not carried over.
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
        // Above the opening level, the baseline is one level lower; otherwise it is the shown data
        // itself. Opened at 2: Next to 3 compares with 2 and highlights the gains; Previous back
        // to 2 compares 2 with itself and clears them.
        _prevLevelCardData = _cardData.Level > _initialCardData.Level ? new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1)) : _cardData;

        Refresh();
    }

    /// <summary>
    /// Does nothing at level 1. The Mathf.Max below keeps the new level at 1 or more.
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
        // Same baseline rule as NextLevel, so stepping down to or below the opening level removes
        // the highlights.
        _prevLevelCardData = _cardData.Level > _initialCardData.Level ? new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1)) : _cardData;

        Refresh();
    }

    /// <summary>
    /// Clears running tweens on the icon first, so rapid steps restart the pulse instead of
    /// stacking. The icon grows to 1.5 over 0.1 s, holds, and returns to 1.0 from 0.2 to 0.3 s.
    /// Unlike the pop flows, it plays right away.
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
    /// Opens a level-1 card popup for the defense card and passes on the display flags.
    /// </summary>
    public void OnDefenseCardClick()
    {
        CardInfoPopup cardPopup = Managers.Popup.Load<CardInfoPopup>().Init(new ServiceCardData(_cardData.BaseCard.DefenseCardID, 1));
        cardPopup.ShowLevel = ShowLevel;
        cardPopup.ShowLogo = ShowLogo;
        cardPopup.ShowDescription = ShowDescription;

        // Saved so the custom fly animation can be restored after the card popup closes.
        var popAnim = this.PopAnimation;

        // While the card popup is up, this one hides with PopSettle rather than flying its island
        // back to the source.
        cardPopup.setOnShow((a) =>
        {
            this.PopAnimation = LeaderInfoPopup.TPopAnimation.PopSettle;
            this.Hide();
        });

        // When the card popup hides, this popup shows again. The saved animation is restored only
        // after it has appeared, so a later close uses the original style.
        cardPopup.setOnHide((a) =>
        {
            this.setOnAfterShow((b) => { this.PopAnimation = popAnim; });
            this.Show();
        });

        cardPopup.Show();
    }
}
