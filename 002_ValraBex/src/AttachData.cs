using System.Collections.Generic;
using System.Text;
using System.Security;

namespace ValraBex
{
    /// <summary>
    /// Holds what is passed about an attach: this process's id, the exe settings and the target
    /// pids.
    /// </summary>
    class AttachData
    {
        public AttachData()
        {
        }


        /// <summary>
        /// Set when the object is created, to the id of the process that creates it.
        /// </summary>
        public uint ProcessId = NativeMethods.GetCurrentProcessId();

        public class ExeSetting
        {
            public ExeSetting(string exe, int childDebugging)
            {
                Exe = exe;
                ChildDebugging = childDebugging;
            }
            public string Exe;
            public int ChildDebugging;
        }
        public List<ExeSetting> Exes = new List<ExeSetting>();

        public List<uint> Pids = new List<uint>();

        /// <summary>
        /// Writes the id, then each exe with its child-debugging value, then each pid, each
        /// followed by the same separator; an extra separator closes each list, so an empty list
        /// still leaves a mark.
        /// </summary>
        public void Serialize(StringBuilder sb)
        {
            sb.Append(ProcessId).Append(Settings.DecodeString("Aw.."));
            foreach (ExeSetting exe in Exes) sb.Append(exe.Exe).Append(Settings.DecodeString("Aw..")).Append(exe.ChildDebugging).Append(Settings.DecodeString("Aw.."));
            sb.Append(Settings.DecodeString("Aw.."));
            foreach (uint pid in Pids) sb.Append(pid).Append(Settings.DecodeString("Aw.."));
            sb.Append(Settings.DecodeString("Aw.."));
        }
    }
}
