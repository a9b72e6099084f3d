namespace GooglePlayGames.BasicApi.Events
{
    /**
     * Whether an event should be visible to the user.
     */
    public enum EventVisibility
    {
        /**
         * Indicates an event should not be visible.
         */
        Hidden = 1,

        /**
         * Indicates an event should be visible.
         */
        Revealed = 2
    }
}
