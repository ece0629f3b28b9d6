using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ValraBex
{
    /// <summary>
    /// Binds a solution path to its settings; the public fields are what XmlSerializer writes.
    /// </summary>
    [Serializable()]
    public class _SolutionAndSettings
    {
        public string solution;
        public _SolutionSettings settings;

        public _SolutionAndSettings() {} // Needed by XMLSerializer
        public _SolutionAndSettings(string pathname, _SolutionSettings newSettings)
        {
            solution = pathname;
            settings = newSettings;
        }
    }

    /// <summary>
    /// The settings root object; every field has a default, so a fresh instance can be saved as it
    /// is.
    /// </summary>
    [Serializable()]
    public class _Settings
    {
        public bool tutorialClicked;

        public List<_SolutionAndSettings> solutions = new List<_SolutionAndSettings>();

        /// <summary>
        /// Both suppress flags take their defaults from Settings when the object is created.
        /// </summary>
        public bool suppressAllAccessErrors = Settings.DefaultSuppressAllAccessErrors;
        public List<string> suppressedAccessErrors = new List<string>();

        public bool suppressAllAttachErrors = Settings.DefaultSuppressAllAttachErrors;
        public List<string> suppressedAttachErrors = new List<string>();

        /// <summary>
        /// Starts empty rather than null, so it can be compared straight to the text box.
        /// </summary>
        public string key = "";
    }
    /// <summary>
    /// One solution's settings: whether the add-in is on for it, and its rules in list order.
    /// </summary>
    [Serializable()]
    public class _SolutionSettings
    {
        public bool addinEnabled = Settings.DefaultAddinEnabled;
        public List<_ExeSettings> exes = new List<_ExeSettings>();
    }

    /// <summary>
    /// One rule. The name holds name patterns separated by semicolons; a part after the last
    /// semicolon that holds a slash or backslash is the folder the files must be in.
    /// </summary>
    [Serializable()]
    public class _ExeSettings
    {
        public string name = "";
        public bool enabled = Settings.DefaultExeEnabled;
        public ChildDebugging childDebugging = Settings.DefaultChildDebugging;
        public DebuggerType debuggerType = Settings.DefaultDebuggerType;
        public OnAttachAction onAttachAction = Settings.DefaultOnAttachAction;
        public _Condition condition = new _Condition();

        /// <summary>
        /// Splits the name into its patterns and its folder, which is null when the rule names none.
        /// </summary>
        void split(out List<string> patterns, out string folder)
        {
            patterns = new List<string>();
            folder = null;
            string[] parts = name.Split(';');
            string last = parts[parts.Length - 1].Trim();
            bool hasFolder = parts.Length > 1 && (last.IndexOf('/') >= 0 || last.IndexOf('\\') >= 0);
            if (hasFolder) folder = last;
            for (int i = 0; i < parts.Length - (hasFolder ? 1 : 0); i++)
            {
                if (parts[i].Trim() != "") patterns.Add(parts[i].Trim());
            }
        }

        public bool isMatch(string exePath)
        {
            List<string> patterns;
            string folder;
            split(out patterns, out folder);
            string fileName = Path.GetFileName(exePath);
            if (folder != null && !string.Equals(Path.GetFullPath(Path.GetDirectoryName(exePath)).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase)) return false;
            foreach (string pattern in patterns)
            {
                if (Wildcard.Filter(pattern, fileName).Length > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// True when one of the given processes, named by its full path, matches; false for none.
        /// </summary>
        public bool isMatch(EnvDTE.Processes processes)
        {
            if (processes == null) return false;
            foreach (EnvDTE.Process process in processes)
            {
                if (isMatch(process.Name)) return true;
            }
            return false;
        }

        /// <summary>
        /// The paths the rule stands for: the matching files of its folder, or the patterns
        /// themselves when it names no folder.
        /// </summary>
        public string[] scan()
        {
            List<string> patterns;
            string folder;
            split(out patterns, out folder);
            if (folder == null) return patterns.ToArray();
            List<string> paths = new List<string>();
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder);
                foreach (string file in files)
                {
                    if (isMatch(file)) paths.Add(file);
                }
            }
            return paths.ToArray();
        }
    }
}
