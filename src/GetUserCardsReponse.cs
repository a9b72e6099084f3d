/*
 * Reads the user's cards from the "user_cards" object, pairing each numeric key with its card
 * JSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DorvaDex.Data;

public class GetUserCardsReponse : GameServiceResponse
{
    public GetUserCardsReponse()
	{
	}

	public GetUserCardsReponse(JSONObject json) : base (json)
	{
		Cards = new List<ServiceDeckCardData> ();
		// The index must advance on every entry, even a skipped one, so it keeps matching
		// cardObj.keys.
		int i = 0;
		JSONObject cardObj = json.GetField("user_cards");
		foreach (JSONObject jCard in cardObj.list)
		{
			if (jCard)
				Cards.Add (new ServiceDeckCardData (Convert.ToInt32(cardObj.keys [i]), jCard));
			i++;
		}
	}

	public List<ServiceDeckCardData> Cards { get; set; }
}
