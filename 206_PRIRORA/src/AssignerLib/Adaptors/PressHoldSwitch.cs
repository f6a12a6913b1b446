/*
 * Wraps an existing assigner function so that a switch drives it with press-and-hold behaviour. A
 * long hold is released at once, while a short press delays its release so that a following
 * LatchPress can replace it. The constructor creates a control, registered against the original
 * function, and a new function exposed as HoldAssignerFunction; both refer back to the adaptor.
 * Input at the new function leaves through the control, and display and prepare data returning to
 * the control go to the new function. The control's cached LED value, together with the
 * shortPressOff and shortPressOn flags, can turn a release into ShortOff or ShortOn.
 */
using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class PressHoldSwitch
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("PressHoldSwitch");

        /// <summary>
        /// Placeholder legends used when none are given, which also switches on legend pass-through
        /// from the original function.
        /// </summary>
        private static readonly string[] DefaultLegends = new string[] { "----" };

        /// <summary>
        /// Control side: it receives display and prepare data from the original function and relays
        /// them, via the adaptor, to the hold function.
        /// </summary>
        private class PressHoldSwitchControl : AssignerControl
        {
            private readonly PressHoldSwitch m_switchAdaptor;

            public PressHoldSwitchControl(string name, AssignerRegularity regularity, int regular, int index,
                                          PressHoldSwitch adaptor)
                : base(name, regularity, regular, index)
            {
                m_switchAdaptor = adaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                // Non-LED display values are logged and dropped.
                if (ledValueEventArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "PressHoldSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                m_switchAdaptor.ControlDisplayValueChanged(ledValueEventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Output validity is not recorded here; only the cached LED value affects how
                // releases are handled.
                HelperFunctions.PassOnPrepareData(e, m_switchAdaptor.m_holdFunction, m_switchAdaptor.PassLegendsThrough,
                    true, true, true);
            }
        }

        private class PressHoldSwitchFunction : AssignerFunction
        {
            /// <summary>
            /// Window in milliseconds that separates a short press from a hold; it is also the
            /// delay before a short press's Off is sent.
            /// </summary>
            private const int SHORT_PRESS_TICKS = 500;

            private readonly PressHoldSwitch m_switchAdaptor;
            /// <summary>
            /// One-shot timer that sends the delayed Off after a short press. It starts stopped,
            /// because the single-argument Timer constructor gives an infinite due time and period.
            /// </summary>
            private readonly Timer m_doubleTimer;
            /// <summary>
            /// Tick count of the last On; it is cleared by LatchPress but not by Off.
            /// </summary>
            private int? m_lastPress;

            /// <summary>
            /// Surface id of the short-press release, kept for the timer callback, which runs on a
            /// thread-pool thread and has no event args of its own.
            /// </summary>
            private short m_releaseSurfaceId;

            public PressHoldSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity,
                                           int functionToCreateRegular, int functionToCreateIndex, PressHoldSwitch adaptor, string[] legends)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.LatchingSwitch)
            {
                m_switchAdaptor = adaptor;
                m_doubleTimer = new Timer(SwitchHeldTimerCallback);
                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                var switchValueEventArgs = e as SwitchValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "PressHoldSwitch.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Adaptor function received input {0}", switchValueEventArgs.SwitchValue);
                switch (switchValueEventArgs.SwitchValue)
                {
                    case SwitchEventType.On:
                        // Recorded so that the following Off can measure how long the switch was
                        // held.
                        m_lastPress = Environment.TickCount;
                        SendToControl(switchValueEventArgs);
                        break;
                    case SwitchEventType.Off:
                        // With shortPressOff set and the original function's LED lit, any release
                        // becomes ShortOff regardless of hold time. This check comes first, and
                        // the ShortOn branch below needs the LED Off, so the two flags never
                        // compete. If no LED value has arrived yet, neither branch applies and
                        // timing decides.
                        if (m_switchAdaptor.m_shortPressOff && m_switchAdaptor.m_controlLastDisplayValue != null && m_switchAdaptor.m_controlLastDisplayValue.LedStatus != LedStatus.Off)
                        {
                            SendToControl(new SwitchValueEventArgs(SwitchEventType.ShortOff, switchValueEventArgs.SurfaceId));
                        }
                        else if (m_switchAdaptor.m_shortPressOn && m_switchAdaptor.m_controlLastDisplayValue != null && m_switchAdaptor.m_controlLastDisplayValue.LedStatus == LedStatus.Off)
                        {
                            // Like ShortOff, ShortOn is sent at once with no timing or timer
                            // involved.
                            SendToControl(new SwitchValueEventArgs(SwitchEventType.ShortOn, switchValueEventArgs.SurfaceId));
                        }
                        else
                        {
                            // A hold longer than 500 ms sends Off immediately; for example, On at
                            // tick 1000 and Off at 1600 gives 600 > 500. A missing press time,
                            // with no On seen or one cleared by LatchPress, takes the delayed
                            // path.
                            if ((m_lastPress != null) &&
                                ((Environment.TickCount - m_lastPress.Value) > SHORT_PRESS_TICKS))
                            {
                                SendToControl(switchValueEventArgs);
                            }
                            else
                            {
                                // save for timer object
                                m_releaseSurfaceId = switchValueEventArgs.SurfaceId;
                                // Short press: On at 1000 and Off at 1200 gives 200, so Off is
                                // deferred by 500 ms. Calling Change again while the timer is
                                // pending restarts the wait and overwrites the stored surface id.
                                m_doubleTimer.Change(SHORT_PRESS_TICKS, Timeout.Infinite);
                            }
                        }
                        break;
                    case SwitchEventType.LatchPress:
                        // cancel timer
                        m_doubleTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        // Clearing the press time makes a later Off without a fresh On take the
                        // delayed path.
                        m_lastPress = null;
                        SendToControl(switchValueEventArgs);
                        break;
                    default:
                        SendToControl(switchValueEventArgs);
                        break;
                }
            }

            private void SwitchHeldTimerCallback(object state)
            {
                try
                {
                    // Names the timer thread for debugging; the finally block clears the name even
                    // if sending fails.
                    ThreadManager.AddAndSetDebugName("SwitchHeldTimerCallback");

                    // Rebuilds the deferred Off from the saved surface id.
                    SwitchValueEventArgs swtchArgs = new SwitchValueEventArgs(SwitchEventType.Off, m_releaseSurfaceId);

                    SendToControl(swtchArgs);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "SwitchHeldTimerCallback: Failed with {0}", e);
                    // Exceptions are logged and swallowed, unless the process is set to terminate
                    // on unhandled exceptions; in that case they are rethrown on the timer thread.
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

            private void SendToControl(SwitchValueEventArgs args)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Adaptor sending {0} to underlying function via control", args.SwitchValue);
                m_switchAdaptor.m_controlFunction.Send(args);
            }
        }

        private readonly PressHoldSwitchFunction m_holdFunction;
        private readonly bool m_shortPressOff;
        private readonly bool m_shortPressOn;
        private readonly PressHoldSwitchControl m_controlFunction;
        private readonly bool m_passLegendsThrough;
        /// <summary>
        /// Last LED value from the original function, written by the control's Display path and
        /// read on each release; it is null until the first display value arrives.
        /// </summary>
        private LedValueEventArgs m_controlLastDisplayValue;

        /// <summary>
        /// Convenience overload that builds the FunctionId and then delegates through the chain to
        /// the last constructor.
        /// </summary>
        public PressHoldSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
                               int originalFunctionRegular, int originalFunctionIndex,
                               AssignerFunctionLocation originalFunctionLocation, string holdSwitchFunctionName,
                               bool shortPressOff = false, bool shortPressOn = false, string[] holdSwitchFunctionLegends = null)
            : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex),
                originalFunctionLocation, holdSwitchFunctionName, shortPressOff, shortPressOn, holdSwitchFunctionLegends)
        {
        }

        public PressHoldSwitch(FunctionId originalFunctionId, AssignerFunctionLocation originalFunctionLocation,
                               string holdSwitchFunctionName, bool shortPressOff = false, bool shortPressOn = false, string[] holdSwitchFunctionLegends = null)
            : this(originalFunctionId, holdSwitchFunctionName, shortPressOff, shortPressOn, holdSwitchFunctionLegends,
                originalFunctionLocation)
        {
        }

        /// <summary>
        /// All overloads end here; shortPressOff and shortPressOn default to false, which leaves
        /// releases to the timing logic alone.
        /// </summary>
        public PressHoldSwitch(FunctionId originalFunctionId, string holdSwitchFunctionName, 
            bool shortPressOff = false, bool shortPressOn = false, string[] holdSwitchFunctionLegends = null, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.MainFunction)
        {
            m_shortPressOff = shortPressOff;
            m_shortPressOn = shortPressOn;
            // Legends pass through only when the caller gave none; given legends stay fixed on the
            // hold function.
            m_passLegendsThrough = holdSwitchFunctionLegends == null;
            string[] legends = holdSwitchFunctionLegends ?? DefaultLegends;

            // The control name is the hold function name plus a dotted suffix, and the control
            // borrows the original function's regularity, regular and index.
            string controlName = holdSwitchFunctionName + ".PressHoldSwitchControl";
            m_controlFunction = new PressHoldSwitchControl(controlName, originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this);
            m_holdFunction = new PressHoldSwitchFunction(holdSwitchFunctionName, originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this, legends);

            // Registered last, once both halves exist.
            Assigner.TheAssigner.AssignById(m_controlFunction, originalFunctionId, originalFunctionLocation);
        }

        public bool PassLegendsThrough
        {
            get { return m_passLegendsThrough; }
        }

        public AssignerFunction HoldAssignerFunction
        {
            get { return m_holdFunction; }
        }

        /// <summary>
        /// The value is cached before the displays are updated, so the next release already sees
        /// it.
        /// </summary>
        protected void ControlDisplayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            m_controlLastDisplayValue = ledValueEventArgs;
            m_holdFunction.SendToDisplays(ledValueEventArgs);
        }
    }
}
