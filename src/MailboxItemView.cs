/*
 * Shows one mail entry. Init copies the data's icon, subject, message and timestamp into whichever
 * display fields are assigned, IsSelected swaps between two frames, and OnTap hands the stored
 * model to the callback given to SetOnTap.
 */
using UnityEngine;
using System;
using LanviMex.Data;
using TMPro;

public class MailboxItemView : MonoBehaviour {

    public GameObject NormalFrame;
    public GameObject SelectedFrame;
    public AssetPrefab IconAsset;
    public TextMeshPro SubjectText;
    public TextMeshPro MessageText;
    public TextMeshPro TimeText;

    public bool IsSelected 
    {
        // Reads false whenever the selected frame is unassigned.
        get { return SelectedFrame != null && SelectedFrame.activeSelf; }
        set
        {
            if (NormalFrame == null || SelectedFrame == null)
                return;

            NormalFrame.SetActive(!value);
            SelectedFrame.SetActive(value);
        }
    }

    public ServiceMailData model { get; private set; }
    private Action<ServiceMailData> _onTap;

    public void Init(ServiceMailData data)
    {
        model = data;
        // The model is stored even when it is null, so a later OnTap passes null to the callback.
        if (data == null)
            return;

        if (IconAsset != null)
            IconAsset.LoadAsset(data.IconAsset, "Prefabs/", "Prefabs/LoadWheel");

        if (SubjectText != null)
            SubjectText.text = data.Subject;

        if (TimeText != null)
        {
            // Time counts seconds from the Unix epoch in UTC and is shown in local time; for
            // example, 86400 becomes 2 January 1970 00:00 UTC before that conversion.
            DateTime ServerStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dateTime = ServerStart.AddSeconds(data.Time).ToLocalTime();
            TimeText.text = dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
        }

        if (MessageText != null)
            MessageText.text = data.Message;
    }

    public void SetOnTap(Action<ServiceMailData> onTap)
    {
        _onTap = onTap;
    }

    public void OnTap()
    {
        if (_onTap != null)
            _onTap(model);
    }
}
