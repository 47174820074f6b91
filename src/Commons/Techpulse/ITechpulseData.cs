using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Techpulse
{
    /// <summary>
    /// Marks a class that reads the device's tenant; see <see cref="TechpulseDataExtensions"/>.
    /// </summary>
    public interface ITechpulseData
    {
    }

    public static class TechpulseDataExtensions
    {
        /// <summary>
        /// Gets the device's tenant from the configuration key "techpulse.tenantId"; "" when it is
        /// absent, which is logged and written to the event log.
        /// </summary>
        public static string GetTenantID(this ITechpulseData techpulseData, ILog log, IEventLog eventLog)
        {
            string tenantId = TaConfigurationFile.Instance.Read<string>("techpulse.tenantId");
            if (tenantId == null)
            {
                log?.Error("The tenant ID is not configured.");
                eventLog?.LogWindowsEventError("The tenant ID is not configured.", WindowsEventCodes.BATTERY_DRAIN_PROVIDER_DEFAULT_ERROR_CODE);
                return "";
            }

            return tenantId;
        }
    }
}
