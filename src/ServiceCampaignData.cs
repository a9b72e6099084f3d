/*
 * Parses a campaign's id, its localized name and description, and its completion flag from service
 * JSON.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class ServiceCampaignData : DorvaDex.Data.ServiceData
{
    public int CampaignID;
    public string CampaignName;
    public string Description;

    public bool Completed;

    public ServiceCampaignData()
    {
    }

    public ServiceCampaignData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        // The id has to be read first because the localization keys below are built from it. For
        // example, id 3 gives the key "Strings/campaign_3_name", and the server's "name" text is
        // passed as the fallback.
        CampaignID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "id", 0);
        CampaignName = LocalizationUtil.getLocalizedString("Strings/campaign_" + CampaignID + "_name", DorvaDex.Data.JSONUtils.ToJSONString(json, "name", string.Empty));
        Description = LocalizationUtil.getLocalizedString("Strings/campaign_" + CampaignID + "_desc", DorvaDex.Data.JSONUtils.ToJSONString(json, "desc", string.Empty));
        // Only the value 1 counts as completed; 0, 2 or a missing key all give false.
        Completed = DorvaDex.Data.JSONUtils.ToJSONInt(json, "completed", 0) == 1;
    }
}
