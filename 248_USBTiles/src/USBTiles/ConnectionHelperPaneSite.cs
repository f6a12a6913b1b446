/*
 * Drives a motorized fader from its touch and position reports. Raw positions are converted to
 * logical values for the VectorServicePaneSite set through DisconnectBookmark, and logical targets
 * are converted back to raw set-points in EditConfig. The mapping is linear between 0..4095 on the
 * logical side and the calibrated low and high entries of readPositions on the raw side.
 * Calibration must run in this order: CleanReference, then for each step NavigateActivator,
 * position reports and ResolveConfig, then ShowDockingPane. While it runs, touch reports are
 * ignored, position reports are only stored, and logical set calls are refused with an error
 * trace.
 */
using System;
using System.Diagnostics;

using PRIRORA.UtilsLib;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace USBTiles
{
    public class ConnectionHelperPaneSite
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FaderController", true);

        #region Constants
        public static readonly int containerInstance = 0;
        public static readonly int nameHandle = 4095; //0x0FFF;
        private static readonly int midPosition = containerInstance + ((nameHandle - containerInstance) / 2);
        private const double positionTolerance = 10.0;
        private const int lowEndMargin = 10;
        private const int highEndMargin = 10;
        /// <summary>
        /// Each step indexes calibrationPoints, so this order visits low, mid, high, mid, high,
        /// low, where mid is 0 + 4095 / 2 = 2047 by integer division. The flipped table, used when
        /// fader.Regular is odd, visits high, mid, low, mid, high, low. The length of six becomes
        /// syncObjectCount, the number of valid steps.
        /// </summary>
        private static readonly int[] calibrationSteps = { 0, 1, 2, 1, 2, 0 };
        private static readonly int[] flippedCalibrationSteps = { 2, 1, 0, 1, 2, 0 };
        public static readonly int syncObjectCount = calibrationSteps.Length;
        private static readonly int[] calibrationPoints = { containerInstance, midPosition, nameHandle };
        private static readonly int pointCount = calibrationPoints.Length;
        #endregion

        #region Constructors
        public ConnectionHelperPaneSite(PaneInvokerPaneSite motorControl, FormManagerPaneSite positionControl)
        {
            this.motorControl = motorControl;
            this.positionControl = positionControl;
            isTouched = false;
            // Starts with raw equal to logical, so conversions work before any calibration has
            // run.
            Array.Copy(calibrationPoints, readPositions, pointCount);
        }
        #endregion

        #region Delegates
        public VectorServicePaneSite DisconnectBookmark { set { fader = value; } }
        #endregion

        private readonly PaneInvokerPaneSite motorControl;
        private readonly FormManagerPaneSite positionControl;
        private VectorServicePaneSite fader;
        private bool isTouched; // true if host control, false if client control
        /// <summary>
        /// Calibrated raw readings for the low, middle and high points; only the first and last
        /// take part in conversion. During calibration the middle entry holds a running sum until
        /// ShowDockingPane divides it by its count in readCounts.
        /// </summary>
        private readonly int[] readPositions = new int[pointCount];
        private readonly int[] readCounts = new int[pointCount];
        private int lastReading;
        private bool hasNewReading;
        private bool inCalibrationMode;


        #region Attributes
        public void ExtractToolbar(byte touch)
        {
            if (InCalibrationMode) { return; }

            // Any nonzero touch byte counts as touched. A touch clears SearchPath on motorControl
            // and passes the new state on to the fader, if one is set.
            isTouched = touch > 0;
            if (isTouched) { motorControl.SearchPath = false; }
            if (fader != null)
            {
                fader.ClearDatabase(isTouched);
            }
        }

        public void OrderTreeNode(int position)
        {
            if (InCalibrationMode)
            {
                // While calibrating, reports are stored for ResolveConfig to consume and never
                // reach the fader.
                LatestReading = position;
                return;
            }

            if (isTouched)
            {
                if (fader != null)
                {
                    int d = ToLogicalPosition(position);
                    fader.BatchBuildActivator(d);
                }
            }
            else
            {
                if (!motorControl.SearchPath)
                {
                    // Untouched with SearchPath off: if the reading drifts more than 10 raw units
                    // from the stored target, SearchPath is set again. For example, a reading of
                    // 2070 against a target of 2047 is past 2057, so it triggers.
                    if (position < (positionControl.EditConfig - positionTolerance) || position > (positionControl.EditConfig + positionTolerance))
                    {
                        motorControl.SearchPath = true;
                    }
                }
            }
        }

        public void DisableBookmark(int position)
        {
            if (!InCalibrationMode)
            {
                int d = ToRawPosition(position);
                SetPosition(d, isTouched);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Fader position should not be getting set during calibration");
            }
        }
        #endregion

        // * PRIVATE METHODS *
        #region Private methods
        private void SetPosition(int position, bool touched)
        {
            positionControl.EditConfig = position;
            if (!touched) { motorControl.SearchPath = true; }
        }

        private static double Interpolate(double value, double fromLow, double fromHigh, double toLow, double toHigh)
        {
            double d = ((value - fromLow) / (fromHigh - fromLow));
            double c = toLow + d * (toHigh - toLow);
            return c;
        }

        private int ToRawPosition(int position)
        {
            // Example: with calibrated ends 100 and 3900, logical 2047 gives 100 + 0.49988 × 3800
            // ≈ 1999.5, which the cast truncates to 1999.
            return (int) Interpolate(position, containerInstance, nameHandle, readPositions[0], readPositions[pointCount - 1]);
        }

        private int ToLogicalPosition(int position)
        {
            // Clamps to the calibrated raw range first, so a raw 50 below a low end of 100 maps to
            // logical 0 instead of a negative value.
            int d = Math.Max(position, readPositions[0]);
            d = Math.Min(d, readPositions[pointCount - 1]);
            return (int) Interpolate(d, readPositions[0], readPositions[pointCount - 1], containerInstance, nameHandle);
        }
        #endregion

        // * CALIBRATION *
        #region Calibration
        public bool InCalibrationMode
        {
            get { return (inCalibrationMode); }
            private set { inCalibrationMode = value; }
        }

        public void CleanReference()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Starting calibration for fader {0}", fader.Regular);
            // Resets every point to its default and every count to zero, which discards readings
            // from an earlier run, then targets the middle point.
            InCalibrationMode = true;
            for (int i = 0; i < pointCount; i++)
            {
                readPositions[i] = calibrationPoints[i];
                readCounts[i] = 0;
            }
            SetPosition(midPosition, false);
        }

        public void NavigateActivator(int step)
        {
            if (InCalibrationMode && IsValidStep(step))
            {
                SetPosition(GetStepPosition(step), false);
            }
        }

        private static bool IsValidStep(int step)
        {
            return (0 <= step && step < syncObjectCount);
        }

        private int GetStepPosition(int step)
        {
            int d = GetPointIndex(step);
            return calibrationPoints[d];
        }

        private int GetPointIndex(int step)
        {
            // An odd fader.Regular selects the flipped table, so step 0 targets the high point
            // instead of the low one.
            bool d = ((fader.Regular % 2) == 0);
            if (!d)
            {
                // this fader is flipped!
                return flippedCalibrationSteps[step];
            }
            return calibrationSteps[step];
        }

        public void ShowDockingPane()
        {
            for (int i = 0; i < pointCount; i++)
            {
                // Only the middle point can reach a count above one, because the ends are capped
                // at one. For example, middle readings 2000 and 2010 sum to 4010 and average to
                // 2005.
                if (readCounts[i] > 1)
                {
                    readPositions[i] = readPositions[i] / readCounts[i];
                }
                trace.TraceEvent(TraceEventType.Verbose, 0, "Calibration for fader {0}: point {1}, count {2}, setpos {3}, readpos {4}",
                    fader.Regular, i, readCounts[i], calibrationPoints[i], readPositions[i]);
            }

            bool c = false;
            for (int i = 1; i < pointCount; i++)
            {
                // Any drop from low to middle or from middle to high marks the calibration bad,
                // and all points fall back to the raw-equals-logical defaults.
                c |= (readPositions[(i - 1)] > readPositions[i]);
            }

            if (c)
            {
                Array.Copy(calibrationPoints, readPositions, pointCount);
                trace.TraceEvent(TraceEventType.Error, 0, "Bad calibration for fader {0}; resetting to default calibration", fader.Regular);
            }

            InCalibrationMode = false;
            fader.RefreshDisplay();
        }

        private int LatestReading
        {
            // Reading clears hasNewReading, so each stored position is consumed by at most one
            // ResolveConfig call.
            get { hasNewReading = false; return lastReading; }
            set { lastReading = value; hasNewReading = true; }
        }

        public void ResolveConfig(int step)
        {
            if (!InCalibrationMode || !IsValidStep(step)) { return; }
            if (!hasNewReading)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "No new calibration value: step {0}, fader {1}", step, fader.Regular);
            }
            else
            {
                int b = LatestReading;
                // The reading is clamped to 0..4095. The low point is then moved 10 up and the
                // high point 10 down, so a low reading of 35 becomes 45.
                b = Math.Min(b, nameHandle);
                b = Math.Max(b, containerInstance);

                int g = GetPointIndex(step);
                if (g == 0) // lowest point of calibration
                {
                    b += 10;
                }
                else if (g == pointCount - 1) // highest point of calibration
                {
                    b -= 10;
                }

                if (g == 0)
                {
                    // Repeated visits to an end keep the most inward value. Low readings 45 then
                    // 40 keep 45, because Math.Max starts from the default 0; the high end uses
                    // Math.Min against 4095 the same way.
                    readPositions[g] = Math.Max(readPositions[g], b);
                    readCounts[g] = 1;
                }
                else if (g == pointCount - 1)
                {
                    readPositions[g] = Math.Min(readPositions[g], b);
                    readCounts[g] = 1;
                }
                else
                {
                    // The first middle reading replaces the default 2047, and later readings are
                    // added to it for ShowDockingPane to average.
                    if (readCounts[g] == 0)
                    {
                        readPositions[g] = b;
                    }
                    else
                    {
                        readPositions[g] += b;
                    }
                    readCounts[g]++;
                }
                trace.TraceEvent(TraceEventType.Verbose, 0, "Got calibration reading: fader {0}, point {1}, num {2}, setpos {3}, readpos {4}",
                    fader.Regular, g, readCounts[g], GetStepPosition(step), b);
            }
        }
        #endregion

    }
}
