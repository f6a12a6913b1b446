namespace PRIRORA.ConfigImportExport.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.ConfigImportExport;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Searches for a multi-leg path referenced by name/format, identified by the suffixes of its legs
    /// </summary>
    internal class PathSuffixSearch
    {
        /// <summary>
        /// Characters that separate the leg suffix from the path name
        /// </summary>
        private readonly char[] legSeparators = new char[] { '_', '-', ' ', '.' };

        public PathSuffixSearch(FormatId pathFormat, string[] suffixes)
        {
            // Each leg of the format needs exactly one suffix; LegCount is taken from the suffix
            // count.
            PriroraAssert.Assert(suffixes.Length.Equals(pathFormat.NumComponents));
            this.PathFormat = pathFormat;
            // Stored lower case once so each comparison only lowercases the leg name.
            this.SuffixList = suffixes.Select(suffix => suffix.ToLowerInvariant()).ToArray();
        }

        /// <summary>
        /// Traces procedure-related messages
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);

        /// <summary>
        /// Gets or sets the format of the path
        /// </summary>
        public FormatId PathFormat
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the lower case suffixes of the legs
        /// </summary>
        public string[] SuffixList
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the number of legs in the path
        /// </summary>
        public int LegCount
        {
             get
            {
                return this.SuffixList.Length;
            }
        }

        /// <summary>
        /// Attempts to find a path whose legs carry the expected suffixes, starting at the given index
        /// </summary>
        /// <param name="legNames">Array of leg names</param>
        /// <param name="startIndex">The index of the first leg to check</param>
        /// <returns>The path data if all legs match and share the same name, otherwise null</returns>
        public PathData FindMatchingSuffixes(string[] legNames, int startIndex)
        {
            // A window that runs past the end of legNames returns null instead of reading out of
            // range.
            if (startIndex + this.LegCount <= legNames.Length)
            {
                var stamp = string.Empty;
                var viewId = new List<string>();
                bool queryVertex = true;
                for (var stampIndex = 0; stampIndex < this.LegCount; stampIndex++)
                {
                    stamp = legNames[startIndex + stampIndex];
                    if (!this.TrimSuffixFromEnd(ref stamp, this.SuffixList[stampIndex]))
                    {
                        queryVertex = false;
                        break;
                    }

                    // Trims again because removing the suffix and separators can leave leading or
                    // trailing whitespace.
                    stamp = stamp.Trim();
                    viewId.Add(stamp);
                }

                // stamp holds the last trimmed leg, so each earlier leg is compared against it; a
                // single-leg path always matches itself. Example: "Main_A", "Main-B" with suffixes
                // "a","b" both give "Main" and match.
                if (queryVertex && viewId.All(name => name.Equals(stamp)))
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}", this.SuffixList.AsString(), this.PathFormat, stamp);
                    return new PathData { FormatIdData = this.PathFormat, Name = stamp };
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the suffix from the leg name, then also removes leg seperator characters
        /// </summary>
        /// <param name="legName">Current leg name</param>
        /// <param name="suffix">Suffix name</param>
        /// <returns>Whether the leg name ended with the suffix</returns>
        private bool TrimSuffixFromEnd(ref string legName, string suffix)
        {
            if (legName is null) return false;
            legName = legName.Trim();
            // remove suffix if necessary
            var startIndex = legName.ToLowerInvariant().EndsWith(suffix);
            if (startIndex)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, legName);
                // The length is taken from the lowercased test but cut from the original, so this
                // assumes lowercasing keeps the length; the base name keeps its original case.
                legName = legName.Substring(0, legName.Length - suffix.Length);

                // Only trailing separators are removed, so "Main__A" becomes "Main", while "Main
                // A" with suffix " a" leaves "Main" unchanged.
                legName = legName.TrimEnd(this.legSeparators);
            }

            return startIndex;
        }
    }
}
