using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Test
{
    /// <summary>
    /// Switches for testing the client, read from the configuration's "testing" section.
    /// </summary>
    public class TestingProperties
    {
        public static TestingProperties Instance { get; } = new TestingProperties();

        /// <summary>
        /// Gets whether the battery drain provider sums an existing report instead of running
        /// powercfg; false when absent.
        /// </summary>
        public bool TestBatteryDrainAggregation
        {
            get { return TaConfigurationFile.Instance.Read<bool>("testing.TestBatteryDrainAggregation"); }
        }
    }
}
