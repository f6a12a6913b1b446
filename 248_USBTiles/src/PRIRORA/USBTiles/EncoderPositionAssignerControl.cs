/*
 * Turns encoder click deltas from a tile into value events. While the control is locked, a run of
 * same-direction clicks must reach a threshold before anything is sent. After that, each click
 * either sends a delta event for virtual targets or moves an accumulated percent position between
 * 0 and 96, which a law maps to a real function value. Prepare sets the law, travel, wrap and
 * virtual flags and the LED and legend displays, while Display turns each incoming value back into
 * a percent so the next turn starts from it. A one-shot timer is restarted on every click; 500 ms
 * after the last click it locks the control again, and the next click then resyncs the position
 * from the displayed value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
    public class EncoderPositionAssignerControl : TileInputAssignerControl, IHandlesTileSwitchState, IHandlesTileDisconnect, IDisposable
    {
        protected static SeverityTraceSource s_trace = new SeverityTraceSource("EncoderPositionAssignerControl",
            SourceLevels.Warning);

        /// <summary>
        /// The fader range in percent, 0 to 96; it bounds the law built in Prepare and the wrap and
        /// clamp applied in HandleEvent.
        /// </summary>
        private const double BottomOfFaderInPercent = 0.0;
        private const double TopOfFaderInPercent = 96.0;

        private const double BitsToFaderPositionMultiplier = TopOfFaderInPercent;

        /// <summary>
        /// The idle time in ms after the last click before ResetVirtualRotation runs from the
        /// timer.
        /// </summary>
        private const int UpdateTimerDueTimeMsec = 500;
        // A virtual rotation is 3 encoder clicks. If you are quite a fast rotator, 6
        // seems best but some users noticed it slightly there.
        private const int EncoderCountForVirtualAllInOne = 3;
        // 8 rotations of the encoder seems to work well for virtual (350/18=19.4 degrees/rotation)
        private const double VirtualRotationToPercent = 8.0;

        /// <summary>
        /// Function value returned by ControlToFunction when no law is set.
        /// </summary>
        private double m_travelMin;
        /// <summary>
        /// Percent position built up from clicks, kept within 0..96 after each non-virtual click;
        /// it is reloaded from m_percent on the first click after an idle period.
        /// </summary>
        private double m_accumulatedEncoderPosition;
        /// <summary>
        /// Last displayed value converted to percent, or 0 when no law applies.
        /// </summary>
        private double m_percent;
        /// <summary>
        /// Percent moved per click for real targets; divided by 8 while feather is active.
        /// </summary>
        private double m_travelMultiplier;

        private readonly Timer m_matrixUpdateTimer;

        /// <summary>
        /// Set by EncoderMoved and cleared by ResetVirtualRotation; while false, the next click
        /// resyncs m_accumulatedEncoderPosition.
        /// </summary>
        private bool m_isTimerRunning;

        /// <summary>
        /// Signed sum of same-direction clicks counted while locked; a click in the other
        /// direction, or a zero delta, restarts the sum at that delta.
        /// </summary>
        private int m_virtualAllOneDelta;
        /// <summary>
        /// Once set, every click moves the value until ResetVirtualRotation clears it at timeout or
        /// on the next Prepare.
        /// </summary>
        private bool m_canRotateFast = false;
        private bool m_isVirtual;
        private bool m_isInfiniteRotation;
        private bool m_touched;

        private readonly IDisplaysLegend[] m_bitmapDisplays;
        private readonly ValueDisplayStringGenerator m_stringGenerator;

        protected PrepareEventArgs m_ledPrepareEventArgs;
        /// <summary>
        /// Clone of the last distinct prepare args, passed with each display value to the legend
        /// updater.
        /// </summary>
        private PrepareEventArgs m_prepareArgs;

        private ValueEventArgs m_lastDisplay;
        private readonly RgbLedAssignerOutputHandler m_ledHandler;

        /// <summary>
        /// Maps between percent and function value; null unless the prepare args are
        /// RealPrepareEventArgs.
        /// </summary>
        private ILaw m_positionLaw;

        private bool m_isFeatherActive;

        /// <summary>
        /// A single display is wrapped in an array, and a null display leaves m_bitmapDisplays null
        /// so no legends are queued.
        /// </summary>
        public EncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDelta, RgbLed rgbLed, IDisplaysLegend bitmapDisplay = null)
            : this(name, regularity, regular, index, encoderDelta, rgbLed, bitmapDisplay != null ? new[] { bitmapDisplay } : null)
        {
        }

        public EncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDelta, RgbLed rgbLed, IEnumerable<IDisplaysLegend> bitmapDisplays)
            : base(name, regularity, regular, index, encoderDelta)
        {
            // Without an LED, m_ledHandler stays null and PrepareLed and DisplayOnLed do nothing.
            if (rgbLed != null)
                m_ledHandler = new RgbLedAssignerOutputHandler(rgbLed);

            // Created with no due time, so the timer does not fire until EncoderMoved arms it.
            m_matrixUpdateTimer = new Timer(TimerCallback);
            m_bitmapDisplays = bitmapDisplays?.ToArray();

            m_stringGenerator = new ValueDisplayStringGenerator(this);
        }

        private static readonly LedValueEventArgs s_onLedValueEventArgs = LedValueEventArgs.On;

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
            // The LED is prepared as on/off, and its output is optional exactly when the assigner
            // input is optional.
            PrepareEventArgs ledPrepareEventArgs = new PrepareEventArgs
            {
                InputValid = InputValidity.Valid,
                OutputValid = e.InputValid == InputValidity.Optional
                    ? OutputValidity.Optional
                    : OutputValidity.Valid,
                DisplayAs = DisplayAs.OnOff,
                BaseColour = e.BaseColour
            };
            m_ledPrepareEventArgs = ledPrepareEventArgs;
            PrepareLed(ledPrepareEventArgs);

            DisplayOnLed(s_onLedValueEventArgs);

            // Locks fast rotation and stops the timer, so each new assignment again needs the
            // click threshold before it moves.
            ResetVirtualRotation();

            // Don't update the display now, let Assigner do so separately.
            m_lastDisplay = null;     // clear this in case we are overridden before we receive the display data

            // Cloned only on a change, so repeated identical prepares keep the stored instance.
            if (!Equals(e, m_prepareArgs))
            {
                // Keep a clone so we can compare future prepare events.
                m_prepareArgs = (PrepareEventArgs)e.Clone();
            }

            // Figure out type of assigner output we have.
            if (e is RealPrepareEventArgs)
            {
                RealPrepareEventArgs prepArgs = (RealPrepareEventArgs)e;
                m_positionLaw = LawBuilder.MakeMeALaw(prepArgs, TopOfFaderInPercent, BottomOfFaderInPercent, 0.25, false);
                // Preload these extra variables for when faster repeated calls to ControlToFunction/FunctionToControl
                // are needed
                m_travelMin = prepArgs.TravelMin;
                // Cached for HandleEvent, where each click adds encoderDelta times this value to
                // the percent position.
                m_travelMultiplier = prepArgs.TravelMultiplier;
                m_isInfiniteRotation = prepArgs.InfiniteRotation;
            }
            else
            {
            	// virtual assigner control encoder
                m_positionLaw = null;
                m_isInfiniteRotation = false;
            }

            // Checked apart from the real case: args that are neither real nor delta leave the law
            // null and m_isVirtual false, so clicks resolve to m_travelMin.
            m_isVirtual = e is DeltaPrepareEventArgs;
            // set our bitmaps and value displays
            if (m_bitmapDisplays != null)
            {
                foreach (var bitDisp in m_bitmapDisplays)
                    Singleton<TileBitmapValueLegendUpdater>.Instance.QueueDisplayLegend(bitDisp, e);
            }
        }

        public override void HandleEvent(int encoderDelta)
        {
            // First click after an idle period: start from the value last shown so that the turn
            // continues from the current setting.
            if (!m_isTimerRunning)
            {
                // Note that we are using a small window in m_accumulatedPosition
                // ... clear it when the timer is initialized.
                m_accumulatedEncoderPosition = m_percent;
            }

            // Threshold while locked: with clicks +1, +1, +1 the sum reaches 3 and unlocks with no
            // move; a single +5 unlocks and moves by 2; a -4 after a positive sum restarts at -4
            // and moves by 3 - 4 = -1.
            if (!m_canRotateFast)
            {
                const int maxPendingRotations = EncoderCountForVirtualAllInOne;
                if (m_virtualAllOneDelta <= 0 && encoderDelta < 0 || m_virtualAllOneDelta >= 0 && encoderDelta > 0)
                {
                    m_virtualAllOneDelta += encoderDelta;
                }
                else
                {
                    m_virtualAllOneDelta = encoderDelta;
                }
                int deltaCount = Math.Abs(m_virtualAllOneDelta);
                if (deltaCount >= maxPendingRotations)
                {
                    m_canRotateFast = true;
                    // Only the clicks beyond the threshold carry on as movement, with the sign of
                    // the run.
                    encoderDelta = (m_virtualAllOneDelta < 0) ? (maxPendingRotations - deltaCount) : (deltaCount - maxPendingRotations);
                    m_virtualAllOneDelta = 0;
                }
            }

            if (m_canRotateFast && encoderDelta != 0)
            {
                if (m_isVirtual)
                {
                    // The virtual range sent is 96 normally and 768 with feather, so the receiver
                    // gets eight times finer steps per click.
                    int fastRotationGeneratedValue = m_isFeatherActive ? Convert.ToInt32(VirtualRotationToPercent) : 1;
                    Send(new DeltaValueEventArgs(encoderDelta, (int)(TopOfFaderInPercent * fastRotationGeneratedValue), 1));
                }
                else
                {
                    // Example: a multiplier of 2 moves 2 percent per click, or 0.25 percent with
                    // feather.
                    double encoderRate = m_isFeatherActive
                                             ? (m_travelMultiplier / VirtualRotationToPercent)
                                             : m_travelMultiplier;

                    m_accumulatedEncoderPosition += (encoderDelta * encoderRate);

                    // Wrapping applies only outside 0..96: 100 becomes 100 % 96 = 4, and -3 gives
                    // -3 % 96 = -3 because C# keeps the dividend's sign, then +96 gives 93.
                    // Exactly 96 is kept.
                    if (m_isInfiniteRotation)
                    {
                        // Note that floating point math for mod operator (%) does not give us what we want, so te
                        // implement that manually to make the selected value "loop" correctly for infinite rotation. 
                        if (m_accumulatedEncoderPosition < BottomOfFaderInPercent ||
                            m_accumulatedEncoderPosition > TopOfFaderInPercent)
                        {
                            m_accumulatedEncoderPosition = BottomOfFaderInPercent +
                                                           (m_accumulatedEncoderPosition - BottomOfFaderInPercent) %
                                                           TopOfFaderInPercent;

                            if (m_accumulatedEncoderPosition < BottomOfFaderInPercent)
                                m_accumulatedEncoderPosition += TopOfFaderInPercent;
                        }
                    }

                    // The clamp is what bounds non-wrapping targets; after a wrap the value is
                    // already in range.
                    if (m_accumulatedEncoderPosition < BottomOfFaderInPercent)
                        m_accumulatedEncoderPosition = BottomOfFaderInPercent;
                    else if (m_accumulatedEncoderPosition > TopOfFaderInPercent)
                        m_accumulatedEncoderPosition = TopOfFaderInPercent;

                    // Calculate the amount we should be giving to the function based upon its travel distances
                    Send(new RealValueEventArgs(ControlToFunction(m_accumulatedEncoderPosition)));
                }
            }

            // Reset the threshold timer no matter what.
            EncoderMoved();
        }

        /// <summary>
        /// Called by the paired touch control; the stored flag is also passed to the legend updater
        /// in Display.
        /// </summary>
        public void HandleTouchEvent(bool touched)
        {
            m_touched = touched;
            Send(m_touched ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff);
        }

        public void HandleSwitchState(int state)
        {
            // Any non-zero switch state turns feather mode on, and zero turns it off.
            m_isFeatherActive = (state != 0);
        }

        public override void Display(ValueEventArgs e)
        {
            // An unsupported value is logged but still stored and shown, and it sets the percent
            // to 0.
            if (!(e is RealValueEventArgs) && !m_isVirtual)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "EncoderPositionAssignerControl received unsupported type {0} to display.",
                                   e.GetType());
            }

            // Store the latest display in hand in case we are dealing with multiple
            // assigner controls matrixed to one vpot. i.e. Q7 Auto buttons.
            m_lastDisplay = e;

            if (m_positionLaw != null && e is RealValueEventArgs)
            {
                m_percent = m_positionLaw.FunctionToControl(((RealValueEventArgs)e).RealValue);
            }
            else
            {
                m_percent = BottomOfFaderInPercent;
            }

            // The legend is queued only once both a prepare and a display have arrived.
            if (m_bitmapDisplays != null)
            {
                // Copy these so we can do "lock free" comparison in the next loop.
                var prep = m_prepareArgs;
                var val = m_lastDisplay;
                if (prep != null && val != null)
                {
                    foreach (var bitDisp in m_bitmapDisplays)
                        Singleton<TileBitmapValueLegendUpdater>.Instance.QueueDisplayValue(bitDisp, m_stringGenerator, val, prep, m_touched);
                }
            }
        }

        protected override void ProcessDisconnection()
        {
            // A held touch is released on disconnect; m_touched is left as it is.
            if (m_touched)
                Send(TouchValueEventArgs.TouchOff);
        }

        public void HandleTileDisconnect()
        {
            ProcessDisconnection();
        }

        private double ControlToFunction(double control)
        {
            double function;
            if (m_positionLaw != null)
                function = m_positionLaw.ControlToFunction(control);
            else
                function = m_travelMin;
            return function;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the idle timer expires; exceptions are logged and
        /// rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
        /// </summary>
        private void TimerCallback(Object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TimerCallback");
                ResetVirtualRotation();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "TimerCallback failed with {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void EncoderMoved()
        {
            // One-shot timer restarted on every click, so it fires only after 500 ms with no
            // clicks.
            m_matrixUpdateTimer.Change(UpdateTimerDueTimeMsec, Timeout.Infinite);
            m_isTimerRunning = true;
        }

        private void ResetVirtualRotation()
        {
            m_canRotateFast = false;
            m_virtualAllOneDelta = 0;
            m_isTimerRunning = false;
            m_matrixUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// The timer and the string generator are disposed only when called from Dispose(), not
        /// from a finalizer path.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                m_matrixUpdateTimer.Dispose();
                m_stringGenerator.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
