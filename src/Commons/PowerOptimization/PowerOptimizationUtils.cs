using System.Management;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils
{
    public static class PowerOptimizationUtils
    {
        /// <summary>
        /// Gets whether WMI knows of a battery in the device.
        /// </summary>
        public static bool IsDeviceWithBattery
        {
            get { return new ManagementObjectSearcher("SELECT * FROM Win32_Battery").Get().Count > 0; }
        }
    }
}
