/*
 * Models one quest or achievement, and acts on it. Map fills the fields from JSON, swapping in
 * localized name, description and speech lines keyed by achievement id. It builds a campaign
 * requirement for mission quests, always supplies a reward object and marks timed quests as daily.
 * GoToQuest then uses Type, and Requirement when set, to choose a screen and parameters. If the
 * player is already on that screen, it turns those parameters into event broadcasts. In tutorial
 * mode it starts a mission instead.
 */
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;
using DorvaDex.Data;

public class ServiceAchievementData : ServiceData
{
    /// <summary>
    /// Type codes compared against the "type" field; 7, 9 and 14 are not defined here, so those
    /// types fall to the default branch of GoToQuest.
    /// </summary>
    public const int QUEST_TYPE_MISSION = 1;
    public const int QUEST_TYPE_PVP = 2;
    public const int QUEST_TYPE_UPGRADE = 3;
    public const int QUEST_TYPE_RESEARCH = 4;
    public const int QUEST_TYPE_FUSION = 5;
    public const int QUEST_TYPE_RECYCLE = 6;
    public const int QUEST_TYPE_COMBO = 8;
    public const int QUEST_TYPE_KONG = 10;
    public const int QUEST_TYPE_STORE = 11;
    public const int QUEST_TYPE_COMBAT = 12;
    public const int QUEST_TYPE_MULTIQUEST = 13; //complete all subquest
    public const int QUEST_TYPE_UPGRADE_HERO = 15;
    public const int QUEST_TYPE_GUILD = 16;
    public const int QUEST_TYPE_INVENTORY = 17;
    public const int QUEST_TYPE_CHALLENGE = 18;
    public const int QUEST_TYPE_GUILD_WARS = 19;

    /// <summary>
    /// Status codes read from "status"; a missing field gives STATUS_OPEN.
    /// </summary>
    public const int STATUS_OPEN = 0;
    public const int STATUS_READY = 1;
    public const int STATUS_COMPLETE = 2;

    public ServiceAchievementData() { }

    public ServiceAchievementData(JSONObject json)
    {
        Map(json);
    }

    /// <summary>
    /// ID and AchievementID both hold the "id" value after Map.
    /// </summary>
    public int ID { get; set; }
    public int AchievementID { get; set; }
    public string Name { get; set; }
    public string Desc { get; set; }
    public string StartFlavorText { get; set; }
    public string FinishFlavorText { get; set; }
    public string Icon { get; set; }
    public int BundleID { get; set; }
    public string Narrator { get; set; }
    public int Difficulty { get; set; }
    public int Type { get; set; }
    public int Order { get; set; }
    public int Progress { get; set; }
    public int MaxProgress { get; set; }
    public int Status { get; set; }
    public bool IsLocked { get; set; }
    public bool IsDaily { get; set; }
    public ServiceRewardData Reward { get; set; }
    public List<ServiceSpeechData> SpeechList { get; set; }
    public List<ServiceAchievementData> SubQuests { get; set; }
    public ServiceAchievementRequirementData Requirement { get; set; }
    public long EndTime { get; set; }

    /// <summary>
    /// Map runs base.Map first and then overwrites every field it reads. This lets an instance be
    /// re-mapped from fresh JSON.
    /// </summary>
    public override void Map(JSONObject json)
    {
        base.Map(json);
        AchievementID = json.ToJSONInt("id", 0);
        ID = AchievementID;
        Status = json.ToJSONInt("status", STATUS_OPEN);
        Name = json.ToJSONString("name", string.Empty);
        // This second assignment replaces the raw name; the lookup key for id 42 is
        // "Strings/achievement_42_name", with the server name as fallback.
        Name = LocalizationUtil.getLocalizedString("Strings/achievement_" + AchievementID + "_name", json.ToJSONString("name", string.Empty));
        Desc = LocalizationUtil.getLocalizedString("Strings/achievement_" + AchievementID + "_desc", json.ToJSONString("desc", string.Empty));
        Icon = json.ToJSONString("icon", string.Empty);
        BundleID = json.ToJSONInt("asset_bundle", 0);
        Narrator = json.ToJSONString("narrator", "Peter");
        Difficulty = json.ToJSONInt("difficulty", 1);
        Type = json.ToJSONInt("type", 0);
        Order = json.ToJSONInt("order", 0);
        Progress = json.ToJSONInt("progress", 0);
        MaxProgress = json.ToJSONInt("max_progress", 0);
        // Any locked value of 1 or more counts as locked.
        IsLocked = json.ToJSONInt("locked", 0) >= 1;
        if (json.HasField("req"))
        {
            JSONObject req = json.GetField("req");
            // Requirement is built only for mission quests that carry req.campaign; in every other
            // case it stays null, so GoToQuest adds no campaign parameter.
            if (Type == QUEST_TYPE_MISSION)
            {
                if (req.HasField("campaign"))
                {
                    JSONObject campaign = req.GetField("campaign");
                    Requirement = new ServiceAchievementRequirementData();
                    Requirement.CampaignID = campaign.ToJSONInt("id", 0);
                }
            }
        }
        // Reward is never left null after Map; an empty reward stands in when "rewards" is absent.
        if (json.HasField("rewards"))
        {
            Reward = new ServiceRewardData(json.GetField("rewards"));
        }
        else
        {
            Reward = new ServiceRewardData();
        }
        if (json.HasField("sub_quests"))
        {
            // Sub-quests are mapped recursively with this same class.
            SubQuests = json.ToJSONList<ServiceAchievementData>("sub_quests");
        }
        if (json.HasField("speech"))
        {
            SpeechList = json.ToJSONList<ServiceSpeechData>("speech");

            // localization
            int stringCounter = 0;
            // The counter runs across all speeches rather than restarting for each one. Two
            // speeches of 2 and 3 lines use keys _speech_1 through _speech_5, and the original
            // text is kept as fallback.
            foreach (ServiceSpeechData serviceSpeech in SpeechList)
            {
                foreach (SpeechLine line in serviceSpeech.Lines)
                {
                    stringCounter++;

                    line.Text = LocalizationUtil.getLocalizedString(
                        "Strings/achievement_" + AchievementID + "_speech_" + stringCounter,
                        line.Text
                    );
                }
            }

        }

        // Only quests with an end time count as daily; EndTime is 0 otherwise.
        IsDaily = json.HasField("end_time");
        EndTime = json.ToJSONInt("end_time", 0);
    }


    /// <summary>
    /// Clears the first-quest prompt flag and announces the setting change before routing the
    /// player.
    /// </summary>
    public void GoToQuest()
    {
        PlayerPrefs.SetInt("showFirstQuestPrompt", 0);
        Messenger.Broadcast(GameEvent.PLAYER_SETTING_UPDATED);

        // nextScreen starts as the current screen, meaning "do not navigate" unless a case below
        // changes it.
        TScreen nextScreen = Managers.Screen.CurrentScreen;
        Dictionary<string, string> screenParams = new Dictionary<string, string>();

        switch (Type)
        {
            case QUEST_TYPE_MISSION:
            case QUEST_TYPE_COMBO:
                // In tutorial mode, mission and combo quests start the current tutorial mission
                // instead of opening the map.
                if (Managers.Mission.TutorialMissionsActive)
                {
                    // Touch is switched off while the mission request is pending and switched back
                    // on only if the request fails.
                    Managers.Screen.TouchEnabled = false;
                    LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading...") );
                    // The callback runs after the request returns, and the early return skips the
                    // navigation step below.
                    Managers.Mission.StartMission(Managers.Mission.CurrentTutorialMissionID, (response) =>
                    {
                        loading.Hide();
                        if (response.Response.Result)
                        {
                            NavigateTo(TScreen.Combat);
                        }
                        else
                        {
                            Managers.Screen.TouchEnabled = true;
                        }
                    }
                    );
                    return;
                }
                else
                {
                    // Outside the tutorial the quest opens the map; the campaign id is passed as a
                    // string and parsed back if no navigation takes place.
                    nextScreen = TScreen.Map;
                    if (Requirement != null)
                    {
                        screenParams.Add("PARAM_CAMPAIGN_ID", Requirement.CampaignID.ToString());
                    }
                }
                break;

            case QUEST_TYPE_MULTIQUEST:
                // Multi-quests only broadcast their id; nextScreen is unchanged and screenParams
                // is empty, so nothing else happens afterwards.
                Messenger<int>.Broadcast(GameEvent.DISPLAY_MULTI_QUEST, AchievementID);
                break;

            case QUEST_TYPE_PVP:
            case QUEST_TYPE_COMBAT:
                nextScreen = TScreen.PvP;
                break;

            case QUEST_TYPE_UPGRADE:
            case QUEST_TYPE_FUSION:
                nextScreen = TScreen.EditDeck;
                break;

            case QUEST_TYPE_UPGRADE_HERO:
                nextScreen = TScreen.PvP;
                break;

            case QUEST_TYPE_KONG:
                nextScreen = TScreen.Home;
                screenParams.Add("DISPLAY_KONG_PANEL", "DISPLAY_KONG_PANEL");
                break;

            case QUEST_TYPE_STORE:
                // On Home, PvP or Map the shop opens over the current screen by broadcast; from
                // any other screen the player is sent to the Shop screen.
                switch (Managers.Screen.CurrentScreen)
                {
                    case TScreen.Home:
                    case TScreen.PvP:
                    case TScreen.Map:
                        Messenger.Broadcast(GameEvent.DISPLAY_SHOP);
                        break;
                    default:
                        nextScreen = TScreen.Shop;
                        break;
                }
                break;

            case QUEST_TYPE_RECYCLE:
                nextScreen = TScreen.EditDeck;
                break;

            case QUEST_TYPE_RESEARCH:
                nextScreen = TScreen.Research;
                break;

            case QUEST_TYPE_GUILD:
                nextScreen = TScreen.Home;
                screenParams.Add("SHOW_GUILD_POPUP", "SHOW_GUILD_POPUP");
                break;

            case QUEST_TYPE_INVENTORY:
                nextScreen = TScreen.Home;
                screenParams.Add("SHOW_INVENTORY_POPUP", "SHOW_INVENTORY_POPUP");
                break;

            case QUEST_TYPE_CHALLENGE:
                nextScreen = TScreen.Home;
                screenParams.Add("SHOW_CHALLENGES", string.Empty);
                break;

            case QUEST_TYPE_GUILD_WARS:
                nextScreen = TScreen.GuildWar;
                break;

            // Unknown types leave nextScreen unchanged, so only the prompt flag and setting
            // broadcast take effect.
            default:
                break;
        }

        // Navigation happens only when the target differs from the current screen; the parameters
        // then travel with the navigation.
        if (nextScreen != Managers.Screen.CurrentScreen)
        {
            NavigateTo(nextScreen, screenParams);
        }
        else
        {
            // Already on the target screen, the gathered parameters become direct broadcasts
            // instead. For example, on Map with campaign "7" this scrolls to campaign 7.
            if (Managers.Screen.CurrentScreen == TScreen.Map
                && screenParams.ContainsKey("PARAM_CAMPAIGN_ID"))
            {
                int campaignID;
                if (int.TryParse(screenParams["PARAM_CAMPAIGN_ID"], out campaignID))
                {
                    Messenger<int>.Broadcast(GameEvent.MAP_SCROLL_TO_CAMPAIGN, campaignID);
                }
            }
            else if (Managers.Screen.CurrentScreen == TScreen.Home
                && screenParams.ContainsKey("DISPLAY_KONG_PANEL"))
            {
                Messenger.Broadcast(GameEvent.DISPLAY_KONG_PANEL);
            }
            else if (Managers.Screen.CurrentScreen == TScreen.Home
                && screenParams.ContainsKey("SHOW_GUILD_POPUP"))
            {
                Messenger.Broadcast(GameEvent.SHOW_GUILD_POPUP);
            }
            else if (Managers.Screen.CurrentScreen == TScreen.Home
                    && screenParams.ContainsKey("SHOW_INVENTORY_POPUP"))
            {
                Messenger.Broadcast(GameEvent.SHOW_INVENTORY_POPUP);
            }
            else if (Managers.Screen.CurrentScreen == TScreen.Home
                     && screenParams.ContainsKey("SHOW_CHALLENGES"))
            {
                Messenger<int>.Broadcast(GameEvent.SHOW_CHALLENGES, 0);
            }
        }
    }

    private void NavigateTo( TScreen nextScreen, Dictionary<string, string> screenParams = null )
    {
        // Every navigation from this class goes through here with false as the third argument.
        Managers.Screen.NavigateTo( nextScreen, screenParams, false );
    }

    /// <summary>
    /// Holds only a campaign id, filled in by Map for mission quests.
    /// </summary>
    public class ServiceAchievementRequirementData : ServiceData
    {
        public ServiceAchievementRequirementData() { }
        public int CampaignID { get; set; }
    }

}
