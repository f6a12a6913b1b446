/*
 * Turns rotation deltas from a tile encoder into value, delta, scroll or switch events, in the
 * form chosen by the last Prepare call. Prepare lights the LED, clears any turn in progress,
 * builds a law that maps function values onto a 0 to 96 control range, and picks a processing
 * mode. HandleEvent then works under m_stateLock: it ignores the first few clicks of a turn,
 * applies gearing, wraps or clamps the position, and sends the result. Display takes the value fed
 * back, converts it to control units, and passes it on to every displayer. Each turn re-arms a
 * one-shot timer, and after 500 or 1500 ms with no turn the timer clears the turn state, so the
 * next turn starts again from the displayed position.
 */
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;
using PRIRORA.TelviLor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public class EncoderPositionAssignerControl : TileInputAssignerControl, ISupportsFineAdjust, IHandlesTileDisconnect, IDisposable
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "EncoderPositionAssignerControl", SourceLevels.Warning);

        /// <summary>
        /// Set by Prepare and read by HandleEvent: Position sends RealValueEventArgs, Delta sends
        /// DeltaValueEventArgs, Keyword sends ScrollValueEventArgs, InputNames sends switch On or
        /// Off, and InputInvalid sends nothing.
        /// </summary>
        private enum ProcessMode
        {
            Position,
            Delta,
            Keyword,
            InputInvalid,
            InputNames
        }

        private const int SpeedMonitorSampleCount = 96;
        private const double MinEncoderPosition = 0;
        /// <summary>
        /// Control range of the law. Positions are clamped to 0..96, or wrapped into it when
        /// rotation is infinite.
        /// </summary>
        private const double TotalEncoderPositions = 96;
        private const double MaxEncoderPosition = 96;
        private const int EncoderClicksPerKeyword = 4;
        /// <summary>
        /// In fine mode each click moves one eighth of the normal travel. In Delta mode the scroll
        /// rate is divided by this, which makes it eight times larger.
        /// </summary>
        private const double PixelsPerClickFineAdjust = 0.125;
        /// <summary>
        /// Within 0.0025 of the range of the null point (0.24 control units), a click's delta is
        /// scaled down, to 0.013 of its size right at the null.
        /// </summary>
        private const double NullSensitiveGearingAdjust = 0.013;
        private const double NullSensitiveGearingRange = 0.0025;
        private const int NonDetentedLedTimerDelay = 500;
        private const int DetentedLedTimerDelay = 1500;

        /// <summary>
        /// Current position in control units. Unless a turn is in progress, each HandleEvent first
        /// takes this from m_displayedPosition.
        /// </summary>
        private double m_encoderPosition;
        private double m_displayedPosition;
        /// <summary>
        /// Control units moved per click before fine, gearing and speed factors. Prepare sets it to
        /// 1 when the args are not real-valued.
        /// </summary>
        private double m_travelMultiplier;
        private readonly Timer timer;
        /// <summary>
        /// True from the first HandleEvent of a turn until ResetState. While it is true,
        /// HandleEvent keeps m_encoderPosition instead of reloading it from the displayed value.
        /// </summary>
        private bool m_updatingLedDisplay;
        /// <summary>
        /// Clicks summed before MinimumRotation is reached. It is cleared when the threshold is hit
        /// and by ResetState.
        /// </summary>
        private int m_accumulatedDelta;
        /// <summary>
        /// Clicks left over by ExtractKeywordDelta, always kept between -2 and 1.
        /// </summary>
        private int m_extraScrollAccumulation;
        /// <summary>
        /// Once set, every delta passes through without the threshold until ResetState runs or
        /// touch is released.
        /// </summary>
        private bool m_hitMinRotationDistance;
        /// <summary>
        /// Null point converted to control units, or null when the prepared NullValue is NaN or the
        /// args are not real-valued.
        /// </summary>
        private double? m_nullValue;
        private readonly SpeedMonitor m_speedMonitor;
        /// <summary>
        /// Environment.TickCount of the last HandleEvent. The timer uses it to hold a turn, and
        /// Display uses it for the time since the last scroll.
        /// </summary>
        private int? m_lastHandlerCall;
        private bool m_infiniteRotation;
        /// <summary>
        /// Null until the first touch event. ProcessDisconnection sends TouchOff only when this is
        /// true.
        /// </summary>
        private bool? m_touched;
        private readonly List<IDisplayer> m_displayers;
        protected PrepareEventArgs m_ledPrepareEventArgs;
        /// <summary>
        /// Copy of the last prepare args. If it is null, HandleEvent logs an error but still
        /// processes the delta.
        /// </summary>
        private PrepareEventArgs m_PrepareArgs;
        private readonly LedAssignerOutputHandler m_ledHandler;
        private ILaw mainLaw;
        private bool m_fineAdjust;
        private readonly bool m_detented;
        private readonly bool m_speedVariableValueGearing;
        private readonly bool m_speedVariableScrollGearing;
        private readonly bool m_nullSensitiveGearing;
        private readonly double m_valueGearingFactor;
        /// <summary>
        /// Serialises HandleEvent, the timer callback and ResetState. Monitor locks are re-entrant,
        /// so ResetState may run inside TimerElapsed's lock.
        /// </summary>
        private readonly object m_stateLock = new object();

        /// <summary>
        /// Overload for LED displays only; the bitmap display is passed as null.
        /// </summary>
        public EncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDeltaTileInput, TileLed tileLed, IDisplayer ledDisplay, bool detented = false,
            bool speedVariableValueGearing = false, bool speedVariableScrollGearing = false,
            bool nullSensitiveGearing = false, double valueGearingFactor = 1)
            : this(name, regularity, regular, index, encoderDeltaTileInput, tileLed, (IDisplaysLegendOrValue)null,
                  ledDisplay, detented, speedVariableValueGearing, speedVariableScrollGearing, nullSensitiveGearing,
                  valueGearingFactor)
        {
        }

        public EncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDeltaTileInput, TileLed tileLed, IDisplaysLegendOrValue bitmapDisplay,
            bool detented = false)
            : this(name, regularity, regular, index, encoderDeltaTileInput, tileLed, bitmapDisplay, null, detented)
        {
        }

        /// <summary>
        /// Wraps each single display in a one-element array; a null display stays null.
        /// </summary>
        public EncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDeltaTileInput, TileLed tileLed, IDisplaysLegendOrValue bitmapDisplay,
            IDisplayer ledDisplay, bool detented = false, bool speedVariableValueGearing = false,
            bool speedVariableScrollGearing = false, bool nullSensitiveGearing = false, double valueGearingFactor = 1)
            : this(name, regularity, regular, index, encoderDeltaTileInput, tileLed,
                  bitmapDisplay == null ? null : new[] { bitmapDisplay },
                  ledDisplay == null ? null : new[] { ledDisplay }, detented, speedVariableValueGearing,
                  speedVariableScrollGearing, nullSensitiveGearing, valueGearingFactor)
        {
        }

        public EncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDeltaTileInput, TileLed tileLed, IEnumerable<IDisplaysLegendOrValue> bitmapDisplays = null,
            IEnumerable<IDisplayer> ledDisplays = null, bool detented = false, bool speedVariableValueGearing = false,
            bool speedVariableScrollGearing = false, bool nullSensitiveGearing = false, double valueGearingFactor = 1)
            : base(name, regularity, regular, index, encoderDeltaTileInput)
        {
            m_detented = detented;
            m_nullSensitiveGearing = nullSensitiveGearing;
            m_valueGearingFactor = valueGearingFactor;
            // With no tile LED, m_ledHandler stays null and PrepareLed and DisplayOnLed do
            // nothing.
            if (tileLed != null)
                m_ledHandler = new LedAssignerOutputHandler(tileLed, LedAssignerOutputHandler.Flags.None);

            // Created unarmed; UpdateLedDisplay arms it and ResetState disarms it.
            timer = new Timer(TimerElapsed);

            m_displayers = ledDisplays != null ? ledDisplays.ToList() : null;

            // All bitmap displays share one TileBitmapValueLegendDisplayer, added after any LED
            // displays.
            if (bitmapDisplays != null)
            {
                m_displayers = m_displayers ?? new List<IDisplayer>();
                m_displayers.Add(new TileBitmapValueLegendDisplayer(bitmapDisplays, this));
            }

            // An empty list becomes null, so later code only needs a null check.
            if (m_displayers?.Count == 0)
                m_displayers = null;

            m_speedVariableValueGearing = speedVariableValueGearing;
            m_speedVariableScrollGearing = speedVariableScrollGearing;
            // The speed monitor exists only when a speed gearing flag is set. Each call to its
            // gearing getters is guarded by the matching flag.
            if (m_speedVariableValueGearing || m_speedVariableScrollGearing)
                m_speedMonitor = new SpeedMonitor(SpeedMonitorSampleCount);
        }

        /// <summary>
        /// Net clicks needed before a turn starts producing output.
        /// </summary>
        private const int MinimumRotation = 3;

        private ProcessMode m_processMode = ProcessMode.InputInvalid;

        private static readonly LedValueEventArgs On = LedValueEventArgs.On;

        protected void PrepareLed(PrepareEventArgs e)
        {
            m_ledHandler?.HandlePrepare(e);
        }

        protected void DisplayOnLed(ValueEventArgs e)
        {
            m_ledHandler?.HandleDisplay(e);
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // LED args: output validity follows the incoming input validity, and input validity is
            // always invalid.
            var eLed = new PrepareEventArgs
            {
                InputValid = InputValidity.InputInvalid,
                OutputValid = e.InputValid == InputValidity.InputValid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid,
                DisplayAs = DisplayAs.DisplayAsString,
                BaseColour = e.BaseColour
            };

            m_ledPrepareEventArgs = eLed;
            PrepareLed(eLed);
            DisplayOnLed(On);
            // Drops any partial turn and stops the timer, so the new assignment starts from the
            // displayed position.
            ResetState();

            if (!e.Equals(m_PrepareArgs))
                m_PrepareArgs = (PrepareEventArgs)e.Clone();

            if (e is RealPrepareEventArgs rpe)
            {
                // Maps function values onto the 0..96 control range. HandleEvent and Display
                // convert through this law in both directions.
                mainLaw = LawBuilder.MakeMeALaw(rpe, TotalEncoderPositions, 0, 0.25, false);
                m_travelMultiplier = rpe.TravelMultiplier;
                m_infiniteRotation = rpe.InfiniteRotation;
                m_nullValue = double.IsNaN(rpe.NullValue) ? (double?)null : mainLaw.FunctionToControl(rpe.NullValue);                
            }
            else
            {
                mainLaw = null;
                m_infiniteRotation = false;
                m_travelMultiplier = 1;
                m_nullValue = null;
            }

            // Checks run in order. For example, a DeltaPrepareEventArgs with DisplayAsString ends
            // in InputNames, not Delta, and invalid input wins over everything.
            if (e.InputValid != InputValidity.InputValid)
            {
                m_processMode = ProcessMode.InputInvalid;
            }
            else if (e.DisplayAs == DisplayAs.DisplayAsString)
            {
                m_processMode = ProcessMode.InputNames;
            }
            else if (e is DeltaPrepareEventArgs)
            {
                m_processMode = ProcessMode.Delta;
            }
            else
            {
                switch (e)
                {
                    case IMightRequestScrollInput scrollInput when scrollInput.RequestsScrollInput:
                        m_processMode = ProcessMode.Keyword;
                        break;
                    default:
                        m_processMode = ProcessMode.Position;
                        break;
                }
            }

            // Displayers receive the original args, not the LED args.
            if (m_displayers != null)
            {
                foreach (var ledDisplay in m_displayers)
                {
                    ledDisplay.RequestPrepare(e);
                }
            }
        }

        /// <summary>
        /// The lock covers the whole method, including the timer re-arm at its end.
        /// </summary>
        public override void HandleEvent(int encoderDelta)
        {
            lock (m_stateLock)
            {
            m_lastHandlerCall = Environment.TickCount;

            if (m_PrepareArgs == null)
            {
                Trace.TraceEvent(TraceEventType.Error, "HandleEvent: Prepare never called for {0}",
                    Id);
            }

            if (!m_updatingLedDisplay)
            {
                m_encoderPosition = m_displayedPosition;
            }

            // The speed monitor sees every raw delta, including clicks swallowed by the threshold.
            m_speedMonitor?.AddDelta(encoderDelta);

            if (!m_hitMinRotationDistance)
            {
                // Clicks in one direction accumulate, and a reversal restarts the count from the
                // new delta: +1, +1, -1 gives 2 and then -1. Detented encoders always add, so +2,
                // -1, +2 reaches 3.
                if ((m_accumulatedDelta <= 0 && encoderDelta < 0) || (m_accumulatedDelta >= 0 && encoderDelta > 0)
                    || m_detented)
                {
                    m_accumulatedDelta += encoderDelta;
                }
                else
                {
                    m_accumulatedDelta = encoderDelta;
                }

                var absDelta = Math.Abs(m_accumulatedDelta);
                if (absDelta >= MinimumRotation)
                {
                    m_hitMinRotationDistance = true;
                    if (!m_detented)
                    {
                        // A non-detented encoder swallows the first three clicks and passes on the
                        // rest. With 1 already held, a delta of +4 gives 5 and sends +2. With -2
                        // held, a delta of -2 gives -4 and sends -1. Reaching exactly 3 sends 0,
                        // so nothing is sent.
                        encoderDelta = encoderDelta > 0 ? absDelta - MinimumRotation : MinimumRotation - absDelta;
                    }
                    else
                    {
                        // A detented encoder sends the whole net count, so +2 then +1 sends +3.
                        encoderDelta = m_accumulatedDelta;
                    }

                    m_accumulatedDelta = 0;
                }
            }

            // A zero delta skips sending but still re-arms the timer below.
            if (m_hitMinRotationDistance && (encoderDelta != 0))
            {
                switch (m_processMode)
                {
                    case ProcessMode.Position:
                        {
                            // Control units per click = travel × (0.125 in fine mode) × gearing
                            // factor × speed multiplier. For example, travel 2 in fine mode with
                            // factor 1 gives 0.25 per click.
                            var positionDelta = m_fineAdjust
                                ? PixelsPerClickFineAdjust * m_travelMultiplier
                                : m_travelMultiplier;

                            positionDelta *= m_valueGearingFactor;

                            if (m_speedVariableValueGearing)
                            {
                                positionDelta *= m_speedMonitor.GetDeltaGearingMultiplier();
                            }

                            var scaledEncoderDelta = encoderDelta * positionDelta;
                            Trace.TraceEvent(TraceEventType.Verbose,
                                "encoderDelta {0}, applying scaling factor: {1} to give delta {2}",
                                    encoderDelta, positionDelta, scaledEncoderDelta);

                            // Applies only in coarse mode, and only when the null lies strictly
                            // inside 0..96.
                            if (m_nullSensitiveGearing && m_nullValue != null && !m_fineAdjust)
                            {
                                if ((m_nullValue > 0) && (m_nullValue < TotalEncoderPositions))
                                {
                                    var newVal = m_encoderPosition + scaledEncoderDelta;
                                    // A step that would cross the null is shortened to land on it.
                                    // From 50 with null 48, a delta of -3 becomes -2. From 48, the
                                    // next delta of -3 is scaled by 0.013 to -0.039.
                                    if ((m_encoderPosition > m_nullValue && newVal < m_nullValue)
                                        || (m_encoderPosition < m_nullValue && newVal > m_nullValue))
                                    {
                                        scaledEncoderDelta = m_nullValue.Value - m_encoderPosition;
                                        Trace.TraceEvent(TraceEventType.Verbose,
                                            "null sensitive gearing modified delta to {0} to hit null point.",
                                            scaledEncoderDelta);
                                    }
                                    else
                                    {
                                        // dist is the distance to the null as a fraction of the
                                        // range. The factor 0.013^(1 - dist/0.0025) runs from
                                        // 0.013 at the null up to 1 at the edge. At dist 0.00125
                                        // it is about 0.114.
                                        var dist =
                                            Math.Abs(
                                                (m_encoderPosition - m_nullValue.Value)
                                                / TotalEncoderPositions);

                                        if (dist <= NullSensitiveGearingRange)
                                        {
                                            var factor = Math.Pow(NullSensitiveGearingAdjust,
                                                1 - dist / NullSensitiveGearingRange);
                                            scaledEncoderDelta *= factor;
                                            Trace.TraceEvent(TraceEventType.Verbose,
                                                "null sensitive gearing modified delta by factor of {0} "
                                                + "to {1}",
                                                factor, scaledEncoderDelta);
                                        }
                                    }
                                }
                            }

                            m_encoderPosition += scaledEncoderDelta;

                            // Wraps into 0..96. For example, 98 becomes 2, and -3 % 96 gives -3,
                            // which becomes 93. Exactly 96 is left as it is.
                            if (m_infiniteRotation)
                            {
                                if (m_encoderPosition < 0 || m_encoderPosition > TotalEncoderPositions)
                                {
                                    m_encoderPosition = MinEncoderPosition
                                        + (m_encoderPosition - MinEncoderPosition) % TotalEncoderPositions;
                                    if (m_encoderPosition < MinEncoderPosition)
                                    {
                                        m_encoderPosition += TotalEncoderPositions;
                                    }
                                }
                            }

                            // Clamps to 0..96. After wrapping the value is already in range, so
                            // this only has an effect when rotation is not infinite.
                            if (m_encoderPosition < 0)
                            {
                                m_encoderPosition = 0;
                            }
                            else if (m_encoderPosition > TotalEncoderPositions)
                            {
                                m_encoderPosition = TotalEncoderPositions;
                            }

                            // The position goes back through the law. Without a law the value sent
                            // is 0.
                            Send(
                                new RealValueEventArgs(
                                    FunctionValueFromEncoderPosition(m_encoderPosition)));
                            break;
                        }

                    case ProcessMode.Delta:
                        {
                            // The rate is 96 divided by 0.125 in fine mode, by the gearing factor
                            // and by the speed multiplier, then rounded by Convert.ToInt32 (ties
                            // go to even). Fine mode with factor 1 gives 768, and coarse mode with
                            // factor 2 gives 48.
                            var scrollRate = TotalEncoderPositions;
                            scrollRate /= m_fineAdjust ? PixelsPerClickFineAdjust : 1;
                            scrollRate /= m_valueGearingFactor;
                            if (m_speedVariableValueGearing)
                            {
                                scrollRate /= m_speedMonitor.GetDeltaGearingMultiplier();
                            }

                            Send(
                                new DeltaValueEventArgs(encoderDelta,
                                    Convert.ToInt32(scrollRate), 1));
                        }

                        break;

                    case ProcessMode.Keyword:
                    case ProcessMode.InputNames:
                        // Both modes step in keyword units taken from the click remainder.
                        var keywordDelta = ExtractKeywordDelta(encoderDelta);

                        // The speed multiplier scales steps after extraction, so it cannot turn a
                        // zero into a step.
                        if (m_speedVariableScrollGearing)
                        {
                            keywordDelta *= m_speedMonitor.GetScrollCountMultiplier();
                        }

                        // No whole step yet; the clicks stay in m_extraScrollAccumulation.
                        if (keywordDelta == 0)
                        {
                            break;
                        }

                        if (m_processMode == ProcessMode.InputNames)
                        {
                            // Positive steps send On and negative steps send Off, whatever their
                            // size.
                            Send(keywordDelta > 0 ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                        }
                        else
                        {
                            Send(new ScrollValueEventArgs(keywordDelta));
                        }

                        break;

                    case ProcessMode.InputInvalid:
                        Trace.TraceEvent(TraceEventType.Verbose,
                            "Ignoring encoder delta as ProcessMode is InputInvalid");
                        break;

                    default:
                        PriroraAssert.Fail("EncoderPositionAssignerControl has an unknown process mode");
                        break;
                }
            }

            // Runs on every call, even with a zero delta or invalid input, so turning keeps the
            // hold alive.
            UpdateLedDisplay();
            }
        }

        /// <summary>
        /// Sends floor((remainder + 2) / 4) steps and keeps the rest. From 0: +1 gives 0 steps, and
        /// +2 gives 1 step with -2 kept. Going negative: -1 and -2 give 0 steps, and -3 gives -1
        /// step with 1 kept. After the first step, each further 4 clicks give one more.
        /// </summary>
        private int ExtractKeywordDelta(int scrollDelta)
        {
            m_extraScrollAccumulation += scrollDelta;
            var selected = (int)Math.Floor((m_extraScrollAccumulation + 2) / 4.0);
            m_extraScrollAccumulation -= 4 * selected;

            return selected;
        }

        /// <summary>
        /// Runs outside m_stateLock. Releasing the touch clears the threshold flag and the keyword
        /// remainder, but not m_accumulatedDelta.
        /// </summary>
        public void HandleTouchEvent(bool touched)
        {
            m_touched = touched;

            Send(touched ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff);

            if (!touched)
            {
                m_hitMinRotationDistance = false;
                m_extraScrollAccumulation = 0;
            }
        }

        /// <summary>
        /// Read on the next HandleEvent in Position and Delta modes. Keyword modes ignore it.
        /// </summary>
        void ISupportsFineAdjust.SetFineMode(bool mode)
        {
            m_fineAdjust = mode;
        }

        /// <summary>
        /// The displayed position becomes 0 when there is no law or the value is not real. A turn
        /// in progress does not use it until ResetState runs.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            var rve = e as RealValueEventArgs;
            if (rve == null && m_processMode == ProcessMode.Position)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "EncoderPositionAssignerControl received unsupported type {0} to display.",
                    e.GetType());
            }

            m_displayedPosition = mainLaw != null && rve != null ? mainLaw.FunctionToControl(rve.RealValue) : 0;

            bool? isTouched = m_touched;
            // Milliseconds since the last HandleEvent. Unchecked uint arithmetic keeps this
            // correct across TickCount wraparound. It is null before any turn.
            uint? timeSinceScroll = m_lastHandlerCall != null
                ? (uint?)(unchecked((uint)(Environment.TickCount - m_lastHandlerCall.Value)))
                : null;
            if (m_displayers != null)
            {
                foreach (var ledDisplay in m_displayers)
                {
                    ledDisplay.RequestDisplayValue(e, isTouched, timeSinceScroll);
                }
            }
        }

        /// <summary>
        /// Sends TouchOff only when the last touch event reported touched. m_touched itself is left
        /// unchanged.
        /// </summary>
        protected override void ProcessDisconnection()
        {
            if (m_touched == true)
                Send(TouchValueEventArgs.TouchOff);
        }

        public void HandleTileDisconnect()
        {
            ProcessDisconnection();
        }

        /// <summary>
        /// The parameter is a position in control units, despite its name.
        /// </summary>
        private double FunctionValueFromEncoderPosition(double delta)
        {
            double val;
            if (mainLaw != null)
            {
                val = mainLaw.ControlToFunction(delta);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error,
                    "EncoderPosToFunctionValue called but law is null");
                val = 0;
            }

            return val;
        }

        #region LED handling

        /// <summary>
        /// Runs on a timer thread. Once the quiet period has passed, it resets the turn state so
        /// the next HandleEvent reloads the displayed position and the threshold applies again.
        /// </summary>
        private void TimerElapsed(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TimerCallback");
                lock (m_stateLock)
                {
                    // A turn that restarted the timer after this callback was queued keeps its
                    // hold; the timer is armed again for the time that remains.
                    int delay = m_detented ? DetentedLedTimerDelay : NonDetentedLedTimerDelay;
                    // With no turn yet, the full delay counts as elapsed. For example, with a 500
                    // ms delay and a turn 200 ms ago, the timer is re-armed for 300 ms.
                    int elapsed = m_lastHandlerCall.HasValue
                        ? unchecked(Environment.TickCount - m_lastHandlerCall.Value)
                        : delay;
                    // A negative elapsed value falls through to the reset.
                    if (elapsed >= 0 && elapsed < delay)
                    {
                        timer.Change(delay - elapsed, -1);
                        return;
                    }

                    ResetState();
                }
            }
            catch (Exception x)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "TimerCallback failed with {0}", x);
                // The exception is rethrown only when the process is set to terminate on unhandled
                // exceptions; otherwise it is logged and swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        /// <summary>
        /// One-shot: a period of -1 means the timer fires once, delay ms after the latest turn.
        /// </summary>
        private void UpdateLedDisplay()
        {
            int delay = m_detented ? DetentedLedTimerDelay : NonDetentedLedTimerDelay;
            timer.Change(delay, -1);
            m_updatingLedDisplay = true;
        }

        /// <summary>
        /// Does not touch the position, the mode or the touch state. Prepare calls this without
        /// holding the lock, and the method takes it itself.
        /// </summary>
        private void ResetState()
        {
            lock (m_stateLock)
            {
                m_hitMinRotationDistance = false;
                m_accumulatedDelta = 0;
                m_updatingLedDisplay = false;
                m_extraScrollAccumulation = 0;

                // A due time of -1 disarms the timer.
                timer.Change(-1, -1);
            }
        }

        #endregion

        #region IDisposable interface

        /// <summary>
        /// Only the bitmap legend displayer is disposed, because it is the only displayer created
        /// here. LED displays come from the caller and are left alone.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (!canDisposeManagedResources)
            {
                return;
            }

            // After this, HandleEvent and Prepare change a disposed timer, which throws
            // ObjectDisposedException.
            timer.Dispose();

            if (m_displayers != null)
            {
                foreach (var displayer in m_displayers)
                {
                    if (displayer is TileBitmapValueLegendDisplayer displayer2)
                        displayer2.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
