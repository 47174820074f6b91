// Stand-in for the Windows event log (System.Diagnostics.EventLog), compiled in when not building on
// Windows: each entry is written as one line to standard error.
namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error,
        Information
    }

    public static class EventLog
    {
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
        {
            Console.Error.WriteLine($"EventLog {type} {source} {eventID}: {message}");
        }
    }
}
