using System;
using System.Management;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Marks a class that checks the device's operating system; see <see cref="OSHelper"/>.
    /// </summary>
    public interface IDeviceOperatingSystem
    {
    }

    public static class OSHelper
    {
        /// <summary>
        /// Reads the Windows version from WMI; true for major version 10 or more. A failed query is
        /// logged and gives false.
        /// </summary>
        public static bool GetOsWindows10OrHigher(this IDeviceOperatingSystem deviceOperatingSystem, ILog log)
        {
            try
            {
                foreach (ManagementBaseObject operatingSystem in new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem").Get())
                {
                    return new Version((string)operatingSystem["Version"]).Major >= 10;
                }
            }
            catch (Exception ex)
            {
                log?.Error("The Windows version could not be read :: " + ex.Message);
            }

            return false;
        }
    }
}
