using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain;
using IXVEVO.TouchpointAnalyticsClient.Providers.BatteryDrain;
using Xunit;

// The tests change PATH, the environment and the configuration file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// Puts stubs/ on PATH, and gives each test its own data folder, configuration and battery
    /// history.
    /// </summary>
    public abstract class BatteryDrainTestBase : IDisposable
    {
        protected const string DefaultConfiguration = """
            { "techpulse": { "tenantId": "tenant-1" }, "providers": { "BatteryDrain": { "tenants": [ "*" ] } } }
            """;

        protected static readonly string StubsFolder = FindStubsFolder();

        protected readonly string Folder = Directory.CreateTempSubdirectory("batterydrain").FullName;
        protected readonly RecordingLog Log = new RecordingLog();
        protected readonly RecordingEventLog EventLog = new RecordingEventLog();

        static BatteryDrainTestBase()
        {
            Environment.SetEnvironmentVariable("PATH", StubsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        protected BatteryDrainTestBase()
        {
            WriteConfiguration(DefaultConfiguration);
        }

        protected string DatFile => Path.Combine(Folder, "DrainReportGenerated.dat");

        protected static void WriteConfiguration(string json)
        {
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "TaConfiguration.json"), json);
        }

        protected void WriteHistory(params string[] drains)
        {
            string history = Path.Combine(Folder, "history.txt");
            File.WriteAllLines(history, drains);
            Environment.SetEnvironmentVariable("BATTERY_HISTORY", history);
        }

        protected static string Day(int daysAgo)
        {
            return DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// A battery history line for a drain on the day daysAgo days before today.
        /// </summary>
        protected static string Drain(int daysAgo, string start, string end, int startCapacity, int endCapacity, int ac)
        {
            return $"{Day(daysAgo)}T{start} {Day(daysAgo)}T{end} {startCapacity} {endCapacity} {ac}";
        }

        protected static BatteryDrainDataClass Row(int daysAgo, short powerSource, int drain, int gain, double duration)
        {
            return new BatteryDrainDataClass { DateTime = DateTime.Today.AddDays(-daysAgo), PowerSource = powerSource, TotalDrain = drain, TotalGain = gain, Duration = duration };
        }

        protected BatteryDrainDataExtractor NewExtractor()
        {
            return new BatteryDrainDataExtractor(Log, EventLog, Folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("BATTERY_HISTORY", null);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            Directory.Delete(Folder, true);
        }

        private static string FindStubsFolder()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "stubs");
        }

        protected class RecordingLog : ILog
        {
            public List<string> Messages { get; } = new List<string>();

            public void Debug(string message) { Messages.Add("DEBUG " + message); }

            public void Info(string message) { Messages.Add("INFO " + message); }

            public void Warn(string message) { Messages.Add("WARN " + message); }

            public void Error(string message) { Messages.Add("ERROR " + message); }
        }

        protected class RecordingEventLog : IEventLog
        {
            public List<(string Message, WindowsEventCodes Code)> Events { get; } = new List<(string, WindowsEventCodes)>();

            public void LogWindowsEventInformation(string message, WindowsEventCodes eventCode) { Events.Add((message, eventCode)); }

            public void LogWindowsEventError(string message, WindowsEventCodes eventCode) { Events.Add((message, eventCode)); }
        }
    }
}
