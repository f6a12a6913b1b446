using System.Linq;

namespace PatchRouting
{
    /// <summary> Supports extracting and processing Patch File Data Patch File section. </summary>
    internal static class PatchFileSections
    {
        /// <summary> The Pattern to identify valid Version tags in the PatchFile. </summary>
        private const string VersionPattern = "^\\w(\\d+)\\W(\\d+)$";

        /// <summary> The Pattern to identify valid Section Heading tags in the PatchFile. </summary>
        private const string SectionPattern = "^\\W(\\w+)\\W$";

        /// <summary> The Default Property Id for the Version. </summary>
        public const string DataVersionKey = "DataVersion";
        
        /// <summary> The Default Property Id for the Machine Name. </summary>
        public const string SystemNameKey = "SystemName";

        /// <summary> The Default Property Id for the Model. </summary>
        public const string SystemModelKey = "SystemModel";

        /// <summary> The Default Property Id for the application Version. </summary>
        public const string SystemVersionKey = "SystemVersion";

        /// <summary> The Default Property Id for the Date and Time. </summary>
        public const string SystemDateTimeKey = "SystemDateTime";

        /// <summary> The Information section data source. </summary>
        private static readonly System.Collections.Generic.Dictionary<string, System.Func<string>> informationProperties = new System.Collections.Generic.Dictionary<string, System.Func<string>>
        {
            { DataVersionKey, GetDataVersion },
            { SystemNameKey, GetMachineName },
            { SystemDateTimeKey, GetDateTime },
            { SystemModelKey, GetModel },
            { SystemVersionKey, GetApplicationVersion },
        };

        /// <summary> Gets the Information section rows. </summary>
        /// <returns> An array of the Information section rows. </returns>
        internal static System.Collections.Generic.IEnumerable<string[]> GetInformationRows()
        {
            // ToList evaluates every property getter now, so the time and model are captured when
            // this is called.
            return informationProperties.Select(property => new[] { property.Key + "=" + property.Value() }).ToList();
        }

        /// <summary> Attempts to get a valid Version for a Patch File Version tag. </summary>
        /// <param name="tag"> The candidate Version tag. </param>
        /// <param name="version"> The output Version. </param>
        /// <returns> True if tag is a valid Version tag. </returns>
        internal static bool TryParseVersion(string tag, out System.Version version)
        {
            version = null;
            if (tag == null)
            {
                return false;
            }

            // A valid tag is one word character followed by digits, one non-word character, then
            // digits, so "V1.0" gives 1.0. The build and revision parts are always 0.
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(tag, PatchFileSections.VersionPattern);
            if (!match.Success || match.Groups.Count != 3)
            {
                return false;
            }

            // TryParse fails on digits that overflow an int, so a very long number is rejected.
            if (!int.TryParse(match.Groups[1].Value, out int major))
            {
                return false;
            }

            if (!int.TryParse(match.Groups[2].Value, out int minor))
            {
                return false;
            }

            version = new System.Version(major, minor, 0, 0);

            return true;
        }

        /// <summary>
        /// Creates the Section tag.
        /// </summary>
        /// <param name="title">
        /// The Title.
        /// </param>
        /// <returns>
        /// Returns the full name of the tag.
        /// </returns>
        internal static string MakeSectionTag(string title)
        {
            // The brackets fit SectionPattern, so MakeSectionTag("PatchData") gives "[PatchData]"
            // and IsSection accepts it.
            return "[" + title + "]";
        }

        /// <summary>
        /// Gets a value indicating weather the specified name is a valid Section
        /// </summary>
        /// <param name="name">
        /// The Name.
        /// </param>
        /// <param name="sectionName">
        /// The Section to match.
        /// </param>
        /// <returns>
        /// True if the given name is a valid Section (optionally matching a specified Section).
        /// </returns>
        internal static bool IsSection(string name, string sectionName = null)
        {
            // The pattern accepts any single non-word character on each side, so "(PatchData)"
            // also matches. Names containing spaces or dots do not.
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(name, PatchFileSections.SectionPattern);
            if (!match.Success || match.Groups.Count != 2)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive. A null or empty sectionName matches
            // any section.
            if (!string.IsNullOrEmpty(sectionName) && !sectionName.Equals(match.Groups[1].Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the Patch File data Version.
        /// </summary>
        /// <returns>The Patch File data Version.</returns>
        private static string GetDataVersion()
        {
            System.Version version = PatchFileConstants.CurrentVersion;
            // Only the major and minor parts are written, which is all that TryParseVersion can
            // read back.
            return string.Format("V{0}.{1}", version.Major, version.Minor);
        }

        /// <summary>
        /// Gets the Machine Name.
        /// </summary>
        /// <returns>The Machine Name.</returns>
        private static string GetMachineName()
        {
            return PRIRORA.UtilsLib.ProcessUtil.MachineName;
        }

        /// <summary>
        /// Gets the Model.
        /// </summary>
        /// <returns>The Model.</returns>
        private static string GetModel()
        {
            return PRIRORA.NetworkTypes.EnumExtensions.ToDescription(PRIRORA.RalneRen.Platform.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue());
        }

        /// <summary>
        /// Gets the application Version.
        /// </summary>
        /// <returns>The application Version.</returns>
        private static string GetApplicationVersion()
        {
            return PRIRORA.UtilsLib.ProcessUtil.ExecutableFileVersion;
        }

        /// <summary>
        /// Gets the Date and Time.
        /// </summary>
        /// <returns>The Date and Time.</returns>
        private static string GetDateTime()
        {
            // This uses local time with no offset written.
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
