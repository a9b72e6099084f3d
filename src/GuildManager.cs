/*
 * Keeps the player's guild state on the client: the guild, pending invites, guild bonus and icon
 * tables, guild creation requirements and a character token. All of this is filled in by
 * OnAPIResponse from server responses. The request methods only start service coroutines and pass
 * their callbacks through. The one exception is LeaveGuild, which clears Guild itself when the
 * server reports success. After parsing, one MY_GUILD_UPDATED broadcast tells listeners that guild
 * data changed, and CHARACTER_TOKEN_UPDATED fires separately when the stored token changes.
 * Startup subscribes to character token requests and Shutdown removes that same listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DorvaDex.Data;
using UnityEngine;

public class GuildManager : GameManager
{
    public ServiceGuildData Guild { get; private set; }
    public List<ServiceGuildInviteData> Invites { get; private set; }

    public int CreateGuildLevelReq { get; private set; }
    public int CreateGuildCost { get; private set; }

    /// <summary>
    /// Guild becomes null when a response carries a guild with ID 0, so this check is false both
    /// for players who never had a guild and for players the server reports as guildless.
    /// </summary>
    public bool PlayerHasGuild { get { return Guild != null; } }

    /// <summary>
    /// Set only when a "faction" field is parsed. It is the member entry whose UserID matches the
    /// current player, or null when there is no guild or no matching entry.
    /// </summary>
    public ServiceGuildMemberData PlayerMemberData { get; private set; }
    public bool PlayerIsLeader { get { return IsLeader(PlayerMemberData); } }
    public bool PlayerIsOfficer { get { return IsOfficer(PlayerMemberData); } }

    public List<ServiceGuildBonusData> GuildBonus { get; private set; }
    public List<ServiceGuildIconData> GuildIcons { get; private set; }

    /// <summary>
    /// Starts as null. After the first character_token response it holds either the accepted token
    /// or an empty string.
    /// </summary>
    public string CharacterToken { get; private set; }

    public override void Startup()
    {
        Messenger.AddListener("CHARACTER_TOKEN_REQUEST", OnCharacterTokenRequest);

        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        Messenger.RemoveListener("CHARACTER_TOKEN_REQUEST", OnCharacterTokenRequest);

        _status = TManagerStatus.Shutdown;
    }

    /// <summary>
    /// The callback does nothing with the response, so this handler by itself changes no local
    /// state.
    /// </summary>
    private void OnCharacterTokenRequest()
    {
        GetNewCharacterToken(response =>
        {
        });
    }

    #region Data Parsing
    /// <summary>
    /// Each field is handled on its own, so a response that carries only some fields leaves the
    /// other properties untouched. dataChanged collects whether any guild field appeared, so
    /// MY_GUILD_UPDATED is broadcast at most once per response. The character_token branch does not
    /// set it.
    /// </summary>
    public override void OnAPIResponse(JSONObject json)
    {
        var dataChanged = false;

        if (json.HasField("guild_bonus"))
        {
            GuildBonus = json.ToJSONList<ServiceGuildBonusData>("guild_bonus");
            dataChanged = true;
        }

        if (json.HasField("guild_icons"))
        {
            GuildIcons = json.ToJSONList<ServiceGuildIconData>("guild_icons");
            dataChanged = true;
        }

        if (json.HasField("faction"))
        {
            Guild = new ServiceGuildData(json.GetField("faction"));

            // A guild object with ID 0 is stored as null, so PlayerHasGuild and GetMember treat it
            // as no guild.
            if(Guild.GuildID == 0)
            {
                Guild = null;
            }

            // The creation level requirement and cost are read only while they are still 0. Once a
            // response stores a non-zero value, later responses cannot change it.
            if(CreateGuildLevelReq == 0)
            {
                CreateGuildLevelReq = json.ToJSONInt("guild_level_req");
            }

            if(CreateGuildCost == 0)
            {
                CreateGuildCost = json.ToJSONInt("guild_cost");
            }

            // This runs after Guild is replaced, so the lookup uses the new member list. When
            // Guild was just set to null, the result is null.
            PlayerMemberData = GetMember(Managers.Player.UserID);

            dataChanged = true;
        }

        if (json.HasField("faction_invites"))
        {
            Invites = json.ToJSONList<ServiceGuildInviteData>("faction_invites");
            dataChanged = true;
        }

        if(json.HasField("character_token"))
        {
            var token = json.ToJSONString("character_token");
            // The token is passed on to the Kongregate API only when the API exists, is ready, and
            // the token is neither empty nor "0". In every other case the token is stored locally
            // as an empty string.
            if (KongregateAPI.GetAPI() != null && KongregateAPI.GetAPI().IsReady() && token != string.Empty && token != "0")
            {
                Debug.Log("calling Kong API to set characterToken:" + token);
                KongregateAPI.GetAPI().Services.SetCharacterToken(token);
            }else
            {
                token = string.Empty;
            }

            // The comparison runs before the assignment, so the broadcast fires only on a change.
            // Because CharacterToken starts as null, the first response always broadcasts. For
            // example, a first response of "0" becomes "", and "" does not equal null.
            if(!token.Equals(CharacterToken))
            {
                Messenger.Broadcast("CHARACTER_TOKEN_UPDATED");
            }

            CharacterToken = token;
        }

        if (dataChanged)
        {
            Messenger.Broadcast("MY_GUILD_UPDATED");
        }
    }
    #endregion

    #region data access
    /// <summary>
    /// Returns null when there is no guild, no member list, or no member with this user ID.
    /// </summary>
    public ServiceGuildMemberData GetMember(int UserID)
    {
        return Guild != null && Guild.Members != null ? Guild.Members.Find(x => x.UserID == UserID) : null;
    }

    /// <summary>
    /// Both role checks return false for a null member, so PlayerIsLeader and PlayerIsOfficer are
    /// false before guild data arrives. Each check matches one exact Role value, so a member passes
    /// at most one of them.
    /// </summary>
    public bool IsLeader(ServiceGuildMemberData member)
    {
        return member != null && member.Role == 10;
    }

    public bool IsOfficer(ServiceGuildMemberData member)
    {
        return member != null && member.Role == 5;
    }

    /// <summary>
    /// When no icon has this ID, a placeholder with IconId 0 and Name "guildNone" is returned
    /// instead of null. GuildIcons must already have been filled by a guild_icons response.
    /// </summary>
    public ServiceGuildIconData GetIcon(int iconId)
    {
        var retVal = GuildIcons.FirstOrDefault(x => x.IconId == iconId);
        if(retVal == null)
        {
            retVal = new ServiceGuildIconData();
            retVal.IconId = 0;
            retVal.Name = "guildNone";
        }

        return retVal;
    }
    #endregion

    #region service requests
    /// <summary>
    /// This is an iterator, so nothing is sent until the caller runs it as a coroutine. The yield
    /// waits for the service coroutine to finish. SetGuildSettings and GetGuildFeed work the same
    /// way.
    /// </summary>
    public IEnumerator CreateGuild(string Name, Action<CreateGuildResponse> callback)
    {
        yield return StartCoroutine(Service.CreateGuild(Name, callback));
    }

    public void UpdateGuild(Action<UpdateGuildResponse> callback)
    {
        StartCoroutine(Service.UpdateGuild(callback));
    }

    public void JoinGuild(int GuildID, Action<JoinGuildResponse> callback)
    {
        StartCoroutine(Service.JoinGuild(GuildID, callback));
    }

    public void LeaveGuild(Action<LeaveGuildResponse> callback)
    {
        // The caller's callback is wrapped so that Guild is cleared on success before the callback
        // runs, which means the callback already sees PlayerHasGuild as false. A null callback is
        // allowed.
        StartCoroutine(Service.LeaveGuild(response =>
        {
            if (response.Response.Result)
            {
                Guild = null;
            }

            if (callback != null)
            {
                callback(response);
            }
        }));
    }

    public IEnumerator SetGuildSettings(string Name, int RecruitmentStatus, int MinRating, string Message, int IconID, Action<SetGuildSettingsResponse> callback = null)
    {
        yield return StartCoroutine(Service.SetGuildSettings(Name, RecruitmentStatus, MinRating, Message, IconID, callback));
    }

    public void AssignGuildLeader(int UserID, Action<AssignGuildLeaderResponse> callback)
    {
        StartCoroutine(Service.AssignGuildLeader(UserID, callback));
    }

    public void PromoteMember(int UserID, Action<PromoteGuildMemberResponse> callback)
    {
        StartCoroutine(Service.PromoteGuildMember(UserID, callback));
    }

    public void DemoteMember(int UserID, Action<DemoteGuildMemberResponse> callback)
    {
        StartCoroutine(Service.DemoteGuildMember(UserID, callback));
    }

    public void KickMember(int UserID, Action<KickGuildMemberResponse> callback)
    {
        StartCoroutine(Service.KickGuildMember(UserID, callback));
    }

    public void SendInvite(int UserID, Action<SendGuildInviteResponse> callback)
    {
        StartCoroutine(Service.SendGuildInvite(UserID, callback));
    }

    public void RevokeInvite(int UserID, Action<RevokeGuildInviteResponse> callback)
    {
        StartCoroutine(Service.RevokeGuildInvite(UserID, callback));
    }

    public void RevokeAllInvites(Action<RevokeAllGuildInvitesResponse> callback)
    {
        StartCoroutine(Service.RevokeAllGuildInvites(callback));
    }

    public void AcceptInvite(int GuildID, Action<AcceptGuildInviteResponse> callback)
    {
        StartCoroutine(Service.AcceptGuildInvite(GuildID, callback));
    }

    public void RejectInvite(int GuildID, Action<RejectGuildInviteResponse> callback)
    {
        StartCoroutine(Service.RejectGuildInvite(GuildID, callback));
    }

    public IEnumerator GetGuildFeed(Action<GetGuildFeedResponse> callback)
    {
        yield return StartCoroutine(Service.GetGuildFeed(callback));
    }

    public void GetRecruitingGuilds(Action<GetGuildsResponse> callback)
    {
        StartCoroutine(Service.GetRecruitingGuilds(callback));
    }

    public void SearchGuilds(string search, Action<GetGuildsResponse> callback)
    {
        StartCoroutine(Service.SearchGuilds(search, callback));
    }

    public void GetTopGuilds(Action<GetGuildsResponse> callback)
    {
        StartCoroutine(Service.GetTopGuilds(callback));
    }

    public void GetNewCharacterToken(Action<GetNewCharacterTokenResponse> callback)
    {
        StartCoroutine(Service.GetNewCharacterToken(callback));
    }

    public void GetGuildInfo(int GuildID, Action<GetGuildInfoResponse> callback)
    {
        StartCoroutine(Service.GetGuildInfo(GuildID, callback));
    }
    #endregion
}
