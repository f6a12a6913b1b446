using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.Assigner;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Creates a wrapper around a latch on/off function to make it behave more like a press to make function (engages on/off while button held).
    /// </summary>
    public class LatchToMomentarySwitch
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LatchToMomentarySwitch");
        /// <summary>
        /// Off must follow On by more than this many milliseconds to count as a hold. For example,
        /// On at tick 1000 and Off at tick 1250 gives 250 ms, so no Hold is sent.
        /// </summary>
        internal const double HoldThresholdMilliseconds = 300d;

        #region Control
        /// <summary>
        /// Creates the control part of the adaptor.
        /// </summary>
        protected class LatchToMomentarySwitchControl : AssignerControl
        {
            /// <summary>
            /// The adaptor this control is adapting to.
            /// </summary>
            private readonly LatchToMomentarySwitch m_adaptor;

            /// <summary>
            /// Create the control part of an adaptor that changesthe presentation of a latching switch to be more like a momentary switch.
            /// </summary>
            /// <param name="name">Name for this function.</param>
            /// <param name="regularity">Regularity number for this function.</param>
            /// <param name="regular">Regular number for this function.</param>
            /// <param name="index">Index for this function.</param>
            /// <param name="adaptor">Reference to the <see cref="LatchToMomentarySwitch"/> this control belongs to.</param>
            public LatchToMomentarySwitchControl(string name, AssignerRegularity regularity, int regular, int index, LatchToMomentarySwitch adaptor)
                : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            /// <summary>
            /// Handle display data from the real <see cref="AssignerFunction"/> that has been assigned to this <see cref="AssignerControl"/>.
            /// </summary>
            /// <remarks>
            /// Just passes it on (there are no LEDs to be adjusted).
            /// </remarks>
            /// <param name="e">A <see cref="LedValueEventArgs"/> to be passed on. Other value types are not accepted.</param>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledValue = e as LedValueEventArgs;
                if (ledValue == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "LatchToMomentarySwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }
                m_adaptor.ControlDispayValueChanged(ledValue);
            }

            /// <summary>
            /// Forward prepare information from the real <see cref="AssignerFunction"/> that has been assigned to this <see cref="AssignerControl"/>.
            /// </summary>
            /// <param name="e">Prepare information to be forwarded.</param>
            public override void Prepare(PrepareEventArgs e)
            {
                // Output validity is always passed on here, unlike the inverting adaptor, where it
                // depends on a setting.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_function, m_adaptor.PassLegendsThrough, true, true, true);
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// <see cref="AssignerFunction"/> that handles inputs from the real function and feeds transformed inputs onto a <see cref="LatchToMomentarySwitchControl"/> <see cref="AssignerControl"/>..
        /// </summary>
        protected class LatchToMomentarySwitchFunction : AssignerFunction
        {
            /// <summary>
            /// Length of generated short legends if longer legends are supplied.
            /// </summary>
            public const int ShortLegendLength = 4;

            /// <summary>
            /// Tick count at the last On; it is null when no press is in progress.
            /// </summary>
            private int? m_onTickCount;
            private readonly LatchToMomentarySwitch m_adaptor;

            /// <summary>
            /// Create the function part of the adaptor.
            /// </summary>
            /// <param name="functionToCreateName">Function name of the <see cref="AssignerFunction"/> to be created.</param>
            /// <param name="functionToCreateRegularity">Regularity of the <see cref="AssignerFunction"/> to be created.</param>
            /// <param name="functionToCreateRegular">Regular of the <see cref="AssignerFunction"/> to be created.</param>
            /// <param name="functionToCreateIndex">Index of the <see cref="AssignerFunction"/> to be created.</param>
            /// <param name="adaptor">The settings for this function.</param>
            /// <param name="legends">Short legends to be applied to this control to indicate 4 states.</param>
            public LatchToMomentarySwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, LatchToMomentarySwitch adaptor, string[] legends)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.NamedMomentarySwitchLed, null, InputValidity.Required, OutputValidity.Available, DisplayUnits.Leds, LedColourType.Standard, true)
            {
                m_adaptor = adaptor;
                AddLegends(legends);
            }

            /// <summary>
            /// Send input from the real function to the adaptor <see cref="AssignerControl"/>, appropriately transformed.
            /// </summary>
            /// <param name="e">Value to be transformed.</param>
            protected internal override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "LatchToMomentarySwitch.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Adaptor function received input {0}", switchValue.SwitchValue);
                switch (switchValue.SwitchValue)
                {
                    case SwitchEventType.On:
                        // Remembered so that the Off event can measure how long the switch was
                        // held down.
                        m_onTickCount = Environment.TickCount;
                        SendToControl(switchValue);
                        break;
                    case SwitchEventType.Off:
                        // Off is always forwarded first; the Hold, when sent, follows it.
                        SendToControl(switchValue);
                        // Without m_pressLatchHoldMomentary, every Off is followed by a Hold.
                        bool sendHold = true;
                        if (m_adaptor.m_pressLatchHoldMomentary)
                        {
                            if (m_onTickCount.HasValue)
                            {
                                // TickCount subtraction is done in int arithmetic before the
                                // conversion to double, so it still gives the right interval when
                                // TickCount wraps past int.MaxValue.
                                double elapsed = Environment.TickCount - m_onTickCount.Value;
                                sendHold = elapsed > HoldThresholdMilliseconds;
                            }
                            else
                            {
                                // An Off with no recorded On, for example a second Off in a row,
                                // never produces a Hold.
                                sendHold = false;
                            }
                        }
                        if (sendHold)
                        {
                            SwitchValueEventArgs holdValue = new SwitchValueEventArgs(SwitchEventType.Hold, switchValue.SurfaceId);
                            SendToControl(holdValue);
                        }
                        // Cleared so that a repeated Off is not timed against an earlier press.
                        m_onTickCount = null;
                        break;
                    default:
                        // Any other event type cancels press timing and is passed through
                        // unchanged.
                        m_onTickCount = null;
                        SendToControl(switchValue);
                        break;
                }
            }

            private void SendToControl(SwitchValueEventArgs switchValue)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Adaptor sending {0} to underlying function via control", switchValue.SwitchValue);
                m_adaptor.m_control.Send(switchValue);
            }
        }
        #endregion

        private readonly LatchToMomentarySwitchControl m_control;
        private readonly LatchToMomentarySwitchFunction m_function;
        private readonly bool m_pressLatchHoldMomentary;
        private readonly object m_lock = new object();
        private readonly bool m_passLegendsThrough;

        /// <summary>
        /// Construct a <see cref="LatchToMomentarySwitch"/> object.
        /// </summary>
        /// <param name="originalFunctionName">Function name of original function to be adapted.</param>
        /// <param name="originalFunctionRegularity">Regularity of original function to be adapted.</param>
        /// <param name="originalFunctionRegular">Regular of original function to be adapted.</param>
        /// <param name="originalFunctionIndex">Index of original function to be adapted.</param>
        /// <param name="momentarySwitchFunctionName">Function name of the new momentary switch.</param>
        /// <param name="pressLatchHoldMomentary">Output switch events should include PressLatchHoldMomentary events.</param>
        /// <param name="momentarySwitchFunctionLegends">Legend to be attached to new momentary switch.</param>
        /// <param name="originalFunctionLocation">Location of original function to be adapted.</param>
        public LatchToMomentarySwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex, string momentarySwitchFunctionName, bool pressLatchHoldMomentary = false, string[] momentarySwitchFunctionLegends = null, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.Local)
            : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex), momentarySwitchFunctionName, pressLatchHoldMomentary, momentarySwitchFunctionLegends, originalFunctionLocation)
        {
        }

        /// <summary>
        /// Construct a <see cref="LatchToMomentarySwitch"/> object.
        /// </summary>
        /// <param name="originalFunctionId">Function id of original switch function to be adapted.</param>
        /// <param name="momentarySwitchFunctionName">Function name of the new momentary switch.</param>
        /// <param name="pressLatchHoldMomentary">Output switch events should include PressLatchHoldMomentary events.</param>
        /// <param name="momentarySwitchFunctionLegends">Legend to be attached to new momentary switch.</param>
        /// <param name="originalFunctionLocation">Location of original function to be adapted.</param>
        public LatchToMomentarySwitch(FunctionId originalFunctionId, string momentarySwitchFunctionName, bool pressLatchHoldMomentary = false, string[] momentarySwitchFunctionLegends = null, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.Local)
        {
            Assigner assigner = Assigner.TheAssigner;
            m_pressLatchHoldMomentary = pressLatchHoldMomentary;
            // Legends are passed through from the original function only when none are supplied.
            m_passLegendsThrough = momentarySwitchFunctionLegends == null;
            string[] legends = momentarySwitchFunctionLegends ?? DefaultLegends;
            // The control name is derived from the new function's name, so that name must be
            // unique for each adaptor.
            string controlName = momentarySwitchFunctionName + "LatchToMomentarySwitchControl";
            m_control = new LatchToMomentarySwitchControl(controlName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this);
            m_function = new LatchToMomentarySwitchFunction(momentarySwitchFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this, legends);
            // Assigned last, after both parts have been created, since events may arrive through
            // the control once it is assigned.
            assigner.AssignById(m_control, originalFunctionId, originalFunctionLocation);
        }

        /// <summary>
        /// True if no legends were supplied, so legends are passed through from the original function to the momentary switch function.
        /// </summary>
        public bool PassLegendsThrough
        {
            get
            {
                return m_passLegendsThrough;
            }
        }

        /// <summary>
        /// Function that is being handled as a momentary switch.
        /// </summary>
        public AssignerFunction MomentaryAssignerFunction
        {
            get
            {
                return m_function;
            }
        }

        private static readonly string[] DefaultLegends = new string[] { "----" };

        /// <summary>
        /// Pass change of display onto momentary switch function.
        /// </summary>
        /// <param name="ledValueEventArgs">Value to be converted</param>
        protected void ControlDispayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            // The LED state is passed on unchanged, with no inversion.
            m_function.SendToDisplays(ledValueEventArgs);
        }
    }
}
