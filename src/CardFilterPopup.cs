/*
 * Models a card filter and the popup that edits it. CardFilter keeps five lists and IsMatch
 * requires every non-empty list to be satisfied, while an empty list places no limit on that
 * property. The popup ties each toggle button to a filter value through the button's name: names
 * of rarity, fusion and show buttons are parsed as integers, and trait and skill buttons are named
 * by their IDs. Init switches every toggle off and then turns on those named in the given filter,
 * building the trait and skill buttons only once. ApplyFilter reads the toggles into a new filter,
 * passes it to the callback and hides, and ClearFilter switches everything off first, so it
 * delivers an empty filter that matches every card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanviMex.Utils;

public class CardFilter {
    public List<int> Rarities = new List<int>();
    public List<string> Traits = new List<string>();
    public List<int> Fusions = new List<int>();
    public List<int> Shows = new List<int>();
    public List<string> Skills = new List<string>();


    /// <summary>
    /// Checks run in a fixed order and stop at the first failure. For example, with Rarities {3}
    /// and Traits {"a","b"}, a rarity 3 card carrying trait "b" passes, and a rarity 2 card fails
    /// at the first check.
    /// </summary>
    public Boolean IsMatch(ServiceCardData card) {
        if (this.Rarities.Count > 0 && !this.Rarities.Contains(card.Stats.Rarity)) {
            return false;
        }
        // Traits and skills need only one shared value between the filter and the card, not all of
        // them.
        if (this.Traits.Count > 0 && !this.Traits.Any(x => card.BaseCard.Traits.Any(y => y == x))) {
            return false;
        }
        if (this.Fusions.Count > 0 && !this.Fusions.Contains(card.Stats.FusionLevel)) {
            return false;
        }
        if (this.Shows.Count > 0 && !this.Shows.Contains(card.BaseCard.Type)) {
            return false;
        }
        if (this.Skills.Count > 0 && !this.Skills.Any(x => card.Stats.Skills.Any(y => y.SkillID == x) )) {
            return false;
        }
        return true;
    }
}

public class CardFilterPopup : Popup {
    public GameObject CardFilterToggleButtonPrefab;

    public tk2dUIToggleButton[] Rarities;
    public tk2dUIToggleButton[] Fusions;
    public tk2dUIToggleButton[] Shows;

    public tk2dUIScrollableArea TraitsScrollPane;
    public tk2dUILayoutContainerSizer TraitsRow1;
    public tk2dUILayoutContainerSizer TraitsRow2;
    public tk2dUIToggleButton[] Traits { get; private set; }

    public tk2dUIScrollableArea SkillsScrollPane;
    public tk2dUILayoutContainerSizer SkillsRow1;
    public tk2dUILayoutContainerSizer SkillsRow2;
    public tk2dUIToggleButton[] Skills { get; private set; }

    private CardFilter _filter;
    private Action<CardFilter> _OnAction;

    public CardFilterPopup Init(CardFilter filter = null) {
        base.Init();

        // Only reads the given filter; ApplyFilter always builds a new one, so the caller's object
        // is never changed here.
        this._filter = filter != null ? filter : new CardFilter();

        //Rarities==================================================
        foreach (tk2dUIToggleButton button in Rarities) {
            button.IsOn = false;
        }
        foreach (int rarity in _filter.Rarities) {
            foreach (tk2dUIToggleButton buttonToTurnOn in Rarities) {
                // Buttons are matched by name text, so a filter value with no button of that name
                // is ignored; break stops at the first match.
                if (buttonToTurnOn.name == rarity.ToString()) {
                    buttonToTurnOn.IsOn = true;
                    break;
                }
            }
        }
        //Fusions==================================================
        foreach (tk2dUIToggleButton button in Fusions) {
            button.IsOn = false;
        }
        foreach (int fusion in _filter.Fusions) {
            foreach (tk2dUIToggleButton buttonToTurnOn in Fusions) {
                if (buttonToTurnOn.name == fusion.ToString()) {
                    buttonToTurnOn.IsOn = true;
                    break;
                }
            }
        }
        //Shows==================================================
        foreach (tk2dUIToggleButton button in Shows) {
            button.IsOn = false;
        }
        foreach (int show in _filter.Shows) {
            foreach (tk2dUIToggleButton buttonToTurnOn in Shows) {
                if (buttonToTurnOn.name == show.ToString()) {
                    buttonToTurnOn.IsOn = true;
                    break;
                }
            }
        }

        //Traits==================================================
        //load all traits if have haven't already
        if (this.TraitsRow1.ItemCount == 0) {
            var traits = Managers.Card.getAllTraitIDs();
            this.Traits = new tk2dUIToggleButton[traits.Count];
            for (int i = 0; i < traits.Count; i++) {
                var traityThing = ((GameObject)Instantiate(this.CardFilterToggleButtonPrefab)).GetComponent<tk2dUIToggleButton>();
                traityThing.name = traits[i];
                var s = new List<string>();
                // Three sprite names are passed in this order: the centered icon, the plain icon
                // and a placeholder.
                s.Add(Managers.Card.GetTraitByID(traits[i]).Icon + "_centered");
                s.Add(Managers.Card.GetTraitByID(traits[i]).Icon);
                s.Add("placeholderSkillIcon");
                ScreenUtil.SetSprite(traityThing.transform.FindChild("Button").FindChild("Icon").GetComponent<tk2dSprite>(), s);
                // Even indexes go to the top row and odd ones to the bottom, so with 5 traits row
                // 1 holds 0, 2 and 4 and row 2 holds 1 and 3; the scroll length is the width of
                // the wider row.
                if (i % 2 == 0) {
                    this.TraitsRow1.AddLayout(traityThing.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                } else {
                    this.TraitsRow2.AddLayout(traityThing.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                }
                this.Traits[i] = traityThing;
            }
            this.TraitsRow1.Refresh();
            this.TraitsRow2.Refresh();
            this.TraitsScrollPane.ContentLength = Mathf.Max(this.TraitsRow1.GetInnerSize().x, this.TraitsRow2.GetInnerSize().x);
        }

        foreach (tk2dUIToggleButton button in Traits) {
            button.IsOn = false;
        }
        foreach (string trait in _filter.Traits) {
            foreach (tk2dUIToggleButton buttonToTurnOn in Traits) {
                if (buttonToTurnOn.name == trait) {
                    buttonToTurnOn.IsOn = true;
                    break;
                }
            }
        }

        //Skills==================================================
        //load all skills if have haven't already
        if (this.SkillsRow1.ItemCount == 0) {
            var skills = Managers.Card.getAllSkillIDs(false);
            this.Skills = new tk2dUIToggleButton[skills.Count];
            for (int i = 0; i < skills.Count; i++) {
                var skillyThing = ((GameObject)Instantiate(this.CardFilterToggleButtonPrefab)).GetComponent<tk2dUIToggleButton>();
                skillyThing.name = skills[i];
                var s = new List<string>();
                s.Add(Managers.Card.GetSkillTypeByID(skills[i]).Icon + "_centered");
                s.Add(Managers.Card.GetSkillTypeByID(skills[i]).Icon);
                s.Add("placeholderSkillIcon");
                ScreenUtil.SetSprite(skillyThing.transform.FindChild("Button").FindChild("Icon").GetComponent<tk2dSprite>(), s);
                if (i % 2 == 0) {
                    this.SkillsRow1.AddLayout(skillyThing.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                } else {
                    this.SkillsRow2.AddLayout(skillyThing.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                }
                this.Skills[i] = skillyThing;
            }
            this.SkillsRow1.Refresh();
            this.SkillsRow2.Refresh();
            this.SkillsScrollPane.ContentLength = Mathf.Max(this.SkillsRow1.GetInnerSize().x, this.SkillsRow2.GetInnerSize().x);
        }

        foreach (tk2dUIToggleButton button in this.Skills) {
            button.IsOn = false;
        }
        foreach (var skill in _filter.Skills) {
            foreach (tk2dUIToggleButton buttonToTurnOn in this.Skills) {
                if (buttonToTurnOn.name == skill) {
                    buttonToTurnOn.IsOn = true;
                    break;
                }
            }
        }

        return this;
    }

    /// <summary>
    /// Everything is switched off before ApplyFilter runs, so the callback gets an empty filter
    /// that matches every card.
    /// </summary>
    public void ClearFilter() {
        foreach (tk2dUIToggleButton button in Rarities) {
            button.IsOn = false;
        }
        foreach (tk2dUIToggleButton button in Fusions) {
            button.IsOn = false;
        }
        foreach (tk2dUIToggleButton button in Shows) {
            button.IsOn = false;
        }
        foreach (tk2dUIToggleButton button in Traits) {
            button.IsOn = false;
        }
        foreach (tk2dUIToggleButton button in Skills) {
            button.IsOn = false;
        }
        ApplyFilter();
    }

    public void ApplyFilter() {
        // A fresh filter each time means values turned off in the UI cannot linger from an earlier
        // filter.
        this._filter = new CardFilter();
        foreach (tk2dUIToggleButton button in this.Rarities) {
            if (button.IsOn) {
                // Rarity, fusion and show buttons must be named with a decimal integer, because
                // int.Parse throws FormatException on any other name.
                this._filter.Rarities.Add(int.Parse(button.name));
            }
        }
        foreach (tk2dUIToggleButton button in this.Fusions) {
            if (button.IsOn) {
                this._filter.Fusions.Add(int.Parse(button.name));
            }
        }
        foreach (tk2dUIToggleButton button in this.Shows) {
            if (button.IsOn) {
                this._filter.Shows.Add(int.Parse(button.name));
            }
        }
        foreach (tk2dUIToggleButton button in this.Traits) {
            if (button.IsOn) {
                this._filter.Traits.Add(button.name);
            }
        }
        foreach (tk2dUIToggleButton button in this.Skills) {
            if (button.IsOn) {
                this._filter.Skills.Add(button.name);
            }
        }
        // The callback receives the new filter before the popup hides.
        OnAction();
        Hide();
    }

    public void SetOnAction(Action<CardFilter> callback) {
        this._OnAction = callback; //cached action, can be executed on button click
    }
    private void OnAction() {
        if (this._OnAction != null) {
            this._OnAction(this._filter);
        }
    }
}
