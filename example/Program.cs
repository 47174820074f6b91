using System;
using System.IO;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Providers.BatteryDrain;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Example
{
    /// <summary>
    /// Does the client's part for one run of the BatteryDrain provider: gives it a data folder, a
    /// state file in that folder and a collector that prints each row handed to it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: example DATA_FOLDER");
                return 2;
            }

            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly()));

            BatteryDrainProvider provider = new BatteryDrainProvider { AdditionalDataFolder = args[0] };
            ProviderStateFile providerStateFile = new ProviderStateFile(Path.Combine(args[0], provider.Name + ".state.json"));
            provider.CollectNewDataClasses(providerStateFile, new PrintingCollector());
            return 0;
        }

        private class PrintingCollector : IDataClassCollector
        {
            public void Collect(DataClass dataClass)
            {
                string key = dataClass.GetType().GetCustomAttribute<DataClassKeyAttribute>().Key;
                Console.WriteLine($"{key} {JsonConvert.SerializeObject(dataClass)}");
            }
        }
    }
}
