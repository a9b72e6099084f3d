/*
 * Carries only the base response fields; no extra payload is read.
 */
using UnityEngine;
using DorvaDex.Data;

public class RushComboResearchResponse : GameServiceResponse
{
    public RushComboResearchResponse(JSONObject json) : base(json)
    {
    }
}
