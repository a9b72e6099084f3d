/*
 * Shows the outcome of a guild war match. A victory or defeat shows the player guild's name and a
 * row of leader models with names and points; any other result shows only a message. Init picks
 * the displays from the result code, and OnAfterShow hides Continue and starts ShowRoutine.
 * ShowRoutine plays each active leader's expression, shows Continue after 0.5 s, and hides the
 * popup 2 s later. OnHide stops all coroutines, so an early hide ends that sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LanviMex.Utils;
using LanviMex.Data;
using System;
using System.Collections;

public class GuildWarMatchResultPopup : Popup
{
    // Public
    public GameObject ContinueButton;
    public GameObject ResultDisplay;
    public GameObject VictoryDisplay;
    public GameObject DefeatDisplay;

    public TextMeshPro GuildNameText;
    public GameObject MessageText;

    public LeaderIsland[] PlayerLeaders;
    public GameObject[] PlayerInfos;
    public TextMeshPro[] PlayerNameTexts;
    public AssetPrefab[] PlayerPointsAssets;
    public TextMeshPro[] PlayerPointsTexts;

    //private
    private int result;

    public GuildWarMatchResultPopup Init(ServiceGuildWarMatchData data, ServiceEventData eventData)
    {
        base.Init();
        ShowSound = string.Empty;
        HideSound = string.Empty;

        result = data.Result;

        GuildNameText.text = Managers.Guild.Guild.Name;
        switch (result)
        {
            case 1:
                ResultDisplay.SetActive(true);
                VictoryDisplay.SetActive(true);
                DefeatDisplay.SetActive(false);
                MessageText.SetActive(false);
                InitializePlayerLeaders(data, eventData);
                break;
            case 2:
                ResultDisplay.SetActive(true);
                VictoryDisplay.SetActive(false);
                DefeatDisplay.SetActive(true);
                MessageText.SetActive(false);
                InitializePlayerLeaders(data, eventData);
                break;
            // Leaders are not initialised in this case and keep whatever active state they already
            // had.
            default:
                ResultDisplay.SetActive(false);
                MessageText.SetActive(true);
                break;
        }

        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();
        ContinueButton.SetActive(false);
        StartCoroutine(ShowRoutine());
    }

    public IEnumerator ShowRoutine()
    {
        foreach (LeaderIsland leader in PlayerLeaders)
        {
            // Only slots shown by InitializePlayerLeaders that also have a loaded model play an
            // expression; result 1 plays victory and any other value plays defeat.
            if (leader.gameObject.activeSelf && leader.model!=null)
            {
                if (result == 1)
                {
                    StartCoroutine(leader.ShowExpression(LeaderIsland.Expression.victory));
                }
                else
                {
                    StartCoroutine(leader.ShowExpression(LeaderIsland.Expression.defeat));
                }
            }
        }
        // Continue appears 0.5 s after the expressions start, and the popup hides itself 2 s after
        // that, 2.5 s in total.
        yield return new WaitForSeconds(0.5f);
        ContinueButton.SetActive(true);

        yield return new WaitForSeconds(2f);
        Hide();

    }

    public override void OnHide()
    {
        // Stopping coroutines here keeps ShowRoutine from calling Hide again after the popup is
        // already hiding.
        StopAllCoroutines();
        base.OnHide();
    }

    private void InitializePlayerLeaders(ServiceGuildWarMatchData data, ServiceEventData eventData)
    {
        // PlayerInfos, PlayerNameTexts, PlayerPointsAssets and PlayerPointsTexts are indexed in
        // parallel with PlayerLeaders. Example: 5 slots and 3 leaders show slots 0 to 2 and hide
        // slots 3 and 4.
        for (int i = 0; i < PlayerLeaders.Length; i++)
        {
            if (i < data.PlayerLeaders.Count)
            {
                Card starter = Managers.Card.GetCardByID(data.PlayerLeaders[i].Commander.CardID);
                PlayerLeaders[i].Init(starter);
                PlayerLeaders[i].gameObject.SetActive(true);

                // The points icon is loaded only when the event supplies a points asset.
                if (eventData.PointsAsset != null)
                {
                    PlayerPointsAssets[i].LoadAsset(eventData.PointsAsset);
                }
                PlayerNameTexts[i].text = data.PlayerLeaders[i].Name;
                // An empty Stat is shown as "0".
                PlayerPointsTexts[i].text = data.PlayerLeaders[i].Stat != string.Empty ? data.PlayerLeaders[i].Stat : "0";
                PlayerInfos[i].SetActive(true);
            }
            else
            {
                PlayerLeaders[i].gameObject.SetActive(false);
                PlayerInfos[i].SetActive(false);
            }
        }
    }
}
