using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// This adapter function emulates 2 events on its underlying function when given 1 press and 1 release.
    /// Optionally gives a press and release at press and hold timeouts.
    /// </summary>
    public class MomentaryToLatchSwitch
    {
        /// <summary>
        /// Creates an adapter for a momentary switch and connects it up to the adaptee
        /// </summary>
        /// <param name="originalFunctionName">The adaptee's function name token</param>
        /// <param name="originalFunctionRegularity">The adaptee's function regularity</param>
        /// <param name="originalFunctionRegular">The adaptee's function regular</param>
        /// <param name="originalFunctionIndex">The adaptee's function index</param>
        /// <param name="latchingSwitchFunctionName">The adapter function's name token </param>
        /// <param name="pressMomentaryHoldLatching"> Indicate to make button latching with momentary presses</param>
        /// <param name="latchingSwitchFunctionLegends">String of 3 legends for the latching function If null same legends are used for both</param>
        public MomentaryToLatchSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
            int originalFunctionRegular, int originalFunctionIndex, string latchingSwitchFunctionName,
            bool pressMomentaryHoldLatching = false, string[] latchingSwitchFunctionLegends = null)
            : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular,
                originalFunctionIndex), latchingSwitchFunctionName, pressMomentaryHoldLatching, latchingSwitchFunctionLegends)
        {
        }

        /// <summary>
        /// Creates an adapter for a latching switch and connects it up to the adaptee
        /// </summary>
        /// <param name="originalFunctionId">Adaptee's Id for assigning</param>
        /// <param name="latchingSwitchFunctionName">The adapter function's name token </param>
        /// <param name="pressMomentaryHoldLatching"> Indicate to make button latching with momentary presses</param>
        /// <param name="latchingSwitchFunctionLegends">String of 3 legends for the latching function If null same legends are used for both</param>
        public MomentaryToLatchSwitch(FunctionId originalFunctionId, string latchingSwitchFunctionName, bool pressMomentaryHoldLatching = false,
            string[] latchingSwitchFunctionLegends = null)
        {
            // The construction order is control, then function, then assignment. The callbacks
            // used during assignment need both objects to exist.
            Assigner assigner = Assigner.TheAssigner;
            m_pressMomentaryHoldLatching = pressMomentaryHoldLatching;
            m_passLegendsThrough = latchingSwitchFunctionLegends == null;
            var legends = latchingSwitchFunctionLegends ?? s_defaultLegends;

            var controlName = latchingSwitchFunctionName + "MomentaryToLatchSwitchControl";
            m_control = new MomentaryToLatchSwitchControl(controlName, originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this);
            m_latchingFunction = new MomentaryToLatchSwitchFunction(latchingSwitchFunctionName,
                originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this, legends);
            assigner.AssignById(m_control, originalFunctionId);
        }

        private readonly MomentaryToLatchSwitchControl m_control;
        private readonly MomentaryToLatchSwitchFunction m_latchingFunction;
        private readonly bool m_pressMomentaryHoldLatching;
        private readonly bool m_passLegendsThrough;
        /// <summary>
        /// This and the display value below are cached from the adaptee's control callbacks.
        /// IsControlLatched reads them to decide whether a press should latch or unlatch.
        /// </summary>
        private OutputValidity m_controlLastOutputValidity;
        private LedValueEventArgs m_controlLastDisplayValue;

        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("MomentaryToLatchSwitch");
        private static readonly string[] s_defaultLegends = new[] { "----" };

        /// <summary>
        /// Indicates if legends from the latching function are passed through to the display controls
        /// </summary>
        public bool PassLegendsThrough => m_passLegendsThrough;

        /// <summary>
        /// Provides access to the function that needs to be assigned to provide the Latching function.
        /// Adapter will provide the Momentary version as part of the control.
        /// </summary>
        public AssignerFunction LatchingAssignerFunction => m_latchingFunction;

        private OutputValidity ControlLastOutputValidity
        {
            get => m_controlLastOutputValidity;
            set => m_controlLastOutputValidity = value;
        }

        private LedValueEventArgs ControlLastDisplayValue
        {
            get => m_controlLastDisplayValue;
            set => m_controlLastDisplayValue = value;
        }

        /// <summary>
        /// The button counts as latched only when the output is valid and the LED is not Off. If
        /// Prepare reports Valid before any Display arrives, the cached display value is still null
        /// and this throws.
        /// </summary>
        private bool IsControlLatched =>
            ControlLastOutputValidity == OutputValidity.OutputValid && ControlLastDisplayValue.LedStatus!=LedStatus.Off;

        protected void ControlDispayValueChanged(
            LedValueEventArgs ledValueEventArgs)
        {
            m_latchingFunction.SendToDisplays(ledValueEventArgs);
            // The value is cached after it is forwarded, so the latch state always reflects the
            // last LED state shown.
            ControlLastDisplayValue = ledValueEventArgs;
        }

        protected class MomentaryToLatchSwitchControl : AssignerControl
        {
            private readonly MomentaryToLatchSwitch m_adaptor;


            public MomentaryToLatchSwitchControl(string name, AssignerRegularity regularity, int regular, int index,
                MomentaryToLatchSwitch adaptor) : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledArgs = e as LedValueEventArgs;
                if (ledArgs == null)
                {
                    s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "MomentaryToLatchSwitchControl.MomentaryToLatchSwitchControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                m_adaptor.ControlDispayValueChanged(ledArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_latchingFunction, m_adaptor.PassLegendsThrough);
                // Validity is recorded here so that an invalid output makes a press be treated as
                // unlatched.
                m_adaptor.ControlLastOutputValidity = e.OutputValid;
            }
        }

        /// <summary>
        /// This turns each press on a latching-style adapter into a toggle of the momentary
        /// adaptee. A press sends Release if the button is currently latched, and Press otherwise.
        /// In hold mode, a quick release after a press also sends the Release.
        /// </summary>
        protected class MomentaryToLatchSwitchFunction : AssignerFunction
        {
            /// <summary>
            /// A release arriving 300 ms or less after the recorded tick is forwarded. A longer
            /// hold leaves the adaptee in its toggled state.
            /// </summary>
            private const double QuickReleaseTimeMs = 300; // ms
            private int? m_firstTickCount;
            private int? m_pressTickCount;

            private readonly MomentaryToLatchSwitch m_adaptor;

            public MomentaryToLatchSwitchFunction(string functionToCreateName,
                AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex,
                MomentaryToLatchSwitch adaptor, string[] legends)
                : base(
                    functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex,
                    DisplayAs.DisplayAsSwitch, null)
            {
                m_adaptor = adaptor;
                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
                if (switchArgs == null)
                {
                    s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "MomentaryToLatchSwitch.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }
                switch (switchArgs.SwitchValue)
                {
                    case SwitchEventType.PrePress:
                        // PrePress stamps the time, and the following Press copies it. Without a
                        // preceding PrePress, the Press stamps its own time.
                        m_firstTickCount = System.Environment.TickCount;
                        SendToControl(switchArgs);
                        break;
                    case SwitchEventType.Press:
                        m_pressTickCount = m_firstTickCount ?? System.Environment.TickCount;
                        // The adaptee receives Press or Release depending on the cached latch
                        // state, not the incoming event type.
                        SendToControl(
                            m_adaptor.IsControlLatched ?
                            new SwitchValueEventArgs(SwitchEventType.Release, switchArgs.SurfaceId) :
                            new SwitchValueEventArgs(SwitchEventType.Press, switchArgs.SurfaceId)
                            );
                        break;
                    case SwitchEventType.Release:
                        if (m_adaptor.m_pressMomentaryHoldLatching)
                        {
                            if (m_pressTickCount != null)
                            {
                                // TickCount subtraction on int values copes with the 32-bit wrap,
                                // for example int.MaxValue-50 then int.MinValue+249 gives 300,
                                // which counts as a quick release.
                                var elapsed = System.Environment.TickCount - m_pressTickCount.Value;
                                if (elapsed <= QuickReleaseTimeMs)
                                {
                                    SendToControl(switchArgs);
                                }
                            }
                        }

                        // Both stamps are cleared on every Release, so each timing cycle
                        // begins again with PrePress or Press.
                        m_pressTickCount = null;
                        m_firstTickCount = null;
                        break;
                    default:
                        SendToControl(switchArgs);
                        break;
                }
            }

            private void SendToControl(SwitchValueEventArgs switchArgs)
            {
                m_adaptor.m_control.Send(switchArgs);
            }
        }
    }
}
