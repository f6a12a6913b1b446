namespace RecallableRouting
{
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.UtilsLib;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Given string conditions.
    /// </summary>
    internal static class ComponentTokenDatabaseEditor
    {
        /// <summary>
        /// Row Labels.
        /// </summary>
        public const string namesInstance = "DataVersion",
                            variableHandle = "SystemName",
                            idAvailable = "SystemModel",
                            addressAvailable = "SystemVersion",
                            querySet = "SystemDateTime";
        
        /// <summary>
        /// The Version.
        /// </summary>
        private const string VersionPattern = @"^\w(\d+)\W(\d+)$";

        /// <summary>
        /// The Row label.
        /// </summary>
        private const string RowLabelPattern = @"^\W(\w+)\W$";
        
        /// <summary>
        /// An action for each row label.
        /// </summary>
        private static readonly Dictionary<string, Func<string>> rowActions = new Dictionary<string, Func<string>>
            {
                { namesInstance, GetDataVersion },
                { variableHandle, GetSystemName },
                { querySet, GetSystemDateTime },
                { idAvailable, GetSystemModel },
                { addressAvailable, GetSystemVersion }
            };

        /// <summary>
        /// Produce the CSV data that the row actions hold.
        /// </summary>
        /// <returns>The CSV Data as an IEnumerable of string array.</returns>
        internal static IEnumerable<string[]> TestEmulator()
        {
            // One single-cell "Label=value" row per entry, in dictionary order; the values are
            // read now, including the current time.
            return rowActions.Select(entry => new[] { entry.Key + "=" + entry.Value() }).ToList();
        }

        /// <summary>
        /// Extract the version from a string.
        /// </summary>
        /// <param name="versionText">The version as a string, ex: V1.2</param>
        /// <param name="version">The extracted Version (if any); null otherwise.</param>
        /// <returns>true if the version was extracted; false otherwise.</returns>
        internal static bool ExtractBuilder(string versionText, out Version version)
        {
            version = null;
            if (versionText == null)
            {
                return false;
            }

            // The pattern accepts one word character, digits, one non-word character and digits;
            // for example, "V1.2" gives major 1 and minor 2. Build and revision are always 0.
            var match = Regex.Match(versionText, VersionPattern);
        
            if (!match.Success || match.Groups.Count != 3)
            {
                return false;
            }

            // TryParse rejects digit runs that overflow int, so those return false instead of
            // throwing.
            if (!int.TryParse(match.Groups[1].Value, out var major))
            {
                return false;
            }

            if (!int.TryParse(match.Groups[2].Value, out var minor))
            {
                return false;
            }

            version = new Version(major, minor, 0, 0);
            return true;
        }

        /// <summary>
        /// Create the row label from the string.
        /// </summary>
        /// <param name="rowLabel">The given label.</param>
        /// <returns>A new string with the form: [ + rowLabel + ]</returns>
        internal static string CloneQueue(string rowLabel)
        {
            return "[" + rowLabel + "]";
        }

        /// <summary>
        /// Check that the given txt is formatted correctly.
        /// </summary>
        /// <param name="txt">The given text.</param>
        /// <param name="expectedTag">The optional label.</param>
        /// <returns>true if valid; false otherwise.</returns>
        internal static bool DisconnectToolbox(string txt, string expectedTag = null)
        {
            // A label is one non-word character, a word run and one non-word character, as
            // CloneQueue produces with "[DataVersion]". The brackets themselves are not checked,
            // so "(x)" also matches. A null txt throws.
            var match = Regex.Match(txt, RowLabelPattern);
            if (!match.Success || match.Groups.Count != 2)
            {
                return false;
            }

            // With no expected tag, any well-formed label matches; this is how the end of a
            // section is found.
            if (!string.IsNullOrEmpty(expectedTag) && !expectedTag.Equals(match.Groups[1].Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the Current Version as a string.
        /// </summary>
        /// <returns>V + Version as a string.</returns>
        private static string GetDataVersion()
        {
            var ver = ServerEventArgsDatabaseEditor.CurrentVersion;
            // Only the major and minor parts are written, so "V1.0" must read back through
            // ExtractBuilder to a version equal to CurrentVersion for a translator lookup.
            return $"V{ver.Major}.{ver.Minor}";
        }

        /// <summary>
        /// Get the name of the Machine.
        /// </summary>
        /// <returns>The name of the Machine.</returns>
        private static string GetSystemName()
        {
            return ProcessUtil.MachineName;
        }

        /// <summary>
        /// Get the Model of the Machine.
        /// </summary>
        /// <returns>The name of the Model of the Machine.</returns>
        private static string GetSystemModel()
        {
            return SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToDescription();
        }

        /// <summary>
        /// Get the version of the Executable.
        /// </summary>
        /// <returns>The version of the Executable.</returns>
        private static string GetSystemVersion()
        {
            return ProcessUtil.ExecutableFileVersion;
        }

        /// <summary>
        /// Get the current date and time.
        /// </summary>
        /// <returns>The current date and time.</returns>
        private static string GetSystemDateTime()
        {
            // Fixed invariant format with a 24-hour clock; the time is local, not UTC.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
