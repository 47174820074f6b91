using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// The provider's state: the rows of its last run, kept as JSON in a file whose path the
    /// client gives.
    /// </summary>
    public class ProviderStateFile
    {
        private readonly string _path;

        public ProviderStateFile(string path)
        {
            this._path = path;
        }

        /// <summary>
        /// Reads the stored rows as the given <see cref="DataClass"/> type; none when the file
        /// does not exist yet.
        /// </summary>
        public List<DataClass> ReadDataClasses(Type dataClassType)
        {
            if (!File.Exists(_path))
            {
                return new List<DataClass>();
            }

            Type listType = typeof(List<>).MakeGenericType(dataClassType);
            IEnumerable stored = (IEnumerable)JsonConvert.DeserializeObject(File.ReadAllText(_path), listType);
            return stored.Cast<DataClass>().ToList();
        }

        /// <summary>
        /// Replaces the stored rows with the given ones.
        /// </summary>
        public void StoreDataClasses(IEnumerable<DataClass> dataClasses)
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(dataClasses));
        }
    }
}
