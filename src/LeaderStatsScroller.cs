/*
 * Pages through the current deck commander's stats one level at a time, from its present level up
 * to its max level. It also shows the gold cost to upgrade to the level on screen. UpdateLeader
 * opens on the next level, and the previous and next handlers step the shown level by one through
 * ShowStatsForLevel. Health and skill values that differ from the commander's present level are
 * highlighted.
 */
using UnityEngine;
using LanviMex.Data;
using TMPro;

public class LeaderStatsScroller : MonoBehaviour {

    public GameObject           PreviousButton;
    public GameObject           NextButton;

    public TMPro.TextMeshPro    LevelText;
    public TMPro.TextMeshPro    HealthLabelText;
    public TMPro.TextMeshPro    HealthValueText;
    public SkillDisplay[]       Skills;
    public GameObject           UpgradeButton;

    // It was 2 text mesh per gold prices 1 sets  in unity editor for showing new values with different color
    public TMPro.TextMeshPro[]  UpgradeCostTexts; 
    public Transform[]          SalvagePointsIcons;
    public ServiceDeckCardData  CurrentLeader { get; private set; }
    public int                  CurrentLevel { get; private set; }
    public int                  CurrentUpgradeCost { get; private set; }

    void Start()
    {
        UpdateLeader();
    }

	/// <summary>
	/// A commander at level 4 of 10 opens on level 5; one already at 10 of 10 opens on level 10.
	/// </summary>
	public void UpdateLeader() {
        CurrentLeader = Managers.Deck.CurrentDeckCommander; 

        int showLevel; 
        if (CurrentLeader.Level < CurrentLeader.MaxLevel) {
            showLevel = CurrentLeader.Level + 1; 
        } else {
            showLevel = CurrentLeader.MaxLevel; 
        }

        ShowStatsForLevel(showLevel); 
    }

    /// <summary>
    /// Paging is bounded only by the buttons: Previous shows only above the present level and Next
    /// only below max. The level passed in is not clamped here.
    /// </summary>
    public void ShowStatsForLevel(int level)
    {
        CurrentLevel = level;

        // Compare with current leader level.
        var shownLeaderStats = Managers.Card.GetCardStats(Managers.Deck.CurrentDeckCommander.CardID, CurrentLevel);
        var currentLeaderStats = Managers.Card.GetCardStats(Managers.Deck.CurrentDeckCommander.CardID, CurrentLeader.Level);

        PreviousButton.SetActive(CurrentLevel > CurrentLeader.Level);
        NextButton.SetActive(CurrentLevel < CurrentLeader.MaxLevel);
        LevelText.text = CurrentLevel > CurrentLeader.Level ? 
            "Level " + CurrentLevel + " Upgraded Stats" : 
            "Level " + CurrentLevel + " Stats";
        UpgradeButton.SetActive(CurrentLevel > CurrentLeader.Level);

        HealthValueText.text = shownLeaderStats.Health.ToString();
        // Yellow when the health at the shown level differs from the present level's health.
        HealthValueText.color = shownLeaderStats.Health != currentLeaderStats.Health ? Color.yellow : Color.white;
        HealthLabelText.color = HealthValueText.color;

        // Reset skills first.
        for (var i = 0; i < Skills.Length; ++i)
        {
            Skills[i].gameObject.SetActive(false);
        }

        // Assumes the Skills array has at least as many displays as the shown level has skills.
        for (var i = 0; i < shownLeaderStats.Skills.Count; ++i)
        {
            Skills[i].gameObject.SetActive(true);
            Skills[i].Init(shownLeaderStats.Skills[i]);

            // Compare to see which skill changed.
            var currentLevelSkillX = -1;
            for (var j = 0; j < currentLeaderStats.Skills.Count; ++j)
            {
                if (currentLeaderStats.Skills[j].SkillID == shownLeaderStats.Skills[i].SkillID)
                {
                    // If a skill ID appears more than once, the last match wins.
                    currentLevelSkillX = currentLeaderStats.Skills[j].X;
                }
            }

            Skills[i].IsHighlighted = currentLevelSkillX != shownLeaderStats.Skills[i].X;
        }

        var card = Managers.Card.GetCardByID(CurrentLeader.CardID);
        // The cost depends on card rarity and on the from and to levels; viewing the present level
        // gives the cost between equal levels.
        CurrentUpgradeCost = Managers.Card.GetCardUpgradeCost(card.Rarity, CurrentLeader.Level, CurrentLevel);
        foreach (var upgradeCostText in UpgradeCostTexts)
        {
            upgradeCostText.text = CurrentUpgradeCost.ToString();
        }
        foreach (var salvagePointsIcon in SalvagePointsIcons)
        {
            // Places the icon at x = 1.0 for a one-digit cost and 0.84 otherwise, so a cost of 9
            // uses 1.0 and a cost of 25 uses 0.84.
            salvagePointsIcon.localPosition = new Vector3(
                CurrentUpgradeCost < 10 ? 1.0f : 0.84f,
                salvagePointsIcon.localPosition.y,
                salvagePointsIcon.localPosition.z
            );
        }
    }

    public void ShowStatsForPreviousLevel()
    {
        ShowStatsForLevel(CurrentLevel-1);
    }

    public void ShowStatsForNextLevel()
    {
        ShowStatsForLevel(CurrentLevel+1);
    }

}
