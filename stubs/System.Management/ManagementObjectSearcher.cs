/*
 * Stand-in for the System.Management assembly, for machines that have no WMI (the Windows
 * licensing service answers through it). It runs the one query shape the loaders send,
 * "SELECT a, b FROM Class [WHERE a IS NOT NULL]", against plain-text files in the folder that
 * the WMI_REPOSITORY environment variable names: Class.txt holds one "Property=Value" line per
 * property and a blank line between instances. A property an instance lacks reads as null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Shape = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s+IS\s+NOT\s+NULL)?\s*$", RegexOptions.IgnoreCase);
        private readonly string query;

        public ManagementObjectSearcher(string queryString) { query = queryString; }

        public List<ManagementObject> Get()
        {
            Match m = Shape.Match(query);
            if (!m.Success) throw new ArgumentException("Invalid query: " + query);
            // WMI answers a class it does not know with an error, so a class with no file throws too.
            string file = Path.Combine(Environment.GetEnvironmentVariable("WMI_REPOSITORY") ?? "", m.Groups[2].Value + ".txt");
            if (!File.Exists(file)) throw new InvalidOperationException("Invalid class: " + m.Groups[2].Value);
            string[] selected = m.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();
            string condition = m.Groups[3].Success ? m.Groups[3].Value : null;
            List<ManagementObject> result = new List<ManagementObject>();
            foreach (string block in Regex.Split(File.ReadAllText(file).Replace("\r", ""), @"\n\s*\n"))
            {
                Dictionary<string, string> all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in block.Split('\n')) { int eq = line.IndexOf('='); if (eq > 0) all[line.Substring(0, eq).Trim()] = line.Substring(eq + 1); }
                if (all.Count == 0 || (condition != null && !all.ContainsKey(condition))) continue;
                ManagementObject mo = new ManagementObject();
                foreach (string p in selected) if (all.ContainsKey(p)) mo.Properties[p] = all[p];
                result.Add(mo);
            }
            return result;
        }

        public void Dispose() { }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName] { get { string v; return Properties.TryGetValue(propertyName, out v) ? v : null; } }
    }
}
