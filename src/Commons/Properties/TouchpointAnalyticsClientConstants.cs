namespace IXVEVO.TouchpointAnalyticsClient.Commons.Properties
{
    /// <summary>
    /// Constants shared by the client's parts.
    /// </summary>
    public static class TouchpointAnalyticsClientConstants
    {
        /// <summary>
        /// The format of stored timestamps, such as a provider's checkpoint.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
