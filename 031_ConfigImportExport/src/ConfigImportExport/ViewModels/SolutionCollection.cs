/*
 * Detects whether consecutive names form one multi-leg path: each of LegCount names starting at a
 * given index must end, ignoring case, with its own suffix. BatchBuildMemory strips each suffix
 * through JoinCondition, then requires every stripped name to be identical, and returns a PathData
 * carrying the format and that shared base name, or null.
 */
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
    internal class SolutionCollection
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);
        /// <summary>
        /// Separator characters trimmed from the end of a name after its suffix is removed, so
        /// "Pipe _A" with suffix "_a" becomes "Pipe".
        /// </summary>
        private readonly char[] _chars = { '_', '-', ' ', '.' };

        public SolutionCollection(FormatId pathFormat, string[] suffixList)
        {
            PriroraAssert.Assert(suffixList.Length.Equals(pathFormat.NumComponents));
            PathFormat = pathFormat;
            // Suffixes are lowercased once here, so JoinCondition only needs to lowercase the
            // name.
            SuffixList = suffixList.Select((s) => s.ToLowerInvariant()).ToArray();
        }

        public FormatId PathFormat { get; private set; }
        public string[] SuffixList { get; private set; }

        public int LegCount { get { return SuffixList.Length; } }

        public PathData BatchBuildMemory(string[] nameList, int start)
        {
            // Too few names left from start gives null without examining any name.
            if (start + LegCount <= nameList.Length)
            {
                var wrapper = new SolutionConverter();
                var trimmedList = new List<string>();
                bool matched = true;
                wrapper.name = "";
                for (int i = 0; i < LegCount; ++i)
                {
                    wrapper.name = nameList[start + i];
                    // Once a leg fails, the && skips JoinCondition for later legs, leaving those
                    // names only trimmed.
                    matched = matched && JoinCondition(ref wrapper.name, SuffixList[i]);
                    wrapper.name = wrapper.name?.Trim();
                    trimmedList.Add(wrapper.name);
                }
                // wrapper.name now holds the last leg's base name; every base name must equal it
                // by case-sensitive comparison, so "Pipe_A","Pipe_B" with suffixes "_a","_b"
                // yields "Pipe", but "Pipe_A","pipe_B" yields null.
                if (matched && trimmedList.All(wrapper.ExtractControl))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}", SuffixList.AsString(false, false, " "), PathFormat, wrapper.name);
                    return new PathData { FormatIdData = PathFormat, Name = wrapper.name };
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false for a null name; on a match, strips the suffix length from the trimmed
        /// name and then trailing separators.
        /// </summary>
        private bool JoinCondition(ref string name, string suffix)
        {
            if (name != null)
            {
                name = name.Trim();
                bool retVal = name.ToLowerInvariant().EndsWith(suffix);
                if (retVal)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, name);
                    name = name.Substring(0, name.Length - suffix.Length);
                    name = name.TrimEnd(_chars);
                }
                return retVal;
            }
            return false;
        }

        private sealed class SolutionConverter
        {
            public string name;
            public bool ExtractControl(string name2)
            {
                return name2.Equals(name);
            }
        }
    }

}
