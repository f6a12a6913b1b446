/*
 * Wraps an existing assigner function so that a momentary switch can drive it as a latching
 * switch. The constructor builds two halves. One is a control, registered with the assigner
 * against the original function's id. The other is a new function, exposed as
 * LatchingAssignerFunction. Both halves hold a reference back to the adaptor. Switch input at the
 * new function is filtered or rewritten and then sent through the control. Display and prepare
 * data coming back to the control are forwarded to the new function. The adaptor caches the
 * control's last output validity and LED value, and these decide how a release is translated.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class MomentaryToLatchSwitch
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MomentaryToLatchSwitch");

        /// <summary>
        /// Placeholder legend set used when the caller passes no legends; in that case legends are
        /// also passed through from the original function.
        /// </summary>
        private static readonly string[] DefaultLegends = new string[] { "----" };

        /// <summary>
        /// Control side of the adaptor: it receives display and prepare data from the original
        /// function and relays them, via the adaptor, to the latching function.
        /// </summary>
        protected class MomentaryToLatchSwitchControl : AssignerControl
        {
            private readonly MomentaryToLatchSwitch m_switchAdaptor;

            public MomentaryToLatchSwitchControl(string name, AssignerRegularity regularity, int regular, int index,
                                                 MomentaryToLatchSwitch adaptor)
                : base(name, regularity, regular, index)
            {
                m_switchAdaptor = adaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                // Only LED values are understood; any other value type is logged as an error and
                // dropped, so nothing reaches the latching function's displays.
                if (ledValueEventArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "MomentaryToLatchSwitchControl.MomentaryToLatchSwitchControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                m_switchAdaptor.ControlDispayValueChanged(ledValueEventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Forwards the original function's prepare data to the latching function, with
                // legend pass-through decided by whether the caller supplied legends.
                HelperFunctions.PassOnPrepareData(e, m_switchAdaptor.m_latchFunction, m_switchAdaptor.PassLegendsThrough,
                    true, true, true);
                // Remembered so that ReleaseAsLatchPress can decide, on the next Off, whether to
                // report the release as a LatchPress.
                m_switchAdaptor.ControlLastOutputValidity = e.OutputValid;
            }
        }

        /// <summary>
        /// Function the user assigns to the physical switch; it turns the switch's events into what
        /// is sent to the original function through the control.
        /// </summary>
        protected class MomentaryToLatchSwitchFunction : AssignerFunction
        {
            /// <summary>
            /// Maximum age, in Environment.TickCount milliseconds, of the stored press time for a
            /// following LatchPress to be forwarded; being a double, the int difference is widened
            /// before the comparison.
            /// </summary>
            private const double SHORT_PRESS_TICKS = 300;

            /// <summary>
            /// Tick count of the last On, or null once a LatchPress has been handled.
            /// </summary>
            private int? m_lastPress;
            /// <summary>
            /// Set on Off to the tick count of the preceding On, not to the release time, and
            /// cleared together with m_lastPress after any LatchPress.
            /// </summary>
            private int? m_lastRelease;
            private readonly MomentaryToLatchSwitch m_switchAdaptor;

            public MomentaryToLatchSwitchFunction(
                string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular,
                int functionToCreateIndex, MomentaryToLatchSwitch adaptor, string[] legends)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex,
                    DisplayAs.LatchingSwitch)
            {
                m_switchAdaptor = adaptor;
                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                var switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "MomentaryToLatchSwitch.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }
                switch (switchValue.SwitchValue)
                {
                    case SwitchEventType.On:
                        m_lastPress = Environment.TickCount;
                        SendToControl(switchValue);
                        break;
                    case SwitchEventType.Off:
                        m_lastRelease = m_lastPress;
                        // While the original function's last output is Protected and its LED is
                        // not Off, a release is sent as LatchPress instead of Off.
                        SendToControl(m_switchAdaptor.ReleaseAsLatchPress
                            ? new SwitchValueEventArgs(SwitchEventType.LatchPress, switchValue.SurfaceId)
                            : new SwitchValueEventArgs(SwitchEventType.Off, switchValue.SurfaceId));
                        break;
                    case SwitchEventType.LatchPress:
                        // Forwarded only when press-momentary-hold-latching is enabled and the
                        // LatchPress comes within 300 ms of the stored press time. For example, On
                        // at tick 1000 and LatchPress at 1250 gives 250, so it is forwarded; at
                        // 1400 it gives 400 and is dropped. With the option off, every LatchPress
                        // is dropped.
                        if (m_switchAdaptor.m_pressMomentaryHoldLatching && m_lastRelease != null &&
                            (Environment.TickCount - m_lastRelease.Value) <= SHORT_PRESS_TICKS)
                        {
                            SendToControl(switchValue);
                        }
                        // Both timestamps are cleared whether or not the LatchPress was forwarded,
                        // so a second LatchPress with no new On/Off in between finds m_lastRelease
                        // null and is dropped.
                        m_lastRelease = null;
                        m_lastPress = null;
                        break;
                    default:
                        // All other event types pass straight through unchanged.
                        SendToControl(switchValue);
                        break;
                }
            }

            private void SendToControl(SwitchValueEventArgs args)
            {
                m_switchAdaptor.m_controlFunction.Send(args);
            }
        }

        private readonly MomentaryToLatchSwitchControl m_controlFunction;
        private readonly MomentaryToLatchSwitchFunction m_latchFunction;
        private readonly bool m_pressMomentaryHoldLatching;
        private readonly bool m_passLegendsThrough;

        public MomentaryToLatchSwitch(
            string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular,
            int originalFunctionIndex, string latchingSwitchFunctionName, bool pressMomentaryHoldLatching = false,
            string[] latchingSwitchFunctionLegends = null,
            AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.MainFunction)
            : this(
                new FunctionId(
                    originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex),
                latchingSwitchFunctionName, pressMomentaryHoldLatching,
                latchingSwitchFunctionLegends, originalFunctionLocation)
        {
        }

        public MomentaryToLatchSwitch(FunctionId originalFunctionId, string latchingSwitchFunctionName,
                                      bool pressMomentaryHoldLatching = false, string[] latchingSwitchFunctionLegends = null,
                                      AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.MainFunction)
        {
            Assigner assigner = Assigner.TheAssigner;

            m_pressMomentaryHoldLatching = pressMomentaryHoldLatching;

            // Legends pass through only when the caller supplied none; otherwise the given legends
            // stay fixed on the latching function.
            m_passLegendsThrough = latchingSwitchFunctionLegends == null;
            string[] legends = latchingSwitchFunctionLegends ?? DefaultLegends;

            // The control borrows the original function's regularity, regular and index, and is
            // named from the latching function name with a suffix appended.
            m_controlFunction =
                new MomentaryToLatchSwitchControl(
                    latchingSwitchFunctionName + "MomentaryToLatchSwitchControl", originalFunctionId.Regularity,
                    originalFunctionId.Regular, originalFunctionId.Index, this);
            m_latchFunction =
                new MomentaryToLatchSwitchFunction(latchingSwitchFunctionName, originalFunctionId.Regularity,
                    originalFunctionId.Regular, originalFunctionId.Index, this,
                    legends);

            // Registering the control is the last step, so both halves already exist by the time
            // the assigner holds the control.
            assigner.AssignById(m_controlFunction, originalFunctionId, originalFunctionLocation);
        }

        private readonly object m_currentPropStoreLock = new object();

        public bool PassLegendsThrough
        {
            get { return m_passLegendsThrough; }
        }

        public AssignerFunction LatchingAssignerFunction
        {
            get
            {
                return m_latchFunction;
            }
        }

        private OutputValidity m_controlLastOutputValidity;

        private OutputValidity ControlLastOutputValidity
        {
            get
            {
                return m_controlLastOutputValidity;
            }
            set
            {
                m_controlLastOutputValidity = value;
            }
        }

        private LedValueEventArgs m_controlLastDisplayValue;

        private LedValueEventArgs ControlLastDisplayValue
        {
            get
            {
                return m_controlLastDisplayValue;
            }
            set
            {
                m_controlLastDisplayValue = value;
            }
        }

        /// <summary>
        /// True only when the last prepare reported Protected output and a cached LED value exists
        /// that is not Off; before any display value arrives it is false, so releases go out as
        /// plain Off.
        /// </summary>
        private bool ReleaseAsLatchPress
        {
            get
            {
                return ControlLastOutputValidity == OutputValidity.Protected &&
                       ControlLastDisplayValue != null &&
                       ControlLastDisplayValue.LedStatus != LedStatus.Off;
            }
        }

        /// <summary>
        /// Displays are updated before the value is cached; the cache then holds the most recent
        /// value for the next ReleaseAsLatchPress check.
        /// </summary>
        protected void ControlDispayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            m_latchFunction.SendToDisplays(ledValueEventArgs);
            ControlLastDisplayValue = ledValueEventArgs;
        }
    }
}
