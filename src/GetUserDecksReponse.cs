/*
 * Reads the user's decks from "user_decks", adding one deck record for each truthy entry and
 * leaving out the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class GetUserDecksReponse : GameServiceResponse
{
    public GetUserDecksReponse()
	{
	}

	public GetUserDecksReponse(JSONObject json) : base (json)
	{
		Decks = new List<ServiceDeckData> ();
		JSONObject deckObj = json.GetField("user_decks");
		foreach (JSONObject jDeck in deckObj.list)
		{
			if (jDeck)
				Decks.Add (new ServiceDeckData (jDeck));
		}
	}

	public List<ServiceDeckData> Decks { get; set; }
}
