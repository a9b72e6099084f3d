/*
 * Reads the card values granted during the upgrade tutorial; cards stays null when "new_cards" is
 * absent.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class TutorialGiveUpgradeCardResponse : GameServiceResponse
{
    public TutorialGiveUpgradeCardResponse(JSONObject json) : base(json)
    {
        if (json.HasField("new_cards"))
        {
            cards = json.ToJSONIntList("new_cards");
        }
    }

    public List<int> cards { get; set; }
}
