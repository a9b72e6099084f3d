using UnityEngine;

/// <summary>
/// Reporter and its receiver run only in development builds.
/// </summary>
public class DebugReporter : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // activate/deactivate separately in case in-game debug console is used.
        GetComponent<Reporter>().enabled = Debug.isDebugBuild;
        GetComponent<ReporterMessageReceiver>().enabled = Debug.isDebugBuild;
    }
}
