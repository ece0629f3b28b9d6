// Stands in for Windows' System.Management (WMI), whose Win32_Process queries Mono does not
// implement. Only what the add-in calls (Addin.ProcessDetails): a query for one process's
// CommandLine and ParentProcessId, answered from this machine's /proc/<id>/cmdline and
// /proc/<id>/stat; a process that is gone gives no row.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex ProcessQuery = new Regex(@"^\s*SELECT\s+.+\s+FROM\s+Win32_Process\s+WHERE\s+ProcessId\s*=\s*(\d+)\s*$", RegexOptions.IgnoreCase);
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = ProcessQuery.Match(_query);
            if (!match.Success)
                throw new NotSupportedException("only Win32_Process by ProcessId is stood in for: " + _query);
            string folder = Path.Combine("/proc", match.Groups[1].Value);
            var rows = new List<ManagementObject>();
            try
            {
                string commandLine = File.ReadAllText(Path.Combine(folder, "cmdline")).TrimEnd('\0').Replace('\0', ' ');
                // pid (comm) state ppid ...: comm may hold spaces and parentheses, so the fields
                // are read after the last ')'.
                string stat = File.ReadAllText(Path.Combine(folder, "stat"));
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                var row = new ManagementObject();
                row.Properties["CommandLine"] = commandLine;
                row.Properties["ParentProcessId"] = uint.Parse(fields[1]);
                rows.Add(row);
            }
            catch (IOException)
            {
                // The process is gone (DirectoryNotFoundException and FileNotFoundException are
                // IOExceptions): no row.
            }
            return new ManagementObjectCollection(rows);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection
    {
        private readonly List<ManagementObject> _rows;

        internal ManagementObjectCollection(List<ManagementObject> rows)
        {
            _rows = rows;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_rows.GetEnumerator());
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private List<ManagementObject>.Enumerator _rows;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator rows)
            {
                _rows = rows;
            }

            public ManagementBaseObject Current => _rows.Current;

            public bool MoveNext() => _rows.MoveNext();

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName] => Properties[propertyName];
    }

    public class ManagementObject : ManagementBaseObject
    {
    }
}
