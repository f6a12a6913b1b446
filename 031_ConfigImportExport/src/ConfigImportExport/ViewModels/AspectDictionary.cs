/*
 * Matches a run of consecutive names against per-leg suffixes, one suffix per component of a
 * format. Each name in the window has its leg's suffix trimmed from its end, ignoring case, along
 * with any trailing separator characters. If every name carried its suffix and all leave the same
 * base name, a PathData holding that base name and the format is returned; otherwise the result is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    class AspectDictionary
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource
            ("MultiLegPathSuffixSearch", SourceLevels.Warning);
        

        /// <summary>
        /// Separators left after a suffix is cut, e.g. "Route_A" minus "a" becomes "Route_" and
        /// then "Route".
        /// </summary>
        private readonly char[] trimChars = new char[] { '_', '-', ' ', '.' };

        FormatId pathFormat;
        string[] suffixList;

        public AspectDictionary(FormatId format, string[] suffixes)
        {
            // One suffix is required per format component, so leg i pairs with suffix i.
            PriroraAssert.Assert(suffixes.Length.Equals(format.NumComponents));

            this.PathFormat = format;
            // Suffixes are lowercased once here, so each match only lowercases the name.
            this.SuffixList = suffixes.Select(suffix => suffix.ToLowerInvariant()).ToArray();
        }

        public FormatId PathFormat
        {
            get { return pathFormat; }
            private set { pathFormat = value; }
        }

        public string[] SuffixList
        {
            get { return suffixList; }
            private set
            {
                suffixList = value;
            }
        }

        public int LegCount { get{ return SuffixList.Length; } }

        public PathData CopyBuilder(string[] names, int startIndex)
        {
            // A window that runs past the end of names yields null.
            if (startIndex + LegCount <= names.Length)
            {
                string name = "";
                var baseNames = new List<string>();
                bool allMatched = true;

                // Parse just LegCount number of names.
                for (int i = 0; i < LegCount; ++i)
                {
                    name = names[startIndex + i];
                    // Once a leg fails, the && stops further trimming; later names keep their
                    // suffix, but the result is null anyway.
                    allMatched = allMatched && TrimSuffixFromEnd(ref name, SuffixList[i]);
                    name = (name ?? string.Empty).Trim();
                    baseNames.Add(name);
                }

                // Each base name is compared, case-sensitively, with the last leg's: "Main-x" and
                // "main_y" give "Main" and "main", so no match.
                if (allMatched && baseNames.All( f => f.Equals(name)))
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "FindMatchingSuffixes: Found match for {0} format={1} name={2}", SuffixList.AsString(false, false, " "), PathFormat, name);
                    return new PathData()
                    {
                        FormatIdData = PathFormat,
                        Name = name,
                    };
                }
            }
            return null;
        }

        private bool TrimSuffixFromEnd(ref string text, string suffix)
        {
            if (text != null)
            {
                text = text.Trim();
                bool found = text.ToLowerInvariant().EndsWith(suffix);
                if (found)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"",
                        suffix, text);

                    text = text.Substring(0, text.Length - suffix.Length);
                    text = text.TrimEnd(this.trimChars);
                }
                return found;
            }
            // A null name counts as a missing suffix.
            return false;
        }
    }
}
