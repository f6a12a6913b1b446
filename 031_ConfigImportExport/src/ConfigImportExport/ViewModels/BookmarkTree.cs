/*
 * Matches a run of consecutive path components against a fixed list of suffixes, one suffix per
 * leg, and yields a shared base name when every component ends in its suffix. CheckPath walks the
 * legs from a start index and calls ExtractComponent on each component to strip its suffix and
 * trailing separators. A PathData with the format id and name is returned only when all stripped
 * names agree; otherwise the result is null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    class BookmarkTree
    {
        public BookmarkTree(ImportChannelFormat format, string[] suffix)
        {
            this.PathFormat = format;
            this.SuffixList = suffix;
        }

        static readonly SeverityTraceSource logger = new SeverityTraceSource(
            "MultiLegPathSuffixSearch", SourceLevels.Warning);
        readonly char[] trimChars = { '_', '-', ' ', '.' };
        private ImportChannelFormat mPathFormat;
        private string[] mSuffixList;

        public ImportChannelFormat PathFormat
        {
            get { return mPathFormat; }
            private set { mPathFormat = value; }
        }

        public string[] SuffixList
        {
            get { return mSuffixList; }
            private set { mSuffixList = value; }
        }

        public int LegCount { get { return SuffixList.Length; } }

        public PathData CheckPath(string[] path, int startLeg)
        {
            // The legs must fit inside the path: for example, 3 suffixes starting at leg 2 need a
            // path length of at least 5.
            if (startLeg + LegCount <= path.Length)
            {
                string name = "";
                var names = new System.Collections.Generic.List<string>();
                bool res = true;
                for (int suffixIndex = 0; suffixIndex < LegCount; suffixIndex++)
                {
                    name = path[startLeg + suffixIndex];
                    // Once one leg fails, the && short-circuits and later components are only
                    // trimmed, not stripped, though res stays false.
                    res = res && ExtractComponent(ref name, SuffixList[suffixIndex]);
                    name = name?.Trim();
                    names.Add(name);
                }
                // name holds the last leg's stripped name, so each name is compared with it.
                if (res && names.All(p => p.Equals(name))) // Check that all names are consistent
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}", EnumerableExtensions.AsString(SuffixList, false, false, " "), PathFormat, name);
                    return new PathData() { FormatIdData = PathFormat.GetFormatId(), Name = name };
                }
            }
            return null;
        }

        private bool ExtractComponent(ref string s, string suffix)
        {
            if (s != null)
            {
                s = s.Trim();
                bool res = s.EndsWith(suffix);
                if (res)
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, s);
                    s = s.Substring(0, s.Length - suffix.Length);
                    // Separators left before the suffix are dropped, so "Speed_L" with suffix "L"
                    // becomes "Speed".
                    s = s.TrimEnd(trimChars);
                }
                return res;
            }
            // A null component never matches.
            return false;
        }
    }
}
