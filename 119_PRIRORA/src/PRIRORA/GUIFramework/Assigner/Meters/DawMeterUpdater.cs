/*
 * Turns a metered DAW signal level into on/off states for a column of LED segments plus an
 * overload flag. RefreshAndUpdate refreshes MeteredDawControlSignalLevel and reads its signal
 * segment, peak segment and overload state. UpdateMeter builds a bool array with the top segment
 * first. It pushes that array, and the overload state, only when one of the three values has
 * changed since the last push. Either handler may be unset, in which case that output is skipped.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using System;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    // This class provides general service functionality for clients who want flexible segment meter display update

    public class DawMeterUpdater
    {
        /// <summary>
        /// Trace source used to log errors from SetMeterBarInfo.
        /// </summary>
        private static readonly SeverityTraceSource sLog = new SeverityTraceSource("DawMeterUpdater");
        private readonly int segments;
        private IHandlesSegmentedDawMeterUpdates meterSegmentUpdater;
        private IHandlesMeterOverloadUpdates overloadHandler;
        /// <summary>
        /// segs, peak and wasOverloaded hold the last pushed values; they start at 0, 0 and false,
        /// so a silent first update pushes nothing.
        /// </summary>
        private int segs;
        private int peak;
        private bool wasOverloaded;
        private readonly MeteredDawControlSignalLevel levelUpdater = new MeteredDawControlSignalLevel();
        /// <summary>
        /// Only masks what the overload handler receives; the top segment still lights on overload,
        /// and a change here shows only once a level value changes.
        /// </summary>
        private bool showOverload = true;

        public DawMeterUpdater(int numSegments)
        {
            this.segments = numSegments;
        }

        public void SetDawMeterUpdateHandler(IHandlesSegmentedDawMeterUpdates handler)
        {
            meterSegmentUpdater = handler;
        }

        public void SetOverloadHandler(IHandlesMeterOverloadUpdates handler)
        {
            overloadHandler = handler;
        }

        public void SetMeterBarInfo(SingleMeterBarInfo meterBarInfo)
        {
            try
            {
                this.levelUpdater.MeterInfo = meterBarInfo;

                // A null bar info stops before any refresh, leaving the displayed state as it was.
                if (levelUpdater.MeterInfo == null)
                    return;

                RefreshAndUpdate();
            }
            catch (Exception e)
            {
                // Logged and rethrown, so callers still see the failure.
                sLog.TraceEvent(TraceEventType.Error, 0, $"SetMeterBarInfo threw {e}");
                throw;
            }
        }

        public void SetDisplayOverload(bool displayOverload)
        {
            showOverload = displayOverload;
        }

        public void RefreshAndUpdate()
        {
            levelUpdater.Refresh();
            DeployCommand();
        }

        private void DeployCommand()
        {
            UpdateMeter(levelUpdater.SignalSegment, levelUpdater.PeakSegment, levelUpdater.IsOverloaded);
        }

        private void UpdateMeter(int signalSegment, int peakSegment, bool isOverloaded)
        {
            // Values outside 0 to segments are ignored entirely; nothing is pushed and the stored
            // state is kept.
            if (signalSegment < 0 || signalSegment > segments || peakSegment < 0 || peakSegment > segments)
                return;

            if (signalSegment != segs || peakSegment != peak || isOverloaded != wasOverloaded)
            {
                bool[] elemBoolArray = new bool[this.segments];

                // Index 0 is the top segment, so filling starts at the last index: with 10
                // segments and signal 3, indices 9, 8 and 7 are lit.
                int elementIndex = this.segments - 1;

                for (int segmentIndex = 0; segmentIndex < this.segments; ++segmentIndex)
                {
                    elemBoolArray[elementIndex] = segmentIndex < signalSegment;
                    --elementIndex;
                }


                // Peak 4 of 10 lights index 6, the fourth from the bottom; peak 0 draws no peak.
                if (peakSegment > 0)
                    elemBoolArray[this.segments - peakSegment] = true;

                // Overload always lights the top segment, whatever showOverload says.
                if (isOverloaded)
                    elemBoolArray[0] = true;


                meterSegmentUpdater?.UpdateSegmentLedStates(elemBoolArray);

                segs = signalSegment;
                peak = peakSegment;
                // The overload handler receives the overload state only when display of overload
                // is enabled.
                overloadHandler?.UpdateOverloadState(isOverloaded && showOverload);

                wasOverloaded = isOverloaded;
            }
        }
    }
}
