/*
 * Captures a clock selection as a read-only snapshot. The integer clock source is converted to a
 * SyncSource through ToolbarQueue.CopyCondition, and the inputs, MADI port and video format are
 * stored unchanged.
 */
using System.Diagnostics;
using AudioEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.Misc
{
    public class ClockSelectData
    {
        #region Constructors

        /// <summary>
        /// When the caller omits blacklightSource, it defaults to SyncSource.Blacklight; it is
        /// stored as given, without conversion.
        /// </summary>
        public ClockSelectData(int clockSource, int clockMadiInput, int clockOcpInput, int clockBlacklightInput, int madiPortNumber, int videoFormat, SyncSource blacklightSource = SyncSource.Blacklight)
        {
            SyncSource updatedClockSource;
            // When the conversion reports failure, the raw value is logged and the source falls
            // back to SyncSource.Internal, so an unknown value still yields a defined source.
            if (ToolbarQueue.CopyCondition(clockSource, out updatedClockSource))
            {
                ActualClockSource = updatedClockSource;
            }
            else
            {
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, "Failed to find SyncSource for sync value {0}", clockSource);
                ActualClockSource = SyncSource.Internal;
            }
            ActualClockMadiInput = clockMadiInput;
            ActualClockOcpInput = clockOcpInput;
            ActualClockBlacklightInput = clockBlacklightInput;
            ActualMadiPort = madiPortNumber;
            BlacklightSource = blacklightSource;
            ActualVideoFormat = videoFormat;
        }

        #endregion

        #region Data Members

        private static readonly SeverityTraceSource SeveritySrc = new SeverityTraceSource("ClockSelectData");

        #endregion

        #region Properties

        /// <summary>
        /// Private setters mean only the constructor assigns these values.
        /// </summary>
        public SyncSource ActualClockSource { get; private set; }
        public int ActualClockMadiInput { get; private set; }
        public int ActualClockOcpInput { get; private set; }
        public int ActualClockBlacklightInput { get; private set; }
        public int ActualMadiPort { get; private set; }
        public SyncSource BlacklightSource { get; private set; }
        public int ActualVideoFormat { get; private set; }

        #endregion
    }
}
