/*
 * Builds an account response for login or account changes. It holds credential and name strings,
 * flags, two user-data snapshots and, optionally, the user's cards and decks. Cards are keyed by
 * the JSON object's keys, so each key has to be numeric.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DorvaDex.Data;

public class GetUserAccountResponse : GameServiceResponse
{
	public GetUserAccountResponse ()
	{
	}

	public GetUserAccountResponse (JSONObject json) : base (json)
	{
		NewPassword = json.ToJSONString("new_password");
		NewName = json.ToJSONString("new_name");
		NewUser = json.ToJSONString("new_user");
        NameMessage = json.ToJSONString("name_message");
        PlatformLink = json.ToJSONString("platform_link");
		// UseStaging accepts any positive value, but IsNewInstall needs exactly 1; for example,
		// new_install = 2 gives false.
		UseStaging = json.ToJSONInt("use_staging") > 0;
        IsNewInstall = json.ToJSONInt("new_install") == 1;
		UserData = new ServiceUserData(json.GetField("user_data"));
		NewUserData = new ServiceUserData(json.GetField("new_user_data"));
        InvalidCredentials = (json.ToJSONInt("invalid_credentials") > 0);

        Cards = new List<ServiceDeckCardData> ();
        // The counter i keeps cardObj.keys and cardObj.list in step, so it advances for every
        // entry, including ones that fail the truthiness check.
        int i = 0;
        JSONObject cardObj = json.GetField("user_cards");
        if (cardObj != null)
        {
            foreach (JSONObject jCard in cardObj.list)
            {
                if (jCard)
                    Cards.Add (new ServiceDeckCardData (Convert.ToInt32(cardObj.keys [i]), jCard));
                i++;
            }
    
            // Decks is built only when user_cards is present; otherwise it stays null.
            Decks = new List<ServiceDeckData> ();
            JSONObject deckObj = json.GetField("user_decks");
            foreach (JSONObject jDeck in deckObj.list)
            {
                if (jDeck)
                    Decks.Add (new ServiceDeckData (jDeck));
            }
        }
	}

	public string NewPassword { get; set; }
	public string NewName { get; set; }
	public string NewUser { get; set; }
	public string NameMessage { get; set; }
	public string PlatformLink { get; set; }
	public bool UseStaging { get; set; }
	public bool IsNewInstall { get; set; }
	public ServiceUserData UserData { get; set; }
	public ServiceUserData NewUserData { get; set; }
	public List<ServiceDeckCardData> Cards { get; set; }
	public List<ServiceDeckData> Decks { get; set; }
    public bool InvalidCredentials { get; set; }
}
