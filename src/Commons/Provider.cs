using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// The base of every provider: the client sets its data folder, hands it a state file and a
    /// collector, and calls CollectNewDataClasses.
    /// </summary>
    public abstract class Provider : IEventLog
    {
        /// <summary>
        /// Gets the <see cref="DataClass"/> type that the provider handles.
        /// </summary>
        public abstract Type DataClassType { get; }

        /// <summary>
        /// Gets the provider name, which is also the event log source.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the provider's default error code.
        /// </summary>
        public abstract WindowsEventCodes DefaultErrorCode { get; }

        /// <summary>
        /// Gets or sets the provider's own folder, set by the client.
        /// </summary>
        public string AdditionalDataFolder { get; set; }

        /// <summary>
        /// Collects the provider's data and hands the new rows to the collector.
        /// </summary>
        /// <param name="providerStateFile">The <see cref="ProviderStateFile"/>.</param>
        /// <param name="dataClassCollector">The <see cref="IDataClassCollector"/>.</param>
        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        #region IEventLog

        public void LogWindowsEventInformation(string message, WindowsEventCodes eventCode)
        {
            EventLog.WriteEntry(Name, message, EventLogEntryType.Information, (int)eventCode);
        }

        public void LogWindowsEventError(string message, WindowsEventCodes eventCode)
        {
            EventLog.WriteEntry(Name, message, EventLogEntryType.Error, (int)eventCode);
        }

        #endregion

        /// <summary>
        /// Hands each row that is not among the rows stored in the state file to the collector,
        /// then stores the given rows in their place.
        /// </summary>
        /// <param name="dataClasses">The rows of this run.</param>
        /// <param name="providerStateFile">The <see cref="ProviderStateFile"/>.</param>
        /// <param name="dataClassCollector">The <see cref="IDataClassCollector"/>.</param>
        protected void CollectOnlyNewAndStoreOldDataClasses(IEnumerable<DataClass> dataClasses, ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            List<DataClass> storedDataClasses = providerStateFile.ReadDataClasses(DataClassType);

            foreach (DataClass dataClass in dataClasses)
            {
                if (!storedDataClasses.Contains(dataClass))
                {
                    dataClassCollector.Collect(dataClass);
                }
            }

            providerStateFile.StoreDataClasses(dataClasses);
        }
    }
}
