using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// The base of every row that a provider collects.
    /// </summary>
    public abstract class DataClass
    {
        /// <summary>
        /// Gets the version of the row's shape.
        /// </summary>
        public abstract string ClassVersion { get; }

        /// <summary>
        /// Gets or sets the time that the row stands for.
        /// </summary>
        public abstract DateTime DateTime { get; set; }
    }
}
