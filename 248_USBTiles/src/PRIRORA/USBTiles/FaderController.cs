using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Maps between the full-scale position range (0..MaxFaderPosition) and the soft physical range
    /// found by calibration, drives the motor to set positions and forwards touch and moves to the
    /// assigned control.
    /// </summary>
    public class FaderController
    {
        #region Private Constants

        // Used when calibrating to determine max and min values returned from fader.
        // Allows fader to be physically positioned somewhat above or below the set positions
        // when calibrating
        private const int FaderMargin = 10;

        // Fader calibration data, in raw position units
        public static readonly int MinFaderPosition = 0;
        /// <summary>
        /// 4095 is the top of a 12-bit range and 32767 of a 15-bit one; every derived threshold
        /// below scales from this value.
        /// </summary>
        public static readonly int MaxFaderPosition =
            Options.Options.IsBroadcastFamily ? 32767 : 4095;

        // Distance that physical fader position can be from the MCU's notion of
        // the fader position, before we reset the MCU's notion (and consider it
        // to be moving)
        //
        // This is set to 1/2048th of the range. For a 12-bit position that's 2.
        // For a 15-bit position it's 16.
        public static readonly int FaderMoveThreshold = (MaxFaderPosition + 1) / 2048;

        // Proportion of the fader travel taken by the backstop pfl zone
        private static readonly double BackstopPflZonePercentage =
            Options.Options.HasBackstopPfl ? 2.0 / 99 : 0.0;

        // Middle of the fader range
        private static readonly int CenterPosition =
            MinFaderPosition + ((MaxFaderPosition - MinFaderPosition) / 2);

        // Tolerance +/- 1% of fader, used to decide whether the fader needs to be driven again
        private static readonly int StaticFaderMotorOffThreshold = MaxFaderPosition / 100;

        // Fader calibration attempts to determine minimum and maximum physical values
        // that the fader can go to. The steps defined here are
        // repeatedly measured for averaging.
        //
        // 'CalibrationSteps' are indices into 'CalibrationSetPositions' that the fader is
        // driven to in turn. Odd faders use the reversed order.

        private static readonly int[] CalibrationSteps = new[] { 0, 1, 2, 1, 2, 0 };
        /// <summary>
        /// Same three set positions as CalibrationSteps but starting from the maximum end, so that
        /// neighbouring faders start out moving in opposite directions. Both arrays must keep the
        /// same length, because NumCalibrationSteps is taken from the forward array only.
        /// </summary>
        private static readonly int[] CalibrationStepsRev = new[] { 2, 1, 0, 1, 2, 0 };
        public static readonly int NumCalibrationSteps = CalibrationSteps.Length;
        private static readonly int[] CalibrationSetPositions =
            new[] { MinFaderPosition, CenterPosition, MaxFaderPosition };
        private static readonly int NumCalibrationSetPositions = CalibrationSetPositions.Length;

        #endregion

        #region Private Static Fields

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("FaderController");

        #endregion

        #region Private Fields

        // Soft limits are set based on calibration carried out below
        private int softMinPhysicalPosition = MinFaderPosition;
        /// <summary>
        /// Until calibration ends, the soft range equals the full range, so ToPhysicalPosition and
        /// ToScaledPosition leave values unchanged.
        /// </summary>
        private int softMaxPhysicalPosition = MaxFaderPosition;

        private readonly int faderIndex;

        private bool lastWasTouched = false;

        private readonly FaderMotorEnable faderMotorEnable;
        private readonly FaderPositionOutput faderPositionOutput;

        private FaderPositionAssignerControl fpac;

        private readonly IControlsFaderBackstopPfl backstopPflController;

        /// <summary>
        /// Null means no position has been set yet, so the first SetPosition is never skipped by
        /// the equality check.
        /// </summary>
        private int? lastPosition;

        // These arrays have the same number of elements as CalibrationSetPositions
        private readonly int[] calibrationTotals = new int[NumCalibrationSetPositions];
        /// <summary>
        /// A count of 0 at a point means no reading was taken there; EndCalibration then keeps the
        /// set position that StartCalibration seeded into the total.
        /// </summary>
        private readonly int[] calibrationCounts = new int[NumCalibrationSetPositions];

        /// <summary>
        /// Set by every position report during calibration and cleared when a reading is taken, so
        /// each report is counted at most once.
        /// </summary>
        private bool calibrationReadingExists;

        private bool inCalibrationProcess;
        #endregion

        public FaderController( int faderIndex, FaderMotorEnable faderMotorEnable, FaderPositionOutput faderPositionOutput, IControlsFaderBackstopPfl backstopPflController = null )
        {
            this.faderIndex = faderIndex;
            this.faderMotorEnable = faderMotorEnable;
            this.faderPositionOutput = faderPositionOutput;
            this.backstopPflController = backstopPflController;

            lastWasTouched = false;
            softMinPhysicalPosition = MinFaderPosition;
            softMaxPhysicalPosition = MaxFaderPosition;
        }

        #region Public Properties
        public int FaderIndex => faderIndex;

        public FaderPositionAssignerControl FaderPositionAssignerControl
        {
            set => fpac = value;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Fader motor drive MUST be disabled if tile is disconnected in any case, otherwise because
        /// of the way the fader board driver logic works, the fader will run away when re-connected
        /// (motor driven at full power all the way towards one end and stuck there).
        /// </summary>
        public void HandleTileDisconnect()
        {
            // An untouch is only sent when a touch is still pending, so the assigned control never
            // sees an untouch without a touch before it.
            if ( lastWasTouched )
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "HandleTileDisconnect: Passing in un-touch on disconnection.");
                HandleTouchEvent(0);
            }

            // Drive current must be off while disconnected, whatever the touch state.
            faderMotorEnable.Enable = false;
        }

        // NOTE: This code is not guaranteed to be called on the UI thread
        public void HandleTouchEvent(byte state)
        {
            if ( InCalibrationMode )
            {
                return;
            }

            // Any non-zero state byte counts as touched.
            var isTouched = state > 0;
            lastWasTouched = isTouched;
            if ( isTouched )
            {
                // Disable drive current immediately on touch so that the motor
                // does not fight the operator.
                faderMotorEnable.Enable = false;
            }
            else if ( !IsWithinFaderRangeAcceptedByController( FaderPosition ) )
            {
                // On release, the motor is re-enabled only if the fader was left more than 1% away
                // from the output position, so that it drives back to it.
                faderMotorEnable.Enable = true;
            }

            fpac?.HandleTouchEvent( isTouched );
        }
        /// <summary>
        /// Method to be called on tile thread ONLY from Tile.MessageReceived_PositionReport
        /// </summary>
        public void ReapplyFaderPosition()
        {
            // While touched, the motor stays off so it does not work against the operator.
            if ( !lastWasTouched )
            {
                // Enable drive current 
                faderMotorEnable.Enable = true;
                // Note: Enabling will trigger motor power to be disabled in 0.5s if there
                // is no action from the fader.
            }
        }

        /// <summary>
        /// This method is safe to call only from the tile thread
        /// </summary>
        /// <param name="newFaderPosition"></param>
        /// <returns>TRUE if the fader position is within the threshold required to accept drive again,
        /// FALSE otherwise</returns>
        private bool IsWithinFaderRangeAcceptedByController( int newFaderPosition )
        {
            // Example on a 12-bit fader: threshold 4095/100 = 40, so a reading of 2040 against an
            // output of 2000 is accepted and 2041 is not.
            return
                Math.Abs( newFaderPosition - faderPositionOutput.Position ) <= StaticFaderMotorOffThreshold;
        }

        public void HandlePositionEvent(int position)
        {
            // Stored before the calibration check so that AddCalibrationReading can sample the
            // latest reading.
            FaderPosition = position; // Only ever called by tile, so always on tile thread

            // During calibration just note that a new reading is available.
            if ( InCalibrationMode )
            {
                calibrationReadingExists = true;
                return;
            }

            if ( lastWasTouched )
            {
                // User is moving the fader. Notify the parent of the new position
                if ( fpac != null )
                {
                    // Never at fader extremes. Pass up scaled position instead.
                    var scaledPosition = ToScaledPosition( position );
                    // Clamping to the soft range means the full-scale ends 0 and MaxFaderPosition
                    // are sent whenever the fader is at or beyond its calibrated limits.
                    fpac.HandlePositionEvent( scaledPosition );
                }
            }
            else
            {
                // We aren't touched...

                // If the motor is off and the fader has drifted outside the tolerance
                // of its set position, drive it back.
                if ( !faderMotorEnable.Enable && !IsWithinFaderRangeAcceptedByController( position ) )
                {
                    // Only when the motor is off, so a fader that is still being driven is not
                    // re-enabled on every report, which would restart its 0.5 s timeout.
                    faderMotorEnable.Enable = true;
                }
            }
        }

        /// <summary>
        /// Takes a full-scale position and converts it to the calibrated physical range before
        /// output.
        /// </summary>
        public void SetPosition(int position)
        {
            if ( InCalibrationMode )
            {
                return;
            }

            // Early out if we are already at this position. We still do need to
            // process the case on first run where the fader value is moved to
            // what it was last set to.
            if ( position == lastPosition )
            {
                // Without this, repeated identical positions would re-enable the motor each time
                // and keep it powered.
                return;
            }

            lastPosition = position;

            // Never set at extremes of range -- use scaled position.
            var scaledPosition = ToPhysicalPosition( position );
            // While touched, the output target is still updated but the motor is not enabled;
            // release then compares the fader against this new target.
            SetFaderPositionFromPhysicalPosition( scaledPosition, lastWasTouched );
        }

        // NOTE: This code is not guaranteed to be called on the UI thread
        private void SetFaderPositionFromPhysicalPosition(int positionToSetTo, bool dontDriveFader)
        {
            faderPositionOutput.Position = positionToSetTo;

            if ( !dontDriveFader )
            {
                // Drive fader to new position
                faderMotorEnable.Enable = true;
            }
        }

        /// <summary>
        /// Linearly maps a value from one range to another.
        /// </summary>
        private static double ConvertRange(
            double inputValue, double inputMin, double inputMax,
            double rangeMin, double rangeMax )
        {
            // Divides by zero if inputMin equals inputMax; with doubles this gives NaN or infinity
            // rather than an exception.
            var portion = ( inputValue - inputMin ) / ( inputMax - inputMin );
            return rangeMin + ( portion * ( rangeMax - rangeMin ) );
        }

        // Convert full scale range value to value, scaled on range set at calibration
        private int ToPhysicalPosition(int rawValue)
        {
            // Example: soft range 50..4000, raw 2047 gives 50 + 0.49988 * 3950 = 2024 after
            // truncation.
            return (int)ConvertRange(
                rawValue, MinFaderPosition, MaxFaderPosition,
                softMinPhysicalPosition, softMaxPhysicalPosition);
        }

        // Convert value, scaled on range set at calibration, to full scale range
        private int ToScaledPosition(int scaledValue)
        {
            var clampedValue =
                Math.Min(Math.Max(scaledValue, softMinPhysicalPosition), softMaxPhysicalPosition);
            // Example: soft range 50..4000, reading 2024 gives 0.49975 * 4095 = 2046, not 2047,
            // because the (int) casts truncate in both directions.
            return (int)ConvertRange(
                clampedValue, softMinPhysicalPosition, softMaxPhysicalPosition,
                MinFaderPosition, MaxFaderPosition);
        }

        public void SetFaderNotchParameters()
        {
            if ( backstopPflController != null )
            {
                // The notch is placed at the soft minimum, which EndCalibration raises by the
                // backstop pfl zone when a controller is present.
                backstopPflController.SetFaderBackstopPflNotchPosition( softMinPhysicalPosition );
                backstopPflController.SetFaderBackstopPflEnable( true );
            }
        }

        public bool InCalibrationMode
        {
            get
            {
                return this.inCalibrationProcess;
            }
            private set
            {
                this.inCalibrationProcess = value;
            }
        }

        // Tell it to start caching values returned from the fader in this position
        public void StartCalibration()
        {
            trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Starting calibration for fader {0}",
                this.fpac.Regular);

            // From here until SetFaderMinMax, touch, position and SetPosition handling stop except
            // for recording readings.
            InCalibrationMode = true;

            // Clear calibration readings
            for ( var i = 0; i < NumCalibrationSetPositions; i++ )
            {
                // Each total is seeded with its set position, so max and min comparisons at the
                // ends start from the nominal end values.
                this.calibrationTotals[i] = CalibrationSetPositions[i];
                this.calibrationCounts[i] = 0;
            }

            // Must disable back-stop pfl while in this mode since we might not be
            // completing the calibration process and it will be left disabled making
            // the pfl inhibit feature ineffective.
            if ( backstopPflController != null )
            {
                backstopPflController.SetFaderBackstopPflEnable( false );
            }

            // Start things off at the center position so that we aren't
            // slamming the fader drive from the end another straight away
            SetFaderPositionFromPhysicalPosition( CenterPosition, false );
        }

        // Tell it to set the fader to the next calibration point
        public void SetPositionFromCalibrationStep(int step)
        {
            // Steps outside 0..NumCalibrationSteps-1, or calls outside calibration mode, are
            // ignored.
            if ( InCalibrationMode && IsValidCalibrationStep( step ) )
            {
                SetFaderPositionFromPhysicalPosition(GetFixedCalibrationPosition(step), false);
            }
        }

        private static bool IsValidCalibrationStep(int calibrationStepIndex)
        {
            return calibrationStepIndex >= 0 && calibrationStepIndex < NumCalibrationSteps;
        }

        private int GetFixedCalibrationPosition(int calibrationStepIndex)
        {
            var calibrationSetPositionIndex = GetStepCalibrationPointIndex(calibrationStepIndex);
            return CalibrationSetPositions[calibrationSetPositionIndex];
        }

        private int GetStepCalibrationPointIndex(int calibrationStepIndex)
        {
            // Depends on fpac being assigned; the direction is chosen by whether Regular is odd or
            // even.
            return this.fpac.Regular % 2 != 0 ?
                CalibrationStepsRev[calibrationStepIndex] :
                CalibrationSteps[calibrationStepIndex];
        }

        // If calibration succeeds (ie. position values collected make sense)
        // then we use them to determine soft calibration ranges. Otherwise
        // we fall back to our default values.
        public void EndCalibration()
        {
            // Average the measurements we collated while in the last set position
            for ( var i = 0; i < NumCalibrationSetPositions; i++ )
            {
                // The end points always have a count of at most 1, so only the centre point is
                // actually divided here.
                if ( this.calibrationCounts[i] > 1 )
                {
                    this.calibrationTotals[i] /= this.calibrationCounts[i];
                }

                trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Calibration for fader {0}: point {1}, count {2}, setpos {3}, readpos {4}",
                    new object[]
                        {
                            this.fpac.Regular, i, this.calibrationCounts[i], CalibrationSetPositions[i],
                            this.calibrationTotals[i]
                        });
            }

            // Verify that collected values are valid. Meaning that each subsequent calibration
            // point should have a larger value than the previous one. If this isn't the case,
            // just fall back on the static calibration data (which we know works).
            var badCalibration = false;
            for ( var i = 1; i < NumCalibrationSetPositions; i++ )
            {
                // Requires min <= centre <= max. Equal neighbouring values pass this check.
                badCalibration |= ( this.calibrationTotals[i - 1] > this.calibrationTotals[i] );
            }

            if ( badCalibration )
            {
                // Restores all three totals to the default set positions, giving the full
                // 0..MaxFaderPosition range.
                Array.Copy( CalibrationSetPositions, this.calibrationTotals, NumCalibrationSetPositions );
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Bad calibration for fader {0}; resetting to default calibration",
                    this.fpac.Regular);
            }

            // Example with a backstop pfl controller, a 12-bit range and default calibration: 0 +
            // 4095 * 2/99 = 82, so the soft minimum becomes 82.
            var minFaderPosition = backstopPflController != null
                ? (int)(this.calibrationTotals[0] +
                    (this.calibrationTotals[NumCalibrationSetPositions - 1] -
                        this.calibrationTotals[0]) * BackstopPflZonePercentage)
                : this.calibrationTotals[0];
            var maxFaderPosition = this.calibrationTotals[NumCalibrationSetPositions - 1];

            SetFaderMinMax(minFaderPosition, maxFaderPosition);
        }

        public void GetFaderMinMax(
            out int minPhysicalPosition, out int maxPhysicalPosition)
        {
            minPhysicalPosition = softMinPhysicalPosition;
            maxPhysicalPosition = softMaxPhysicalPosition;
        }

        public void SetFaderMinMax(
            int minPhysicalPosition, int maxPhysicalPosition)
        {
            softMinPhysicalPosition = minPhysicalPosition;
            softMaxPhysicalPosition = maxPhysicalPosition;
            // Calibration mode must be cleared before SetPosition, or that call would return
            // straight away.
            InCalibrationMode = false;

            // In case the fader hasn't been driven since connection occurred, otherwise the
            // threshold will never be met to clear the don't drive if outside the 2% zone.
            lastPosition = null;

            // Drives the fader to full-scale 0, which is the new soft minimum, after the range has
            // changed.
            SetPosition( 0 );

            this.SetFaderNotchParameters();

            // Force a refresh of the fader LEDs
            this.fpac.RefreshDisplay();
        }

        // Add a reading of the physical fader position at this calibration step.
        //
        // We gather a few readings at each position and take the average to compensate
        // for noise during the measurement process.
        public void AddCalibrationReading( int step )
        {
            if ( !InCalibrationMode || !IsValidCalibrationStep( step ) )
            {
                return;
            }

            if ( this.calibrationReadingExists )
            {
                this.calibrationReadingExists = false;

                // Fading between maximum possible and minimum possible positions
                // doesn't in fact work. Clamp values so that we are always seeing
                // a number that was intended to be sent to the hardware by the MCU
                // rather than a slightly overflowed number produced by calibration
                // noise.
                var position = FaderPosition;
                // Clamped before the margin is applied, so an end reading can end up as far as
                // FaderMargin inside the range.
                position = Math.Min( position, MaxFaderPosition );
                position = Math.Max( position, MinFaderPosition );

                // Adjust for fader margins
                var stepCalibrationPointIndex = GetStepCalibrationPointIndex(step);

                if ( stepCalibrationPointIndex == 0)
                {
                    // Moving the end readings FaderMargin inward leaves room for the fader to
                    // travel slightly past the calibrated limits.
                    position += FaderMargin;
                }
                else if ( stepCalibrationPointIndex == NumCalibrationSetPositions - 1 )
                {
                    position -= FaderMargin;
                }

                if ( stepCalibrationPointIndex == 0 )
                {
                    // Minimum faders take the maximum value they see
                    this.calibrationTotals[stepCalibrationPointIndex] =
                        Math.Max(this.calibrationTotals[stepCalibrationPointIndex], position);
                    // The minimum point keeps the largest reading seen, which is the innermost
                    // one, and is never averaged.
                    this.calibrationCounts[stepCalibrationPointIndex] = 1;
                }
                else if ( stepCalibrationPointIndex == NumCalibrationSetPositions - 1 )
                {
                    // Maximum faders take the minimum value they see
                    this.calibrationTotals[stepCalibrationPointIndex] =
                        Math.Min(this.calibrationTotals[stepCalibrationPointIndex], position);
                    this.calibrationCounts[stepCalibrationPointIndex] = 1;
                }
                else
                {
                    // Everything else gets averaged

                    if ( this.calibrationCounts[stepCalibrationPointIndex] == 0)
                    {
                        // Replaces the seeded set position on the first real reading, so the seed
                        // does not take part in the average.
                        this.calibrationTotals[stepCalibrationPointIndex] = position;
                    }
                    else
                    {
                        this.calibrationTotals[stepCalibrationPointIndex] += position;
                    }

                    this.calibrationCounts[stepCalibrationPointIndex]++;
                }

                trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Got calibration reading: fader {0}, point {1}, num {2}, setpos {3}, readpos {4}",
                    new object[]
                        {
                            this.fpac.Regular, stepCalibrationPointIndex,
                            this.calibrationCounts[stepCalibrationPointIndex],
                            GetFixedCalibrationPosition(step), position
                        });
            }
            else
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "No new calibration value: step {0}, fader {1}",
                    new object[] { step, this.fpac.Regular });
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Holds the latest raw report, which may be beyond 0..MaxFaderPosition.
        /// </summary>
        private int FaderPosition { get; set; }
        #endregion
    }
}
