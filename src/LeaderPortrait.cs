/*
 * Shows a leader's portrait and health bar for combat as an ICombatEntity. initialize loads the
 * card for the combat model, fills the health bar and stores the default, victory and defeat image
 * names. playAnimation then swaps sprites for "happy", "hurt" or "dead" and can restore the
 * default after a delay. Each sprite request carries a callback that restores the sprite captured
 * in Awake if the requested image did not end up shown. Combat statuses are kept in a dictionary
 * keyed by status flag, and every status change pushes the resolved "health" value into the health
 * property, which tweens the bar.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Utils;
using System.Collections;
using System;

public class LeaderPortrait : MonoBehaviour, ICombatEntity {
    public tk2dSprite portrait;
    private ServiceCombatCardMapData _model;

    public tk2dUIProgressBar healthBar;
    private int _health; // store real val w/o animation

    public ServiceCombatCardMapData model {
        get {
            return _model;
        }
        private set {
            _model = value;
        }
    }

    public LanviMex.Data.Card card {
        get; private set;
    }

    /// <summary>
    /// Reads return the stored value at once, while the bar catches up through the tween.
    /// </summary>
    public int health {
        get {
            return _health;
        }
        set {
            _health = value;
            if (healthBar != null)
            {
                // Each assignment starts a new tween coroutine; playAnimation stops only its own
                // animation coroutine and leaves the tween running.
                StartCoroutine(healthBar.ValueTo(_health, 1f, 0.1f));
            }
        }
    }

    /// <summary>
    /// Keyed by StatusFlag; it is null until statuses are first set.
    /// </summary>
    public Dictionary<string, ServiceCombatStatusData> CombatStatus
    {
        get; private set;
    }

    private string defaultImageName;
    private string victoryImageName;
    private string defeatImageName;

    /// <summary>
    /// The sprite the object had before any load, restored whenever a requested image is not the
    /// one displayed.
    /// </summary>
    private tk2dSpriteCollectionData fallbackSpriteCollection;
    private string fallbackImageName; 

    /// <summary>
    /// Handle of the running showAnimation coroutine, kept so the next playAnimation can stop it.
    /// </summary>
    private Coroutine animationCoroutine;

    /// <summary>
    /// Uses the tk2dSprite on the same object when none is assigned, and records its collection and
    /// sprite name before any load replaces them.
    /// </summary>
    private void Awake() {
        if (portrait == null) {
            portrait = GetComponent<tk2dSprite>();
        }

        fallbackSpriteCollection = portrait.Collection;
        fallbackImageName = portrait.CurrentSprite.name;
    }


    /////////////////////////// Animation ////////////////////////////////

    public void playAnimation(string animName, float duration = 0) {
        // overlapping animations are not allowed
        if (animationCoroutine != null) {
            StopCoroutine(animationCoroutine);
        }

        animationCoroutine = StartCoroutine(showAnimation(animName, duration));
    }

    /// <summary>
    /// Each named case requests its own image with the default image as the second candidate. If
    /// the shown sprite matches neither, the callback restores the fallback. "happy" plays the
    /// happy sound, "dead" plays the sad sound and "hurt" plays none, while any other name requests
    /// only the default image.
    /// </summary>
    private IEnumerator showAnimation(string animName, float duration) {
        List<string> imageNameList = new List<string>();
        switch (animName) {
            case "happy":
                imageNameList.Add(victoryImageName);
                imageNameList.Add(defaultImageName);
                ScreenUtil.SetSprite((tk2dBaseSprite)portrait, imageNameList, card.BundleID, "LeadersBosses",
                    (tk2dBaseSprite a) => {
                        if (!imageNameList.Contains(portrait.CurrentSprite.name)) {
                            portrait.SetSprite(fallbackSpriteCollection, fallbackImageName);
                        }
                    }
                );
                Managers.Audio.PlaySound(card.LeaderHappySound);
                break;

            case "hurt":
                imageNameList.Add(defeatImageName);
                imageNameList.Add(defaultImageName);
                ScreenUtil.SetSprite((tk2dBaseSprite)portrait, imageNameList, card.BundleID, "LeadersBosses",
                    (tk2dBaseSprite a) => {
                        if (!imageNameList.Contains(portrait.CurrentSprite.name)) {
                            portrait.SetSprite(fallbackSpriteCollection, fallbackImageName);
                        }
                    }
                );
                break;

            case "dead":
                imageNameList.Add(defeatImageName);
                imageNameList.Add(defaultImageName);
                ScreenUtil.SetSprite((tk2dBaseSprite)portrait, imageNameList, card.BundleID, "LeadersBosses",
                    (tk2dBaseSprite a) => {
                        if (!imageNameList.Contains(portrait.CurrentSprite.name)) {
                            portrait.SetSprite(fallbackSpriteCollection, fallbackImageName);
                        }
                    }
                );
                Managers.Audio.PlaySound(card.LeaderSadSound);
                break;

            default:
                ScreenUtil.SetSprite((tk2dBaseSprite)portrait, defaultImageName, card.BundleID, "LeadersBosses", 
                    (tk2dBaseSprite a) => {
                        if (portrait.CurrentSprite.name != defaultImageName) {
                            portrait.SetSprite(fallbackSpriteCollection, fallbackImageName);
                        }
                    }
                );
                break;
        }

        // A positive duration waits and then requests the default image again; a duration of 0
        // leaves the animation image showing.
        if (duration > 0) {
            yield return new WaitForSeconds(duration);

            // check to see if it is still displaying 
            ScreenUtil.SetSprite((tk2dBaseSprite)portrait, defaultImageName, card.BundleID, "LeadersBosses",
                (tk2dBaseSprite a) => {
                    if (portrait.CurrentSprite.name != defaultImageName) {
                        portrait.SetSprite(fallbackSpriteCollection, fallbackImageName);
                    }
                }
            );
        }
    }

    /// <summary>
    /// Must run before playAnimation or the status setters, since both use card or model. When
    /// healthBar is unassigned, health is not set here and keeps its earlier value.
    /// </summary>
    public void initialize(ServiceCombatCardMapData playerModel) {
        _model = playerModel;

        // find card from model and set sprite 
        card = Managers.Card.GetCardByID(_model.CardID); 

        if (healthBar != null) {
            // MaxValue and Value are set directly so the bar starts full, and the health setter
            // then tweens to the same value.
            healthBar.MaxValue = _model.BaseStats.Health;
            healthBar.Value = _model.BaseStats.Health;
            health = _model.BaseStats.Health;
        }

        // set leader texture 
        defaultImageName = card.LeaderPictureFull;
        victoryImageName = card.LeaderPictureVictoryFull; 
        defeatImageName = card.LeaderPictureDefeatFull; 

        ScreenUtil.SetSprite((tk2dBaseSprite)portrait, defaultImageName, card.BundleID, "LeadersBosses",
            (tk2dBaseSprite a) => {
                if (portrait.CurrentSprite.name != defaultImageName) {
                    portrait.SetSprite(fallbackSpriteCollection, fallbackImageName);
                }
            }
        );
    }

    /// <summary>
    /// Rebuilds all statuses from the list, and null clears them. ToDictionary throws on a
    /// duplicate StatusFlag.
    /// </summary>
    public void SetCombatStatus(List<ServiceCombatStatusData> status)
    {
        if (status == null)
        {
            CombatStatus = null;
        }
        else
        {
            CombatStatus = status.ToDictionary(
                x => x.StatusFlag,
                y => y
            );
        }

        health = GetCombatStatus("health");
    }

    /// <summary>
    /// Adds or replaces one status, creating the dictionary on first use. The entry takes the
    /// model's CardUID, so initialize must have set the model.
    /// </summary>
    public void SetCombatStatus (string StatusFlag, int StatusValue, string StatusString = "")
    {
        if (CombatStatus == null)
        {
            CombatStatus = new Dictionary<string, ServiceCombatStatusData>();
        }

        CombatStatus[StatusFlag] = new ServiceCombatStatusData(model.CardUID, StatusFlag, StatusValue, StatusString);
        health = GetCombatStatus("health");
    }

    /// <summary>
    /// Returns a new list, which is empty when there are no statuses.
    /// </summary>
    public List<ServiceCombatStatusData> GetCombatStatusList()
    {
        var result = new List<ServiceCombatStatusData>();

        if (CombatStatus == null)
        {
            return result;
        }

        return CombatStatus.Values.ToList();
    }

    /// <summary>
    /// A missing "health" falls back to "base_health", and a missing "base_health" returns the
    /// stored health; any other missing flag gives 0. For example, if only base_health = 30 is set,
    /// asking for "health" returns 30. StatusString is passed along but plays no part in the
    /// lookup.
    /// </summary>
    public int GetCombatStatus(string StatusFlag, string StatusString = "")
    {
        if (CombatStatus == null || !CombatStatus.ContainsKey(StatusFlag))
        {
            if (StatusFlag == "health")
            {
                return GetCombatStatus("base_health", StatusString);
            }
            else if (StatusFlag == "base_health")
            {
                return _health;
            }

            return 0;
        }

        return CombatStatus[StatusFlag].StatusValue;
    }

}
