/*
 * Maps one mailbox message: IDs, type, timestamp, read status, text, icon type, a link code and an
 * optional reward. Map falls back to a named icon asset when the JSON has no icon. The read-only
 * properties combine status, reward and link to tell callers whether the mail can be claimed and
 * whether it opens a destination.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class ServiceMailData : ServiceData
{
    public override void Map(JSONObject json)
    {
        MailID = json.ToJSONInt("mail_id", 0);
        Type = json.ToJSONInt("type", 0);
        UserID = json.ToJSONInt("user_id", 0);
        Time = json.ToJSONInt("timestamp", 0);
        Status = json.ToJSONInt("status", 0);
        Subject = json.ToJSONString("subject", string.Empty);
        Message = json.ToJSONString("message", string.Empty);
        IconType = json.ToJSONInt("icon_type", 0);
        Link = json.ToJSONInt("link", 0);

        Reward = json.ToJSONValue<ServiceEventRewardData>("reward", null);
        IconAsset = json.ToJSONValue<ServiceAssetPrefabData>("icon", null);

        // The fallback asset name is built from IconType, e.g. icon_type 3 gives MailboxIcon3 and
        // a missing icon_type gives MailboxIcon0.
        if (IconAsset == null)
        {
            IconAsset = new ServiceAssetPrefabData()
            {
                assetName = "MailboxIcon" + IconType.ToString()
            };
        }
    }
        
    #region Public Members
    public const int STATUS_UNREAD = 0;
    public const int STATUS_READ = 1;
    public const int STATUS_CLAIMED = 2;

    public const int LINK_NONE = 0;
    public const int LINK_ARENA = 1;
    public const int LINK_CHALLENGE = 2;
    public const int LINK_ADVENTURE = 3;
    public const int LINK_DECK = 4;
    public const int LINK_RESEARCH = 5;
    public const int LINK_SHOP = 6;
    public const int LINK_QUESTS = 7;
    public const int LINK_RUMBLE = 8;
    public const int LINK_ITEMS = 9;

    public ServiceMailData(JSONObject json)
    {
        Map(json);
    }

	public ServiceMailData() { }

    public int MailID { get; set; }
    public int Type { get; set; }
    public int UserID { get; set; }
    public long Time { get; set; }
    public int Status { get; set; }
    public string Subject { get; set; }
    public string Message { get; set; }
    public int IconType { get; set; }
    public int Link { get; set; }

    public ServiceEventRewardData Reward { get; set; }
    public ServiceAssetPrefabData IconAsset { get; set; }


    /// <summary>
    /// Claimable only with a non-empty reward and a status other than claimed, so both unread and
    /// read mail can qualify.
    /// </summary>
    public bool IsClaimable
    {
        get { return Reward != null && !Reward.IsEmpty && Status != STATUS_CLAIMED; }
    }

    public bool IsLinked
    {
        // Any link code other than 0 counts as linked.
        get { return Link != LINK_NONE; }
    }
    #endregion Public Members
}
