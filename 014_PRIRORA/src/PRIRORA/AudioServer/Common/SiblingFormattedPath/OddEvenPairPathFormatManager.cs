/*
 * Maps each regular of one regularity to a formatter for its path, then applies formats to
 * odd/even pairs of regulars as a unit. With a one-component format each leg of the pair gets its
 * own leg-0 setting, while a two-component format makes the even leg the second leg of the odd
 * leg's path.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.SiblingFormattedPath
{
    public class OddEvenPairPathFormatManager
    {
        #region Private Vars - - - - - - - -

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("OddEvenPairPathFormatManager", SourceLevels.Information);
        private readonly AssignerRegularity m_regularity;
        private readonly Dictionary<int, SiblingPathFormatter> m_pathFormatters = new Dictionary<int, SiblingPathFormatter>();

        #endregion

        #region Constructors etc. - - - - -

        public OddEvenPairPathFormatManager(AssignerRegularity regularity, IStoresPaths regularityPathStore)
        {
            m_regularity = regularity;

            // A regular with no sibling-formatted path is logged and left out, so later SetFormat
            // calls on its pair log an error and do nothing.
            foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
            {
                ISiblingFormattedPath regularPath = regularityPathStore.FindPath(m_regularity, regular) as ISiblingFormattedPath;
                if (regularPath == null)
                {
                    Log.TraceEvent(TraceEventType.Error, $"Failed to find ISiblingFormattedPath for {m_regularity}, {regular}.");
                    continue;
                }
                m_pathFormatters.Add(regular, new PathLockPathFormatter(regularPath));
            }
        }

        public void SetFormat(int regular, Format format, FormatChangeType formatChangeOrigin)
        {
            // Rounds down to the pair's odd member under integer division: regular 3 gives
            // ((3-1)/2)*2+1 = 3 and regular 4 gives ((4-1)/2)*2+1 = 3, so either one selects the
            // pair 3 and 4.
            int oddLeg = ((regular - 1) / 2) * 2 + 1;
            int evenLeg = oddLeg + 1;
            int numComponents = format.NumComponents;
            // Only one-leg and two-leg formats are handled; others are logged and ignored.
            if (numComponents < 1 || numComponents > 2)
            {
                Log.TraceEvent(TraceEventType.Error, $"Unsupported number of legs: {numComponents} in format {format}");
                return;
            }
            SiblingPathFormatter firstPathFormatter;
            m_pathFormatters.TryGetValue(oddLeg, out firstPathFormatter);
            SiblingPathFormatter otherPathFormatter;
            m_pathFormatters.TryGetValue(evenLeg, out otherPathFormatter);

            if (firstPathFormatter == null)
            {
                Log.TraceEvent(TraceEventType.Error, $"Failed to find PathFormatter for {m_regularity}, {oddLeg}.");
                return;
            }
            if (otherPathFormatter == null)
            {
                Log.TraceEvent(TraceEventType.Error, $"Failed to find PathFormatter for {m_regularity}, {evenLeg}.");
                return;
            }

            // The even leg is first reset with a null format, then the odd leg gets the new format
            // as leg 0, and finally the even leg points at the odd leg's path as leg 1 for two
            // components, or back at its own path as leg 0 for one.
            otherPathFormatter.SetPathFormat(otherPathFormatter.Path, null, 0, formatChangeOrigin, true);
            firstPathFormatter.SetPathFormat(firstPathFormatter.Path, format, 0, formatChangeOrigin, false);
            otherPathFormatter.SetPathFormat(numComponents > 1 ? firstPathFormatter.Path : otherPathFormatter.Path, format, numComponents - 1, formatChangeOrigin, true);

            // Only the odd leg's formatter is asked to notify.
            firstPathFormatter.NotifyFormatInfoChanged(formatChangeOrigin);
        }

        #endregion

    }
}
