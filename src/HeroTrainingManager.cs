/*
 * Holds hero training tables and the player's hero squad from server responses. Commander lookups
 * fall back to the deck manager until a squad list for this player has arrived. The request
 * methods start service coroutines, and some return the Coroutine so callers can wait on the
 * reply. GetBoostsForLevel combines the per-hero boost tables with a training level and picks the
 * highest reached boost of each kind.
 */
using System.Collections.Generic;
using System.Linq;
using DorvaDex.Data;

public class HeroTrainingManager : GameManager
{
    /// <summary>
    /// Stays null until a user_hero_squad response for the current player arrives. While it is
    /// null, GetCommanders and GetCommander read from the deck manager instead.
    /// </summary>
    public List<ServiceDeckCommanderData> Heroes;
    public List<ServiceHeroTrainingData> HeroBoostLevels;
    
    private Dictionary<string, string> _trainingTimes;
    public List<ServiceHeroTrainingCostData> TrainingCosts;
    /// <summary>
    /// GetSquadHeroes filters the deck manager's commanders by this squad ID, which starts at 1.
    /// </summary>
    private int _currentSquadID = 1;
    
    public override void Startup()
    {
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }
    
    #region Data Parsing

    public override void OnAPIResponse(JSONObject json)
    {
        if (json.HasField("training_times"))
        {
            _trainingTimes = json.GetField("training_times").ToDictionary();
        }

        if (json.HasField("training_levels"))
        {
            TrainingCosts = json.ToJSONList<ServiceHeroTrainingCostData>("training_levels");
        }
        
        if (json.HasField("hero_training_upgrades"))
        {
            HeroBoostLevels = json.ToJSONList<ServiceHeroTrainingData>("hero_training_upgrades");
        }
        
        if (json.HasField("user_hero_squad"))
        {
            var jsonHeroes = json.ToJSONList<ServiceDeckCommanderData>("user_hero_squad");
            
            // A squad list is accepted only when its first entry belongs to the current player, so
            // a squad of another user does not replace the player's own. An empty list is ignored
            // and leaves Heroes unchanged.
            if (jsonHeroes.Count > 0 && jsonHeroes[0].UserID == Managers.Player.UserID)
            {
                Heroes = jsonHeroes;
            }
        }
    }

    /// <summary>
    /// The squad unlocks when the player's arena PvP level reaches the configured squad unlock
    /// rank.
    /// </summary>
    public bool IsSquadUnlocked()
    {
        return Managers.Arena.PlayerPvPData.Level >= Managers.Player.ConfigData.SquadUnlockRank;
    }

    /// <summary>
    /// Cost entries are keyed by an ID equal to the training level. Returns null when no entry
    /// exists, and needs TrainingCosts to be loaded first.
    /// </summary>
    public ServiceHeroTrainingCostData GetTrainingReqForLevel(int level)
    {
        return TrainingCosts.Find(x => x.ID == level);
    }

    public List<ServiceDeckCommanderData> GetSquadHeroes()
    {
        return Managers.Deck.Commanders.FindAll(x => x.SquadID == _currentSquadID);
    }
    
    /// <summary>
    /// Training tasks are taken from the player's full task list by their type.
    /// </summary>
    public List<ServiceUserTaskData> GetCurrentTrainingTasks()
    {
        return Managers.Player.taskData.FindAll(x => x.Type == ServiceUserTaskData.TYPE_TRAINING);
    }
    #endregion


    #region Server queries

    public void StartHeroTraining(int heroId, System.Action<GameServiceResponse> callback)
    {
        StartCoroutine(Service.StartHeroTraining(heroId, callback));
    }
    
    public void RushHeroTraining(int taskId, System.Action<GameServiceResponse> callback)
    {
        StartCoroutine(Service.RushHeroTraining(taskId, callback));
    }
    
    public UnityEngine.Coroutine CompleteHeroTraining(int taskId, System.Action<GameServiceResponse> callback)
    {
        return StartCoroutine(Service.CompleteHeroTraining(taskId, callback));
    }
    
    public UnityEngine.Coroutine UpdateHeroTraining(System.Action<GameServiceResponse> callback)
    {
        return StartCoroutine(Service.UpdateHeroTraining(callback));
    }
    
    public UnityEngine.Coroutine GetHeroSquad(int userId, System.Action<HeroSquadResponse> callback)
    {
        return StartCoroutine(Service.GetHeroSquad(userId, callback));
    }
    
    /// <summary>
    /// Same request as the overload above, using the current player's user ID.
    /// </summary>
    public UnityEngine.Coroutine GetHeroSquad(System.Action<HeroSquadResponse> callback)
    {
        return StartCoroutine(Service.GetHeroSquad(Managers.Player.UserID, callback));
    }
    
    public UnityEngine.Coroutine SetHeroSquad(List<int> heroIds, System.Action<GameServiceResponse> callback)
    {
        return StartCoroutine(Service.SetHeroSquad(heroIds, callback));
    }
    #endregion
    
    #region Data Accessors
    public List<ServiceDeckCommanderData> GetCommanders()
    {
        if (Heroes == null)
        {
            return Managers.Deck.GetCommanders();
        }
        
        return Heroes;
    }
    
    public ServiceDeckCommanderData GetCommander(int CardID)
    {
        if (Heroes == null)
        {
            return Managers.Deck.GetCommander(CardID);
        }
        
        return Heroes.FirstOrDefault(x => x.CardID == CardID);
    }
    
    /// <summary>
    /// Returns null when the hero has no boost entry. GetBoostsForLevel uses the result without
    /// checking for null.
    /// </summary>
    public ServiceHeroTrainingData GetBoostLevels(int CardID)
    {
        return HeroBoostLevels.FirstOrDefault(x => x.HeroID == CardID);
    }
    
    /// <summary>
    /// Splits the hero's boosts into "drop" boosts and all others, each sorted by Level from
    /// highest to lowest. It then takes the first boost from each group whose Level is at most
    /// TrainingLevel. The result has at most two entries, the non-drop boost first. For example,
    /// non-drop levels 1, 3 and 5 with drop levels 2 and 6 at training level 4 give the level 3
    /// boost and then the level 2 drop. A training level below every boost gives an empty list.
    /// </summary>
    public List<ServiceHeroTrainingBoostLevelData> GetBoostsForLevel(int CardID, int TrainingLevel)
    {
        var boosts = GetBoostLevels(CardID).BoostLevels;
        
        var dropBoosts = boosts.Where(x => x.BoostType == "drop").OrderByDescending(x => x.Level).ToList();
        var orderedBoosts = boosts.Where(x => x.BoostType != "drop").OrderByDescending(x => x.Level).ToList();
        
        var levelBoosts = new List<ServiceHeroTrainingBoostLevelData>();
        foreach (var boost in orderedBoosts)
        {
            if (boost.Level <= TrainingLevel)
            {
                levelBoosts.Add(boost);
                break;
            }
        }
        
        foreach (var boost in dropBoosts)
        {
            if (boost.Level <= TrainingLevel)
            {
                levelBoosts.Add(boost);
                break;
            }
        }
        
        return levelBoosts;
    }
    #endregion
}
