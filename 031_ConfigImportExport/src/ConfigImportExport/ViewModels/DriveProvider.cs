using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Encapsulates information about a multiple legged path name
    /// with a PathName and a Suffix per leg such as USD/CAN and DM/NG,
    /// this class provides a method that will find the correct suffix
    /// on each leg and remove it. It also verifies that the trimmed
    /// legs all share the same name.
    /// </summary>
    internal class DriveProvider
    {
        private readonly static SeverityTraceSource _severityLog =
            new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);

        private readonly char[] trimChars = new char[] { '_', '-', ' ', '.' };

        /// <summary>
        /// Initialize the multileg path info class with the format and suffixes.
        /// </summary>
        /// <param name="pathFormat"></param>
        /// <param name="suffixes"></param>
        public DriveProvider(FormatId pathFormat, string[] suffixes)
        {
            // One suffix per component is required, because LegCount is taken from the suffix
            // count.
            PriroraAssert.Assert(suffixes.Length.Equals(pathFormat.NumComponents));
            PathFormat = pathFormat;
            // Suffixes are lowered once here, so each comparison only needs to lower the name.
            SuffixList = suffixes.Select(suffix => suffix.ToLowerInvariant()).ToArray();
        }

        /// <summary>
        /// The FormatId given to the <see cref="PathData"/> returned on a match.
        /// </summary>
        public FormatId PathFormat { get; private set; }

        /// <summary>
        /// The lower case suffixes to check for and strip from
        /// each leg of the path name, one per leg.
        /// </summary>
        public string[] SuffixList { get; private set; }

        /// <summary>
        /// Each <see cref="PathData"/> that has more than one component
        /// is considered a multi-legged path. This variable tells how many legs
        /// the path has.
        /// </summary>
        public int LegCount
        {
            get { return SuffixList.Length; }
        }

        /// <summary>
        /// Scans the names starting at startIndex for the suffixes on each leg. If they are
        /// all found and the trimmed legs share one name, a new <see cref="PathData"/>
        /// with that name is returned; otherwise null.
        /// </summary>
		/// <param name="names"></param>
        /// <param name="startIndex"></param>
        /// <returns>New trimmed path</returns>
        public PathData DisconnectBitmap(string[] names, int startIndex)
		{
            // All LegCount names from startIndex must exist. If the run would pass the end of the
            // array, no match is reported.
            if( startIndex + LegCount <= names.Length )
            {
                var matcher = new NameMatcher();

                var list = new List<string>();
                bool isComplete = true;
                matcher.Name = "";
                for (int i = 0; i < LegCount; i++ )
                {
                    matcher.Name = names[startIndex + i];
                    // Short-circuit: once a leg lacks its suffix, later legs are not trimmed. They
                    // are still added to the list, but the result is then always null.
                    isComplete = isComplete && TrimSuffixFromEnd(ref matcher.Name, SuffixList[i] );
                    matcher.Name = matcher.Name?.Trim();
                    list.Add(matcher.Name);
                }
                // Every trimmed leg is compared with the last leg's name still held in
                // matcher.Name, so all legs must equal one name. Equals is ordinal and
                // case-sensitive, although the suffix test is not.
                if (isComplete && list.All(matcher.Matches))
                {
                    _severityLog.TraceEvent(TraceEventType.Information, 0,
                        "FindMatchingSuffixes: Found match for {0} format={1} name={2}",
                        new object[] { SuffixList.AsString(false), PathFormat, matcher.Name });

                    // The returned path takes the shared leg name and the format given at
                    // construction.
                    return new PathData { FormatIdData = PathFormat, Name = matcher.Name };
                }
            }
            return null;
		}

        /// <summary>
        /// If the string ends with the specified suffix,
        /// it will be trimmed off the string.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        private bool TrimSuffixFromEnd( ref string name, string suffix )
        {
            if (name != null)
            {
                name = name.Trim() ;
                // Both sides are lower case, so the suffix matches regardless of its case in the
                // name. An empty suffix matches every name.
                bool isTruncated = name.ToLowerInvariant().EndsWith(suffix);
                if (isTruncated)
                {
                    _severityLog.TraceEvent(TraceEventType.Information, 0,
                        "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, name);
                    // Example: "Abc_USD" with suffix "usd" has length 7 - 3 = 4, giving "Abc_".
                    // TrimEnd then removes the separator, leaving "Abc".
                    name = name.Substring(0, name.Length - suffix.Length);
                    name = name.TrimEnd(this.trimChars);
                }
                return isTruncated;
            }
            // A null name never counts as carrying its suffix.
            return false;
        }

        private sealed
            class NameMatcher
        {
            public string Name;

            public bool
                Matches(string
					   name)
            {
                return name.Equals(this.Name);
            }
        }
    }
}
