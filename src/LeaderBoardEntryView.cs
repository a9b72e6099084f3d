/*
 * Fills one leaderboard row from one of three sources: a ranked entry from service data, the local
 * player's own standing, or the player's guild in a guild war or siege. Each init method picks
 * between a points display and a PvP level and points progress bar. It does so by switching on one
 * and off the other, where the points display is the parent object of BattlePointsText. Optional
 * references such as Frame, NumberText, PlayerRankText, the portrait, badge and progress bar are
 * checked for null before use, while PlayerNameText and BattlePointsText are used directly.
 */
using UnityEngine;
using System;

public class LeaderboardEntryView : MonoBehaviour
{

    public tk2dSlicedSprite     Frame;
    public TMPro.TextMeshPro    NumberText;
    public TMPro.TextMeshPro    PlayerRankText;
    public TMPro.TextMeshPro    PlayerNameText;
    public GameObject           BattlePoints;
    public TMPro.TextMeshPro    BattlePointsText;
    public AssetPrefab BattlePointsIconAsset;
    public PvPXPProgressBar     PvPProgress;
    public LeaderCardSmall      LeaderPortrait;
    public tk2dSprite BadgeIcon;
    /// <summary>
    /// Backing field for IsPlayer; writing it directly skips the text recoloring that the property
    /// setter does.
    /// </summary>
    private bool _isPlayer;

    public ServiceRankLeaderboardData Rank { get; set; }

    /// <summary>
    /// Setting this colors the name, rank and points text yellow for true and white for false.
    /// </summary>
    public bool IsPlayer
    {
        get { return _isPlayer; }
        set
        {
            _isPlayer = value;
            PlayerNameText.color = _isPlayer ? Color.yellow : Color.white;
            PlayerRankText.color = _isPlayer ? Color.yellow : Color.white;
            BattlePointsText.color = _isPlayer ? Color.yellow : Color.white;
        }
    }

    /// <summary>
    /// Fills the row from one leaderboard entry. forOpponent picks the red frame sprite instead of
    /// the blue one. A non-null eventData shows the entry's Stat as points instead of the progress
    /// bar, but forGuildSiege set to true sends it down the progress bar path anyway.
    /// </summary>
    public void initialize(ServiceRankLeaderboardData data, ServiceEventData eventData = null, bool forOpponent = false, bool forGuildSiege = false)
    {
        if (Frame != null)
        {
            Frame.SetSprite(forOpponent ? "btn_red" : "btn_blue");
        }
        if (NumberText != null)
        {
            // The two rank fields use different formats: rank 3 gives "3." in NumberText and "#3"
            // in PlayerRankText.
            NumberText.text = data.Rank + ".";
        }
        if (PlayerRankText != null)
        {
            PlayerRankText.text = "#" + data.Rank;
        }
        PlayerNameText.text =  data.Name;

        // An entry whose commander has a non-zero CardID gets the leader portrait with the badge
        // hidden, as long as LeaderPortrait is assigned. Every other entry falls through to the
        // guild badge branch.
        if (data.Commander != null && data.Commander.CardID != 0 && LeaderPortrait != null)
        {
            LeaderPortrait.Init(data.Commander.BaseCard);
            LeaderPortrait.gameObject.SetActive(true);

            if (BadgeIcon != null)
            {
                BadgeIcon.gameObject.SetActive(false);
            }
        }
        // Guild Member
        else if (BadgeIcon != null)
        {
            // Looks up the guild icon by the entry's GuildIcon value and sets the badge sprite by
            // that icon's name.
            BadgeIcon.SetSprite(Managers.Guild.GetIcon(data.GuildIcon).Name);

            BadgeIcon.gameObject.SetActive(true);
            if (LeaderPortrait != null)
            {
                LeaderPortrait.gameObject.SetActive(false);
            }

        }

        // Hide Progress bar and show points for Holiday Event.
        if (eventData != null && !forGuildSiege)
        {
            if (PvPProgress != null)
            {
                PvPProgress.gameObject.SetActive(false);
            }

            // The parent of BattlePointsText is what gets shown or hidden for the points display,
            // not the text object itself.
            BattlePointsText.transform.parent.gameObject.SetActive(true);
            BattlePointsText.text = data.Stat;

            if (BattlePointsIconAsset != null && eventData.PointsAsset != null)
            {
                // Loads the event's points icon into the asset holder, passing "Prefabs/" and a
                // loading wheel prefab path as the other arguments.
                BattlePointsIconAsset.LoadAsset(eventData.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");                
            }

        }
        else
        {
            if (PvPProgress != null)
                PvPProgress.gameObject.SetActive(true);
            
            BattlePointsText.transform.parent.gameObject.SetActive(false);
            if (PvPProgress != null)
                PvPProgress.Init(data.Level, data.Points);
        }

        // Keeps the entry so callers can read it back through Rank.
        Rank = data;
        _isPlayer = false;
    }

    /// <summary>
    /// Fills the row for the local player from manager state rather than from an entry. With
    /// eventData the event's points and rank are shown; without it, arena PvP level, points and
    /// rank are used. A rank of 0 shows the localized "N/A", while rank 12 shows "12." and "#12".
    /// </summary>
    public void initializeForPlayer(ServiceEventData eventData = null)
    {
        // Hide Progress bar and show points for Holiday Event.
        if (eventData != null)
        {
            if (PvPProgress != null)
                PvPProgress.gameObject.SetActive(false);
            BattlePointsText.transform.parent.gameObject.SetActive(true);
            BattlePointsText.text = eventData.Points.ToString();

            if (BattlePointsIconAsset != null && eventData.PointsAsset != null)
            {
                BattlePointsIconAsset.LoadAsset(eventData.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
            }

            if (NumberText != null)
                NumberText.text = eventData.Rank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : eventData.Rank + ".";
            if (PlayerRankText != null)
                PlayerRankText.text = eventData.Rank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : "#" + eventData.Rank;
        }
        else
        {
            if (PvPProgress != null)
                PvPProgress.gameObject.SetActive(true);
            BattlePointsText.transform.parent.gameObject.SetActive(false);
            var playerPvPData = Managers.Arena.PlayerPvPData;
            if (PvPProgress != null)
                PvPProgress.Init(playerPvPData.Level, playerPvPData.Points);
            if (NumberText != null)
                NumberText.text = playerPvPData.Rank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : playerPvPData.Rank + ".";
            if (PlayerRankText != null)
                PlayerRankText.text = playerPvPData.Rank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : "#" + playerPvPData.Rank;
        }
        // The name always comes from the local player, whichever branch ran.
        PlayerNameText.text = Managers.Player.PlayerName;

        // Name and level is always from player
        var currentCommander = Managers.Deck.CurrentDeckCommander;
        // The portrait uses the current deck commander, looked up by its card ID.
        var currentCommanderCard = Managers.Card.GetCardByID(currentCommander.CardID);

        if (LeaderPortrait != null)
            LeaderPortrait.Init(currentCommanderCard);

        // Goes through the property, not the field, so the name, rank and points text turn yellow.
        IsPlayer = true;
    }

    /// <summary>
    /// Fills the row for the player's own guild. In guild war mode it returns with nothing changed
    /// when there is no current guild war; otherwise it shows guild war points and rank. In siege
    /// mode it shows the siege rank and hides the points display.
    /// </summary>
    public void initializeForPlayerGuild(bool isGuildWar = true)
    {
        if (Managers.GuildWar.CurrentGuildWar == null && isGuildWar)
            return;
        
        if (BadgeIcon != null)
        {
            BadgeIcon.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        }

        PlayerNameText.text = Managers.Guild.Guild.Name;

        // Leaderboard leader card or guild portrait should never be shown
        if (PvPProgress != null)
            PvPProgress.gameObject.SetActive(false);

        // Set Values for Guild War
        if (isGuildWar)
        {
            var currentEvidorGuildWarEvent = Managers.GuildWar.CurrentGuildWar;

            var guildWarData = currentEvidorGuildWarEvent.GuildWarData;

            BattlePointsText.gameObject.SetActive(true);
            BattlePointsIconAsset.gameObject.SetActive(true);
            BattlePointsText.transform.parent.gameObject.SetActive(true);
            // Points and rank both come from the current guild war's data.
            BattlePointsText.text = guildWarData.GuildPoints.ToString();

            if (BattlePointsIconAsset != null && currentEvidorGuildWarEvent.PointsAsset != null)
            {
                BattlePointsIconAsset.LoadAsset(currentEvidorGuildWarEvent.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
            }

            if (NumberText != null)
                NumberText.text = guildWarData.GuildRank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : guildWarData.GuildRank + ".";
            if (PlayerRankText != null)
                PlayerRankText.text = guildWarData.GuildRank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : "#" + guildWarData.GuildRank;
        }
        else
        {
            if (NumberText != null)
                NumberText.text = Managers.GuildSiege.GetSiegeRank() <= 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : Managers.GuildSiege.GetSiegeRank() + ".";
            if (PlayerRankText != null)
                PlayerRankText.text = Managers.GuildSiege.GetSiegeRank() <= 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : "#" + Managers.GuildSiege.GetSiegeRank();

            if (BattlePoints != null)
                BattlePoints.SetActive(false);
            // Hides the points text and icon objects directly, and the BattlePoints container as
            // well when it is assigned.
            BattlePointsText.gameObject.SetActive(false);
            BattlePointsIconAsset.gameObject.SetActive(false);
        }
    }

}
