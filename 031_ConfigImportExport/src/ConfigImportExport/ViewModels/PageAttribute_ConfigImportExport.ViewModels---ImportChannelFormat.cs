/*
 * Defines the import channel formats and, for one format at a time, the expected leg name
 * suffixes. AddSelection checks whether a run of consecutive physical ids, starting at a given
 * index, ends with those suffixes in order and, once they are removed, shares one base name. A
 * match yields a PathData carrying that name and the format's id; otherwise it returns null.
 * ShowTreeNode does the per-leg trimming and suffix removal.
 */
using PRIRORA.ConfigImportExport;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    #region using...

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    #endregion

    public enum ImportChannelFormat
    {
        [Description("Mono")]
        Mono,

        [Description("Stereo")]
        Stereo,

        [Description("LCR")]
        Lcr,

        [Description("4.0")]
        FourPointZero,

        [Description("5.1")]
        FivePointOne
    }

    internal class PageAttribute
    {
        #region Static fields

        /// <summary>
        /// A SeverityTraceSource for this class.
        /// </summary>
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);

        #endregion

        #region Constructors and destructors

        public PageAttribute(ImportChannelFormat format, string[] suffixes)
        {
            PathFormat = format;
            // Suffixes are lowercased here so they can be compared with the lowercased input in
            // ShowTreeNode, which makes matching case-insensitive.
            SuffixList = suffixes.Select(suffix => suffix.ToLowerInvariant()).ToArray();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the PathFormat.
        /// </summary>
        public ImportChannelFormat PathFormat { get; private set; }

        /// <summary>
        /// Gets the SuffixList.
        /// </summary>
        public string[] SuffixList { get; private set; }

        /// <summary>
        /// Gets the LegCount.
        /// </summary>
        public int LegCount
        {
            get
            {
                // The leg count comes from the number of suffixes given, not from the format's
                // table entry, so the two can differ.
                return SuffixList.Length;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Search for suffix match.
        /// </summary>
        /// <param name="phyIds">The physical handler addresses.</param>
        /// <param name="startSearchIndex">Index to start the search.</param>
        /// <returns>a path-data record if a match found else null.</returns>
        public PathData AddSelection(string[] phyIds, int startSearchIndex)
        {
            // This guards against reading past the array. With five ids and two legs, start 3
            // passes (3 + 2 <= 5), while start 4 returns null.
            if (startSearchIndex + LegCount <= phyIds.Length)
            {
                string channelName = string.Empty;
                var names = new List<string>();
                var allSuffixMatched = true;

                for (var index = 0; index < LegCount; ++index)
                {
                    channelName = phyIds[startSearchIndex + index];
                    // The && short-circuits, so after one leg fails, later legs are no longer
                    // suffix-stripped, only trimmed.
                    allSuffixMatched = allSuffixMatched && ShowTreeNode(ref channelName, this.SuffixList[index]);
                    channelName = channelName?.Trim();
                    names.Add(channelName);
                }

                // channelName still holds the last leg's base name, so every leg must equal it.
                // For example, "Drum_L" and "Drum_R" with suffixes "l" and "r" both become "Drum".
                // Null names cannot reach Equals here, because a null leg makes allSuffixMatched
                // false.
                if (allSuffixMatched && names.All(name => name.Equals(channelName)))
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}", SuffixList.AsString(), PathFormat, channelName);
                    return new PathData { FormatIdData = PathFormat.GetFormatId(), Name = channelName };
                }
            }

            return null;
        }

        private bool ShowTreeNode(ref string input, string suffix)
        {
            if (input != null)
            {
                input = input.Trim();
                var isMatched = input.ToLowerInvariant().EndsWith(suffix);

                if (isMatched)
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, input);
                    input = input.Substring(0, input.Length - suffix.Length);
                    // Separator characters left before the suffix are stripped, so "Drum_L"
                    // becomes "Drum" rather than "Drum_".
                    input = input.TrimEnd('_', '-', ' ', '.');
                }

                return isMatched;
            }

            // A null id counts as no match.
            return false;
        }

        #endregion
    }
}
