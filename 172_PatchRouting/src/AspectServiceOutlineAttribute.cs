/*
 * Builds and recognises the text lines that frame a CSV patch file. BuildMethod turns the
 * key-to-producer map into one-cell "Key=Value" rows. EditTextFile reads a version back from a
 * string such as "V1.0", DetachDirectory wraps a section name in square brackets, and SaveAssembly
 * tests whether a cell is such a bracketed name, optionally a specific one. VersionNumberValue
 * writes the same "V{major}.{minor}" shape that EditTextFile reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal static class AspectServiceOutlineAttribute
    {
        /// <summary>
        /// One leading word character, the major digits, one separator character, then the minor
        /// digits; "V1.0" gives groups "1" and "0".
        /// </summary>
        private const string LineHeaderPattern = @"^\w(\d+)\W(\d+)$";
        /// <summary>
        /// One non-word character on each side of a single word; "[PatchData]" captures
        /// "PatchData".
        /// </summary>
        private const string KeyValuePairPattern = @"^\W(\w+)\W$";

        public const string DataVersionKey = "DataVersion";
        public const string SystemNameKey = "SystemName";
        public const string SystemModelKey = "SystemModel";
        public const string SystemVersionKey = "SystemVersion";
        public const string SystemDateTimeKey = "SystemDateTime";

        /// <summary>
        /// Each value comes from calling its function, so the date-time and model reflect the
        /// moment BuildMethod runs.
        /// </summary>
        private static readonly Dictionary<string, Func<string>> KeyValueMap = new Dictionary<string, Func<string>>
        {
            {DataVersionKey, VersionNumberValue },
            {SystemNameKey, HostNameValue },
            {SystemDateTimeKey, DateTimeValue },
            {SystemModelKey, SystemModelValue },
            {SystemVersionKey, NetworkPatchingFileVersion }
        };

        internal static IEnumerable<string[]> BuildMethod()
        {
            // ToList calls every producer once, so enumerating the result again yields the same
            // text.
            return KeyValueMap.Select(entry => new[] { entry.Key + "=" + entry.Value() }).ToList();
        }
        
        internal static bool EditTextFile(string s, out Version version)
        {
            version = null;
            if (s == null)
            {
                return false;
            }
            Match match = Regex.Match(s, LineHeaderPattern);
            if (!match.Success || (match.Groups.Count != 3))
            {
                return false;
            }
            // TryParse rejects digit runs too large for int, so an oversized major or minor
            // returns false with version left null.
            if (!int.TryParse(match.Groups[1].Value, out int major))
            {
                return false;
            }
            if (!int.TryParse(match.Groups[2].Value, out int minor))
            {
                return false;
            }
            // Build and revision are fixed at zero so that "V1.0" compares equal to
            // CurrentVersion.
            version = new Version(major, minor, 0, 0);
            return true;
        }

        internal static string DetachDirectory(string addressMap)
        {
            return "[" + addressMap + "]";
        }

        internal static bool SaveAssembly(string addressMap, string lastLog = null)
        {
            Match match = Regex.Match(addressMap, KeyValuePairPattern);
            if (!match.Success || (match.Groups.Count != 2))
            {
                return false;
            }
            // With no name given, any bracketed cell matches; with a name, the captured text must
            // equal it exactly, case included.
            if (!string.IsNullOrEmpty(lastLog) && !lastLog.Equals(match.Groups[1].Value))
            {
                return false;
            }
            return true;
        }

        private static string VersionNumberValue()
        {
            var version = LineTypeOutlineAttribute.CurrentVersion;
            return $"V{version.Major}.{version.Minor}";
        }

        private static string HostNameValue()
        {
            return ProcessUtil.MachineName;
        }

        private static string SystemModelValue()
        {
            var capabilities = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            return ((Enum)capabilities).ToDescription();
        }
        
        private static string NetworkPatchingFileVersion()
        {
            return ProcessUtil.ExecutableFileVersion;
        }
        
        private static string DateTimeValue()
        {
            // Local time on a 24-hour clock.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
