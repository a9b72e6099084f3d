// Stand-in for the log viewer (Reporter and ReporterMessageReceiver): components that callers only enable or disable.
using UnityEngine;

public class Reporter : MonoBehaviour
{
}

public class ReporterMessageReceiver : MonoBehaviour
{
}
