using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ValraBex
{
    /// <summary>
    /// Matches names against simple wildcard patterns without regard to case.
    /// </summary>
    static class Wildcard
    {
        /// <summary>
        /// Returns the matching names in their given order; an empty names array gives an empty
        /// result.
        /// </summary>
        public static string[] Filter(string pattern, params string[] names)
        {
            List<string> filtered = new List<string>();
            Regex regex = ToRegex(pattern);
            foreach (string name in names)
            {
                if (regex.IsMatch(name)) filtered.Add(name);
            }
            return filtered.ToArray();
        }

        /// <summary>
        /// Throws on a null pattern, or one that is only white space once trimmed.
        /// </summary>
        public static Regex ToRegex(string pattern)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException();
            }
            // Trimming happens first, so a pattern of only spaces counts as empty.
            pattern = pattern.Trim();
            if (pattern.Length == 0)
            {
                throw new ArgumentException(Settings.DecodeString("S VptbV5 rZxlib BleZmltcic."));
            }
            bool minTypeCertain = PatternHasMinType.IsMatch(pattern);
            bool hasExtension;
            if (PatternHasExtension.IsMatch(pattern))
            {
                hasExtension = true;
            }
            else if (minTypeCertain)
            {
                // When there is no extension but the type can be told, a captured group of any
                // length other than three still counts as an extension.
                hasExtension = PatternHasMinType.Match(pattern).Groups[1].Length != 3;
            }
            else
            {
                hasExtension = false;
            }
            // Escaping comes first, so only the wildcard characters that were escaped are turned
            // back into regex syntax.
            string escapedPattern = Regex.Escape(pattern);
            escapedPattern = Settings.DecodeString("V w..") + Regex.Replace(escapedPattern, Settings.DecodeString("VV VV Iw.."), Settings.DecodeString("JyM."));
            escapedPattern = Regex.Replace(escapedPattern, Settings.DecodeString("VVVVOA.."), Settings.DecodeString("Jw.."));
            // The DirOrExt suffix is added only when the type can be told and there is no
            // extension.
            if (!hasExtension && minTypeCertain) escapedPattern += DirOrExt;
            escapedPattern += Settings.DecodeString("HQ..");
            // A compiled regex costs more to build but is faster when it is matched many times.
            return new Regex(escapedPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        private static Regex PatternHasExtension = new Regex(Settings.DecodeString("VTg."), RegexOptions.Compiled);
        private static Regex LeadingDigit = new Regex(Settings.DecodeString("VFUoMzU3 dRtW"), RegexOptions.Compiled);
        private static Regex PatternHasMinType = new Regex(Settings.DecodeString("V1V sIyckV SchVFdVJ1YkIlVsIx0."), RegexOptions.Compiled);
        private static string DirOrExt = Settings.DecodeString("VFcnV iM.");
    }
}
