using PRIRORA.ConfigImportExport;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Class to match multi-leg path names against a format and a list of suffixes
    /// </summary>
    internal class DriveSerializer
    {
        private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);

        private ImportChannelFormat _dataFormat;
        private readonly char[] _maskChars = { '_', '-', ' ', '.' };
        private string[] _suffixList;

        public DriveSerializer(ImportChannelFormat dataFormat, string[] suffixList)
        {
            PathFormat = dataFormat;
            SuffixList = suffixList;
        }

        /// <summary>
        /// The expected format order for the multi-leg path
        /// </summary>
        public ImportChannelFormat PathFormat
        {
            get { return _dataFormat; }
            private set { _dataFormat = value; }
        }

        /// <summary>
        /// The expected suffix strings for the multi-leg path
        /// </summary>
        public string[] SuffixList
        {
            get { return _suffixList; }
            private set { _suffixList = value; }
        }

        /// <summary>
        /// The number of legs expected in a path.
        /// </summary>
        public int LegCount
        {
            // One leg per suffix, in SuffixList order.
            get { return SuffixList.Length; }
        }

        /// <summary>
        /// Attempt to match a multi-leg path name with format order and suffixes of the serializer
        /// </summary>
        /// <returns>A PathData instance if the path name matches, otherwise <code>null</code>.</returns>
        public PathData FormatLine(string[] formats, int offset)
        {
            // Returns null when fewer than LegCount names remain after offset; with an empty
            // SuffixList every offset up to the array length passes.
            if (offset + LegCount <= formats.Length)
            {
                string sTemp = "";
                var sList = new System.Collections.Generic.List<string>();
                bool fMatched = true;

                for (int iLeg = 0; iLeg < LegCount; ++iLeg)
                {
                    sTemp = formats[offset + iLeg];
                    // The && short-circuits after the first mismatch, so later legs are not
                    // suffix-stripped, but the loop still runs; a null name stays null and fails
                    // the match.
                    fMatched = fMatched && CheckMenu(ref sTemp, SuffixList[iLeg]);
                    sTemp = sTemp?.Trim();
                    sList.Add(sTemp);
                }

                // sTemp holds the last leg's stripped name, so every leg must equal it; an
                // unmatched leg keeps its suffix and fails here too.
                if ( fMatched && sList.All(s => s.Equals(sTemp)))
                {
                    _traceSource.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}",
                        SuffixList.AsString(),  PathFormat, sTemp);
                    return new PathData
                    {
                        FormatIdData = PathFormat.GetFormatId(),
                        Name = sTemp
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Trims input and removes suffixList from its end; returns false and leaves input
        /// unchanged when input is null or lacks the suffix.
        /// </summary>
        private bool CheckMenu(ref string input, string suffixList)
        {
            if (input != null)
            {
                input = input.Trim();
                // EndsWith(string) compares with the current culture, and an empty suffix always
                // matches.
                bool endsWith = input.EndsWith(suffixList);
                if (endsWith)
                {
                    _traceSource.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffixList, input);
                    input = input.Substring(0, input.Length - suffixList.Length);
                    // Strips separator characters left before the suffix, so "Feed_A" with suffix
                    // "A" gives "Feed".
                    input = input.TrimEnd(_maskChars);
                }
                return endsWith;
            }
            return false;
        }
    }
}
