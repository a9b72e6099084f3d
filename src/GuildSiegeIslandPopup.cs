/*
 * Shows one siege island as a side panel with its slot number, battleground effect, health bar and
 * defender list, plus an Attack or Defend button depending on which side owns the island and on
 * the siege phase. Init must run first. It stores the event, location and side, picks which
 * buttons are visible, and fills the static header. The defender list and the island model are
 * filled only in OnAfterShow, once the show animation is done. UpdateIslandDefenders rebuilds the
 * list from _locData and sets button states. DefendIsland refreshes _locData from the siege status
 * and reruns it, and AttackIsland moves to combat when the fight request succeeds.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class GuildSiegeIslandPopup : Popup
{
    // Public
    public tk2dCameraAnchor CameraAnchor;
    public tk2dSlicedSprite Panel;

    public TextMeshPro GuildNameText;

    public tk2dUIScrollableArea MemberListScroller;
    public tk2dUILayoutContainerSizer MemberListContainer;

    public GameObject Loading;
    public GameObject NoEntriesMessage;

    public tk2dUIProgressBar IslandHealth;
    public tk2dSprite BadgeIcon;
    public tk2dSprite BGESprite;
    public TextMeshPro BGEText;
    public AssetPrefab Island;

    public tk2dUIUpDownButton AttackButton;
    public tk2dUIUpDownButton DefendButton;
    public TextMeshPro[] DefendButtonText;

    public GameObject GuildMemberEntryPrefab;

    // Private
    ServiceEventData _event;
    /// <summary>
    /// Replaced in DefendIsland by the entry with the same SlotID from the siege status, so later
    /// rebuilds read the refreshed defenders and health.
    /// </summary>
    ServiceSiegeLocationData _locData;
    /// <summary>
    /// True for an island of the opposing guild; it picks the heading text and which action button
    /// may appear.
    /// </summary>
    bool _isOpponent;

    public GuildSiegeIslandPopup Init(ServiceEventData eventData, ServiceSiegeLocationData locationData, bool isOpponent)
    {
        base.Init();
        _event = eventData;
        _locData = locationData;
        _isOpponent = isOpponent;

        PopAnimation = TPopAnimation.Custom;
        ShowSound = "UI/lanvimex_swipe";
        HideSound = "UI/lanvimex_swipe";

        CameraAnchor.AnchorCamera = Managers.Popup.V2Camera;
        CameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleRight;

        var phase = Managers.GuildSiege.GetSiegePhase(_event);
        // Four cases result: own island outside battle shows Defend only; opponent island outside
        // battle shows neither; own island in battle shows neither; opponent island in battle
        // shows Attack only.
        if(phase != TSiegePhase.Battle)
        {
            AttackButton.gameObject.SetActive(false);
            DefendButton.gameObject.SetActive(!_isOpponent);
        }
        else
        {
            AttackButton.gameObject.SetActive(_isOpponent);
            DefendButton.gameObject.SetActive(false);
        }

        // Kept hidden until OnAfterShow loads its asset, so the model is not visible while the
        // panel slides in.
        Island.gameObject.SetActive(false);
        MemberListContainer.Clear();

        // The badge always uses the player's own guild icon, whether or not isOpponent is set.
        var BG = Managers.Guild.Guild.Icon;
        BadgeIcon.SetSprite(Managers.Guild.GetIcon(BG).Name);
        var islandString = "Defense Island #";
        if(isOpponent)
        {
            islandString = "Attack Island #";
        }
        // Example: slot 3 on the opponent side gives the localized "Attack Island #" followed by
        // "3".
        GuildNameText.text = LocalizationUtil.LocalizeUI(islandString) + _locData.SlotID.ToString();
        
        Loading.SetActive(false);
        NoEntriesMessage.SetActive(false);
        MemberListContainer.Clear();

        // A null effect for the island's battleground ID hides both the effect sprite and its
        // description text.
        var islandBattleModifier = Managers.Combat.GetBattlegroundEffect(_locData.Island.BattlegroundID);
        if(islandBattleModifier != null)
        {
            BGESprite.gameObject.SetActive(true);
            BGESprite.SetSprite(islandBattleModifier.Icon);
            BGEText.gameObject.SetActive(true);
            BGEText.text = islandBattleModifier.Description;
        }
        else
        {
            BGESprite.gameObject.SetActive(false);
            BGEText.gameObject.SetActive(false);
        }

        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();
        // The defender list and button states are built before the island asset starts loading.
        UpdateIslandDefenders();

        Island.gameObject.SetActive(true);
        Island.LoadAsset(_locData.Island.Terrain, _locData.Island.BundleID, "Prefabs/", "Prefabs/LoadWheel");
    }

    public override AbstractGoTween PopInAnimation()
    {
        // Stops any running tween on the panel first, so a new pop-in does not compete with an
        // unfinished pop-out.
        Go.killAllTweensWithTarget(Panel.transform);

        // The tween moves are relative (the true argument): starting at x 2.6, the first step
        // moves by -5.5 to -2.9 and the second by +0.3 to -2.6, where the panel rests.
        Panel.transform.localPosition = new Vector3(2.6f, 0, 0);

        GoTweenChain chain = new GoTweenChain();
        chain.append(new GoTween(Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(-5.5f, 0, 0), true).setEaseType(GoEaseType.CircOut)));
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(0.3f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));

        return chain;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        Go.killAllTweensWithTarget(Panel.transform);

        GoTweenChain chain = new GoTweenChain();
        // From the resting -2.6, -0.3 gives -2.9 and +5.5 gives 2.6, which is back at the pop-in
        // start position.
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(-0.3f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));
        chain.append(new GoTween(Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(5.5f, 0, 0), true).setEaseType(GoEaseType.CircOut)));
        
        return chain;
    }

    private void UpdateIslandDefenders()
    {
        // Clearing first keeps repeated calls from DefendIsland from stacking duplicate entries.
        MemberListContainer.Clear();

        bool isOnIsland = false;
        foreach (ServiceGuildMemberData member in _locData.Defenders)
        {
            GuildSiegeIslandEntryView entry = Instantiate(GuildMemberEntryPrefab).GetComponent<GuildSiegeIslandEntryView>();
            entry.initializeForPlayer(member);

            entry.transform.SetParent(MemberListContainer.transform, false);
            // Once any defender's UserID matches the current player, isOnIsland stays true for the
            // rest of the loop.
            isOnIsland = member.UserID == Managers.Player.UserID || isOnIsland;

            MemberListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // The scroll length is set only after all entries are added, from the container's full
        // inner height.
        MemberListScroller.ContentLength = MemberListContainer.GetInnerSize().y;

        IslandHealth.MaxValue = _locData.MaxHealth;
        IslandHealth.Value = _locData.Health;
        // Example: Health 40 and MaxHealth 100 give "HP: 40/100".
        IslandHealth.progressText.text = string.Format("HP: {0}/{1}", _locData.Health, _locData.MaxHealth);

        // When the player already defends this island, both the button script and its tk2dUIItem
        // are disabled so touches are ignored, and the up-state sprite switches to the disabled
        // variant.
        if (isOnIsland)
        {
            DefendButton.enabled = false;
            DefendButton.GetComponent<tk2dUIItem>().enabled = false;
            DefendButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_green_dis");
        }
        else
        {
            DefendButton.enabled = true;
            DefendButton.GetComponent<tk2dUIItem>().enabled = true;
            DefendButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_green");
        }

        // With no defenders, the empty message appears and Attack is disabled the same way Defend
        // is above.
        if (_locData.Defenders.Count <= 0)
        {
            NoEntriesMessage.SetActive(true);
            AttackButton.enabled = false;
            AttackButton.GetComponent<tk2dUIItem>().enabled = false;
            AttackButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_red_dis");
        }
        else
        {
            NoEntriesMessage.SetActive(false);
            AttackButton.enabled = true;
            AttackButton.GetComponent<tk2dUIItem>().enabled = true;
            AttackButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_red");
        }

        // Every label in DefendButtonText shows the same state as the button, "Defending" or
        // "Defend".
        foreach(TextMeshPro defendBtnText in DefendButtonText)
        {
            if(isOnIsland)
            {
                defendBtnText.text = "Defending";
            }
            else
            {
                defendBtnText.text = "Defend";
            }
        }
    }

    /// <summary>
    /// Shows a loading popup and requests a fight for this slot. The callback hides the loading
    /// popup whatever the outcome, and moves to the combat screen only when the response reports
    /// success.
    /// </summary>
    public void AttackIsland()
    {
        int islandIndex = _locData.SlotID;
        LoadingPopup loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Loading..."));

        Managers.GuildSiege.FightGuildSiege(islandIndex, delegate(GameServiceResponse x) {
            loading.Hide();

            if (x.Response.Result)
            {
                Managers.Screen.NavigateTo(TScreen.Combat);
            }
        });
    }

    public void DefendIsland()
    {
        // The callback does not check the response result; it always re-reads this slot from
        // SiegeStatus.Locations and rebuilds the list and buttons.
        Managers.GuildSiege.SelectUserGuildSiegeLocation(_locData.SlotID, delegate(GameServiceResponse x)
        {
            _locData = Managers.GuildSiege.SiegeStatus.Locations.Find(z => z.SlotID == _locData.SlotID);
            UpdateIslandDefenders();
        });
    }

}
