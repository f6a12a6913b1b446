namespace USBTiles
{
    using System;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.Severity;

    /// <summary>Maps between the motorised fader position and the position of the assigned control, and calibrates the fader</summary>
    public class RegistrySiteAspectToken
    {
        #region Constant Members

        /// <summary>Distance within which the fader counts as following its target</summary>
        private const double syncTolerance = 10.0;

        /// <summary>Margin for the lowest calibration point</summary>
        private const int lowCalibrationMargin = 10;

        /// <summary>Margin for the highest calibration point</summary>
        private const int highCalibrationMargin = 10;

        /// <summary> Source to emit log messages </summary>
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("FaderController", true);

        #endregion // Constant Members

        #region Public Fields

        /// <summary>minimum fader position for normal operation</summary>
        public static readonly int pathCache = 0;

        /// <summary>maximum fader position for normal operation</summary>
        public static readonly int uriCache = 4095;

        /// <summary>intermediate position for calibration measurements</summary>
        private static readonly int midPosition = pathCache + ((uriCache - pathCache) / 2);

        /// <summary>calibration points in order of increasing fader position</summary>
        private static readonly int[] ascendingSteps = new[] { 0, 1, 2, 1, 2, 0 };

        /// <summary>calibration points in order of decreasing fader position</summary>
        private static readonly int[] descendingSteps = new[] { 2, 1, 0, 1, 2, 0 };

        /// <summary>Number of steps</summary>
        public static readonly int parentFont = ascendingSteps.Length;

        #endregion // Public Fields

        #region Fields and Constructor

        /// <summary>The default fader calibration</summary>
        private static readonly int[] defaultCalibration = new[] { pathCache, midPosition, uriCache };

        /// <summary>The number of calibration points</summary>
        private static readonly int calibrationPoints = defaultCalibration.Length;

        /// <summary>Tracks whether the fader follows its target</summary>
        private readonly StubSerializerAspectToken faderState;

        /// <summary>Output that drives the fader.</summary>
        private readonly MemorySetAspectToken faderOutput;

        /// <summary>Control assigned to the fader</summary>
        private StreamAspectToken control;

        /// <summary>True if fader is touched</summary>
        private bool touched;

        /// <summary>position of the fader measured during calibration</summary>
        private int measuredPosition;

        /// <summary>True if a new measured position is available</summary>
        private bool hasMeasurement;

        /// <summary>True while calibrating</summary>
        private bool inCalibrationMode;

        /// <summary>current calibration settings</summary>
        private readonly int[] calibration = new int[calibrationPoints];

        /// <summary>number of readings per calibration point</summary>
        private readonly int[] readingCounts = new int[calibrationPoints];

        /// <summary>Initializes a new instance of the <see cref="RegistrySiteAspectToken"/> class.</summary>
        /// <param name="faderState">Tracks whether the fader follows its target</param>
        /// <param name="faderOutput">Output that drives the fader</param>
        public RegistrySiteAspectToken(StubSerializerAspectToken faderState, MemorySetAspectToken faderOutput)
        {
            this.faderState = faderState;
            this.faderOutput = faderOutput;
            this.touched = false;

            // Each instance gets its own copy, so calibrating one fader leaves the defaults
            // untouched.
            Array.Copy(defaultCalibration, this.calibration, calibrationPoints);
        }
        #endregion // Fields and Constructor

        #region Public Properties

        /// <summary>Sets the control assigned to the fader</summary>
        public StreamAspectToken ExtractToolbar
        {
            set
            {
                this.control = value;
            }
        }
        #endregion // Public Properties

        #region Public Methods

        /// <summary>handle touch</summary>
        /// <param name="state">greater than zero if the fader was touched</param>
        public void SaveDialog(byte state)
        {
            if (this.InCalibrationMode)
            {
                return;
            }

            this.touched = state > 0;
            if (this.touched)
            {
                // Touching the fader marks it as no longer following its target.
                this.faderState.CleanStub = false;
            }

            if (this.control != null)
            {
                this.control.InsertComponent(this.touched);
            }
        }

        /// <summary>position of the fader</summary>
        /// <param name="position">fader position</param>
        public void GenerateSelection(int position)
        {
            if (this.InCalibrationMode)
            {
                // During calibration positions are only recorded and never sent to the control.
                this.MeasuredPosition = position;
            }
            else if (this.touched)
            {
                if (this.control != null)
                {
                    // Pass the fader position to the control
                    int controlPosition = this.ToControlPosition(position);
                    this.control.SelectBookmark(controlPosition);
                }
            }
            else if (!this.faderState.CleanStub)
            {
                // If the fader is not following its target, check whether it has moved away from it
                if (position < this.faderOutput.ViewCondition - syncTolerance || position > this.faderOutput.ViewCondition + syncTolerance)
                {
                    this.faderState.CleanStub = true;
                }
            }
        }

        /// <summary>Feedback position from our device</summary>
        /// <param name="value">new position</param>
        public void CheckForm(int value)
        {
            if (!this.InCalibrationMode)
            {
                int newPos = this.ToFaderPosition(value);
                this.SetFaderPosition(newPos, this.touched);
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Fader position should not be getting set during calibration");
            }
        }

        /// <summary>Moves the fader to a position</summary>
        /// <param name="position">new position</param>
        /// <param name="touched">true if the fader is touched</param>
        private void SetFaderPosition(int position, bool touched)
        {
            this.faderOutput.ViewCondition = position;
            // While touched, the fader is still moved but not yet marked as following.
            if (!touched)
            {
                // The fader is not touched, so it follows its target again
                this.faderState.CleanStub = true;
            }
        }
        #endregion // Public Methods

        #region Private Methods

        /// <summary>Maps a value linearly from one range to another</summary>
        /// <param name="value">value to be mapped.</param>
        /// <param name="fromMin">start of the source range</param>
        /// <param name="fromMax">end of the source range</param>
        /// <param name="toMin">start of the target range</param>
        /// <param name="toMax">end of the target range</param>
        /// <returns>The mapped value.</returns>
        private static double Map(double value, double fromMin, double fromMax, double toMin, double toMax)
        {
            // A calibration with equal first and last points would divide by zero here.
            double ratio = (value - fromMin) / (fromMax - fromMin);
            double newpos = toMin + (ratio * (toMax - toMin));
            return newpos;
        }

        /// <summary>Maps a control position to the calibrated fader range</summary>
        /// <param name="position">control position</param>
        /// <returns>fader position</returns>
        private int ToFaderPosition(int position)
        {
            // For calibration { 20, 2047, 4085 }, control position 2047 maps to about 2052.
            return (int)Map(position, pathCache, uriCache, this.calibration[0], this.calibration[calibrationPoints - 1]);
        }

        /// <summary>Limits the fader position to the calibrated range and maps it to a control position</summary>
        /// <param name="position">fader position</param>
        /// <returns>control position</returns>
        private int ToControlPosition(int position)
        {
            // Readings outside the calibrated range are clamped so the control never leaves 0 to
            // 4095.
            int newvalue = Math.Max(position, this.calibration[0]);
            newvalue = Math.Min(newvalue, this.calibration[calibrationPoints - 1]);
            return (int)Map(newvalue, this.calibration[0], this.calibration[calibrationPoints - 1], pathCache, uriCache);
        }
        #endregion // Private Methods

        #region Public Calibration Methods, Properties

        /// <summary>Indicates that we are calibrating.</summary>
        public bool InCalibrationMode
        {
            get
            {
                return this.inCalibrationMode;
            }

            private set
            {
                this.inCalibrationMode = value;
            }
        }

        /// <summary>Start up calibration, which tracks reported fader positions and stores them</summary>
        public void NavigateSolution()
        {
            // control must be set through ExtractToolbar before calibration; every calibration
            // method reads it.
            logger.TraceEvent(TraceEventType.Verbose, 0, "Starting calibration for fader {0}", this.control.Regular);

            this.InCalibrationMode = true;

            // Reset calibration to defaults for safety.
            for (int i = 0; i < calibrationPoints; i++)
            {
                // readingCounts must start at zero so the first middle reading replaces the
                // default instead of adding to it.
                this.calibration[i] = defaultCalibration[i];
                this.readingCounts[i] = 0;
            }

            // Set fader position to middle
            this.SetFaderPosition(midPosition, false);
        }

        /// <summary>continue calibration for a step</summary>
        /// <param name="step">step index</param>
        public void ClearStore(int step)
        {
            // Move the fader to the target of the current step.
            if (this.InCalibrationMode && IsValidStep(step))
            {
                this.SetFaderPosition(this.StepTarget(step), false);
            }
        }

        /// <summary>Test whether a step index is in range</summary>
        /// <param name="step">the calibration step</param>
        /// <returns>True if the step exists</returns>
        private static bool IsValidStep(int step)
        {
            return RegistrySiteAspectToken.parentFont > step && step >= 0;
        }

        /// <summary>Gets the default fader position of a calibration step</summary>
        /// <param name="step">the calibration step</param>
        /// <returns>the target fader position</returns>
        private int StepTarget(int step)
        {
            int point = this.CalibrationPoint(step);
            return defaultCalibration[point];
        }

        /// <summary>Determine the calibration point of a step; odd faders run the steps in reverse.</summary>
        /// <param name="step">number of the calibration step</param>
        /// <returns>Calibration point of the step</returns>
        private int CalibrationPoint(int step)
        {
            // Odd fader numbers run the steps from the top, so neighbouring faders take different
            // paths.
            bool reflect = this.control.Regular % 2 != 0;
            return reflect ? descendingSteps[step] : ascendingSteps[step];
        }

        /// <summary>Finish calibration and calculate new breakpoints</summary>
        public void CleanStub()
        {
            // Average the readings, or reset to defaults if they are not in order
            int i;

            for (i = 0; i < calibrationPoints; i++)
            {
                // Only the middle point sums several readings; the end points keep a count of 1
                // and hold one value.
                if (this.readingCounts[i] > 1)
                {
                    this.calibration[i] = this.calibration[i] / this.readingCounts[i];
                }

                logger.TraceEvent(TraceEventType.Verbose, 0, "Calibration for fader {0}: point {1}, count {2}, setpos {3}, readpos {4}", this.control.Regular, i, this.readingCounts[i], defaultCalibration[i], this.calibration[i]);
            }

            var badCalibration = false;
            for (i = 1; i < calibrationPoints; i++)
            {
                // The points must not decrease, otherwise the mapping would reverse in part of the
                // range.
                badCalibration |= this.calibration[i - 1] > this.calibration[i];
            }

            if (badCalibration)
            {
                Array.Copy(defaultCalibration, this.calibration, calibrationPoints);
                logger.TraceEvent(TraceEventType.Error, 0, "Bad calibration for fader {0}; resetting to default calibration", this.control.Regular);
            }

            // Finish calibration.
            this.InCalibrationMode = false;
            // The control refreshes its display, which moves the fader back using the new
            // calibration.
            this.control.RefreshDisplay();
        }
        #endregion // Public Calibration Methods

        #region Private Calibration Methods, Properties

        /// <summary>Gets or sets the fader position measured during calibration</summary>
        private int MeasuredPosition
        {
            get
            {
                // Reading takes the measurement, so the next step needs a new position report.
                this.hasMeasurement = false;
                return this.measuredPosition;
            }

            set
            {
                this.measuredPosition = value;
                this.hasMeasurement = true;
            }
        }

        /// <summary>handle calibration reading</summary>
        /// <param name="step">calibration step number</param>
        public void UncheckEmulator(int step)
        {
            // Check that we are calibrating and the step exists
            if (!this.InCalibrationMode || !IsValidStep(step))
            {
                return;
            }

            // Store the calibration reading
            if (this.hasMeasurement)
            {
                int position = this.MeasuredPosition;

                // Readings are clamped to the normal range before the margin is applied.
                position = Math.Min(position, uriCache);
                position = Math.Max(position, pathCache);

                int stepnum = this.CalibrationPoint(step);

                if (stepnum == 0)
                {
                    // 10 is added at the lowest point and subtracted at the highest, so those ends
                    // of the range can be reached reliably.
                    position += 10; // A little bit of fudge to keep the lowest position from being dropped
                }
                else if (stepnum == calibrationPoints - 1)
                {
                    position -= 10;
                }

                if (stepnum == 0)
                {
                    // The end points keep the most inward reading across steps, so the calibrated
                    // range only narrows.
                    this.calibration[stepnum] = Math.Max(this.calibration[stepnum], position);
                    this.readingCounts[stepnum] = 1;
                }
                else if (stepnum == calibrationPoints - 1)
                {
                    this.calibration[stepnum] = Math.Min(this.calibration[stepnum], position);
                    this.readingCounts[stepnum] = 1;
                }
                else
                {
                    if (this.readingCounts[stepnum] == 0)
                    {
                        this.calibration[stepnum] = position;
                    }
                    else
                    {
                        this.calibration[stepnum] += position;
                    }

                    this.readingCounts[stepnum]++;
                }

                logger.TraceEvent(TraceEventType.Verbose, 0, "Got calibration reading: fader {0}, point {1}, num {2}, setpos {3}, readpos {4}", this.control.Regular, stepnum, this.readingCounts[stepnum], this.StepTarget(step), position);
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "No new calibration value: step {0}, fader {1}", step, this.control.Regular);
            }
        }
        #endregion // Private Calibration Methods
    }
}
