/*
 * Holds a speech: a trigger id, a list of SpeechLine entries and a display_quest number. It is
 * filled either by Map from JSON or by taking the Lines list of an existing Speech.
 */
using System.Collections.Generic;
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceSpeechData : ServiceData
{
    public ServiceSpeechData() {}
    public ServiceSpeechData(Speech speechData)
    {
        // Only the list reference is taken, so Trigger stays null and DisplayQuest stays 0 on this
        // path.
        Lines = speechData.Lines;
    }
    public ServiceSpeechData(JSONObject json)
    {
        Map(json);
    }


    public string Trigger { get; private set; }
    public List<SpeechLine> Lines { get; set; }
    public int DisplayQuest { get; private set; }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        // The trigger id sits inside a nested "trigger" object, not at the top level of the JSON.
        JSONObject triggerJson = json.GetField("trigger");
        Trigger = JSONUtils.ToJSONString(triggerJson, "id", string.Empty);
        Lines = json.ToJSONList<SpeechLine>("line");
        DisplayQuest = JSONUtils.ToJSONInt(json, "display_quest", 0);
    }
}
