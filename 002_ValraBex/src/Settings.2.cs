using System;
using System.Collections.Generic;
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
        /// Both suppress flags take their defaults from Globals when the object is created.
        /// </summary>
        public bool suppressAllAccessErrors = Globals.SuppressErrorsByDefault;
        public List<string> suppressedAccessErrors = new List<string>();

        public bool suppressAllAttachErrors = Globals.SuppressErrorsByDefault;
        public List<string> suppressedAttachErrors = new List<string>();

        /// <summary>
        /// Starts empty rather than null, so it can be compared straight to the text box.
        /// </summary>
        public string key = "";
    }
}
