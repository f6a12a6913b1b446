/*
 * Recognises a multi-leg channel by checking that a run of consecutive instrument names each ends
 * with the suffix for its leg. IncreaseAction walks the legs in order, using TrimSuffixFromEnd to
 * strip each suffix and any separators left behind. It accepts the run only if every leg matched
 * and all stripped names are identical, returning PathData with the format id and shared base
 * name, otherwise null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    internal class Assembly
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MultiLegPathSuffixSearch",
            SourceLevels.Warning);

        private readonly char[] separatorChars = {'_', '-', ' ', '.'};

        private ImportChannelFormat pathFormat;
        private string[] suffixList;

        public Assembly(ImportChannelFormat format, string[] suffixes)
        {
            PathFormat = format;
            SuffixList = suffixes;
        }

        public ImportChannelFormat PathFormat
        {
            get { return pathFormat; }
            private set { pathFormat = value; }
        }

        public string[] SuffixList
        {
            get { return suffixList; }
            private set { suffixList = value; }
        }

        public int LegCount => SuffixList.Length;

        /// <summary>
        /// Returns null when the run would pass the end of the array. Example: suffixes {"_X",
        /// "_Y"} with names "Pump_X" and "Pump_Y" both reduce to "Pump", so the result has Name
        /// "Pump".
        /// </summary>
        public PathData IncreaseAction(string[] instruments, int startIndex)
        {
            if (startIndex + LegCount <= instruments.Length)
            {
                var name = "";
                var allMatched = true;
                var names = new List<string>();
                for (var i = 0; i < LegCount; i++)
                {
                    name = instruments[startIndex + i];
                    // Once a leg fails, the && short-circuits, so later legs are only
                    // whitespace-trimmed and not suffix-stripped; the result is then discarded
                    // anyway.
                    allMatched = allMatched && TrimSuffixFromEnd(ref name, SuffixList[i]);
                    name = name?.Trim();
                    names.Add(name);
                }
                // Comparing with the last leg's name is enough: if every name equals it, all the
                // names are equal.
                if (allMatched && names.All(n => n.Equals(name)))
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0,
                        "FindMatchingSuffixes: Found match for {0} format={1} name={2}",
                        SuffixList.AsString(false, false, " "), PathFormat, name);
                    return new PathData
                    {
                        FormatIdData = PathFormat.GetFormatId(),
                        Name = name
                    };
                }
            }
            return null;
        }

        private bool TrimSuffixFromEnd(ref string name, string suffix)
        {
            if (name != null)
            {
                name = name.Trim();
                var endsWithSuffix = name.EndsWith(suffix);
                if (endsWithSuffix)
                {
                    Tracer.TraceEvent(TraceEventType.Information,
                        0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix,
                        name);
                    name = name.Substring(0, name.Length - suffix.Length);
                    // Only trailing separators are removed, so "Pump__X" with suffix "X" gives
                    // "Pump".
                    name = name.TrimEnd(separatorChars);
                }
                return endsWithSuffix;
            }
            return false;
        }
    }
}
