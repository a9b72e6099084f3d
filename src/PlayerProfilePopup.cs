/*
 * Displays a player's profile: name, level and XP, PvP wins and rank, discovery counts, top
 * skills, card counts per rarity, leader card and guild. Init treats ID 0 or the player's own ID
 * as the local player and fills the view at once from local managers. For anyone else it requests
 * the profile from the server and fills the view in the callback; Loading stays up until
 * OnPlayerUpdate runs, and remains if the request fails. For the local player, clicking the leader
 * card opens a kept leader selection popup, and DECK_UPDATED messages refresh the card.
 */
using UnityEngine;
using LanviMex.Data;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Shows player profile. Shows own profile if userID is left at 0
/// </summary>
public class PlayerProfilePopup : Popup {

	public GameObject Loading;
    public GameObject Content;
    public TextMeshPro PlayerName;
    public TextMeshPro LevelText;

    public XPProgressBar LevelProgressBar;

    public tk2dSprite[] TopSkills;

    public TextMeshPro PvPWinsText;

    public PvPXPProgressBar PvPXPProgressBar;

    public TextMeshPro CombosDiscoveredText;
    public TextMeshPro CardsCollectedText;

    public GameObject CardArchiveButton;

    public TextMeshPro PlayerIdText;

    public LeaderCard PlayerLeader;

    public GameObject GuildInfo;

    public List<TextMeshPro> RarityCountTexts;

    public GameObject CardArchivePopupPrefab;

    private ServiceUserData _userData;
    private ServicePVPPlayerData _pvpData;
    private ServiceCardData _commanderData;
    private ServiceGuildData _guildData;

    /// <summary>
    /// Set in Init. It chooses between local manager data and a server request, and enables
    /// own-profile behavior.
    /// </summary>
    private bool IsPlayer = false;

    private LeaderSelectPopup _leaderSelectPopup;

    void Awake()
    {
        // This subscription is paired with the removal in OnDestroy.
        Messenger.AddListener("DECK_UPDATED", updateLeaderCard);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("DECK_UPDATED", updateLeaderCard);

        if (_leaderSelectPopup != null)
        {
            // The leader popup is kept alive across hides, so it is destroyed here together with
            // this popup.
            Destroy(_leaderSelectPopup.gameObject);
        }
    }

    public PlayerProfilePopup Init(int UserID = 0)
    {
        base.Init();

        IsPlayer = UserID == 0 || UserID == Managers.Player.UserID;

        Loading.SetActive(true);
        Content.SetActive(false);

        if (_leaderSelectPopup == null)
        {
            // Created once and reused on later Init calls.
            _leaderSelectPopup = Managers.Popup.Load<LeaderSelectPopup>(null).Init();
            _leaderSelectPopup.DontDestroyOnHide = true;
        }

        if (IsPlayer)
        {
            // Own profiles place the cards count at x 0.9 and show the archive button; other
            // profiles use 1.4 and hide the button.
            CardsCollectedText.transform.localPosition = new Vector3(0.9f, CardsCollectedText.transform.localPosition.y, CardsCollectedText.transform.localPosition.z);
            CardArchiveButton.SetActive(true);

            _userData = Managers.Player.UserData;
            _pvpData = Managers.Arena.PlayerPvPData;
            _commanderData = Managers.Deck.CurrentDeckCommander;
            _guildData = Managers.Guild.Guild;

            OnPlayerUpdate();
        }
        else
        {
            Managers.Player.GetPlayerProfile(UserID, (x) => {

                CardsCollectedText.transform.localPosition = new Vector3(1.4f, CardsCollectedText.transform.localPosition.y, CardsCollectedText.transform.localPosition.z);
                CardArchiveButton.SetActive(false);

                // On failure no data is stored and the view stays on Loading.
                if (x.Response.Result)
                {
                    _userData = x.UserData;
                    _pvpData = x.PVPData;
                    _commanderData = x.CommanderData;
                    _guildData = x.GuildData;

                    OnPlayerUpdate();
                } 
            });
        }

        return this;
    }

    public override void OnShow ()
    {
        base.OnShow ();
        // The leader card is refreshed on each show, since the deck can change while this popup is
        // hidden.
        if(IsPlayer)
            updateLeaderCard();
    }

    private void OnPlayerUpdate()
    {
        Loading.SetActive(false);
        Content.SetActive(true);

        PlayerName.text = _userData.Name;
        LevelProgressBar.Level = _userData.Level;
        LevelProgressBar.XP = _userData.XP;

        PvPWinsText.text = _pvpData.WinCount.ToString();
        PvPXPProgressBar.Init(_pvpData.Level, _pvpData.Points);

        CombosDiscoveredText.text = _userData.DiscoveredCombos.ToString();
        CardsCollectedText.text = _userData.DiscoveredCards.ToString();

        // Skill slots fill from the first entries of TopDeckSkills in enumeration order, and
        // surplus slots are hidden. For example, with three slots and two skills, the third slot's
        // parent is turned off.
        for (int i = 0; i < TopSkills.Length; i++)
        {
            if (i < _userData.TopDeckSkills.Count)
            {
                TopSkills[i].SetSprite(Managers.Card.getSkillIcon(_userData.TopDeckSkills.ElementAt(i).Key));
                TopSkills[i].transform.parent.gameObject.SetActive(true);
            }
            else
            {
                TopSkills[i].transform.parent.gameObject.SetActive(false);
            }
        }

        // Shows found over total, for example "12/80", replacing the plain counts set above.
        CombosDiscoveredText.text = _userData.DiscoveredCombos + "/" + Managers.Card.ComboCardCount;
        CardsCollectedText.text = _userData.DiscoveredCards.ToString() + "/" + Managers.Card.RegularCardCount;

        if(IsPlayer)
        {
            // Own profile reads the commander from the deck manager rather than _commanderData,
            // and the card opens the leader selection on click.
            PlayerLeader.Init(Managers.Deck.CurrentDeckCommander.BaseCard , Managers.Deck.CurrentDeckCommander.Level);
            PlayerLeader.SetOnClick(() => ShowLeaderSelectPopup());

        }
        else
        {
            PlayerLeader.Init(_commanderData.BaseCard, _commanderData.Level);
            PlayerLeader.SetOnClick(null);
        }

        // Text q shows rarity q + 1, so index 0 is rarity 1. A rarity missing from the dictionary
        // shows 0, because TryGetValue sets the out value to its default.
        for (int q = 0; q < RarityCountTexts.Count; q++)
        {
            int Count = 0;
            _userData.CardsByRarity.TryGetValue(q + 1, out Count);
            RarityCountTexts[q].text = Count.ToString();
        }

        PlayerIdText.text = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Player ID:", string.Empty)+ " " + _userData.UserID;

        // Guild info is hidden when there is no guild. Otherwise its name and badge, looked up
        // from the guild's icon, fill the child objects.
        if (_guildData != null)
        {
            GuildInfo.SetActive(true);
            GuildInfo.transform.FindChild("Text").GetComponent<TextMeshPro>().text = _guildData.Name;
            GuildInfo.transform.FindChild("Badge").GetComponent<tk2dSprite>().SetSprite(Managers.Guild.GetIcon(_guildData.Icon).Name);
        }
        else
        {
            GuildInfo.SetActive(false);
        }
    }

    public void ShowLeaderSelectPopup()
    {
        _leaderSelectPopup.Show();
    }

    private void updateLeaderCard()
    {
        var data = Managers.Deck.CurrentDeckCommander;
        // Looks the card up by ID from the current commander and keeps its level.
        var card = Managers.Card.GetCardByID(data.CardID);
        PlayerLeader.Init(card, data.Level);
    }

    public void OnGuildClick()
    {
        // Does nothing for a player without a guild.
        if (_guildData != null)
        {
            Managers.Popup.Load<GuildDetailsPopup>(null).Init(_guildData.GuildID).Show();
        }
    }

    public void ShowCardArchive()
    {
        var popup = Managers.Popup.Load<CardArchivePopup>(CardArchivePopupPrefab);
        // The same archive prefab is used for both buttons, initialized with 0 here and 1 in
        // ShowComboArchive.
        popup.Init(0).Show();
    }

    public void ShowComboArchive()
    {
        var popup = Managers.Popup.Load<CardArchivePopup>(CardArchivePopupPrefab);
        popup.Init(1).Show();
    }
}
