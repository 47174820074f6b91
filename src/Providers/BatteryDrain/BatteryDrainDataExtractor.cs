using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Test;
using IXVEVO.TouchpointAnalyticsClient.Commons.Techpulse;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using System.Xml;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.PowerCfg;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;
using System.Xml.Linq;


namespace IXVEVO.TouchpointAnalyticsClient.Providers.BatteryDrain
{
    /// <summary>
    /// Runs powercfg to write an XML system power report, reads its Drain elements into
    /// per-interval rows and sums them per day and power source. It then stores a checkpoint in
    /// DrainReportGenerated.dat so later runs skip days already reported.
    /// </summary>
    public class BatteryDrainDataExtractor : IBatteryDrainGetData, IDeviceOperatingSystem, ITechpulseData, IPowerCfg
    {
        
        private static readonly string DATE_TIME_FORMAT = TouchpointAnalyticsClientConstants.DateFormat;

        private readonly ILog _log;
        private readonly IEventLog _eventLog;

        private const string BATTERY_DRAIN_REPORT_FILE = "BatteryDrainReport.xml";
        private const string DRAIN_REPORT_GENERATED_FILE = "DrainReportGenerated.dat";
        

        private DirectoryInfo _batteryDrainOutputDir { get; set; }
        /// <summary>
        /// Date part of the stored checkpoint. Null means no checkpoint was read, so only the
        /// current-day rule in ValidatePayload filters rows.
        /// </summary>
        private DateTime? PayloadLastCollectedDate { get; set; }

        public BatteryDrainDataExtractor(ILog log, IEventLog eventLog, string additionalDataFolder)
        {
            this._log = log;
            this._eventLog = eventLog;
            this._batteryDrainOutputDir = new DirectoryInfo(additionalDataFolder);
            this.PayloadLastCollectedDate = null;
        }     

        /// <summary>
        /// Leaves every field null; ExtractDrainData dereferences _batteryDrainOutputDir without a
        /// null check.
        /// </summary>
        public BatteryDrainDataExtractor()
        {
        }

        #region ExtractDrainData
        /// <summary>
        /// This method generates Battery Drain Report, parses it and makes a list of BatteryDrainDataClass
        /// </summary>
        /// <param name="newPayLoadGenList"></param>
        /// <returns></returns>
		public bool ExtractDrainData(out List<BatteryDrainDataClass> newPayLoadGenList)
        {
            bool status = true;
            List<BatteryDrainDataClass> dataclasses = new List<BatteryDrainDataClass>();
            newPayLoadGenList = new List<BatteryDrainDataClass>();

            try
            {


                // Tenant and OS checks run before the battery check and any file work, so an
                // unsupported device writes no report and leaves the checkpoint unchanged.
                if (!ValidateBatteryDrainProvider())
                {
                    return false;
                }

                _log?.Debug("BatteryDrain Provider Validation Passed!");
                


                // Returning false here also leaves the checkpoint and any earlier report file
                // untouched.
                if (!PowerOptimizationUtils.IsDeviceWithBattery)
                {
                    _log?.Info("This device has no battery. ");
                    _eventLog?.LogWindowsEventInformation("Device is without battery", WindowsEventCodes.BATTERY_DRAIN_PROVIDER_DEFAULT_ERROR_CODE);
                    return false;
                }

                FileInfo batteryReport = new FileInfo(Path.Combine(_batteryDrainOutputDir.FullName, BATTERY_DRAIN_REPORT_FILE));
                // powercfg writes to this path, so the folder must exist before the report is
                // generated.
                if (!batteryReport.Directory.Exists)
                {
                    batteryReport.Directory.Create();
                }

                FileInfo drainReportGeneratedDatFile = new FileInfo(Path.Combine(_batteryDrainOutputDir.FullName, DRAIN_REPORT_GENERATED_FILE));

                /* Fetching the lastPayLoad date Timestamp field in the dat file */
                DateTime? lastPayLoadDate;
                // The checkpoint must be read before parsing because ValidatePayload compares each
                // drain's end date against it. Only the date is kept, so a drain ending on that
                // calendar day is skipped too.
                if (this.GetLastCollectionDate(this._log, drainReportGeneratedDatFile, out lastPayLoadDate))
                {
                    this.PayloadLastCollectedDate = lastPayLoadDate.Value.Date;
                }

                int duration;
                // A false result skips report generation and parsing, and the checkpoint is not
                // rewritten.
                if (this.CalculateDurationInDays(this._log, drainReportGeneratedDatFile, out duration))
                {
                    // The path is quoted so folders with spaces survive. With duration 3 the tail
                    // reads /output "<folder>\BatteryDrainReport.xml" /xml /duration 3.
                    string powercfgArguments = $"/C powercfg /systempowerreport /output \"{batteryReport.FullName}\" /xml /duration {duration}";

                    // With the test flag set, no report is generated and whatever
                    // BatteryDrainReport.xml already exists is parsed.
                    if (!TestingProperties.Instance.TestBatteryDrainAggregation)
                    {
                        status = this.CreateReport(_log, powercfgArguments);
                    }
                    else
                    {
                        _log?.Error($"The testing for aggregation is successful. ");
                    }

                    if (status && FileSystemUtils.FileExist(batteryReport.FullName))
                    {
                        DateTime? lastProcessedDateTime = null;
                        // Receives the end timestamp of the last accepted Drain in document order.
                        // It stays null when none was accepted.
                        ParseBatteryDrainReport(batteryReport, dataclasses, ref lastProcessedDateTime);
                        _log?.Debug($"Initial Payload generated successfully with dataclassses count :: {dataclasses.Count}!");
                        _log?.Debug("BatteryDrainDataclasses " + JsonConvert.SerializeObject(dataclasses));

                        status = CalculateGainDrain(dataclasses, newPayLoadGenList);

                        // The returned status is the save result; the value from
                        // CalculateGainDrain is overwritten.
                        if (lastProcessedDateTime.HasValue)
                        {
                            status = this.SaveStateInDatFile(this._log, drainReportGeneratedDatFile, lastProcessedDateTime.Value);
                        }
                        else
                        {
                            // Without an accepted drain, the checkpoint becomes this time
                            // yesterday. Example: a run on the 10th stores the 9th, so a run on
                            // the 12th keeps drains ending on the 10th or 11th.
                            status = this.SaveStateInDatFile(this._log, drainReportGeneratedDatFile, DateTime.Now.AddDays(-1));
                        }
                        _log?.Debug($"BatteryDrain SaveStateInDatFile() Function Passed :: {status}");
                    }
                    else
                    {
                        _log?.Warn($"BatteryDrain Report could not generated. Error Code - {WindowsEventCodes.BATTERY_DRAIN_REPORT_COULD_NOT_GENERATED}");
                        _eventLog?.LogWindowsEventInformation("BatteryDrain Report could not generated.", WindowsEventCodes.BATTERY_DRAIN_REPORT_COULD_NOT_GENERATED);
                    }
                }
                else
                {
                    status = false;
                }

            }
            catch (Exception ex)
            {
                // Any exception returns false. If it occurs before the save, the checkpoint stays
                // as it was.
                _log?.Error("Method Failure. ExtractBatteryDrainData(). Exception - " + ex.Message);
                _eventLog?.LogWindowsEventError("Method Failure. ExtractBatteryDrainData(). Exception - " + ex.Message, WindowsEventCodes.BATTERY_DRAIN_REPORT_EXCEPTION);
                status = false;
            }

            return status;
        }
        #endregion

        #region Data Aggregation
        /// <summary>
        /// Summarized the list of dataclasses when there are multiple dataclasses output of a particular day
        /// For example Charging - 1, Capacity - 100 and Charging - 1 and Capacity - 127, then the return is only one dataclass, with duration, totalgain and totaldrain
        /// </summary>
        /// <param name="dataclasses">The input dataclasses</param>
        /// <param name="newPayLoadGenList">The list that receives the summarized dataclasses.</param>
        /// <returns></returns>
        public bool CalculateGainDrain(List<BatteryDrainDataClass> dataclasses, List<BatteryDrainDataClass> newPayLoadGenList)
        {
            try
            {
                // Parsed rows carry a date-only DateTime, so grouping yields one row per calendar
                // day and power source. Example: two charging drains on one day with gains 10 and
                // 15 and durations 600 and 900 s become one row with gain 25 and duration 1500.
                // OrderBy is stable, so groups sharing a day keep their first-seen order.
                var dailyTotals = dataclasses
                .GroupBy(data => new { data.DateTime, data.PowerSource })
                .Select(dayGroup => new
                {
                    NewDateTime = dayGroup.Key.DateTime,
                    NewPowerSource = dayGroup.Key.PowerSource,
                    TotalDurationNew = dayGroup.Sum(x => x.Duration),
                    TotalNewGain = dayGroup.Sum(x => x.TotalGain),
                    TotalNewDrain = dayGroup.Sum(x => x.TotalDrain),

                })
                .OrderBy(x => x.NewDateTime);

                foreach (var x in dailyTotals)
                {
                    BatteryDrainDataClass newDataClass = new BatteryDrainDataClass
                    {
                        DateTime = x.NewDateTime,
                        PowerSource = x.NewPowerSource,
                        Duration = x.TotalDurationNew,
                        TotalGain = x.TotalNewGain,
                        TotalDrain = x.TotalNewDrain
                    };

                    // Drops rows whose PowerSource is null; rows from ParseBatteryDrainReport
                    // always have one (0 when Ac is absent).
                    if (newDataClass.PowerSource.HasValue == true)
                    {
                        newPayLoadGenList.Add(newDataClass);
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                // newPayLoadGenList may already hold some rows when this is reached, and they stay
                // in it alongside the false result.
                _log?.Error($"Exception occurred in CalculateGainDrain() function :: {ex.Message}");
                _eventLog?.LogWindowsEventError("Exception occurred in CalculateGainDrain() function  :: " + ex.Message, WindowsEventCodes.BATTERY_DRAIN_DATA_AGGREGATION_EXCEPTION);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Validates if the tenant is supported and the OS version is minimum supported
        /// </summary>
        /// <returns></returns>
        public bool ValidateBatteryDrainProvider()
        {
            string tenantId = this.GetTenantID(_log, _eventLog);
            _log?.Info("Tenant-ID :: " + tenantId);
            // A missing list is read as empty, which disables the provider for every tenant; "*"
            // enables it for all.
            var tenants = TaConfigurationFile.Instance.ReadList<string>("providers.BatteryDrain.tenants") ?? new List<string>();

            if (!tenants.Contains("*") && !tenants.Contains(tenantId))
            {
                _log?.Info("BatteryDrain Provider support is not enabled for Tenant.");
                return false;
            }

            if (!OSHelper.GetOsWindows10OrHigher(this, _log))
            {
                _log?.Info("Windows 10 or Higher device is not found for Battery Drain Provider.");
                _eventLog?.LogWindowsEventInformation("Windows 10 or Higher device is not found.", WindowsEventCodes.WINDOWS_10_NOT_FOUND);
                return false;
            }

            return true;
        }

        #region ParseBatteryDrainReport
        /// <summary>
        /// This function parses the BatteryDrainReport.xml file and stores its output as a list of <see cref="BatteryDrainDataClass"/>.
        /// </summary>
        /// <param name="batteryDrainReportFile"></param>
        /// <param name="dataclasses"></param>
        private void ParseBatteryDrainReport(FileInfo batteryDrainReportFile, List<BatteryDrainDataClass> dataclasses, ref DateTime? lastProcessedDateTime)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing the resolver stops the loader from fetching external resources, such as
                // a DTD, referenced by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(batteryDrainReportFile.FullName);

                XmlNode root = xmlDoc.DocumentElement;
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                // The report's elements are in the root's namespace. XPath needs a prefix bound to
                // it, since an unprefixed name matches only elements with no namespace.
                nsmgr.AddNamespace("drainData", root.NamespaceURI);
                XmlNode energyDrain = xmlDoc.SelectSingleNode("//drainData:EnergyDrains", nsmgr);
                // SelectSingleNode returns null when EnergyDrains is absent. The resulting
                // exception is logged below and passed on to the caller.
                if (energyDrain.HasChildNodes)
                {
                    for (int childIndex = 0; childIndex < energyDrain.ChildNodes.Count; childIndex++)
                    {
                        BatteryDrainDataClass singleData = new BatteryDrainDataClass();
                        // Only Drain elements are read; any other child, including comment or
                        // whitespace nodes, is skipped.
                        if (energyDrain.ChildNodes[childIndex].Name == "Drain")
                        {
                            

                            DateTime? startTimeStamp = null;
                            DateTime? endTimeStamp = null;
                            // These defaults remain for missing or unparsable attributes:
                            // capacities 0 and power source 0, which the data class treats as
                            // discharging.
                            int startChargeCapacity = 0;
                            int endChargeCapacity = 0;
                            short powerSource = 0;

                            foreach (XmlAttribute attribute in energyDrain.ChildNodes[childIndex].Attributes)
                            {
                                EnergyDrainChildNodeReader(attribute, ref startTimeStamp, ref endTimeStamp, ref startChargeCapacity,
                                    ref endChargeCapacity, ref powerSource);
                            }

                            if(ValidatePayload(endTimeStamp))
                            {
                                // Overwritten for every accepted drain, so it ends as the last one
                                // in document order rather than the latest time seen.
                                lastProcessedDateTime = endTimeStamp;

                                singleData.DateTime = endTimeStamp.Value.Date;
                                singleData.PowerSource = powerSource;
                                double duration = 0;
                                // The result is ignored. A missing start timestamp leaves the
                                // duration at 0, and the row is still added.
                                GetDuration(startTimeStamp, endTimeStamp, out duration);
                                singleData.Duration = duration;
                                // The result is ignored. When the direction and the capacity
                                // change disagree, the row is kept with zero gain and drain, but
                                // its duration still counts.
                                GetDrainGainData(singleData, startChargeCapacity, endChargeCapacity);
                                dataclasses.Add(singleData);
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Passed on, so the caller collects nothing and leaves the checkpoint as it was;
                // the next run reads the same days again.
                this._log?.Error($"Exception occurred in BatteryDrainParser has thrown an Exception :: {ex.Message}");
                _eventLog?.LogWindowsEventError("Exception occurred while parsing battery drain xml report :: " + ex.Message, WindowsEventCodes.BATTERY_DRAIN_REPORT_EXCEPTION);
                throw;
            }

        }

        /// <summary>
        /// If the endCollectionDate is lesser than the lastProcessedEndTimeStamp(i.e payload checkpoint time) in the .dat file 
        /// Or, if the generatedEndTimeStamp is generated on the same day of payload generation
        /// then that particular payload will not be generated again in that payload collection perspective.
        /// </summary>
        /// <param name="endTimeStamp">End timestamp of GenEnergy Observation.</param>
        /// <returns></returns>
        private bool ValidatePayload(DateTime? endTimeStamp)
        {
            // A drain is kept only if its end date is after the checkpoint date and before today.
            // Example: a checkpoint on the 9th and a run on the 12th keep drains ending on the
            // 10th and 11th. A drain without a readable end timestamp is skipped.
            bool isValidPayload = endTimeStamp.HasValue;

            if (endTimeStamp.HasValue == true)
            {

                if (this.PayloadLastCollectedDate != null)
                {
                    var generatedEndCollectionDate = endTimeStamp.Value.Date;
                    if (generatedEndCollectionDate <= PayloadLastCollectedDate)
                    {
                        isValidPayload = false;
                        return isValidPayload;
                    }

                }
                // Drains ending today are held back for a later run, once that day is complete.
                // Both sides use local time: the timestamps come from the Local* attributes, and
                // DateTime.Now is local.
                if (endTimeStamp.Value.Date >= DateTime.Now.Date)
                {
                    isValidPayload = false;
                }
            }

            return isValidPayload;
        }

        /// <summary>
        /// Is used to get the time difference between start  and end observation i.e. Duration.
        /// </summary>
        /// <param name="startTimeStamp"></param>
        /// <param name="endTimeStamp"></param>
        /// <param name="durationInSec"></param>
        /// <returns></returns>
        public bool GetDuration(DateTime? startTimeStamp, DateTime? endTimeStamp, out double durationInSec)
        {
            bool status = false;
            durationInSec = 0;
            if (startTimeStamp.HasValue == true && endTimeStamp.HasValue == true)
            {
                // There is no clamping, so an end before the start gives a negative duration.
                // Example: 10:00 to 10:45 gives 2700 seconds.
                TimeSpan duration = (TimeSpan)(endTimeStamp - startTimeStamp);
                durationInSec = ConvertTimeDiffToSeconds(duration);
                status = true;
            }
            return status;
        }

        /// <summary>
        /// Is used to convert the timespan to seconds
        /// </summary>
        /// <param name="timeSpan">TimeSpan in DateTime format</param>
        /// <returns></returns>
        private double ConvertTimeDiffToSeconds(TimeSpan timeSpan)
        {
            return timeSpan.TotalSeconds;
        }

        /// <summary>
        /// Is used to get the battery capacity (%) , based on the powerSource, Are we in a state of charge or discharge.
        /// </summary>
        /// <param name="singleDataClass"></param>
        /// <param name="startChargeCapacity"></param>
        /// <param name="endChargeCapacity"></param>
        /// <returns></returns>
        public bool GetDrainGainData(BatteryDrainDataClass singleDataClass, int startChargeCapacity, int endChargeCapacity)
        {
            // Gain is recorded only for charging (1) with non-decreasing capacity, and drain only
            // for discharging (0) with non-increasing capacity. Any other Ac value, or capacity
            // moving the opposite way, yields zero for both and returns false. Example: charging
            // from 41000 to 45500 gives gain 4500, in the report's capacity units.
            if (singleDataClass.PowerSource == 1 && singleDataClass.PowerSource.HasValue && endChargeCapacity >= startChargeCapacity)
            {
                singleDataClass.TotalGain = endChargeCapacity - startChargeCapacity;
                singleDataClass.TotalDrain = 0;
                return true;
            }
            else if (singleDataClass.PowerSource == 0 && singleDataClass.PowerSource.HasValue && startChargeCapacity >= endChargeCapacity)
            {
                singleDataClass.TotalDrain = startChargeCapacity - endChargeCapacity;
                singleDataClass.TotalGain = 0;
                return true;
            }

            singleDataClass.TotalGain = 0;
            singleDataClass.TotalDrain = 0;
            return false;
        }

        /// <summary>
        /// Is used to read the child nodes of type DRAIN TAG from Battery Drain report
        /// </summary>
        /// <param name="attribute">The attributes within DRAIN TAG</param>
        /// <param name="startTimeStamp">The start time stamp in local time</param>
        /// <param name="endTimeStamp">The end time stamp in local time</param>
        /// <param name="startChargeCapacity">The charging state capacity at start of the observation</param>
        /// <param name="endChargeCapacity">The charging state capacity at end of the observation</param>
        /// <param name="powerSource">The state of battery discharge or charge</param>
        /// <returns></returns>
        private bool EnergyDrainChildNodeReader(XmlAttribute attribute, ref DateTime? startTimeStamp, ref DateTime? endTimeStamp, ref int startChargeCapacity, ref int endChargeCapacity, ref short powerSource)
        {
            try
            {
                // Attribute names are matched case-sensitively; unknown attributes are ignored and
                // the defaults remain.
                switch (attribute.Name)
                {
                    case ("LocalStartTimestamp"):
                        try
                        {
                            // Convert.ToDateTime parses with the current culture. A failure leaves
                            // the timestamp null and is only logged.
                            startTimeStamp = Convert.ToDateTime(attribute.Value);
                        }
                        catch (Exception ex)
                        {
                            _log.Info($"Exception has occured while fetching LocalStartTimeStamp :: {ex.ToString()}");
                        }
                        break;
                    case ("LocalEndTimestamp"):
                        try
                        {
                            endTimeStamp = Convert.ToDateTime(attribute.Value);
                        }
                        catch (Exception ex)
                        {
                            _log.Info($"Exception has occured while fetching LocalEndTimeStamp :: {ex.ToString()}");
                        }
                        break;
                    case ("StartChargeCapacity"):
                        try
                        {
                            int parsedValue;

                            // A non-numeric value leaves the previous value, 0 by default.
                            if (Int32.TryParse(attribute.Value, out parsedValue) == true)
                            {
                                startChargeCapacity = parsedValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"Exception has occured while fetching StartChargeCapacity isFieldPresentInReport :: {ex.ToString()}");
                        }
                        break;
                    case ("EndChargeCapacity"):
                        try
                        {
                            int parsedValue;

                            if (Int32.TryParse(attribute.Value, out parsedValue) == true)
                            {
                                endChargeCapacity = parsedValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"Exception has occured while fetching EndChargeCapacity isFieldPresentInReport :: {ex.ToString()}");
                        }
                        break;
                    case ("Ac"):
                        try
                        {

                            short parsedValue;

                            // Values outside the Int16 range fail TryParse and leave the power
                            // source at 0.
                            if (Int16.TryParse(attribute.Value, out parsedValue) == true)
                            {
                                powerSource = parsedValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"Exception has occured while fetching Ac isFieldPresentInReport :: {ex.ToString()}");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _log?.Error($"Exception occurred while parsing Battery Drain xml file (IsFieldPresent) Exception :: {ex.Message}");
                // The caller ignores this result, so a failure here just leaves that attribute's
                // default in place.
                return false;
            }
            return true;
        }
        #endregion
    }
}
