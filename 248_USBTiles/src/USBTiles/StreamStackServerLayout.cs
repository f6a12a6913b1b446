/*
 * Translates between raw fader readings and logical positions in the range wrapperDisposed to
 * firstName, and drives the motor and target reading to match. Incoming readings go to
 * DeployAspect. While the fader is touched they are rescaled to positions and sent to
 * faderControl. When it is untouched, drift re-enables the motor. DisposeWindow goes the other
 * way, from position to reading. Calibration must run in order: SaveMenu, then for each step
 * IncreaseWindow followed by UnregisterTextFile once a reading has arrived, then DisposeOutline.
 * DisposeOutline averages the readings and rebuilds the lowestReading to highestReading range.
 * faderControl must be set through ChangeGroup first, because the calibration methods read its
 * Regular without a null check.
 */
namespace USBTiles {
    using System.Diagnostics;

    public class StreamStackServerLayout {

        /// <summary>
        /// Fraction of the calibrated range added to the lowest reading when a physical backstop has a PFL position.
        /// </summary>
        private static readonly double PflRangeFraction = Options.Options.HasBackstopPfl ? 20.0 / 990.0 : 0;

        private const int ReadingsPerPoint = 10;

        /// <summary>
        /// Offset applied to calibration readings at the bottom and top points.
        /// </summary>
        private const int EdgeReadingOffset = 10;

        /// <summary>
        /// Lowest fader reading.
        /// </summary>
        public static readonly int wrapperDisposed = 0;

        /// <summary>
        /// Highest fader reading.
        /// </summary>
        public static readonly int firstName = Options.Options.IsBroadcastFamily ? 32767 : 4095;

        /// <summary>
        /// The full reading range is divided into 2048 units: 32768 / 2048 = 16 for the broadcast
        /// family and 4096 / 2048 = 2 otherwise.
        /// </summary>
        public static readonly int timerInstance = (firstName + 1) / 2048;

        /// <summary>
        /// Midway position value.
        /// </summary>
        private static readonly int MidPosition = wrapperDisposed + (firstName - wrapperDisposed) / 2;

        /// <summary>
        /// Distance a reading may drift from the set position before the hardware motor drive is enabled again.
        /// </summary>
        private static readonly int MovementTolerance = firstName / 100;

        /// <summary>
        /// Mapping of calibration steps to calibration points.
        /// </summary>
        private static readonly int[] StepToPoint = { 0, 1, 2, 1, 2, 0 };

        /// <summary>
        /// Number of calibration steps.
        /// </summary>
        public static readonly int urlMap = StepToPoint.Length;

        /// <summary>
        /// Mapping of calibration steps to calibration points for faders calibrated in reverse order.
        /// </summary>
        private static readonly int[] InvertedStepToPoint = { 2, 1, 0, 1, 2, 0 };

        /// <summary>
        /// Initial calibration values.
        /// </summary>
        private static readonly int[] DefaultCalibration = { wrapperDisposed, MidPosition, firstName };

        /// <summary>
        /// Number of calibration points.
        /// </summary>
        private static readonly int PointCount = DefaultCalibration.Length;

        private static readonly PRIRORA.Severity.SeverityTraceSource Log =
            new PRIRORA.Severity.SeverityTraceSource("FaderController", true);

        /// <summary>
        /// Lowest calibrated reading.
        /// </summary>
        private int lowestReading;

        /// <summary>
        /// Highest calibrated reading.
        /// </summary>
        private int highestReading;

        /// <summary>
        /// Its CloseWindow property switches the hardware motor drive on and off.
        /// </summary>
        private readonly EditorHelperServerLayout motorEnable;

        /// <summary>
        /// OpenQueue holds the reading the motor drives towards. DeployAspect also compares
        /// incoming readings against it to detect drift.
        /// </summary>
        private readonly AddinInvokerServerLayout faderPosition;

        /// <summary>
        /// When present, it is disabled for the whole of calibration. ClearMenu then re-enables it
        /// with the new lowest reading. It also makes DisposeOutline reserve the PFL fraction at
        /// the bottom of the range.
        /// </summary>
        private readonly RegistryInfoServerLayout backstopController;

        /// <summary>
        /// <see cref="MemoryStreamServerLayout"/> instance to send fader movement data to.
        /// </summary>
        private MemoryStreamServerLayout faderControl;

        /// <summary>
        /// Value indicating whether the fader is being touched.
        /// </summary>
        private bool isTouched;

        /// <summary>
        /// Calibration readings of each calibration point.
        /// </summary>
        private readonly int[] calibrationReadings = new int[PointCount];

        /// <summary>
        /// Number of each calibration reading received.
        /// </summary>
        private readonly int[] readingCounts = new int[PointCount];

        /// <summary>
        /// Holds the latest reading received during calibration until UnregisterTextFile uses it.
        /// </summary>
        private int pendingReading;

        /// <summary>
        /// Null forces the next DisposeWindow call to move the fader even if the position is
        /// unchanged.
        /// </summary>
        private System.Nullable<int> lastPosition = null;

        /// <summary>
        /// Set by each new calibration reading and cleared when it is read, so each reading is used
        /// for at most one step.
        /// </summary>
        private bool hasPendingReading;

        private bool inCalibrationMode;

        /// <summary>
        /// Initializes a new instance of the StreamStackServerLayout class.
        /// </summary>
        /// <param name="motorEnable">
        /// Hardware fader motor drive control.
        /// </param>
        /// <param name="faderPosition">
        /// Hardware fader position control.
        /// </param>
        /// <param name="backstopController">
        /// Backend fader controller for physical backstops.  Null when using UCP backstops
        /// </param>
        public StreamStackServerLayout(EditorHelperServerLayout motorEnable, AddinInvokerServerLayout faderPosition, RegistryInfoServerLayout backstopController = null) {
            this.motorEnable = motorEnable;
            this.faderPosition = faderPosition;
            this.backstopController = backstopController;
            this.isTouched = false;
            // Until a calibration completes, both ranges are wrapperDisposed to firstName, so
            // readings and positions map one to one.
            this.lowestReading = wrapperDisposed;
            this.highestReading = firstName;
        }

        private int PendingReading {
            get {
                // Reading the value marks it as used. A second UnregisterTextFile call without a
                // new reading logs an error instead of reusing the old value.
                this.hasPendingReading = false;
                return this.pendingReading;
            }

            set {
                this.pendingReading = value;
                this.hasPendingReading = true;
            }
        }

        public MemoryStreamServerLayout ChangeGroup {
            set {
                this.faderControl = value;
            }
        }

        /// <summary>
        /// Touch events are ignored during calibration. Any non-zero byte counts as touched, and a
        /// touch turns the motor off so the drive does not push against the hand.
        /// </summary>
        public void QuoteAddin(byte touch) {
            if (this.InCalibrationMode) {
                return;
            }

            this.isTouched = touch > 0;
            if (this.isTouched) {
                this.motorEnable.CloseWindow = false;
            }

            this.faderControl?.FormatForm(this.isTouched);
        }

        public void ProcessTextFile() {
            // The motor is enabled only for an untouched fader. While touched, the request is
            // ignored.
            if (!this.isTouched) {
                this.motorEnable.CloseWindow = true;
            }
        }

        /// <summary>
        /// There are three cases. During calibration the reading is only stored. While touched it
        /// is rescaled and reported as a position. Otherwise, with the motor off, a reading that
        /// has drifted re-enables the motor.
        /// </summary>
        public void DeployAspect(int reading) {
            if (this.InCalibrationMode) {
                this.PendingReading = reading;
            } else if (this.isTouched) {
                if (this.faderControl != null) {
                    var position = this.ReadingToPosition(reading);
                    this.faderControl.ClearGroup(position);
                }
            } else if (!this.motorEnable.CloseWindow) {
                // The tolerance is 1% of full range. For example, with firstName 32767 it is 327,
                // so a target of 16000 and a reading of 16400 re-enables the motor.
                if (reading < this.faderPosition.OpenQueue - MovementTolerance ||
                    reading > this.faderPosition.OpenQueue + MovementTolerance) {
                    this.motorEnable.CloseWindow = true;
                }
            }
        }

        public void DisposeWindow(int position) {
            if (!this.InCalibrationMode) {
                // The fader moves only when the position changes or after lastPosition was reset
                // to null. Passing isTouched keeps the motor state as it is while a hand is on the
                // fader.
                if (position != this.lastPosition || this.lastPosition == null) {
                    this.lastPosition = position;
                    var backstopReading = this.PositionToReading(position);
                    this.MoveFader(backstopReading, this.isTouched);
                }
            } else {
                Log.TraceEvent(TraceEventType.Error, 0, "Fader position should not be getting set during calibration");
            }
        }

        /// <summary>
        /// Start calibration routine, for routine that backstop uses to configure itself at runtime.
        /// </summary>
        public void SaveMenu() {
            // faderControl must already be set, because its Regular is read here and in every
            // calibration step.
            Log.TraceEvent(TraceEventType.Verbose, 0, "Starting calibration for fader {0}", this.faderControl.Regular);
            this.InCalibrationMode = true;
            // Each point is reset to its default reading with a count of zero, so the previous
            // calibration has no influence.
            for (var point = 0; point < PointCount; point++) {
                this.calibrationReadings[point] = DefaultCalibration[point];
                this.readingCounts[point] = 0;
            }

            this.backstopController?.EnablePane(false);

            // The fader is parked at MidPosition, 16383 or 2047, with the motor enabled.
            this.MoveFader(MidPosition, false);
        }

        /// <summary>
        /// Move the fader to the position of a calibration step.
        /// </summary>
        /// <param name="step">
        /// The backstop step to calibrate.
        /// </param>
        public void IncreaseWindow(int step) {
            // Only steps 0 to 5 are accepted. Each step drives the fader to the default reading of
            // the step's calibration point.
            if (this.InCalibrationMode && IsValidStep(step)) {
                this.MoveFader(this.StepSetPosition(step), false);
            }
        }

        public void UnregisterTextFile(int step) {
            if (!this.InCalibrationMode || !IsValidStep(step)) {
                return;
            }

            if (this.hasPendingReading) {
                var backstopReading = this.PendingReading;
                backstopReading = System.Math.Min(backstopReading, firstName);
                // The reading is clamped to the full hardware range before the edge offset is
                // applied.
                backstopReading = System.Math.Max(backstopReading, wrapperDisposed);
                var calPoint = this.StepToCalibrationPoint(step);
                if (calPoint == 0) {
                    // The bottom point is raised by 10 and the top point lowered by 10. For
                    // example, a bottom reading of 3 is stored as 13.
                    backstopReading += EdgeReadingOffset;
                }
                else if (calPoint == PointCount - 1) {
                    backstopReading -= EdgeReadingOffset;
                }

                // Each edge point keeps its most inward value: the maximum at the bottom and the
                // minimum at the top. Each default is the hardware extreme, so the first reading
                // always replaces it. The count is fixed at 1, so DisposeOutline never divides an
                // edge point.
                if (calPoint == 0) {
                    this.calibrationReadings[calPoint] = System.Math.Max(this.calibrationReadings[calPoint], backstopReading);
                    this.readingCounts[calPoint] = 1;
                }
                else if (calPoint == PointCount - 1) {
                    this.calibrationReadings[calPoint] = System.Math.Min(this.calibrationReadings[calPoint], backstopReading);
                    this.readingCounts[calPoint] = 1;
                }
                else {
                    // The middle point is summed over its visits. With StepToPoint it is visited
                    // twice, for example 2040 + 2060 = 4100 with a count of 2.
                    if (this.readingCounts[calPoint] == 0) {
                        this.calibrationReadings[calPoint] = backstopReading;
                    }
                    else {
                        this.calibrationReadings[calPoint] += backstopReading;
                    }

                    this.readingCounts[calPoint]++;
                }

                Log.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Got calibration reading: fader {0}, point {1}, num {2}, setpos {3}, readpos {4}",
                    this.faderControl.Regular,
                    calPoint,
                    this.readingCounts[calPoint],
                    this.StepSetPosition(step),
                    backstopReading);
            }
            else {
                // Without a fresh reading, nothing is stored for this step.
                Log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "No new calibration value: step {0}, fader {1}",
                    step,
                    this.faderControl.Regular);
            }
        }

        public void DisposeOutline() {
            for (var point = 0; point < PointCount; point++) {
                // Only summed points are divided, for example 4100 / 2 = 2050. A point with a
                // count of 0 keeps its default reading.
                if (this.readingCounts[point] > 1) {
                    this.calibrationReadings[point] = this.calibrationReadings[point] / this.readingCounts[point];
                }

                Log.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Calibration for fader {0}: point {1}, count {2}, setpos {3}, readpos {4}",
                    this.faderControl.Regular,
                    point,
                    this.readingCounts[point],
                    DefaultCalibration[point],
                    this.calibrationReadings[point]);
            }

            var badCalibration = false;
            for (var point = 1; point < PointCount; point++) {
                // The readings must not decrease from the bottom point to the top. Any inversion
                // discards the whole calibration in favour of the defaults.
                badCalibration |= this.calibrationReadings[point - 1] > this.calibrationReadings[point];
            }

            if (badCalibration) {
                System.Array.Copy(DefaultCalibration, this.calibrationReadings, PointCount);
                Log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Bad calibration for fader {0}; resetting to default calibration",
                    this.faderControl.Regular);
            }

            // With a backstop controller, the bottom of the usable range is raised by
            // PflRangeFraction of the calibrated span. For example, with PFL, readings of 10 and
            // 4085 give 10 + 4075 × 20 / 990 ≈ 92. With a fraction of 0 the bottom reading is used
            // unchanged.
            this.lowestReading = this.backstopController != null ? (int)(this.calibrationReadings[0] + (this.calibrationReadings[PointCount - 1] - this.calibrationReadings[0]) * PflRangeFraction) : this.calibrationReadings[0];
            this.highestReading = this.calibrationReadings[PointCount - 1];
            this.InCalibrationMode = false;
            // Clearing lastPosition makes DisposeWindow(0) move the fader to the new lowestReading
            // even if position 0 was the last one set.
            this.lastPosition = null;
            this.DisposeWindow(0);
            this.ClearMenu();
            this.faderControl.RefreshDisplay();
        }

        /// <summary>
        /// Sends the current lowest reading to the backstop controller and re-enables it. Without a
        /// backstop controller it does nothing.
        /// </summary>
        public void ClearMenu() {
            if (this.backstopController != null) {
                this.backstopController.LoadPage(this.lowestReading);
                this.backstopController.EnablePane(true);
            }
        }

        private static bool IsValidStep(int step) {
            return 0 <= step && step < urlMap;
        }

        /// <summary>
        /// This is a linear map without clamping. For example, Rescale(2047, 0, 4095, 100, 4000) =
        /// 100 + 0.49988 × 3900 ≈ 2049.5, which the callers truncate to 2049.
        /// </summary>
        private static double Rescale(double value, double fromLow, double fromHigh, double toLow, double toHigh) {
            var offsetPosition = (value - fromLow) / (fromHigh - fromLow);
            var actual = toLow + offsetPosition * (toHigh - toLow);
            return actual;
        }

        /// <summary>
        /// The position is not clamped, so a position outside wrapperDisposed to firstName gives a
        /// reading outside the calibrated range.
        /// </summary>
        private int PositionToReading(int position) {
            return (int)Rescale(position, wrapperDisposed, firstName, this.lowestReading, this.highestReading);
        }

        private int ReadingToPosition(int reading) {
            // Readings beyond the calibrated stops are clamped first. For example, with
            // lowestReading 92, a reading of 50 maps to position 0.
            var backstopReading1 = System.Math.Max(reading, this.lowestReading);
            backstopReading1 = System.Math.Min(backstopReading1, this.highestReading);
            return (int)Rescale(backstopReading1, this.lowestReading, this.highestReading, wrapperDisposed, firstName);
        }

        private void MoveFader(int reading, bool keepMotorState) {
            this.faderPosition.OpenQueue = reading;
            // Without keepMotorState the motor is enabled so the fader actually travels to the new
            // target.
            if (!keepMotorState) {
                this.motorEnable.CloseWindow = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the physical backstop is being calibrated.
        /// </summary>
        public bool InCalibrationMode {
            get {
                return this.inCalibrationMode;
            }

            // Only the calibration methods change the mode. SaveMenu sets it, and DisposeOutline
            // clears it.
            private set {
                this.inCalibrationMode = value;
            }
        }

        private int StepSetPosition(int step) {
            var backstopStep = this.StepToCalibrationPoint(step);
            // The result is a default reading: wrapperDisposed, MidPosition or firstName,
            // depending on the step's point.
            return DefaultCalibration[backstopStep];
        }

        private int StepToCalibrationPoint(int step) {
            // An odd Regular uses the reversed order. For example, with Regular 3, step 0 goes to
            // the top point first, and with an even Regular it goes to the bottom point.
            var inverted = this.faderControl.Regular % 2 != 0;

            if (inverted) {
                return InvertedStepToPoint[step];
            }

            return StepToPoint[step];
        }
    }
}
