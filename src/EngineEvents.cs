/// <summary>
/// String constants that match their own identifiers, serving as keys for manager readiness and
/// shutdown, init progress and connection failures.
/// </summary>
public static class EngineEvents
{
	public const string MANAGERS_BECAME_READY = "MANAGERS_BECAME_READY";
	public const string MANAGERS_SHUTDOWN = "MANAGERS_SHUTDOWN";
	public const string INIT_PROGRESS = "INIT_PROGRESS";
	public const string CONNECTION_WWW_ERROR = "CONNECTION_WWW_ERROR";
	public const string CONNECTION_BAD_RESPONSE = "CONNECTION_BAD_RESPONSE";
}
