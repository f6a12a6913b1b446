using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.SiblingFormattedPath
{
    /// <summary>
    /// Manages a set of <see cref="SiblingPathFormatter"/> objects for a given <see cref="AssignerRegularity"/>.
    /// </summary>
    public abstract class SiblingPathFormatManager
    {
        /// <summary>
        /// Every formatter is keyed by the regular number within this one regularity.
        /// </summary>
        protected AssignerRegularity PathRegularity { get; }
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(SiblingPathFormatManager));

        protected Dictionary<int, SiblingPathFormatter> PathFormatters { get; } = new Dictionary<int, SiblingPathFormatter>();

        protected SiblingPathFormatManager(AssignerRegularity regularity, IStoresPaths regularityPathStore)
        {
            PathRegularity = regularity;
            foreach (var curRegular in AssignerRegularityHelper.AllRegulars(regularity))
            {
                // A regular whose path is missing or not sibling-formatted is logged and skipped,
                // so it has no formatter; later lookups for it fail rather than throw.
                if (!(regularityPathStore.FindPath(PathRegularity, curRegular) is ISiblingFormattedPath path))
                {
                    s_trace.TraceEvent(TraceEventType.Error,
                        $"Failed to find {nameof(ISiblingFormattedPath)} for {PathRegularity}, {curRegular}.");
                    continue;
                }

                PathFormatters.Add(curRegular, new PathLockPathFormatter(path));
            }
        }
    }

    /// <summary>
    /// Applies a format to a run of consecutive regulars, one per format component, starting at the
    /// given regular.
    /// </summary>
    public class ConsecutiveBlockPathFormatManager : SiblingPathFormatManager
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(nameof(ConsecutiveBlockPathFormatManager));

        public ConsecutiveBlockPathFormatManager(AssignerRegularity regularity, IStoresPaths regularityPathStore)
            : base(regularity, regularityPathStore)
        {
        }

        /// <summary>
        /// Returns false and changes nothing unless every regular in the block has a formatter.
        /// Example: regular 4 with a 3-component format needs formatters for 4, 5 and 6.
        /// </summary>
        public bool SetFormat(int regular, AudioUtils.Format format, AudioUtils.FormatChangeType formatChangeOrigin)
        {
            bool success = false;

            // Attempt to find all format objects to apply to.
            int numComponents = format?.NumComponents ?? 1;
            bool canSet = true;
            var formatterArray = new SiblingPathFormatter[numComponents];
            for (int channel = 0; channel < numComponents; channel++)
            {
                int curRegular = regular + channel;
                if (!PathFormatters.TryGetValue(curRegular, out formatterArray[channel]))
                    canSet = false;
            }

            if (!canSet)
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"Failed to find formatting objects to set {PathRegularity} {regular} to {format}");
            }
            else
            {
                // We take formatting details from the first path and use them for all other paths.
                SiblingPathFormatter firstFormatter = formatterArray[0];
                // Set the format without notifying that format has changed, that will be taken care of below once all have been set.
                for (int curChannel = 0; curChannel < numComponents; curChannel++)
                    formatterArray[curChannel].SetPathFormat(firstFormatter.Path, format, curChannel, formatChangeOrigin);
                // Allow further modification after all formats have been set on each channel and notify that format has changed.
                for (int curChannel = 0; curChannel < numComponents; curChannel++)
                    formatterArray[curChannel].NotifyFormatInfoChanged(formatChangeOrigin);

                success = true;
            }

            return success;
        }
    }
}
