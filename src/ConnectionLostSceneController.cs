/*
 * Shows a connection-lost screen and lets the player try to reach the server again. Awake hides
 * the retry button and status label, subscribes ShowRetryButton to the "MANAGERS_SHUTDOWN" message
 * and tears down the managers found on the object tagged "Managers". Start picks "lost/reconnect"
 * or "no connection/connect" wording from DorvaDex.AbstractManagers.IsReady. OnRetry starts
 * ConnectRoutine, which hides the button, shows the label and requests the server URL, then either
 * restarts the game or puts the button back. OnDestroy removes the listener that Awake added.
 */
using LanviMex.Utils;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// 2D Game Scene
/// 
/// Controller of ConnectionLost Scene.
/// </summary>
public class ConnectionLostSceneController : MonoBehaviour
{
    public TextMeshPro MessageText;
    public TextMeshPro RetryText;
    public GameObject RetryButton;
    public TextMeshPro[] RetryButtonTexts;
    
    private void Awake()
    {
        // The button starts hidden and appears only when the shutdown message arrives or a retry
        // fails.
        RetryButton.SetActive(false);
        RetryText.gameObject.SetActive(false);

        // Add (connection-failed) retry button
        Messenger.AddListener("MANAGERS_SHUTDOWN", ShowRetryButton);

        Go.killAllTweens();

        // Destroy managers so new managers can be created
        GameObject managersGO = GameObject.FindGameObjectWithTag("Managers");
        // If no object carries the tag, an error is logged and the rest of Awake still runs.
        if (managersGO == null)
        {
            Debug.LogError("Managers object not found");
        }
        else
        {
            Managers managers = managersGO.GetComponent<Managers>();
            managers.DestroyAllManagers();
        }

        tk2dUIManager.Instance.InputEnabled = true;
    }

    void ShowRetryButton()
    {
        RetryButton.SetActive(true);
    }

    void Start()
    {
        // When IsReady is true, every text uses the "lost/reconnect" wording, otherwise the "no
        // connection/connect" wording.
        if (DorvaDex.AbstractManagers.IsReady)
        {
            MessageText.text = LocalizationUtil.LocalizeMessage("Oops... Server Connection Lost", "Server Connection Lost");
            RetryText.text = LocalizationUtil.LocalizeUI("Reconnecting...", "Reconnecting");

            foreach (var text in RetryButtonTexts)
            {
                text.text = LocalizationUtil.LocalizeUI("Reconnect", null);
            }
        }
        else
        {
            MessageText.text = LocalizationUtil.LocalizeMessage("Oops... No Server Connection", "No Server Connection");
            RetryText.text = LocalizationUtil.LocalizeUI("Connecting...", "Connecting");

            foreach (var text in RetryButtonTexts)
            {
                text.text = LocalizationUtil.LocalizeUI("Connect", null);
            }
        }
    }

    /// <summary>
    /// This unsubscribes the same handler that Awake subscribed, so the two calls stay matched over
    /// the scene's life.
    /// </summary>
    void OnDestroy()
    {
        // Remove (connection-failed) retry button
        Messenger.RemoveListener("MANAGERS_SHUTDOWN", ShowRetryButton);
    }

    public void OnRetry()
    {
        StartCoroutine(ConnectRoutine());
    }
    
    IEnumerator ConnectRoutine()
    {
        RetryButton.SetActive(false);
        RetryText.gameObject.SetActive(true);

        // The one-frame wait lets the button and label swap show before the request starts.
        yield return null;
        
        // Retry Connection
        WWW www = new WWW(AppInfo.SynapseServerUrl);
        yield return www;

        // The retry counts as connected only if all three hold: the device reports some
        // reachability, the request returned no error, and at least one byte arrived. An empty
        // reply with no error still counts as a failure.
        bool isConnected = Application.internetReachability != NetworkReachability.NotReachable
            && string.IsNullOrEmpty(www.error)
            && www.bytesDownloaded > 0;

        if (isConnected)
        {
            // Restart game
            RetryText.text = LocalizationUtil.LocalizeUI("Connected", null) + "!";
            Startup.RestartGame();
        }
        else
        {
            // After a failure the screen returns to its pre-retry state, and each later OnRetry
            // starts a fresh coroutine.
            RetryButton.SetActive(true);
            RetryText.gameObject.SetActive(false);
        }
    }

}
