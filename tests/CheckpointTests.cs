/*
 * Tests how the battery drain extractor chooses which days of history to collect and what it
 * writes as its checkpoint in DatFile. Each test writes a drain history and may seed the
 * checkpoint. It then runs a new extractor and checks both the returned rows and the checkpoint
 * text afterwards. The last test covers a report that cannot be produced: it expects a warning and
 * an event, and a checkpoint left untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class CheckpointTests : BatteryDrainTestBase
    {
        [Fact]
        public void FirstRun_CollectsTheThreeDaysBeforeToday_AndStoresTheLastAcceptedEnd()
        {
            // With no checkpoint, day 4 and today are left out. Day 3 falls from 50000 to 45000
            // over an hour, which gives 5000 and 3600. Day 1 rises from 45000 to 47000 on source
            // 1, which gives 2000.
            WriteHistory(
                Drain(4, "10:00:00", "11:00:00", 50000, 40000, 0),
                Drain(3, "10:00:00", "11:00:00", 50000, 45000, 0),
                // An end timestamp that cannot be read skips that drain alone.
                Drain(2, "10:00:00", "25:00:00", 45000, 44000, 0),
                Drain(1, "10:00:00", "11:00:00", 45000, 47000, 1),
                Drain(0, "00:00:00", "00:00:00", 47000, 47000, 0));

            Assert.True(NewExtractor().ExtractDrainData(out List<BatteryDrainDataClass> rows));

            Assert.Equal(new[] { Row(3, 0, 5000, 0, 3600), Row(1, 1, 0, 2000, 3600) }, rows);
            // The checkpoint is the end of the latest accepted drain, day 1 at 11:00:00, and not
            // the end of the skipped day 2 drain.
            Assert.Equal(Day(1) + " 11:00:00", File.ReadAllText(DatFile));
        }

        [Fact]
        public void LaterRun_CollectsTheDaysAfterTheCheckpointsDay_AndNothingWithACheckpointToday()
        {
            WriteHistory(
                Drain(5, "10:00:00", "11:00:00", 50000, 40000, 0),
                Drain(4, "10:00:00", "11:00:00", 50000, 45000, 0),
                Drain(1, "10:00:00", "11:00:00", 45000, 47000, 1),
                Drain(0, "00:00:00", "00:00:00", 47000, 47000, 0));
            // Day 5's drain ends at 11:00, after the 08:00 checkpoint, but is still left out
            // because collection starts on the day after the checkpoint's day.
            File.WriteAllText(DatFile, Day(5) + " 08:00:00");

            Assert.True(NewExtractor().ExtractDrainData(out List<BatteryDrainDataClass> rows));

            Assert.Equal(new[] { Row(4, 0, 5000, 0, 3600), Row(1, 1, 0, 2000, 3600) }, rows);
            Assert.Equal(Day(1) + " 11:00:00", File.ReadAllText(DatFile));

            // With the checkpoint set to today no day qualifies, so the call returns false rather
            // than true with an empty list.
            File.WriteAllText(DatFile, Day(0) + " 00:00:00");
            Assert.False(NewExtractor().ExtractDrainData(out rows));
            Assert.Empty(rows);
        }

        [Fact]
        public void RunWithoutAnAcceptedDrain_StoresThisTimeYesterday()
        {
            WriteHistory(Drain(0, "00:00:00", "00:00:00", 47000, 47000, 0));
            // The extra second on the lower bound allows for the stored text keeping only whole
            // seconds.
            DateTime before = DateTime.Now.AddDays(-1).AddSeconds(-1);

            Assert.True(NewExtractor().ExtractDrainData(out List<BatteryDrainDataClass> rows));

            Assert.Empty(rows);
            DateTime stored = DateTime.ParseExact(File.ReadAllText(DatFile), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The upper bound is taken after the run, so the stored time must fall between the two
            // readings.
            Assert.InRange(stored, before, DateTime.Now.AddDays(-1));
        }

        [Fact]
        public void ReportNotGenerated_WarnsCollectsNothing_AndLeavesTheCheckpoint()
        {
            string checkpoint = Day(2) + " 11:00:00";
            File.WriteAllText(DatFile, checkpoint);

            // powercfg exits non-zero on a history it cannot read.
            Environment.SetEnvironmentVariable("BATTERY_HISTORY", Path.Combine(Folder, "missing.txt"));
            AssertNotGenerated(checkpoint);

            string path = Environment.GetEnvironmentVariable("PATH");
            // Dropping StubsFolder from PATH leaves the command unresolvable, a second way the
            // report can fail, checked separately from the unreadable history.
            Environment.SetEnvironmentVariable("PATH", path.Replace(StubsFolder + Path.PathSeparator, ""));
            try
            {
                AssertNotGenerated(checkpoint);
            }
            finally
            {
                // PATH is restored in finally so that a failed assertion does not leave later
                // tests without StubsFolder.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        private void AssertNotGenerated(string checkpoint)
        {
            // This is called twice in one test, so both recorders are cleared first and the
            // Contains checks see only this call's entries.
            Log.Messages.Clear();
            EventLog.Events.Clear();

            Assert.False(NewExtractor().ExtractDrainData(out List<BatteryDrainDataClass> rows));

            Assert.Empty(rows);
            Assert.Contains("WARN BatteryDrain Report could not generated. Error Code - BATTERY_DRAIN_REPORT_COULD_NOT_GENERATED", Log.Messages);
            Assert.Contains(("BatteryDrain Report could not generated.", WindowsEventCodes.BATTERY_DRAIN_REPORT_COULD_NOT_GENERATED), EventLog.Events);
            // A failed report must leave the checkpoint exactly as seeded, so the same days are
            // tried again next run.
            Assert.Equal(checkpoint, File.ReadAllText(DatFile));
        }
    }
}
