/*
 * Reads an optional character token string from a service response; CharacterToken stays null when
 * the field is absent.
 */
using UnityEngine;
using LanviMex.Data;
using DorvaDex.Data;

public class GetNewCharacterTokenResponse : GameServiceResponse
{
    public GetNewCharacterTokenResponse(JSONObject json) : base (json)
    {
        if (json.HasField ("character_token"))
            CharacterToken = json.ToJSONString ("character_token");
    }

    public string CharacterToken { get; private set; }
}
