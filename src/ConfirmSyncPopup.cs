/*
 * Shows the current account's name and level next to the incoming account's, both taken from a
 * GetUserAccountResponse, and lets the player choose between them. Each button hides the popup
 * first, then reports yes or no to the authentication manager.
 */
using LanviMex.Utils;
using UnityEngine;

public class ConfirmSyncPopup : Popup
{
    [SerializeField] TMPro.TextMeshPro OldNameLabel;
    [SerializeField] TMPro.TextMeshPro OldLevelLabel;
    [SerializeField] TMPro.TextMeshPro NewNameLabel;
    [SerializeField] TMPro.TextMeshPro NewLevelLabel;

    new public ConfirmSyncPopup Init(GetUserAccountResponse response)
    {
        base.Init();
        // Each label is a localized prefix, a space, then the value, for example the localized
        // "Name:" followed by the player's name.
        OldNameLabel.text = LocalizationUtil.getLocalizedString("UI Text/Name:", string.Empty) + " " + response.UserData.Name;
        OldLevelLabel.text = LocalizationUtil.getLocalizedString("UI Text/Level:", string.Empty) + " " + response.UserData.Level;
        NewNameLabel.text = LocalizationUtil.getLocalizedString("UI Text/Name:", string.Empty) + " " + response.NewUserData.Name;
        NewLevelLabel.text = LocalizationUtil.getLocalizedString("UI Text/Level:", string.Empty) + " " + response.NewUserData.Level;
        return this;
    }

    public void ConfirmSync()
    {
        Hide();
        Managers.Authentication.OnConfirmYes();
    }

    public void DoNotSync()
    {
        Hide();
        Managers.Authentication.OnConfirmNo();
    }
}
