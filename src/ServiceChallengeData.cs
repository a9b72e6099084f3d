/*
 * Parses a challenge definition: its id and level, localized texts and speech, an optional energy
 * meter, battle reward values and three battleground ids. Map reads ChallengeID first because
 * every localization key is built from it. BattlegroundEffect is not stored; it is resolved
 * through Managers.Combat on each read.
 */
using DorvaDex.Data;
using UnityEngine;
using LanviMex.Utils;

public class ServiceChallengeData : DorvaDex.Data.ServiceData
{
    public ServiceChallengeData()
    {
    }

    public ServiceChallengeData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int ChallengeID
    {
        get;
        set;
    }

    public int Level
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public string Description
    {
        get;
        set;
    }

    public string PromptText
    {
        get;
        set;
    }

    public ServiceSpeechData Speech
    {
        get;
        set;
    }

    public ServiceAssetPrefabData EnergyAsset
    {
        get;
        set;
    }

    public string EnergyName
    {
        get;
        set;
    }

    public int MaxEnergy
    {
        get;
        set;
    }

    public int Energy
    {
        get;
        set;
    }

    public long EnergyRechargeTime
    {
        get;
        set;
    }

    public long EnergyUpdateTime
    {
        get;
        set;
    }

    public int EnergyRefillCost
    {
        get;
        set;
    }

    public int BattleEnergyCost
    {
        get;
        set;
    }

    public int BattleRewardItemID
    {
        get;
        set;
    }

    public int BattleRewardItemAmount
    {
        get;
        set;
    }

    public int BattleRewardPoints
    {
        get;
        set;
    }

    public int BattleRewardMaxBonusPoints
    {
        get;
        set;
    }

    /// <summary>
    /// Uses the first positive id in the order BattlegroundID, DefenderBattlegroundID,
    /// AttackerBattlegroundID. For example, ids 0, 5 and 7 return the effect for 5. If none of the
    /// ids is positive, the result is null.
    /// </summary>
    public ServiceCombatBattlegroundEffectData BattlegroundEffect
    {
        get
        {
            if (BattlegroundID > 0)
            {
                return Managers.Combat.GetBattlegroundEffect(BattlegroundID);
            }
            else if (DefenderBattlegroundID > 0)
            {
                return Managers.Combat.GetBattlegroundEffect(DefenderBattlegroundID);
            }
            else if (AttackerBattlegroundID > 0)
            {
                return Managers.Combat.GetBattlegroundEffect(AttackerBattlegroundID);
            }
            else
            {
                return null;
            }
        }
    }

    public int BattlegroundID
    {
        get;
        set;
    }

    public int DefenderBattlegroundID
    {
        get;
        set;
    }

    public int AttackerBattlegroundID
    {
        get;
        set;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        ChallengeID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "id", 0);
        Level = DorvaDex.Data.JSONUtils.ToJSONInt(json, "level", 0);
        // Each text is passed to LocalizationUtil.LocalizeString together with a key built from
        // the id; for example, id 12 gives "challenge_12_name".
        Name = LocalizationUtil.LocalizeString(DorvaDex.Data.JSONUtils.ToJSONString(json, "name", string.Empty), string.Format("challenge_{0}_name", ChallengeID));
        Description = LocalizationUtil.LocalizeString(DorvaDex.Data.JSONUtils.ToJSONString(json, "desc", string.Empty), string.Format("challenge_{0}_desc", ChallengeID));
        if (json.HasField("speech"))
        {
            Speech = new ServiceSpeechData(json.GetField("speech"));
            // Lines are numbered from 1 because the counter is incremented before it is used, so
            // the first line uses "challenge_12_speech_1".
            int lineIndex = 0;
            foreach (LanviMex.Data.SpeechLine line in Speech.Lines)
            {
                ++lineIndex;
                line.Text = LocalizationUtil.LocalizeString(line.Text, string.Format("challenge_{0}_speech_{1}", ChallengeID, lineIndex));
            }
        }
        // Speech and EnergyAsset are assigned only when their fields exist, so a second Map on the
        // same object keeps the earlier values if the fields are absent.
        if (json.HasField("energy_prefab"))
        {
            EnergyAsset = new ServiceAssetPrefabData(json.GetField("energy_prefab"));
        }

        //  Energy and battle costs
        if (json.HasField("energy"))
        {
            // None of these fields is reset when "energy" is missing. Inside the energy object,
            // BattleEnergyCost falls back to 1 and the other fields fall back to 0.
            JSONObject energy = json.GetField("energy");

            EnergyName = LocalizationUtil.LocalizeString(DorvaDex.Data.JSONUtils.ToJSONString(energy, "display_name", string.Empty), string.Format("challenge_{0}_energy", ChallengeID));
            MaxEnergy = DorvaDex.Data.JSONUtils.ToJSONInt(energy, "max_value", 0);
            Energy = DorvaDex.Data.JSONUtils.ToJSONInt(energy, "current_value", 0);
            EnergyRechargeTime = DorvaDex.Data.JSONUtils.ToJSONLong(energy, "recharge_time", 0);
            EnergyUpdateTime = DorvaDex.Data.JSONUtils.ToJSONLong(energy, "last_recharge_time", 0);
            EnergyRefillCost = DorvaDex.Data.JSONUtils.ToJSONInt(energy, "recharge_cost", 0);
            BattleEnergyCost = DorvaDex.Data.JSONUtils.ToJSONInt(energy, "battle_cost", 1);
        }

        //  Points Reward
        BattleRewardItemID = 0;
        BattleRewardItemAmount = 1;
        BattleRewardPoints = 1;
        // Without "battle_reward", the win points stay at 1 and the max bonus keeps its prior
        // value. Inside "battle_reward", a missing "win_points" also gives 1.
        if (json.HasField("battle_reward"))
        {
            BattleRewardPoints = DorvaDex.Data.JSONUtils.ToJSONInt(json.GetField("battle_reward"), "win_points", 1);
            BattleRewardMaxBonusPoints = DorvaDex.Data.JSONUtils.ToJSONInt(json.GetField("battle_reward"), "max_bonus_points", 0);
        }
        // These top-level keys decide the reward item, giving an id of 0 and an amount of 1 when
        // absent.
        BattleRewardItemID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "reward_item_id", 0);
        BattleRewardItemAmount = DorvaDex.Data.JSONUtils.ToJSONInt(json, "reward_item_amount", 1);
        
        //  Battleground
        BattlegroundID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "battleground_id", 0);
        // Each id falls back to 0, and BattlegroundEffect skips any id that is not positive.
        DefenderBattlegroundID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "defender_battleground_id", 0);
        AttackerBattlegroundID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "attacker_battleground_id", 0);
    }
}
