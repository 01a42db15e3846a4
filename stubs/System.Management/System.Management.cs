// Stand-in for WMI (System.Management) on machines without it, with only what MachineTypeCheck calls.
// It reads the instances from the file that the setting STUB_WMI_FILE names, one a line:
// namespace|query|Name=Value|Name=Value...
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementScope
    {
        internal readonly string Path;

        public ManagementScope(string path)
        {
            Path = path;
        }
    }

    public class ObjectQuery
    {
        internal readonly string Text;

        public ObjectQuery(string query)
        {
            Text = query;
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string[] fields)
        {
            for (int i = 2; i < fields.Length; i++)
            {
                string[] pair = fields[i].Split('=', 2);
                if (pair.Length == 2)
                    properties[pair[0]] = pair[1];
            }
        }

        public object this[string name]
        {
            // A property missing from the row gives null here, whereas the real System.Management
            // indexer throws a ManagementException for a name the instance does not have.
            get { return properties.TryGetValue(name, out string value) ? value : null; }
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Disposing does nothing here, while the real collection releases the WMI objects it
        /// holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        // The instances whose namespace and query equal the scope's path and the query's text, ignoring case.
        public ManagementObjectCollection Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            string file = Environment.GetEnvironmentVariable("STUB_WMI_FILE");
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] fields = line.Split('|');
                    if (fields.Length >= 2 &&
                        string.Equals(fields[0], scope.Path, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(fields[1], query.Text, StringComparison.OrdinalIgnoreCase))
                        found.Add(new ManagementObject(fields));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }
}
