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
    /// Dictionary of leg names in each of the multi leg files.  It searches for the leg names in the full path names.
    /// </summary>
    internal class PaneOptions
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);

        private FormatId pathFormat;
        private string[] suffixList;
        private readonly char[] trimChars = { '_', '-', ' ', '.' };

        /// <summary>
        /// Construct a HOP search, but providing the format and set of suffixes
        /// </summary>
        public PaneOptions(FormatId format, string[] suffixes)
        {
            // One suffix per format component; SuffixList.Length then doubles as the leg count.
            PriroraAssert.Assert(suffixes.Length.Equals(format.NumComponents));
            PathFormat = format;
            // Suffixes are stored lower-case because TrimSuffixFromEnd compares them against the
            // lower-cased name.
            SuffixList = suffixes.Select(suffix => suffix.ToLowerInvariant()).ToArray();
        }

        /// <summary>
        /// The FormatId of the path that is being searched
        /// </summary>
        public FormatId PathFormat
        {
            get => pathFormat;
            private set => pathFormat = value;
        }

        /// <summary>
        /// Set of suffixes that must found for each HOP combination
        /// </summary>
        public string[] SuffixList
        {
            get => suffixList;
            private set => suffixList = value;
        }

        /// <summary>
        /// Number of HOPs being searched for, should be equal to number of chars in pathFormat
        /// </summary>
        public int LegCount => SuffixList.Length;

        /// <summary>
        /// Take a set of hops from nameArray, starting at "startIndex" and see if all of the suffixes are contained
        /// in names in the leg array
        /// </summary>
        /// <returns>null if no match</returns>
        public PathData LoadMenu(string[] nameArray, int startIndex)
        {
            // A run that would reach past the end of nameArray is rejected, so indexing below
            // stays in range.
            if (startIndex + LegCount <= nameArray.Length)
            {
                var hopNames = new List<string>();
                var ok = true;

                var hopName = "";

                for (var i = 0; i < LegCount; i++)
                {
                    // Start with the whole name
                    hopName = nameArray[startIndex + i];

                    // Trim the suffix from the end of the name to create the hop name
                    ok = ok && TrimSuffixFromEnd(ref hopName, SuffixList[i]);
                    hopName = hopName?.Trim();

                    hopNames.Add(hopName);
                }

                // hopName holds the last leg's base name, so every leg must equal it exactly
                // (case-sensitive, after trimming). Example: "Main_A", "main-B" with suffixes
                // "a","b" give "Main" and "main", which do not match.
                if (ok && hopNames.All(name => name.Equals(hopName)))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}",
                        SuffixList.AsString(false, false, " "), PathFormat, hopName);

                    return new PathData { FormatIdData = PathFormat, Name = hopName };
                }
            }

            return null;
        }

        /// <summary>
        /// Check if name ends with suffix; if so, remove suffix from end
        /// </summary>
        private bool TrimSuffixFromEnd(ref string name, string suffix)
        {
            // A null leg name never matches.
            if (name != null)
            {
                name = name.Trim();
                // With an empty suffix this is always true and nothing is removed.
                var found = name.ToLowerInvariant().EndsWith(suffix);
                if (found)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, name);
                    name = name.Substring(0, name.Length - suffix.Length);
                    // Strips separators left between base name and suffix, e.g. "Route 1 - In"
                    // with suffix "in" becomes "Route 1".
                    name = name.TrimEnd(trimChars);
                }

                return found;
            }

            return false;
        }
    }
}
