/*
 * Groups a flat, ordered list of path names into multi-leg paths by matching consecutive names
 * against known per-format leg suffixes. FindMultiLegPaths walks the list, asks
 * GetNextMultiLegPath for the path starting at the current position, and advances by that path's
 * component count. GetNextMultiLegPath tries each MultiLegPathSuffixSearch in table order and
 * returns the first match. Otherwise it falls back to a mono path carrying the single raw name. A
 * MultiLegPathSuffixSearch matches when every leg ends with its suffix, case-insensitively, and
 * all names left after trimming suffix and separators are identical.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// Common functionality for parsing various configured pathnames that reference paths in the
    /// vector assigner - for example, by easily locating multi-leg paths that may be placed in discrete pieces on the DSP
    /// </summary>
    public class MultiLegPathSearcher
    {
        /// <summary>
        /// 5.1 Surround
        /// 2 channel Headphone
        /// Stereo
        /// </summary>
        private static readonly List<MultiLegPathSuffixSearch> FormatSuffixList = new List<MultiLegPathSuffixSearch>
            {
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Channel51Surround), new[] { "L", "R", "C", "Sub", "Ls", "Rs" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Channel51Surround), new[] { "L", "R", "C", "LFE", "Ls", "Rs" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Channel51Surround), new[] { "L", "R", "C", "LF", "Ls", "Rs" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Channel51Surround), new[] { "L", "C", "R", "Ls", "Rs", "Sub" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Channel51Surround), new[] { "L", "C", "R", "Ls", "Rs", "LFE" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Channel51Surround), new[] { "L", "C", "R", "Ls", "Rs", "LF" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Channel2Headphone), new[] { "L", "R", "Ls", "Rs" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Stereo), new[] { "S/L", "C", "S/R" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Stereo), new[] { "S/R", "C", "S/L" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Stereo), new[] { "SR", "C", "SL" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Stereo), new[] { "SL", "C", "SR" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Stereo), new[] { "L", "C", "R" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Stereo), new[] { "R", "C", "L" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Mono_2In2Out), new[] { "S/L", "S/R" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Mono_2In2Out), new[] { "S/R", "S/L" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Mono_2In2Out), new[] { "SL", "SR" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Mono_2In2Out), new[] { "SR", "SL" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Mono_2In2Out), new[] { "R", "L" }),
                new MultiLegPathSuffixSearch(GetFormatIdFor(FormatName.Mono_2In2Out), new[] { "L", "R" })
            };

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MultiLegPathSearcher", SourceLevels.Warning);

        public List<PathData> FindMultiLegPaths(List<string> pathList)
        {
            var pathDataList = new List<PathData>();
            try
            {
                var pathStringArray = pathList.ToArray();
                var count = 0;
                // Example: for ["Mix L", "Mix R", "Vox"], at 0 only the two-leg "L","R" entry
                // fits, giving "Mix" as Mono_2In2Out. The count then advances past both names, and
                // at 2 nothing fits, so "Vox" comes back as mono.
                while (count < pathStringArray.Length)
                {
                    PathData pd = GetNextMultiLegPath(pathStringArray, count);
                    pathDataList.Add(pd);
                    Trace.TraceEvent(TraceEventType.Information, 0, "FindMultiLegPaths: Added {0}", pd);
                    // For table matches this skips exactly the names consumed, because each
                    // entry's suffix count is asserted equal to its component count.
                    count += pd.FormatIdData.NumComponents;
                }
            }
            catch (Exception e)
            {
                // Any exception ends the scan; the paths found so far are still returned.
                Trace.TraceEvent(TraceEventType.Information, 0, "FindMultiLegPaths: exception {0}", e);
            }
            return pathDataList;
        }

        /// <summary>
        /// Return the highest legged PathData possible based on legs present + ordering patterns.
        /// The returned object can contain a single component if only a legacy-style multi-leg
        /// path is available (such as "Dual In Center")
        /// </summary>
        /// <param name="pathList"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        private PathData GetNextMultiLegPath(string[] pathList, int pos)
        {
            // Table order decides precedence: the six-leg 5.1 entries are tried before the
            // four-leg headphone, three-leg stereo and two-leg entries, so the longest pattern
            // that fits wins.
            foreach (var pathSuffix in FormatSuffixList)
            {
                PathData pathData = pathSuffix.GetMultiLegPathDataIfFound(pathList, pos);

                if (pathData != null)
                {
                    return pathData;
                }
            }

            // Reached when no table entry fits here, including when too few names remain for any
            // pattern.
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "GetNextMultiLegPath: no multi leg path info found at pos {0} [{1}], returning mono",
                             pos, pathList[pos]);
            return new PathData()
            {
                FormatIdData = FormatNameExtensions.BuildFormatId(FormatName.Mono),
                Name = pathList[pos]
            };
        }

        /// <summary>
        /// Runs while the static table is built and asserts that every listed FormatName resolves
        /// to a format ID.
        /// </summary>
        private static FormatId GetFormatIdFor(FormatName name)
        {
            var nv = FormatUtilities.GetFormatId(name);
            PriroraAssert.Assert(nv != null, "Unknown FormatName entry");
            return nv;
        }
    }

    /// <summary>
    /// Matches one fixed, ordered suffix pattern for a single format against a window of
    /// consecutive path names starting at a given position.
    /// </summary>
    class MultiLegPathSuffixSearch
    {
        // Remove these suffixes from the end of paths, so we can show our stereo paths without the silly suffixes
        private readonly char[] _filterSuffices = { '_', '-', ' ', '.' };
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);

        public MultiLegPathSuffixSearch(FormatId formatName, string[] suffixList)
        {
            // Suffix count must equal the format's component count, which FindMultiLegPaths relies
            // on when it advances.
            PriroraAssert.Assert(suffixList.Length.Equals(formatName.NumComponents));

            PathFormat = formatName;
            // Suffixes are stored lowercase because names are lowercased only for the EndsWith
            // test.
            SuffixList = suffixList.Select(x => x.ToLowerInvariant()).ToArray();
        }

        public FormatId PathFormat { get; private set; }
        public string[] SuffixList { get; private set; }
        public int LegCount { get { return SuffixList.Length; } }

        public PathData GetMultiLegPathDataIfFound(string[] pathList, int pos)
        {
            // A window that would run past the end of the list never matches.
            if ((pos + LegCount) <= pathList.Length)
            {
                var filteredName = "";
                var pathIsMatched = true;
                var trimmedPathList = new List<string>();

                for (var i = 0; i < LegCount; i++)
                {
                    // filteredName is the available path, without the leg specific suffix
                    filteredName = pathList[pos + i];
                    // Once a leg fails, && short-circuits, so later legs are not trimmed and the
                    // collected names are discarded.
                    pathIsMatched = pathIsMatched && TrimSuffixFromEnd(ref filteredName, SuffixList[i]);

                    // filteredName no longer contains leading space which was part of the TrimSuffixFromEnd
                    filteredName = filteredName?.Trim();

                    trimmedPathList.Add(filteredName);
                }

                // Names are compared case-sensitively with the last leg's trimmed name. A null leg
                // already fails the trim, so All never sees a null. Example: "Main L", "Main R",
                // "Main C", "Main Sub", "Main Ls" and "Main Rs" all reduce to "Main" for the first
                // 5.1 entry.
                if (pathIsMatched && trimmedPathList.All(s => s.Equals(filteredName)))
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                                     "FindMatchingSuffixes: Found match for {0} format={1} name={2}",
                                     SuffixList.AsString(), PathFormat, filteredName);
                    var multiLegPathData = new PathData()
                    {
                        FormatIdData = PathFormat,
                        Name = filteredName
                    };

                    return multiLegPathData;
                }
            }

            return null;
        }

        private bool TrimSuffixFromEnd(ref string name, string suffix)
        {
            if (name != null)
            {
                // trailing space screws things up
                name = name.Trim();

                // Case-insensitive only through this lowered copy; the suffixes were lowered in
                // the constructor.
                var removedSuffix = name.ToLowerInvariant().EndsWith(suffix);

                // For example, "Main_L" with suffix "l" becomes "Main_", then "Main" once the
                // trailing separators are trimmed.
                if (removedSuffix)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                                     "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, name);
                    // Remove actual suffix length - don't perturb the source since lowercase is used for compares
                    name = name.Substring(0, name.Length - suffix.Length);

                    // Remove anything else suspect - "_- ." are common in paths we add to dsp
                    name = name.TrimEnd(_filterSuffices);
                }

                // True only if the suffix was present; the name is still whitespace-trimmed when
                // it was not.
                return removedSuffix;
            }

            // A null name never matches and stays null.
            return false;
        }
    }
}
