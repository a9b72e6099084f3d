namespace GooglePlayGames.BasicApi
{
    /**
     * @brief Allows the specification of the data source requested by certain calls.
     */
    public enum DataSource
    {

        /// <summary>
        /// Default behavior, read from cache if available, and read from network if not available.
        /// </summary>
        ReadCacheOrNetwork,


        /// <summary>
        /// Forces all operations to read from the network, avoids cache where possible.
        /// </summary>
        ReadNetworkOnly
    }
}
