namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    /// <summary>
    /// Writes entries to the Windows event log.
    /// </summary>
    public interface IEventLog
    {
        void LogWindowsEventInformation(string message, WindowsEventCodes eventCode);

        void LogWindowsEventError(string message, WindowsEventCodes eventCode);
    }
}
