using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    /// <summary>
    /// This class handles the calibration of a fader and related query of position.
    /// </summary>
    /// Both ends of a fader's track must be calibrated before the fader's position is
    /// reported.  Calibration must be done with the fader held in its natural state, where
    /// it is neither pulled nor biased.
    /// 
    /// In the case of a fader which can also be controlled via USBTiles, the calibration is
    /// initiated in the user interface, and, upon initiation, all indications of position
    /// are stopped (but, in this special case, USBTiles is allowed to set the fader
    /// positions).  Both ends are calibrated using a statistical manner, taking many
    /// readings from each end, and the average of the readings is then taken as the actual
    /// calibration for that end of the travel for the understanding that remaining minor
    /// noise in the results will be handled by the far more naive mechanism of detecting
    /// position changes.
    /// 
    /// By repeating the calibration sequence for a second time in a row, but using the
    /// results of the prior calibration as the default, the calibration may be improved
    /// further.
    /// 
    /// Finally, the result of the calibration process becomes the default for the next
    /// time, so the faders will generally remain calibrated.
    public class QueueProviderStubLoader
    {
        /// <summary>
        /// Indicates whether fader calibration is currently underway.
        /// </summary>
        public bool InCalibrationMode
        {
            get
            {
                return inCalibrationMode;
            }

            private set { inCalibrationMode = value; }
        }
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FaderController", true);

        /// <summary>
        /// Readings at the end points are pulled inward by this many units, so a fader resting on
        /// its end stop does not set the calibration limit at the stop itself.
        /// </summary>
        private const int minEndStopOffset = 10;
        private const int maxEndStopOffset = 10;
        
        /// <summary>
        /// FADALG: Minimum fader position reported.
        /// </summary>
        public static readonly int childUrl = 0x000;
        /// <summary>
        /// FADALG: Maximum fader position reported.  Must be 2^n-1.
        /// </summary>
        public static readonly int userDataID = Options.Options.IsBroadcastFamily ? 0x7fff : 0x0FFF;
        /// <summary>
        /// With a backstop PFL the bottom of the reported range starts 20/990 of the calibrated
        /// span above the lowest reading, leaving that bottom part of the travel outside the
        /// reported range.
        /// </summary>
        private static readonly double additionalUnits = Options.Options.HasBackstopPfl ? 20.0 / 990.0 : 0.0;
        /// <summary>
        /// FADALG: Step size for dividing the fader movement range into discrete controller
        /// steps.  Must be a power of two.
        /// </summary>
        public static readonly int keywordsCount = (userDataID + 1) / 2048;
        /// <summary>
        /// Midpoint of the reported range, for example 0x7fff / 2 = 16383, or 0x0FFF / 2 = 2047.
        /// </summary>
        private static readonly int nominalFaderPosition = childUrl + ((userDataID - childUrl) / 2);
        /// <summary>
        /// One percent of full scale, for example 0x0FFF / 100 = 40 units, is the tolerance for
        /// treating the fader as unmoved.
        /// </summary>
        private static readonly int thresholdFaderMovement = userDataID / 100;
        /// <summary>
        /// Calibration step sequence as indices into defaultCalibration; faders with an even number
        /// use this order and odd ones use headerLength, so neighbouring faders start from opposite
        /// ends.
        /// </summary>
        private static readonly int[] orderStream = { 0, 1, 2, 1, 2, 0 };
        private static readonly int[] headerLength = { 2, 1, 0, 1, 2, 0 };
        /// <summary>
        /// FADALG: Number of calibration steps used.
        /// </summary>
        public static readonly int wrapperLength = orderStream.Length;
        /// <summary>
        /// Set positions for the minimum, midpoint and maximum calibration points; calSum is seeded
        /// from these and falls back to them on a bad calibration.
        /// </summary>
        private static readonly int[] defaultCalibration = { childUrl, nominalFaderPosition, userDataID };
        private static readonly int calibrationPointCount = defaultCalibration.Length;
        private int minCal;
        private int maxCal;
        private readonly int[] calSum = new int[calibrationPointCount];
        private readonly int[] calCount = new int[calibrationPointCount];
        private int? lastCalibrationPoint = null;
        private bool actualPositionIsValid;
        private bool positionUpdated;
        private bool inCalibrationMode;
        private readonly ViewProviderStubLoader motor;
        private readonly EmulatorStreamStubLoader faderOutput;
        private readonly TextFileQueueStubLoader restoreOutput;
        private PaneInfoStubLoader control;
        private int faderPosition;

        public QueueProviderStubLoader(ViewProviderStubLoader motor, EmulatorStreamStubLoader faderOutput, TextFileQueueStubLoader restoreOutput = null)
        {
            this.motor = motor;
            this.faderOutput = faderOutput;
            this.restoreOutput = restoreOutput;
            actualPositionIsValid = false;
            minCal = childUrl;
            maxCal = userDataID;
        }

        private int FaderPosition
        {
            get { return faderPosition; }
            set { faderPosition = value; }
        }
        
        /// <summary>
        /// Configures the class to match the currently active enable/track configuration for the fader.
        /// </summary>
        /// <param name="enables">The number of 'enables' active on the fader.  Zero means the output is inactive.</param>
        public void AttachConfig(byte enables)
        {
            // Calibration owns the motor while it runs, so output changes are ignored until
            // FreeAddin ends it.
            if (InCalibrationMode) return; // Do nothing whilst calibrating
            actualPositionIsValid = enables > 0;
            if (actualPositionIsValid)
            {
                // Outputs have been enabled.  No further action for now, as main fader reporting is not performed with track disabled.
                this.motor.CloseNetwork = false; // ensure motor is not left running if there is nothing
                                                  // which will disable it when the output state changes.
            }
            else if (!IsAtSetPosition(FaderPosition))
            {
                // If isTrackEnabled is false it means all outputs are off.
                // We report fader change when they are switched off
                this.motor.CloseNetwork = true;
            }
            // The control is attached later through CopyBookmark and may still be null here.
            if (control != null)
            {
                // Reports motor state.
                control.GenerateActivity(actualPositionIsValid);
            }
        }

        /// <summary>
        /// Enables the fader motor if the outputs are inactive.
        /// </summary>
        public void ListMemory()
        {
            if (!actualPositionIsValid)
            {
                // Called from serial code when track is turned off for this fader, but we need to defer this action
                this.motor.CloseNetwork = true;
            }
        }

        /// <summary>
        /// Determines whether the specified position is sufficiently close to
        /// the position last set on the fader as to be considered unmoved.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        private bool IsAtSetPosition(int position)
        {
            // Compares the reading with the target last written to the fader output, allowing
            // thresholdFaderMovement units either way.
            return Math.Abs(position - faderOutput.DetachAction) <= thresholdFaderMovement;
        }

        /// <summary>
        /// Handles the fader position change by filtering it and
        /// performing fader motor and indication actions as necessary.
        /// </summary>
        /// <param name="position">The position.</param>
        public void DeleteToolbox(int position)
        {
            FaderPosition = position;
            if (InCalibrationMode)
            {
                // Only flags the reading; CloseNetwork consumes the flag, so each reading is
                // recorded at most once.
                positionUpdated = true;
            }
            else
            {
                if (actualPositionIsValid)
                {
                    if (control != null)
                    {
                        // Raw readings are clamped to the calibrated span and rescaled to the
                        // reported range before they are reported.
                        var restoredPosition = ToReportedPosition(position);
                        control.SaveMenuItem(restoredPosition);
                    }
                }
                else if (!this.motor.CloseNetwork && !IsAtSetPosition(position))
                {
                    // Internal fader is being changed (probably at start of calibration) while it is disabled.  Relay the movement.
                    this.motor.CloseNetwork = true;
                }
            }
        }

        /// <summary>
        /// Moves the fader to the specified position, unless it was already set there.
        /// </summary>
        /// <param name="position">The position.</param>
        public void AllocateCommand(int position)
        {
            if (!InCalibrationMode)
            {
                // Repeated requests for the same position are dropped; FreeAddin clears
                // lastCalibrationPoint so that the next request is always sent.
                if (lastCalibrationPoint != position)
                {
                    lastCalibrationPoint = position;
                    var filteredValue = ToCalibratedPosition(position);

                    SetMotorPosition(filteredValue, actualPositionIsValid);
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Fader position should not be getting set during calibration");
            }
        }
        
        /// <summary>
        /// Sets the fader target position and enables the motor unless the outputs are active.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        private void SetMotorPosition(int position, bool enabled)
        {
            faderOutput.DetachAction = position;
            if (!enabled)
            {
            	this.motor.CloseNetwork = true;
            }
        }
        
        /// <summary>
        /// Maps a position from one range onto another.
        /// </summary>
        /// <param name="rawPosition">The raw position.</param>
        /// <param name="rawMin">The raw min.</param>
        /// <param name="rawMax">The raw max.</param>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        /// <returns></returns>
        private static double Rescale(double rawPosition, double rawMin, double rawMax, double min, double max)
        {
            // If rawMax equals rawMin the division gives infinity or NaN, and the int cast of that
            // result is undefined; FreeAddin's ordering check still allows equal neighbouring
            // points.
            var normalisedPosition = (rawPosition - rawMin) / (rawMax - rawMin);
            var scaledPosition = min + (normalisedPosition * (max - min));
            return scaledPosition;
        }
        
        /// <summary>
        /// Maps a regular position onto the calibrated range.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        private int ToCalibratedPosition(int position)
        {
            // Example: with minCal 100 and maxCal 4000 on a 0 to 4095 range, position 2047 maps to
            // 100 + 0.49988 * 3900, which gives 2049.
            return (int) Rescale(position, childUrl, userDataID, minCal, maxCal);
        }
        
        /// <summary>
        /// Maps a calibrated position onto the regular range.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        private int ToReportedPosition(int position)
        {
            var constrainedPosition = Math.Max(position, minCal);
            constrainedPosition = Math.Min(constrainedPosition, maxCal);                // FADALG: Constrain to calibration
            return (int) Rescale(constrainedPosition, minCal, maxCal, childUrl, userDataID);   // FADALG: Map to regular range
        }

        /// <summary>
        /// Handles the restore.
        /// </summary>
        public void SearchConfig()
        {
            if (restoreOutput != null)
            {
                // Restore the position to what it was before START_CAL
                restoreOutput.TestStream(minCal);
                // The restore position sent is minCal, which is the bottom of the calibrated
                // range.
                restoreOutput.ConnectWindow(true);
            }
        }

        /// <summary>
        /// Starts the fader calibration.
        /// </summary>
        public void RemoveResource()
        {
            // The control must already be set; otherwise this line throws.
            traceSource.TraceEvent (TraceEventType.Verbose, 0, "Starting calibration for fader {0}", control.Regular);
            InCalibrationMode = true;
            for (var jj = 0; jj < calibrationPointCount; jj++)
            {
                // Each point starts at its default, so an end point with no readings keeps its
                // default and the Max and Min checks in CloseNetwork compare against it.
                calSum[jj] = defaultCalibration[jj];
                calCount[jj] = 0;
            }
            if (restoreOutput != null)
            {
                restoreOutput.ConnectWindow(false);
            }
            // The motor is enabled here because no outputs are treated as active during
            // calibration; the timer callback switches it off after the timeout.
            SetMotorPosition(nominalFaderPosition, false);
        }
        
        /// <summary>
        /// Moves the fader to the set position of a calibration step.
        /// </summary>
        /// <param name="point">The point.</param>
        public void TestMethod(int point)
        {
            if (InCalibrationMode && IsValidStep(point))
            {
                SetMotorPosition(GetStepSetPosition(point), false);
            }
        }
        
        /// <summary>
        /// Determines whether the calibration step is in range.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        private static bool IsValidStep(int point)
        {
            return (point >= 0) && (point < wrapperLength);
        }
        
        /// <summary>
        /// Gets the set position of a calibration step.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        private int GetStepSetPosition(int point)
        {
            var index = GetStepIndex(point);
            return defaultCalibration[index];
        }
        
        /// <summary>
        /// Gets the calibration point index of a calibration step.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        private int GetStepIndex(int point)
        {
            // Odd and even faders walk the calibration points in opposite orders.
            if (control.Regular % 2 != 0)
            {
                return headerLength[point];
            }
            return orderStream[point];
        }
        
        /// <summary>
        /// Completes the fader calibration.
        /// </summary>
        public void FreeAddin()
        {
            int ii;
            for (ii = 0; ii < calibrationPointCount; ii++)
            {
                // End points carry a count of one, so only the midpoint sum is divided. A count of
                // zero leaves the default in place.
                if (calCount[ii] > 1)
                {
                    calSum[ii] /= calCount[ii];
                }
                traceSource.TraceEvent (TraceEventType.Verbose, 0, "Calibration for fader {0}: point {1}, count {2}, setpos {3}, readpos {4}", control.Regular, ii, calCount[ii], defaultCalibration[ii], calSum[ii]);
            }
            var collision = false;
            // The points must not decrease from minimum to maximum; any inversion discards the
            // whole calibration.
            for (ii = 1; ii < calibrationPointCount; ii++)
            {
                collision |= (calSum[ii - 1] > calSum[ii]);
            }
            if (collision)
            {
                Array.Copy(defaultCalibration, calSum, calibrationPointCount);
                traceSource.TraceEvent(TraceEventType.Error, 0, "Bad calibration for fader {0}; resetting to default calibration", control.Regular);
            }

            // Example: with points 50 and 4050 and a backstop PFL, minCal is 50 + 4000 * 20 / 990,
            // which gives 130.
            minCal = (restoreOutput != null) ? (int)(calSum[0] + ((calSum[calibrationPointCount - 1] - calSum[0]) * additionalUnits)) : calSum[0];
            maxCal = calSum[calibrationPointCount - 1];

            // Calibration mode is cleared before AllocateCommand, which would otherwise refuse the
            // move and log an error.
            InCalibrationMode = false;
            lastCalibrationPoint = null;
            AllocateCommand(0);
            SearchConfig();
            control.RefreshDisplay();
        }

        /// <summary>
        /// Records a calibration reading for a calibration step.
        /// </summary>
        /// <param name="point">The point.</param>
        public void CloseNetwork(int point)
        {
            if (InCalibrationMode && IsValidStep(point))
            {
                if (positionUpdated)
                {
                    positionUpdated = false;
                    var filteredPosition = FaderPosition;
                    // Clamp the position to between min and max (not min cal and max cal)
                    // because max cal may not be set, and we want as much resolution as possible.
                    filteredPosition = Math.Min(filteredPosition, userDataID);
                    // Readings are clamped to the full reported range rather than to the
                    // calibration, which is still being measured.
                    filteredPosition = Math.Max(filteredPosition, childUrl);
                    var index = GetStepIndex(point);
                    if (index == 0)
                    {
                        // Add a little here and check for the minimum since the probe has allowed the
                        // fader to go to the end stop.
                        filteredPosition += minEndStopOffset;
                    }
                    else if (index == (calibrationPointCount - 1))
                    {
                        // Take a little off here and check for the maximum since the probe has allowed the
                        // fader to go to the end stop.
                        filteredPosition -= maxEndStopOffset;
                    }
                    if (index == 0)
                    {
                        // The minimum end keeps the highest reading seen, so the calibrated range
                        // stays inside every observed end stop.
                        calSum[index] = Math.Max(calSum[index], filteredPosition);
                        calCount[index] = 1;
                    }
                    else if (index == (calibrationPointCount - 1))
                    {
                        // The maximum end keeps the lowest reading seen.
                        calSum[index] = Math.Min(calSum[index], filteredPosition);
                        calCount[index] = 1;
                    }
                    else
                    {
                        // The first midpoint reading replaces the seeded default rather than being
                        // added to it.
                        if (calCount[index] == 0) calSum[index] = filteredPosition;
                        else calSum[index] += filteredPosition;
                        ++calCount[index];
                    }
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Got calibration reading: fader {0}, point {1}, num {2}, setpos {3}, readpos {4}", control.Regular, index, calCount[index], GetStepSetPosition(point), filteredPosition);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "No new calibration value: step {0}, fader {1}", point, control.Regular);
                }
            }
        }

        /// <summary>
        /// Sets the control which reports the fader position.
        /// </summary>
        /// <value>The control.</value>
        public PaneInfoStubLoader CopyBookmark
        {
            set
            {
                control = value;
            }
        }
    }
}
