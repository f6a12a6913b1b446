/*
 * Builds and parses the header parts of the patch file: the "[Name]" markups that open sections,
 * the "key=value" information rows and the data version text. The information values come from
 * functions held in a static table and are called only when GetInformationRows runs. The machine
 * name, model, executable version and local time are therefore those at export time.
 * GetDataVersion writes the version as "V1.0", the form TryParseVersion reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
    static class CsvFileHeader
    {
        // Pattern to determine if the given string contains a Version number
        private const string VersionPattern = @"^\w(\d+)\W(\d+)$";

        // pattern to determine if the given string contains a markup
        private const string MarkupPattern = @"^\W(\w+)\W$";

        // static accessors for well known markups
        public const string DataVersionKey = "DataVersion";
        public const string SystemNameKey = "SystemName";
        public const string SystemModelKey = "SystemModel";
        public const string SystemVersionKey = "SystemVersion";
        public const string SystemDateTimeKey = "SystemDateTime";

        // Holds all known (hard-coded) CSV file-header sections
        private static readonly Dictionary<string, Func<string>> headerValues = new Dictionary<string, Func<string>>
                                                                      {
                                                                              { DataVersionKey, GetDataVersion },
                                                                              { SystemNameKey, GetSystemName },
                                                                              { SystemDateTimeKey, GetSystemDateTime },
                                                                              { SystemModelKey, GetSystemModel },
                                                                              { SystemVersionKey, GetSystemVersion }
                                                                      };

        /// <summary>
        /// ToList calls every value function once per call. Each row is a single cell, such as
        /// "SystemName=" followed by the machine name.
        /// </summary>
        internal static IEnumerable< string [] > GetInformationRows()
        {
            return headerValues.Select( entry => new string[] { entry.Key + "=" + entry.Value() } ).ToList();
        }
        
        internal static bool TryParseVersion( string text, out Version version )
        {
            version = null;

            if ( text == null )
                return false;

            var match = Regex.Match( text, VersionPattern );

            if ( !match.Success || match.Groups.Count != 3 )
                return false;

            int major;

            if ( !Int32.TryParse( match.Groups[1].Value, out major ) )
                return false;

            int minor;

            if ( !Int32.TryParse( match.Groups[2].Value, out minor ) )
                return false;

            version = new Version( major, minor, 0, 0 );
            return true;
        }
        
        /// <summary>
        /// The result satisfies MarkupPattern only when name consists of word characters.
        /// </summary>
        internal static string MakeMarkup( string name ) { return "[" + name + "]"; }

        /// <summary>
        /// A markup is one non-word character, one or more word characters, then one non-word
        /// character, so "[PatchData]" matches with name PatchData. Names are compared with
        /// case-sensitive Equals, and a null or empty markupName accepts any markup. The empty
        /// string never matches, and a null text throws ArgumentNullException from Regex.Match.
        /// </summary>
        internal static bool IsMarkup( string text, string markupName = null )
        {
            var match = Regex.Match( text, MarkupPattern );

            if ( !match.Success || match.Groups.Count != 2 )
                return false;

            if ( !string.IsNullOrEmpty( markupName ) && !markupName.Equals( match.Groups[1].Value ) )
                return false;

            return true;
        }

        private static string GetDataVersion()
        {
            var current = PatchFileFormat.CurrentVersion;
            // Writes only major and minor, for example "V1.0" for 1.0.0.0.
            return string.Format( @"V{0}.{1}", current.Major, current.Minor );
        }

        private static string GetSystemName() { return ProcessUtil.MachineName; }

        private static string GetSystemModel() { return SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToDescription(); }

        private static string GetSystemVersion() { return ProcessUtil.ExecutableFileVersion; }

        /// <summary>
        /// Uses local time with a 24-hour clock and no offset.
        /// </summary>
        private static string GetSystemDateTime() { return DateTime.Now.ToString( @"yyyy-MM-dd HH:mm:ss" ); }
    }
}
