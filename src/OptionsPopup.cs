/*
 * Settings screen with options, language and debug tabs. It loads the player's stored settings
 * into its toggles when shown, and each toggle handler writes its change back. Start wires the
 * handlers once; Init sets debug tab visibility and the tutorial lock, then shows the selected
 * tab; OnShow refreshes toggle states and Google Play sign-in state. During tutorial missions,
 * turning on auto play or picking a battle speed above the first is refused with a message and
 * reverted. Picking a supported language sets it and restarts the game; picking an unsupported one
 * returns the selection to the last valid language.
 */
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using TMPro;
using LanviMex;
using LanviMex.Utils;

public class OptionsPopup : Popup
{
    public tk2dUIToggleButtonGroup BattleSpeedGroup;
    public tk2dUIItem[] BattleSpeedButtons;

    public tk2dUIToggleButton ResearchNotif;
    public tk2dUIToggleButton EnergyNotif;
    public tk2dUIToggleButton RumbleNotif;

    public tk2dUIToggleButton MusicButton;
    public tk2dUIToggleButton SoundButton;
    public tk2dUIToggleButton AutoPlayButton;

    public TextMeshPro VersionText;
    public GameObject DebugTab;

    /// <summary>
    /// Captured in Init. The auto play and battle speed handlers check it to refuse changes during
    /// the tutorial.
    /// </summary>
    bool _isTutorialActive = false;

    public GameObject ResetAccountButton;

    public tk2dUIToggleButtonGroup Tabs;
    public tk2dUIToggleButtonGroup LanguageGroup;
    public tk2dUIItem[] LanguageButtons;

    public GameObject OptionsPanel;
    public GameObject LanguagePanel;
    public GameObject DebugPanel;
    public GameObject GooglePlayPanel;

    public tk2dUIToggleButton GooglePlayButton;
    public TextMeshPro GooglePlayText;
    public TextMeshPro GooglePlayUserText;


    public tk2dUIToggleButton DebugTextureInfoButton;

    public GameObject NotificationSection;

    void Start()
    {

        MusicButton.OnToggle += OnMusicChange;
        SoundButton.OnToggle += OnSoundChange;
        AutoPlayButton.OnToggle += OnAutoPlayChange;
        BattleSpeedGroup.OnChange += OnBattleSpeedChange;
        ResearchNotif.OnToggle += OnResearchNotifToggle;
        EnergyNotif.OnToggle += OnEnergyNotifToggle;
        RumbleNotif.OnToggle += OnGuildWarMatchNotifToggle;

        GooglePlayButton.OnToggle += OnGooglePlayToggle;

        DebugTextureInfoButton.OnToggle += OnTextureInfoToggle;

        VersionText.text = "ver." + AppInfo.CLIENT_VERSION;
    }

    /// <summary>
    /// Index of the language button matching the current language. It is used to restore the
    /// selection when an unavailable language is picked.
    /// </summary>
    private int lastLanguage = 0;

    public override void OnShow()
    {
        MusicButton.IsOn = Managers.Player.MusicSetting;
        SoundButton.IsOn = Managers.Player.SoundSetting;
        AutoPlayButton.IsOn = Managers.Player.AutoPilotSetting;
        // The stored speed maps to a button index as min(speed - 1, 2): 1 gives 0, 2 gives 1, 4
        // gives 2. OnBattleSpeedChange writes back 2^index, giving 1, 2 or 4.
        BattleSpeedGroup.SelectedIndex = Mathf.Min(Managers.Player.CombatSpeedSetting - 1, 2);
        // The selected speed button is disabled so it cannot be pressed again.
        BattleSpeedButtons[BattleSpeedGroup.SelectedIndex].enabled = false;

        ResearchNotif.IsOn = Managers.Player.ResearchNotifSetting;
        EnergyNotif.IsOn = Managers.Player.EnergyNotifSetting;
        RumbleNotif.IsOn = Managers.Player.GuildWarMatchNotifSetting;

        // Syncs the Google Play toggle and labels with the current sign-in state, without starting
        // a sign-in.
        OnGooglePlayAuth (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());

        // The debug toggle is on whenever the key exists; its value is not read.
        DebugTextureInfoButton.IsOn = PlayerPrefs.HasKey("debug_textureinfo");
        base.OnShow();
    }

    public OptionsPopup Init(bool isBattleOptions)
    {
        base.Init();

        // The debug tab is visible only in dev mode.
        DebugTab.SetActive (AppInfo.DevMode);

        GooglePlayPanel.SetActive (true);
        ResetAccountButton.SetActive(false);

        _isTutorialActive = Managers.Mission.TutorialMissionsActive;

        // Show autopilot and battle speed buttons as disabled while the tutorial is active
        if (_isTutorialActive)
        {
            // This only changes the look of the buttons. The refusal itself happens in
            // OnAutoPlayChange and OnBattleSpeedChange.
            AutoPlayButton.transform.FindChild("UpGraphics").GetComponent<tk2dSlicedSprite>().SetSprite("btn_blue_dis");

            for (int i = 0; i < BattleSpeedButtons.Length; i++)
            {
                BattleSpeedButtons[i].transform.FindChild("UpGraphics").GetComponent<tk2dSlicedSprite>().SetSprite("btn_blue_dis");
            }
        }

        // Shows whichever tab the group currently has selected.
        OnTabChange ();
        
        return this;
    }

    #region Notification Listeners

    public void OnMusicChange(tk2dUIToggleButton button)
    {
        // Muting is the inverse of the toggle, and the toggle state is also stored as the player
        // setting.
        Managers.Audio.MusicMuted = !button.IsOn;
        Managers.Player.MusicSetting = button.IsOn;
    }

    public void OnSoundChange(tk2dUIToggleButton button)
    {
        Managers.Audio.SoundMuted = !button.IsOn;
        Managers.Player.SoundSetting = button.IsOn;
    }

    /// <summary>
    /// Stores the toggle state as the VFX setting without touching audio or any other state.
    /// </summary>
    public void OnVFXChange(tk2dUIToggleButton button)
    {
        Managers.Player.VfxSetting = button.IsOn;
    }

    #endregion

    #region Game Settings Listeners

    public void OnAutoPlayChange(tk2dUIToggleButton button)
    {
        // During the tutorial, switching on shows a message, forces the toggle back off and
        // returns without saving anything. Switching off is always saved.
        if (_isTutorialActive && button.IsOn)
        {
            string Message = LocalizationUtil.getLocalizedString("Messages/Keep playing Adventure", "Keep playing Adventure mode to unlock this feature!");
            Managers.Popup.Message(Message);
            button.IsOn = false;
            return;
        }

        Managers.Player.AutoPilotSetting = button.IsOn;
    }

    public void OnAutoDeckChange(tk2dUIToggleButton button)
    {
        Managers.Player.AutoDeckSetting = button.IsOn;
    }

    public void OnAutoComboChange(tk2dUIToggleButton button)
    {
        Managers.Player.AutoComboSetting = button.IsOn;
    }

    public void OnBattleSpeedChange(tk2dUIToggleButtonGroup group)
    {
        // During the tutorial only index 0 is allowed: any other choice shows a message, resets to
        // 0 and is not saved.
        if (_isTutorialActive && group.SelectedIndex != 0)
        {
            string Message = LocalizationUtil.getLocalizedString("Messages/Keep playing Adventure", "Keep playing Adventure mode to unlock this feature!");
            Managers.Popup.Message(Message);
            group.SelectedIndex = 0;
        }
        else
        {
            Managers.Player.CombatSpeedSetting = Mathf.RoundToInt(Mathf.Pow(2, group.SelectedIndex));
        }

        // After any change, every speed button except the selected one is re-enabled.
        for (int i = 0; i < BattleSpeedButtons.Length; i++)
        {
            BattleSpeedButtons[i].enabled = i != group.SelectedIndex;
        }
    }

    #endregion

    #region Notif Settings Listeners

    public void OnResearchNotifToggle(tk2dUIToggleButton button)
    {
        Managers.Player.ResearchNotifSetting = button.IsOn;
        Debug.Log("Research Notif:" + button.IsOn);
    }

    public void OnEnergyNotifToggle(tk2dUIToggleButton button)
    {
        Managers.Player.EnergyNotifSetting = button.IsOn;
        Debug.Log("Energy Notif:" + button.IsOn);
    }

    public void OnGuildWarMatchNotifToggle(tk2dUIToggleButton button)
    {
        Managers.Player.GuildWarMatchNotifSetting = button.IsOn;
        Debug.Log("Rumble Notif:" + button.IsOn);
    }

    #endregion

    #region Google Play

    public void OnGooglePlayToggle(tk2dUIToggleButton button)
    {
        // Switching on while signed out starts authentication, with OnGooglePlayAuth as the
        // callback. Switching off while signed in signs out and updates the UI as signed out. The
        // other two combinations do nothing.
        if (button.IsOn && !GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
        {
            GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(OnGooglePlayAuth);
        }
        else if (!button.IsOn && GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
        {
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            OnGooglePlayAuth(false);
        }
    }

    private void OnGooglePlayAuth(bool success)
    {
        // The toggle follows the result, and the labels and display name are shown only on
        // success.
        GooglePlayButton.IsOn = success;

        GooglePlayText.gameObject.SetActive(success);
        GooglePlayUserText.gameObject.SetActive(success);
        if (success)
        {
            GooglePlayUserText.text = GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();
        }
    }

    #endregion

    #region Tab Panel

    public void OnTabChange()
    {
        ShowTab(Tabs.SelectedIndex);
    }

    public void ShowTab(int tabIndex)
    {
        // The group index is only written when it differs from the requested tab.
        if (tabIndex != Tabs.SelectedIndex)
        {
            Tabs.SelectedIndex = tabIndex;
        }

        // Indexes other than 0 to 2 leave the panels unchanged.
        switch (tabIndex)
        {
            case 0:
                ShowOptions();
                break;
            case 1:
                ShowLanguage();
                break;
            case 2:
                ShowDebug();
                break;
        }
    }

    private void HideAllPanels()
    {
        OptionsPanel.SetActive(false);
        LanguagePanel.SetActive(false);
        DebugPanel.SetActive(false);
    }

    private void ShowOptions()
    {
        HideAllPanels();
        OptionsPanel.SetActive(true);
    }

    private void ShowLanguage()
    {
        int index = 0;
        // Buttons are matched to languages by GameObject name. The one equal to the current
        // language becomes selected and is remembered in lastLanguage. Buttons for languages not
        // available get the greyed sprite but stay clickable, and OnLanguageChange rejects them.
        foreach (var button in LanguageGroup.ToggleBtns)
        {
            var labelString = button.name;
            if (labelString == I2.Loc.LocalizationManager.CurrentLanguage)
            {
                LanguageGroup.SelectedToggleButton = button;
                LanguageGroup.SelectedIndex = index;
                lastLanguage = index;
            }

            bool hasLanguage = I2.Loc.LocalizationManager.HasLanguage(labelString, true, true);
            button.offStateGO.transform.GetComponent<tk2dSlicedSprite>().SetSprite(hasLanguage ? "btn_blue" : "btn_blue_dis");
            index++;
            
        }

        HideAllPanels();
        LanguagePanel.SetActive(true);
        // Disables the entry of LanguageButtons at the group's selected index so it cannot be
        // pressed again.
        LanguageButtons[LanguageGroup.SelectedIndex].enabled = false;
    }

    private void ShowDebug()
    {
        HideAllPanels();
        DebugPanel.SetActive(true);
    }

    #endregion

    #region Language

    public void OnLanguageChange()
    {
        var button = LanguageGroup.SelectedToggleButton;
        var label = button.name;

        // Uses the same HasLanguage arguments as ShowLanguage, so greyed buttons and rejected
        // choices agree.
        if (I2.Loc.LocalizationManager.HasLanguage(label, true, true))
        {
            if (I2.Loc.LocalizationManager.CurrentLanguage != label)
            {
                I2.Loc.LocalizationManager.CurrentLanguage = label;
                lastLanguage = LanguageGroup.SelectedIndex;

                // The game restarts to apply the language only when the managers report ready;
                // otherwise the language is just set.
                if (DorvaDex.AbstractManagers.IsReady)
                {
                    Startup.RestartGame();
                }
            }
        }
        else
        {
            var message = LanviMex.Utils.LocalizationUtil.LocalizeMessage("Support for this language coming soon", "Language Coming Soon");
            Managers.Popup.Message(message);
            // Moves the selection back to the last accepted language.
            LanguageGroup.SelectedIndex = lastLanguage;
        }       
    }

    #endregion

    #region Debug

    public void OnTextureInfoToggle(tk2dUIToggleButton button)
    {
        if (button.IsOn)
        {   
            // Only the key's presence matters; OnShow checks it with HasKey.
            PlayerPrefs.SetInt("debug_textureinfo", 1);
        }
        else
        {
            PlayerPrefs.DeleteKey("debug_textureinfo");
        }
    }

    #endregion
    
    #region Actions

    public void OnPlayerReset()
    {
        var title = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Are You Sure?", string.Empty);
        var message = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Reset Account Message", string.Empty);
        var dismissText = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Delete", string.Empty);

        // A confirmation popup guards the reset. Credentials are cleared, sync is stopped and the
        // game restarts only when its action fires.
        var popup = Managers.Popup.Load<CallToActionPopup>(null);

        popup.Init(title, message, dismissText, null, null, true, true);
        popup.KongButton.SetActive(true);

        popup.setOnAction((CallToActionPopup x) => {
            Managers.Authentication.ResetCredentials();
            Managers.Authentication.StopSync();

            Startup.RestartGame();
        });


        popup.Show();
    }

    #endregion
}
