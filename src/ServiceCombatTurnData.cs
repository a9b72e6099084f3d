/*
 * One turn of battle playback, keyed by turn number, holding statuses at begin, upkeep and end,
 * plus draws, plays, actions and per-side removal lists. The default constructor gives every list
 * an empty value and both outcome flags false. ServiceCombatData uses such unmapped turns as
 * placeholders and sets the outcome flags on the last turn after mapping.
 */
using DorvaDex.Data;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Utils;

public class ServiceCombatTurnData : ServiceData
{

	public ServiceCombatTurnData() : base()
	{
		// Empty lists let the Has* properties be read on a turn that was never mapped.
		BeginData = new List<ServiceCombatStatusData>();
        UpkeepData = new List<ServiceCombatStatusData>();
		Draws = new List<ServiceCombatDrawData>();
		Plays = new List<ServiceCombatPlayData>();
		Actions = new List<ServiceCombatActionData>();
		EndData = new List<ServiceCombatStatusData>();
		AttackRemovals = new List<int>();
		DefendRemovals = new List<int>();
		OutcomeWin = false;
		OutcomeLoss = false;
	}

	public ServiceCombatTurnData(JSONObject json) : this()
	{
		Map(json);
	}


	public int Turn
	{
		get;
		set;
	}

	public List<ServiceCombatStatusData> BeginData
	{
		get;
		set;
	}

	public List<ServiceCombatStatusData> UpkeepData
	{
		get;
		set;
	}

	public List<ServiceCombatDrawData> Draws
	{
		get;
		set;
	}

	public List<ServiceCombatPlayData> Plays
	{
		get;
		set;
	}

	public List<ServiceCombatActionData> Actions
	{
		get;
		set;
	}

	public List<ServiceCombatStatusData> EndData
	{
		get;
		set;
	}

	public List<int> AttackRemovals
	{
		get;
		set;
	}

	public List<int> DefendRemovals
	{
		get;
		set;
	}

	public bool OutcomeWin
	{
		get;
		set;
	}

	public bool OutcomeLoss
	{
		get;
		set;
	}


	public bool HasBeginData
	{
		get { return BeginData.Count > 0; }
	}

	public bool HasUpkeepData
	{
		get { return UpkeepData.Count > 0; }
	}

	public bool HasDraws
	{
		get { return Draws.Count > 0; }
	}

	public bool HasPlays
	{
		get { return Plays.Count > 0; }
	}

	public bool HasActions
	{
		get { return Actions.Count > 0; }
	}

	public bool HasEndData
	{
		get { return EndData.Count > 0; }
	}

	public bool HasOutcome
	{
		// True once ServiceCombatData has copied a winner result onto this turn.
		get { return OutcomeWin || OutcomeLoss; }
	}


	override public void Map(JSONObject json)
	{
		base.Map(json);
        // The turn number is the JSON key, so turns arrive as an object keyed by number.
        Turn = json.Key.ToInt();
		BeginData = json.ToJSONList<ServiceCombatStatusData>("begin");
        // Upkeep arrives as actions; only their status lists are kept, appended in order to the
        // UpkeepData list made by the constructor.
        if (json.HasField("upkeep"))
        {
            List<ServiceCombatActionData> upkeepActions = json.ToJSONList<ServiceCombatActionData>("upkeep");
            foreach (ServiceCombatActionData ua in upkeepActions)
            {
                UpkeepData.AddRange(ua.Status);
            }
        }
		Draws = json.ToJSONList<ServiceCombatDrawData>("draws");
		Plays = json.ToJSONList<ServiceCombatPlayData>("plays");
		Actions = json.ToJSONList<ServiceCombatActionData>("actions");
		EndData = json.ToJSONList<ServiceCombatStatusData>("end");
		// attack_kill and defend_kill give each side's removals as integer lists.
		AttackRemovals = JSONUtils.ToJSONIntList(json, "attack_kill");
		DefendRemovals = JSONUtils.ToJSONIntList(json, "defend_kill");
	}


	public override string ToString()
	{
		return string.Format("[ServiceCombatTurnData: Turn={0}, BeginData={1}, Draws={2}, Plays={3}, Actions={4}, EndData={5}, AttackRemovals={6}, DefendRemovals={7}]", Turn, BeginData, Draws, Plays, Actions, EndData, AttackRemovals, DefendRemovals);
	}

}
