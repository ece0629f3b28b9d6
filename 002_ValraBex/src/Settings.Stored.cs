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
    /// One rule. The name is a file name, or a folder in Windows form, a backslash and a file-name
    /// pattern that may hold wildcards.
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
        /// Splits the name at its last backslash into the folder, with this system's separators,
        /// and the pattern; the folder is null when the rule names none.
        /// </summary>
        void split(out string pattern, out string folder)
        {
            int lastBackslash = name.LastIndexOf('\\');
            folder = lastBackslash >= 0 ? name.Substring(0, lastBackslash).Replace('\\', Path.DirectorySeparatorChar) : null;
            pattern = name.Substring(lastBackslash + 1);
        }

        public bool isMatch(string exePath)
        {
            string pattern;
            string folder;
            split(out pattern, out folder);
            if (folder != null && !string.Equals(Path.GetDirectoryName(exePath), folder, StringComparison.OrdinalIgnoreCase)) return false;
            return Wildcard.Filter(pattern, Path.GetFileName(exePath)).Length > 0;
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
        /// The paths the rule stands for: the matching files of its folder, or the name itself
        /// when it names no folder.
        /// </summary>
        public string[] scan()
        {
            string pattern;
            string folder;
            split(out pattern, out folder);
            if (folder == null) return new[] { name };
            List<string> paths = new List<string>();
            if (Directory.Exists(folder))
            {
                // One Filter call over the file names builds the pattern's regex once.
                string[] names = Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName);
                foreach (string match in Wildcard.Filter(pattern, names)) paths.Add(Path.Combine(folder, match));
            }
            return paths.ToArray();
        }
    }
}
