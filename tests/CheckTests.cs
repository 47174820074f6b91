using System.Collections.Generic;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class CheckTests : BatteryDrainTestBase
    {
        [Fact]
        public void TenantCheck_RunsForAllOrListedTenants_AndStopsOtherwise()
        {
            WriteConfiguration("""{ "techpulse": { "tenantId": "tenant-1" }, "providers": { "BatteryDrain": { "tenants": [ "other" ] } } }""");
            Assert.False(NewExtractor().ExtractDrainData(out List<BatteryDrainDataClass> rows));
            Assert.Empty(rows);
            Assert.False(File.Exists(Path.Combine(Folder, "BatteryDrainReport.xml")));
            Assert.Contains("INFO BatteryDrain Provider support is not enabled for Tenant.", Log.Messages);

            WriteConfiguration("""{ "techpulse": { "tenantId": "tenant-1" } }""");
            Assert.False(NewExtractor().ValidateBatteryDrainProvider());

            WriteConfiguration("""{ "techpulse": { "tenantId": "tenant-1" }, "providers": { "BatteryDrain": { "tenants": [ "other", "tenant-1" ] } } }""");
            Assert.True(NewExtractor().ValidateBatteryDrainProvider());

            WriteConfiguration("""{ "providers": { "BatteryDrain": { "tenants": [ "*" ] } } }""");
            Assert.True(NewExtractor().ValidateBatteryDrainProvider());
            Assert.Contains(("The tenant ID is not configured.", WindowsEventCodes.BATTERY_DRAIN_PROVIDER_DEFAULT_ERROR_CODE), EventLog.Events);
        }

        [Theory]
        [InlineData("""{ "Win32_OperatingSystem": [ { "Version": "6.3.9600" } ], "Win32_Battery": [ {} ] }""", "Windows 10 or Higher device is not found.", WindowsEventCodes.WINDOWS_10_NOT_FOUND)]
        [InlineData("""{ "Win32_OperatingSystem": [ { "Version": "10.0.19045" } ] }""", "Device is without battery", WindowsEventCodes.BATTERY_DRAIN_PROVIDER_DEFAULT_ERROR_CODE)]
        public void DeviceChecks_CollectNothing_WriteTheirEvent_AndLeaveTheCheckpoint(string repository, string message, WindowsEventCodes eventCode)
        {
            string checkpoint = Day(3) + " 11:00:00";
            File.WriteAllText(DatFile, checkpoint);
            File.WriteAllText(Path.Combine(Folder, "wmi.json"), repository);
            System.Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Folder, "wmi.json"));
            WriteHistory(Drain(1, "10:00:00", "11:00:00", 50000, 45000, 0));

            Assert.False(NewExtractor().ExtractDrainData(out List<BatteryDrainDataClass> rows));

            Assert.Empty(rows);
            Assert.Contains((message, eventCode), EventLog.Events);
            Assert.Equal(checkpoint, File.ReadAllText(DatFile));
        }

        [Fact]
        public void AggregationSwitch_SumsTheReportInTheFolder_WithoutRunningPowercfg()
        {
            WriteConfiguration("""{ "techpulse": { "tenantId": "tenant-1" }, "providers": { "BatteryDrain": { "tenants": [ "*" ] } }, "testing": { "TestBatteryDrainAggregation": true } }""");
            // Without a history, powercfg would write a report without drains over this one.
            string report = Path.Combine(Folder, "BatteryDrainReport.xml");
            File.WriteAllText(report, $"""
                <PowerReport xmlns="urn:test"><EnergyDrains>
                <Drain LocalStartTimestamp="{Day(1)}T08:00:00" LocalEndTimestamp="{Day(1)}T09:00:00" StartChargeCapacity="50000" EndChargeCapacity="49000" Ac="0" />
                <Drain LocalStartTimestamp="{Day(1)}T10:00:00" LocalEndTimestamp="{Day(1)}T10:30:00" StartChargeCapacity="49000" EndChargeCapacity="47000" Ac="0" />
                </EnergyDrains></PowerReport>
                """);

            Assert.True(NewExtractor().ExtractDrainData(out List<BatteryDrainDataClass> rows));

            Assert.Equal(new[] { Row(1, 0, 3000, 0, 5400) }, rows);

            // A truncated report collects nothing and leaves the checkpoint for the next run.
            File.WriteAllText(report, File.ReadAllText(report).Split("</EnergyDrains>")[0]);
            File.WriteAllText(DatFile, Day(2) + " 11:00:00");
            Assert.False(NewExtractor().ExtractDrainData(out rows));
            Assert.Empty(rows);
            Assert.Equal(Day(2) + " 11:00:00", File.ReadAllText(DatFile));
        }
    }
}
