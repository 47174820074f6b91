/*
 * Holds one day's battery charge change for a single power source. It is serialized with the short
 * JSON keys "1" to "4" for power source, drain, gain and duration. Equals and GetHashCode both
 * compare the same five values: date, power source, drain, gain and duration. Two records that
 * agree on all five therefore count as the same record.
 */
using System;

using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain
{
    [DataClassKey("7.72")]
    public class BatteryDrainDataClass : DataClass
    {
        #region Properties
        public override string ClassVersion
        {
            get { return "1.0"; }
        }


        public override DateTime DateTime
        {
            get;
            set;
        }


        [JsonProperty(PropertyName = "1")]
        public short? PowerSource { get; set; } // 1 - charging, 0 - discharging

        [JsonProperty(PropertyName = "2")]
        public int TotalDrain { get; set; }

        [JsonProperty(PropertyName = "3")]
        public int TotalGain { get; set; }

        [JsonProperty(PropertyName = "4")]
        public double Duration { get; set; }
        #endregion

        #region Functions
        /// <summary>
        /// Folds the five fields together with the multiplier 397 in unchecked arithmetic, so
        /// overflow wraps around instead of throwing. A null PowerSource adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Custom hashcode method which considers date, duration, power source, drain and gain
                return ((((DateTime.GetHashCode() * 397) + this.Duration.GetHashCode()) * 397 + (PowerSource.HasValue ? PowerSource.GetHashCode() : 0)) * 397 + TotalDrain.GetHashCode()) * 397 + TotalGain.GetHashCode();
            }
        }

        protected bool Equals(BatteryDrainDataClass obj)
        {
            // The lifted == on short? treats two null PowerSource values as equal, and null as
            // unequal to any number.
            return obj != null
                 && DateTime == obj.DateTime
                 && this.PowerSource == obj.PowerSource
                 && TotalDrain == obj.TotalDrain
                 && TotalGain == obj.TotalGain
                 && Duration == obj.Duration;

        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance and Equals stays symmetric.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((BatteryDrainDataClass)obj);
        }
        #endregion
    }
}
