using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Techpulse;
using IXVEVO.TouchpointAnalyticsClient.Commons.Test;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain;
using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.PowerCfg;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;
using System.Linq;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.BatteryDrain
{
    /// <summary>
    /// A class that represent the provider responsible for collecting Battery Drain data from the client.
    /// </summary>
    public class BatteryDrainProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BatteryDrainProvider));


        /// <summary>
        /// Gets the <see cref="DataClass"/> type that the current <see cref="Provider"/> handles.
        /// </summary>
        public override Type DataClassType
        {
            get { return typeof(BatteryDrainDataClass); }
        }

        /// <summary>
        /// Gets the <see cref="Provider"/> name.
        /// </summary>
        public override string Name
        {
            get { return "BatteryDrain"; }
        }

        #region IXVEVO.TouchpointAnalyticsClient.Commons.Provider overrides

        /// <summary>
        /// Gets the Provider's default error code
        /// </summary>
        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.BATTERY_DRAIN_PROVIDER_DEFAULT_ERROR_CODE; }
        }

        /// <summary>
        /// The collection logic that extracts Battery Drain data from the device.
        /// </summary>
        /// <param name="providerStateFile">The <see cref="ProviderStateFile"/>.</param>
        /// <param name="dataClassCollector">The <see cref="IDataClassCollector"/>.</param>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            try
            {
                List<BatteryDrainDataClass> dataClasses;
                // Extraction goes through the virtual GetBatteryDrainData and the
                // IBatteryDrainGetData interface, so another extractor can be substituted without
                // changing this method.
                var status = GetBatteryDrainData(new BatteryDrainDataExtractor(LOG, this, AdditionalDataFolder), out dataClasses);
                // An override of GetBatteryDrainData may hand back null; normalizing keeps the
                // Count log and the later collection from throwing.
                dataClasses = dataClasses ?? new List<BatteryDrainDataClass>();
                LOG.Info($"Total BatteryDrain Dataclasses :: {dataClasses.Count}");

                // With a false status nothing is collected, even if the list already holds
                // aggregated rows. ExtractDrainData returns the checkpoint save result as its
                // final status.
                if (status)
                {
                    CollectOnlyNewAndStoreOldDataClasses(dataClasses, providerStateFile, dataClassCollector);
                }
            }
            catch (Exception ex)
            {
                // An exception ends this run without data; only the message, not the stack,
                // reaches the Windows event log.
                LOG.Error("Exception occurred in CollectNewDataClasses() method for battery drain provider.");
                LogWindowsEventError("Exception occurred in CollectNewDataClasses() method." + ex.Message, WindowsEventCodes.BATTERY_DRAIN_PROVIDER_COLLECT_NEW_DATA_CLASSES_EXCEPTION);
            }
        }

        #endregion

        /// <summary>
        /// Returns the extractor's status; the out list is what CollectNewDataClasses forwards for
        /// collection.
        /// </summary>
        public virtual bool GetBatteryDrainData(IBatteryDrainGetData instance, out List<BatteryDrainDataClass> newPayLoadGenList)
        {
            return instance.ExtractDrainData(out newPayLoadGenList);
        }

        

    }
}
