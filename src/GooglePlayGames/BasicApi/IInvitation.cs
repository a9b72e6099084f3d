namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Delegate used to indicate that a new invitation has been received.
    /// </summary>
    /// <param name="invitation">The invitation that was just received.</param>
    /// <param name="shouldAutoAccept">
    /// True if the game should automatically accept the invitation.
    /// </param>
    public delegate void InvitationReceivedDelegate(
        GooglePlayGames.BasicApi.Multiplayer.Invitation invitation,
        bool shouldAutoAccept);
}
