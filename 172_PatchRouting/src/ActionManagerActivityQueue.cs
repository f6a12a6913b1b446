/*
 * Builds the header lines of the patch file and recognises section header lines and data version
 * text. Each header key is tied to a function that is called every time the header is built, so
 * values such as the date are read at that moment. The same "V{major}.{minor}" form that CloneView
 * writes is what IncreasePlugin parses back. ClearStore is used by the CSV section reader, first
 * with a section name to find where a section starts and then with no name to find where it ends.
 */
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.NetworkTypes;

namespace PatchRouting
{
    /// <summary>
    /// Builds and parses the header entries of the patch file
    /// </summary>
    /// <remarks>
    /// The header records the data version, machine name, model, software version and date of the file
    /// </remarks>
    internal static class ActionManagerActivityQueue
    {
        /// <summary>
        /// One word character, digits, one non-word character, digits: "V1.0" gives groups "1" and
        /// "0".
        /// </summary>
        private const string versionPattern = @"^\w(\d+)\W(\d+)$";
        /// <summary>
        /// Any single non-word character on each side of a word, so "[PatchData]" matches with
        /// group "PatchData".
        /// </summary>
        private const string sectionPattern = @"^\W(\w+)\W$";
        private static readonly Dictionary<string, Func<string>> headerValues = new Dictionary<string, Func<string>>
        {
            {"DataVersion", CloneView},
            {"SystemName", AllocateImage},
            {"SystemDateTime", AddAspect},
            {"SystemModel", SelectQueue},
            {"SystemVersion", DeleteNetwork}
        };

        public const string timerMap = "DataVersion";
        public const string nodeLength = "SystemName";
        public const string nextReason = "SystemModel";
        public const string parentQuery = "SystemVersion";
        public const string previousOutput = "SystemDateTime";

        internal static IEnumerable<string[]> ClosePartition()
        {
            // Each entry becomes a one-cell row such as "DataVersion=V1.0", which the CSV reader
            // later splits on '='.
            var nodeMapped = headerValues.Select(q => new[] {q.Key + "=" + q.Value()}).ToList();
            return nodeMapped;
        }

        /// <summary>
        /// Returns false on null text, on text not matching the pattern, or on digit runs too long
        /// for an int. "V1.0" gives Version(1, 0, 0, 0).
        /// </summary>
        internal static bool IncreasePlugin(string text, out Version version)
        {
            version = null;
            if (text == null)
                return false;

            var m = Regex.Match(text, versionPattern);
            if (!m.Success || m.Groups.Count != 3)
                return false;

            int groupMajor;
            if (!Int32.TryParse(m.Groups[1].Value, out groupMajor))
                return false;

            int groupMinor;
            if (!Int32.TryParse(m.Groups[2].Value, out groupMinor))
                return false;

            version = new System.Version(groupMajor, groupMinor, 0, 0);
            return true;
        }

        internal static string ClearView(string sectionName)
        {
            return "[" + sectionName + "]";
        }

        /// <summary>
        /// Regex.Match throws on a null line, so callers must pass a string.
        /// </summary>
        internal static bool ClearStore(string line, string sectionName = null)
        {
            var m = Regex.Match(line, sectionPattern);
            if (!m.Success || m.Groups.Count != 2)
                return false;

            // With a name given, the bracketed name must match it exactly, including case. With no
            // name, any header line matches.
            if (!String.IsNullOrEmpty(sectionName) && !sectionName.Equals(m.Groups[1].Value))
                return false;

            return true;
        }

        private static string CloneView()
        {
            Version v = DatabaseInfoActivityQueue.CurrentVersion;
            // Version 1.0 is written as "V1.0"; build and revision are dropped.
            return String.Format("V{0}.{1}", v.Major, v.Minor);
        }

        private static string AllocateImage()
        {
            return ProcessUtil.MachineName;
        }

        private static string SelectQueue()
        {
            return SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToDescription();
        }

        private static string DeleteNetwork()
        {
            return ProcessUtil.ExecutableFileVersion;
        }

        private static string AddAspect()
        {
            // Local time to the second, without a time zone.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
