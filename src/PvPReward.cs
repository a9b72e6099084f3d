/*
 * Shows a commander unlock reward by looking up the unlocked card and setting up the leader card
 * view with it.
 */
using UnityEngine;

public class PvPReward : MonoBehaviour {

    public LeaderCard Leader;

	public ServiceCommanderUnlockData model { get; private set; }

	public void initialize(ServiceCommanderUnlockData data) 
    {
		model = data;
        Leader.Init(Managers.Card.GetCardByID(model.CardID), 1);
	}
}
