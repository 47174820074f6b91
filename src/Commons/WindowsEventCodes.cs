namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// The event IDs that the client writes to the Windows event log.
    /// </summary>
    public enum WindowsEventCodes
    {
        WINDOWS_10_NOT_FOUND = 1001,
        BATTERY_DRAIN_PROVIDER_DEFAULT_ERROR_CODE = 7720,
        BATTERY_DRAIN_PROVIDER_COLLECT_NEW_DATA_CLASSES_EXCEPTION = 7721,
        BATTERY_DRAIN_REPORT_COULD_NOT_GENERATED = 7722,
        BATTERY_DRAIN_REPORT_EXCEPTION = 7723,
        BATTERY_DRAIN_DATA_AGGREGATION_EXCEPTION = 7724
    }
}
