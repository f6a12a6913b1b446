using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// This adaptor can be used to make a function that when pressed and released simulates a press and then a release of a latching
    /// function. If configured pressing and releasing more quickly than a configged value results in two presses and releases.
    /// </summary>
    public class LatchToMomentarySwitch
    {
        /// <summary>
        /// Creates a switch to fill in as the value of a QAmeters event property
        /// </summary>
        /// <param name="originalFunctionName">The adaptee's function name token</param>
        /// <param name="originalFunctionRegularity">The adaptee's function regularity</param>
        /// <param name="originalFunctionRegular">The adaptee's function regular</param>
        /// <param name="originalFunctionIndex">The adaptee's function index</param>
        /// <param name="momentarySwitchFunctionName">The adapter function's name token </param>
        /// <param name="originalFunctionLocation"> The adaptee function's location </param>
        /// <param name="pressLatchHoldMomentary"> Indicate to make a double press result in a press and hold momentary</param>
        /// <param name="momentarySwitchFunctionLegends">String of 4 legends for the momentary function and 3 for the latching function. If null same legends are used for both</param>
        public LatchToMomentarySwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
            int originalFunctionRegular, int originalFunctionIndex, string momentarySwitchFunctionName,
            AssignerFunctionLocation originalFunctionLocation, bool pressLatchHoldMomentary = false,
            string[] momentarySwitchFunctionLegends = null) 
            : this(new NetworkFunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular,
                originalFunctionIndex, originalFunctionLocation), momentarySwitchFunctionName, pressLatchHoldMomentary, momentarySwitchFunctionLegends)
        {
        }

        /// <summary>
        /// Creates a switch to fill in as the value of a QAmeters event property
        /// </summary>
        /// <param name="originalFunctionName">The adaptee's function name token</param>
        /// <param name="originalFunctionRegularity">The adaptee's function regularity</param>
        /// <param name="originalFunctionRegular">The adaptee's function regular</param>
        /// <param name="originalFunctionIndex">The adaptee's function index</param>
        /// <param name="momentarySwitchFunctionName">The adapter function's name token </param>
        /// <param name="pressLatchHoldMomentary">Indicate to make a double press result in a press and hold momentary</param>
        /// <param name="momentarySwitchFunctionLegends">String of 4 legends for the momentary function and 3 for the latching function. If null same legends are used for both</param>
        public LatchToMomentarySwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
            int originalFunctionRegular, int originalFunctionIndex, string momentarySwitchFunctionName, bool pressLatchHoldMomentary = false,
            string[] momentarySwitchFunctionLegends = null)
            : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular,
                originalFunctionIndex), momentarySwitchFunctionName, pressLatchHoldMomentary, momentarySwitchFunctionLegends)
        {
        }

        /// <summary>
        /// Creates a switch to fill in as the value of a QAmeters event property
        /// </summary>
        /// <param name="originalFunctionId">Identifies the adaptee</param>
        /// <param name="momentarySwitchFunctionName">The adapter function's name token </param>
        /// <param name="pressLatchHoldMomentary">Indicate to make a double press result in a press and hold momentary</param>
        /// <param name="momentarySwitchFunctionLegends">String of 4 legends for the momentary function and 3 for the latching function. If null same legends are used for both</param>
        public LatchToMomentarySwitch(FunctionId originalFunctionId, string momentarySwitchFunctionName,
            bool pressLatchHoldMomentary = false,
            string[] momentarySwitchFunctionLegends = null)
        {
            // The wiring follows one order in all three adaptors: the control is built, then the
            // adapter function, then the control is assigned to the adaptee. Both objects must
            // exist before AssignById, because the assigner can call back into Display or Prepare
            // on the control.
            Assigner assigner = Assigner.TheAssigner;
            m_pressLatchHoldMomentary = pressLatchHoldMomentary;
            // Null legends set pass-through mode, and the function is then created with the
            // placeholder legends. Supplying any array, even an empty one, turns pass-through off.
            m_passLegendsThrough = momentarySwitchFunctionLegends == null;
            var legends = momentarySwitchFunctionLegends ?? s_defaultLegends;

            // The control name is the adapter function name plus a fixed suffix. Two adaptors
            // built with the same function name therefore give controls with the same name.
            var controlName = momentarySwitchFunctionName + "LatchToMomentarySwitchControl";
            m_control = new LatchToMomentarySwitchControl(controlName, originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this);
            m_switchFunction = new LatchToMomentarySwitchFunction(momentarySwitchFunctionName,
                originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this, legends);
            // From here on, the adaptee's display updates reach Display below and are forwarded to
            // the momentary function. The momentary function itself is not assigned; callers
            // assign it through MomentaryAssignerFunction.
            assigner.AssignById(m_control, originalFunctionId);
        }

        private readonly LatchToMomentarySwitchControl m_control;

        protected readonly LatchToMomentarySwitchFunction m_switchFunction;
        private readonly bool m_pressLatchHoldMomentary;
        private readonly bool m_passLegendsThrough;

        /// <summary>
        /// This window is compared against the Environment.TickCount difference between Press and
        /// Release. A release at exactly 300 ms still counts as quick, because the test is "elapsed
        /// &gt; threshold".
        /// </summary>
        internal const double DoublePressTimeMs = 300; // ms
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("LatchToMomentarySwitch");
        private static readonly string[] s_defaultLegends = new[] { "----" };

        /// <summary>
        /// Indicates if legends from latching function are passed through to display controls
        /// </summary>
        public bool PassLegendsThrough => m_passLegendsThrough;

        /// <summary>
        /// Provides access to the function that needs to be assigned to provide Momentary version.
        /// The latching version is automatically assigned as part of the constructor
        /// </summary>
        public AssignerFunction MomentaryAssignerFunction => m_switchFunction;

        /// <summary>
        /// The LED state is forwarded unchanged. Only the switch input is reshaped by this adaptor.
        /// </summary>
        protected void ControlDispayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            m_switchFunction.SendToDisplays(ledValueEventArgs);
        }

        protected class LatchToMomentarySwitchControl : AssignerControl
        {
            private readonly LatchToMomentarySwitch m_adaptor;

            public LatchToMomentarySwitchControl(string name, AssignerRegularity regularity, int regular, int index,
                LatchToMomentarySwitch adaptor) : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            /// <summary>
            /// Anything other than LedValueEventArgs is traced and dropped, so the adapter display
            /// keeps its previous state.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledArgs = e as LedValueEventArgs;
                if (ledArgs == null)
                {
                    s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "LatchToMomentarySwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(),
                        typeof(LedValueEventArgs));

                    return;
                }
                m_adaptor.ControlDispayValueChanged(ledArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data from the adaptee is handed to the adapter function, and legends are
                // included only in pass-through mode.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_switchFunction, m_adaptor.PassLegendsThrough);
            }
        }

        /// <summary>
        /// This turns a momentary press and release on the adapter into Press, Release and then
        /// Timeout on the latching adaptee. In double-press mode a quick tap withholds the Timeout.
        /// </summary>
        protected class LatchToMomentarySwitchFunction : AssignerFunction, ICancelsPendingMomentary
        {
            public const int ShortLegendLength = 4;
            /// <summary>
            /// This holds the tick count of the last Press. It is only set in double-press mode,
            /// and it is cleared on Release, on any other event, or when a sibling in the
            /// intercancel set cancels it.
            /// </summary>
            private int? m_pressTickCount;

            private readonly LatchToMomentarySwitch m_adaptor;
            private MomentaryIntercancelSet m_intercancelSet;

            public LatchToMomentarySwitchFunction(string functionToCreateName,
                AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex,
                LatchToMomentarySwitch adaptor, string[] legends)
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
                        "LatchToMomentarySwitch.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }
                s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Adaptor function received input {0}", switchArgs.SwitchValue);
                
                switch (switchArgs.SwitchValue)
                {
                    case SwitchEventType.Press:
                        if (m_adaptor.m_pressLatchHoldMomentary)
                        {
                            // This is recorded before the press is forwarded so that the following
                            // Release can measure how long the button was held.
                            m_pressTickCount = System.Environment.TickCount;
                        }
                        // Press and Release are always forwarded straight away, and only the
                        // trailing Timeout depends on timing.
                        SendToControl(switchArgs);
                        break;
                    case SwitchEventType.Release:
                        SendToControl(switchArgs);

                        var sendTimeout = true;
                        if (m_adaptor.m_pressLatchHoldMomentary)
                        {
                            if (m_pressTickCount != null)
                            {
                                // Subtracting two TickCount values stays correct across the 32-bit
                                // wrap. For example, int.MaxValue-100 followed by int.MinValue+199
                                // gives 300.
                                var elapsed = System.Environment.TickCount - m_pressTickCount;
                                var threshold = DoublePressTimeMs;
                                // A long hold (elapsed > 300) sends Timeout. A tap of 300 ms or
                                // less suppresses it and clears the pending press on every
                                // registered sibling, including this one.
                                sendTimeout = elapsed > threshold;
                                if (!sendTimeout)
                                {
                                    m_intercancelSet?.CancelPendingMomentaryReleases();
                                }
                            }
                            else
                            {
                                // A Release with no recorded Press sends no Timeout. This covers a
                                // cancellation by a sibling or a release whose press was cleared
                                // by another event type.
                                sendTimeout = false;
                            }
                        }

                        if (sendTimeout)
                        {
                            SwitchValueEventArgs timeoutArgs =
                                new SwitchValueEventArgs(SwitchEventType.Release, switchArgs.SurfaceId);
                            SendToControl(timeoutArgs);
                        }

                        // This is cleared so that a second Release without a new Press falls into
                        // the no-timeout branch.
                        m_pressTickCount = null;
                        break;
                    default:
                        // Any other event type abandons the pending timing.
                        m_pressTickCount = null;
                        SendToControl(switchArgs);
                        break;
                }
            }

            private void SendToControl(SwitchValueEventArgs switchArgs)
            {
                s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "Adaptor sending {0} to underlying function via control", switchArgs.SwitchValue);
                m_adaptor.m_control.Send(switchArgs);
            }

            public void CancelPendingMomentaryAction()
            {
                m_pressTickCount = null;
            }


            /// <summary>
            /// The set is remembered so that quick taps can cancel pending presses across all of
            /// its members. Registering in two sets keeps only the later one for cancelling.
            /// </summary>
            public void RegisterWithMomentaryIntercancelSet(MomentaryIntercancelSet momentaryIntercancelSet)
            {
                m_intercancelSet = momentaryIntercancelSet;
                m_intercancelSet.RegisterFunction(this);
            }
        }

        public interface ICancelsPendingMomentary
        {
            void CancelPendingMomentaryAction();
        }
    }


    /// <summary>
    /// This groups adaptor functions so that a quick tap on one clears the recorded press time on
    /// all of them, including the tapping function itself. Functions are never removed from the
    /// set.
    /// </summary>
    public class MomentaryIntercancelSet
    {
        private readonly List<LatchToMomentarySwitch.ICancelsPendingMomentary> m_functions =
            new List<LatchToMomentarySwitch.ICancelsPendingMomentary>();

        public MomentaryIntercancelSet()
        {
        }

        public void CancelPendingMomentaryReleases()
        {
            foreach (var momentaryCancellingFunction in m_functions)
            {
                momentaryCancellingFunction.CancelPendingMomentaryAction();
            }
        }

        public void RegisterFunction(
            LatchToMomentarySwitch.ICancelsPendingMomentary momentaryIntercancellingFunction)
        {
            // Duplicates are not checked, so registering the same function twice makes it receive
            // every cancel twice.
            m_functions.Add(momentaryIntercancellingFunction);
        }
    }
}
