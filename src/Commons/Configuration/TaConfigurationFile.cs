using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// The client's configuration, TaConfiguration.json beside the assembly. It is read again at
    /// each call, so a change applies to the next run without a restart.
    /// </summary>
    public class TaConfigurationFile
    {
        private static readonly string CONFIGURATION_FILE = Path.Combine(Path.GetDirectoryName(typeof(TaConfigurationFile).Assembly.Location), "TaConfiguration.json");

        public static TaConfigurationFile Instance { get; } = new TaConfigurationFile();

        /// <summary>
        /// Reads the list at a dotted key, such as "providers.BatteryDrain.tenants"; null when the
        /// key is absent.
        /// </summary>
        public List<T> ReadList<T>(string key)
        {
            return Read<List<T>>(key);
        }

        /// <summary>
        /// Reads the value at a dotted key; the type's default when the key is absent.
        /// </summary>
        public T Read<T>(string key)
        {
            JToken token = JObject.Parse(File.ReadAllText(CONFIGURATION_FILE)).SelectToken(key);
            return token == null ? default(T) : token.ToObject<T>();
        }
    }
}
