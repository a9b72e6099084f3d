/// <summary>
/// Holds a single string constant, CREDENTIALS_UPDATED, whose value equals its identifier.
/// </summary>
public static class AuthenticationEvent
{
	public const string CREDENTIALS_UPDATED = "CREDENTIALS_UPDATED";
}
