// Stand-in for WMI (System.Management), compiled in when not building on Windows. It answers
// "SELECT ... FROM <Class>" with the instances listed for that class in a JSON repository: the file
// that the environment variable WMI_REPOSITORY names, else wmi.json beside the assembly.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            this._query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            string repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY")
                ?? Path.Combine(Path.GetDirectoryName(typeof(ManagementObjectSearcher).Assembly.Location), "wmi.json");
            string className = Regex.Match(_query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            JToken instances = JObject.Parse(File.ReadAllText(repository)).GetValue(className, StringComparison.OrdinalIgnoreCase);
            return new ManagementObjectCollection((instances ?? new JArray()).Select(instance => new ManagementBaseObject((JObject)instance)).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>
    {
        private readonly List<ManagementBaseObject> _instances;

        internal ManagementObjectCollection(List<ManagementBaseObject> instances)
        {
            this._instances = instances;
        }

        public int Count
        {
            get { return _instances.Count; }
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return _instances.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        private readonly JObject _properties;

        internal ManagementBaseObject(JObject properties)
        {
            this._properties = properties;
        }

        public object this[string propertyName]
        {
            get { return (_properties.GetValue(propertyName, StringComparison.OrdinalIgnoreCase) as JValue)?.Value; }
        }
    }
}
