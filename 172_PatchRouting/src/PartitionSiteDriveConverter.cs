/*
 * Builds and parses the text of a patch file's Information block. A table maps each key to a
 * function giving its current value, and BatchBuildEmulator turns that table into one key=value
 * row per entry. ReplacePage and UpdateStub build and match bracketed block headers, and
 * DeployCommand reads the data version back into a Version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.NetworkTypes;

namespace PatchRouting
{
    internal static class PartitionSiteDriveConverter
    {
        /// <summary>
        /// Matches one word character, a number, one non-word character and a number, such as V1.0,
        /// giving the two numbers as groups 1 and 2.
        /// </summary>
        private const string VersionPattern = @"^\w(\d+)\W(\d+)$";
        /// <summary>
        /// Matches a word between two single non-word characters, such as [PatchData], with the
        /// word in group 1.
        /// </summary>
        private const string BlockHeaderPattern = @"^\W(\w+)\W$";

        public const string activeKeywords = "DataVersion";
        public const string activeNames = "SystemName";
        public const string colorEnabled = "SystemModel";
        public const string reasonInstance = "SystemVersion";
        public const string keywords = "SystemDateTime";

        private static readonly Dictionary<string, Func<string>> informationProviders = new Dictionary<string, Func<string>>
        {
            {PartitionSiteDriveConverter.activeKeywords, GetDataVersion},
            {activeNames, GetSystemName},
            {keywords, GetSystemDateTime},
            {colorEnabled, GetSystemModel},
            {reasonInstance, GetSystemVersion}
        };

        internal static IEnumerable<string[]> BatchBuildEmulator()
        {
            // Each provider is called here, so the recorded date and time reflect the moment of
            // export; ToList runs all of them at once.
            return informationProviders.Select(entry => new[] {entry.Key + "=" + entry.Value()})
                .ToList();
        }

        internal static bool DeployCommand(string text, out Version version)
        {
            version = null;

            if (text == null)
            {
                return false;
            }

            Match match = Regex.Match(text, VersionPattern);
            if (!match.Success || match.Groups.Count != 3)
            {
                return false;
            }

            // Parsing can still fail here, for example on a number too large for int.
            if (!int.TryParse(match.Groups[1].Value, out int major))
            {
                return false;
            }

            if (!int.TryParse(match.Groups[2].Value, out int minor))
            {
                return false;
            }

            // Build and revision are set to 0 so that the result can equal
            // TextFileListDriveConverter.CurrentVersion.
            version = new Version(major, minor, 0, 0);
            return true;
        }

        internal static string ReplacePage(string blockName)
        {
            return '[' + blockName + ']';
        }

        internal static bool UpdateStub(string text, string blockName = null)
        {
            Match match = Regex.Match(text, BlockHeaderPattern);

            if (!match.Success || match.Groups.Count != 2)
            {
                return false;
            }

            // With no blockName any header matches, which is how the block search finds where the
            // next block begins.
            if (!string.IsNullOrEmpty(blockName) && !blockName.Equals(match.Groups[1].Value))
            {
                return false;
            }

            return true;
        }

        private static string GetDataVersion()
        {
            Version version = TextFileListDriveConverter.CurrentVersion;
            return $"V{version.Major}.{version.Minor}";
        }

        private static string GetSystemName()
        {
            return ProcessUtil.MachineName;
        }

        private static string GetSystemModel()
        {
            return SystemCapabilitiesViewer.TheCapabilitiesViewer
                .CurrentModel.GetValue().ToDescription();
        }

        private static string GetSystemVersion()
        {
            return ProcessUtil.ExecutableFileVersion;
        }

        private static string GetSystemDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
