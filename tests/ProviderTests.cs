/*
 * Tests how BatteryDrainProvider turns extracted drains into collected data classes and uses a
 * state file so repeated runs hand on only new rows. The first test runs the real extraction twice
 * over one history. The second test swaps extraction for fixed rows and a fixed status through a
 * subclass. A recording collector keeps every handed-on row, in order, for the assertions.
 */
using System.Collections.Generic;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain;
using IXVEVO.TouchpointAnalyticsClient.Providers.BatteryDrain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class ProviderTests : BatteryDrainTestBase
    {
        [Fact]
        public void CollectNewDataClasses_SumsEachDayAndPowerSource_AndCollectsNothingOnTheSecondRun()
        {
            // Rows are summed per day and power source. Day 1 source 0 adds 4000 and 6000 to 10000
            // over 7200 seconds. Day 2 source 0 spans 90 minutes, which gives 5400.
            WriteHistory(
                Drain(2, "08:00:00", "09:30:00", 52000, 41000, 0),
                Drain(2, "12:00:00", "13:00:00", 41000, 50000, 1),
                Drain(1, "09:00:00", "10:00:00", 50000, 46000, 0),
                Drain(1, "14:00:00", "15:00:00", 46000, 40000, 0),
                Drain(1, "18:00:00", "19:00:00", 40000, 48000, 1));
            BatteryDrainProvider provider = new BatteryDrainProvider { AdditionalDataFolder = Folder };
            ProviderStateFile providerStateFile = new ProviderStateFile(Path.Combine(Folder, "BatteryDrain.state.json"));
            RecordingCollector collector = new RecordingCollector();

            provider.CollectNewDataClasses(providerStateFile, collector);

            // Day 2 comes before day 1, and source 0 before source 1 within a day.
            Assert.Equal(new[] { Row(2, 0, 11000, 0, 5400), Row(2, 1, 0, 9000, 3600), Row(1, 0, 10000, 0, 7200), Row(1, 1, 0, 8000, 3600) }, collector.Rows);

            collector.Rows.Clear();
            // The same provider and state file find nothing new on the second run.
            provider.CollectNewDataClasses(providerStateFile, collector);

            Assert.Empty(collector.Rows);
        }

        [Fact]
        public void OnlyRowsNotStored_AreHandedOn_AsFieldsOneToFour_AndNoneWithAFalseStatus()
        {
            ProviderStateFile providerStateFile = new ProviderStateFile(Path.Combine(Folder, "BatteryDrain.state.json"));
            RecordingCollector collector = new RecordingCollector();
            BatteryDrainDataClass stored = Row(2, 1, 20, 30, 40);

            // All three providers share one state file. The second hands on an equal copy of the
            // stored row, which is dropped. The third's false status keeps its row from being
            // handed on.
            new FixedRowsProvider(Folder, true, stored).CollectNewDataClasses(providerStateFile, collector);
            new FixedRowsProvider(Folder, true, Row(2, 1, 20, 30, 40), Row(1, 0, 70, 0, 90)).CollectNewDataClasses(providerStateFile, collector);
            new FixedRowsProvider(Folder, false, Row(0, 0, 5, 0, 9)).CollectNewDataClasses(providerStateFile, collector);

            Assert.Equal(new[] { stored, Row(1, 0, 70, 0, 90) }, collector.Rows);
            // Serialized fields 1 to 4 carry the row's last four values: 1, 20, 30 and 40. The
            // leading 2 is not among them.
            JObject json = JObject.Parse(JsonConvert.SerializeObject(stored));
            Assert.Equal(new[] { 1, 20, 30, 40 }, new[] { (int)json["1"], (int)json["2"], (int)json["3"], (int)json["4"] });
        }

        private class RecordingCollector : IDataClassCollector
        {
            /// <summary>
            /// Keeps each row in the order Collect receives it.
            /// </summary>
            public List<DataClass> Rows { get; } = new List<DataClass>();

            public void Collect(DataClass dataClass) { Rows.Add(dataClass); }
        }

        /// <summary>
        /// Hands back the given rows and status in place of the extractor's.
        /// </summary>
        private class FixedRowsProvider : BatteryDrainProvider
        {
            private readonly bool _status;
            private readonly BatteryDrainDataClass[] _rows;

            public FixedRowsProvider(string folder, bool status, params BatteryDrainDataClass[] rows)
            {
                AdditionalDataFolder = folder;
                _status = status;
                _rows = rows;
            }

            /// <summary>
            /// The extractor instance is ignored. A fresh list is handed out on each call, so a
            /// caller changing it leaves _rows intact, and _status is returned as given.
            /// </summary>
            public override bool GetBatteryDrainData(IBatteryDrainGetData instance, out List<BatteryDrainDataClass> newPayLoadGenList)
            {
                newPayLoadGenList = new List<BatteryDrainDataClass>(_rows);
                return _status;
            }
        }
    }
}
