using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.Assigner;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Creates a wrapper around a switch function that inverts the real on/off state (this is particularly useful for functions
    /// which show on state when off, but off state when on).
    /// </summary>
    public class InvertSwitch
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("InvertSwitch");

        #region Control
        /// <summary>
        /// Creates the control part of the adaptor.
        /// </summary>
        protected class InvertSwitchControl : AssignerControl
        {
            /// <summary>
            /// The adaptor this control is adapting to.
            /// </summary>
            protected InvertSwitch m_adaptor;
            /// <summary>
            /// Last prepare data from the adapted function, kept so DisplayDataValid can report
            /// whether its output is available.
            /// </summary>
            private PrepareEventArgs m_lastPrepareData;

            /// <summary>
            /// Create the control part of an inverter.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="index"></param>
            /// <param name="regularity"></param>
            /// <param name="regular"></param>
            /// <param name="adaptor"></param>
            public InvertSwitchControl(string name, AssignerRegularity regularity, int regular, int index, InvertSwitch adaptor)
                : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            /// <summary>
            /// Whether <see cref="Display"/> will process a <see cref="PrepareEventArgs"/> sent from another function (the real function being adapted).
            /// </summary>
            public bool DisplayDataValid
            {
                get
                {
                    PrepareEventArgs prepareData = m_lastPrepareData;
                    // With no prepare data received yet, display data counts as not valid.
                    return (prepareData != null ? prepareData.OutputValid == OutputValidity.Available : false);
                }
            }

            /// <summary>
            /// Handle display data from the real <see cref="AssignerFunction"/> that has been assigned to this <see cref="AssignerControl"/>.
            /// </summary>
            /// <remarks>
            /// This carries out the actual on/off inversion.
            /// </remarks>
            /// <param name="e">A <see cref="LedValueEventArgs"/> to be handled. Other value types are not accepted.</param>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledValue = e as LedValueEventArgs;
                if (ledValue == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "InvertSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }
                m_adaptor.ControlDisplayValueChanged(ledValue);
            }

            /// <summary>
            /// Forward prepare information from the real <see cref="AssignerFunction"/> that has been assigned to this <see cref="AssignerControl"/>.
            /// </summary>
            /// <param name="e">Prepare information to be forwarded.</param>
            public override void Prepare(PrepareEventArgs e)
            {
                m_lastPrepareData = e;
                // Output validity is passed through only when m_outputAlwaysValid is false;
                // otherwise the inverting function keeps its own validity.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_function, m_adaptor.PassLegendsThrough, true, !m_adaptor.m_outputAlwaysValid, true);
                // If output is always shown as valid but the adapted function has no output, the
                // display is refreshed at once. The null argument is only safe because
                // DisplayDataValid is then false, so the value is not read.
                if (m_adaptor.m_outputAlwaysValid && e.OutputValid != OutputValidity.Available)
                {
                    m_adaptor.ControlDisplayValueChanged(null);
                }
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// <see cref="AssignerFunction"/> that handles inputs from the real function and feeds transformed inputs onto a <see cref="InvertSwitchControl"/> <see cref="AssignerControl"/>.
        /// </summary>
        protected class InvertSwitchFunction : AssignerFunction
        {
            /// <summary>
            /// Length of generated short legends if longer legends are supplied.
            /// </summary>
            public const int ShortLegendLength = 4;

            /// <summary>
            /// The adaptor that this function is adapting.
            /// </summary>
            protected InvertSwitch m_adaptor;
            /// <summary>
            /// Create the function part of the adaptor.
            /// </summary>
            /// <param name="functionToCreateName"></param>
            /// <param name="functionToCreateIndex"></param>
            /// <param name="functionToCreateRegularity"></param>
            /// <param name="functionToCreateRegular"></param>
            /// <param name="adaptor"></param>
            /// <param name="legends"></param>
            public InvertSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, InvertSwitch adaptor, string[] legends)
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
                ValueEventArgs valueToSend = e;
                SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
                if (switchValue != null)
                {
                    // PressHold and Hold are swapped in both directions; the second test checks
                    // the original value, so a PressHold is not swapped back.
                    if (switchValue.SwitchValue == SwitchEventType.PressHold)
                    {
                        // The new event keeps the SurfaceId of the received one.
                        valueToSend = new SwitchValueEventArgs(SwitchEventType.Hold, switchValue.SurfaceId);
                    }
                    if (switchValue.SwitchValue == SwitchEventType.Hold)
                    {
                        valueToSend = new SwitchValueEventArgs(SwitchEventType.PressHold, switchValue.SurfaceId);
                    }
                }
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Adaptor sending {0} to underlying function via control", valueToSend);
                m_adaptor.m_control.Send(valueToSend);
            }
        }
        #endregion

        private readonly InvertSwitchControl m_control;
        private readonly InvertSwitchFunction m_function;
        private readonly object m_lock = new object();
        private readonly bool m_passLegendsThrough;
        private readonly bool m_outputAlwaysValid;

        /// <summary>
        /// Create an <see cref="InvertSwitch"/> inverter.
        /// </summary>
        /// <param name="originalFunctionName">Function of switch function to be adapted.</param>
        /// <param name="originalFunctionRegularity">Regularity of switch function to be adapted.</param>
        /// <param name="originalFunctionRegular">Regular of switch function to be adapted.</param>
        /// <param name="originalFunctionIndex">Index of switch function to be adapted.</param>
        /// <param name="invertSwitchFunctionName">Function name of function on to which inputs are fed.</param>
        /// <param name="invertSwitchFunctionLegends">Legend to be applied to fed function.</param>
        /// <param name="outputAlwaysValid">Set true to put Leds On if adapted function indicates invalid data.</param>
        /// <param name="originalFunctionLocation">Location of switch function to be adapted.</param>
        public InvertSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex, string invertSwitchFunctionName, string[] invertSwitchFunctionLegends = null, bool outputAlwaysValid = true, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.Local)
            : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex), invertSwitchFunctionName, invertSwitchFunctionLegends, outputAlwaysValid, originalFunctionLocation)
        {
            // m_outputAlwaysValid is also set by the chained constructor. This constructor
            // defaults outputAlwaysValid to true, while the FunctionId overload defaults it to
            // false.
            m_outputAlwaysValid = outputAlwaysValid;
        }

        /// <summary>
        /// Create an <see cref="InvertSwitch"/> inverter.
        /// </summary>
        /// <param name="originalFunctionId">Function id of the switch function to be adapted.</param>
        /// <param name="invertSwitchFunctionName">Function name of function on to which inputs are fed.</param>
        /// <param name="invertSwitchFunctionLegends">Legend to be applied to fed function.</param>
        /// <param name="outputAlwaysValid">Set true to put Leds On if adapted function indicates invalid data.</param>
        /// <param name="originalFunctionLocation">Switch function to be adapted.</param>
        public InvertSwitch(FunctionId originalFunctionId, string invertSwitchFunctionName, string[] invertSwitchFunctionLegends = null, bool outputAlwaysValid = false, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.Local)
        {
            Assigner assigner = Assigner.TheAssigner;
            m_outputAlwaysValid = outputAlwaysValid;
            // Supplying no legends means the adapted function's legends are passed through, with
            // DefaultLegends used until then.
            m_passLegendsThrough = invertSwitchFunctionLegends == null;
            string[] legends = invertSwitchFunctionLegends ?? DefaultLegends;
            // The control name is derived from the new function's name, so that name must be
            // unique for each adaptor.
            string controlName = invertSwitchFunctionName + "InvertSwitchControl";
            // The control and the new function both take the regularity, regular and index of the
            // original function id.
            m_control = new InvertSwitchControl(controlName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this);
            m_function = new InvertSwitchFunction(invertSwitchFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this, legends);
            // Assignment comes last, after m_control and m_function exist, because display and
            // prepare events can arrive as soon as the control is assigned.
            assigner.AssignById(m_control, originalFunctionId, originalFunctionLocation);
        }

        /// <summary>
        /// True if legends are passed through to the inversion function.
        /// </summary>
        public bool PassLegendsThrough
        {
            get
            {
                return m_passLegendsThrough;
            }
        }

        /// <summary>
        /// The inversion <see cref="AssignerFunction"/>.
        /// </summary>
        public AssignerFunction InvertedAssignerFunction
        {
            get
            {
                return m_function;
            }
        }

        /// <summary>
        /// <see cref="FunctionId"/> of function to which inputs are fed.
        /// </summary>
        public FunctionId InvertedFunctionId
        {
            get
            {
                return m_function.Id;
            }
        }

        private static readonly string[] DefaultLegends = new string[] { "----" };

        /// <summary>
        /// Invert On/Off status of the adapted function.
        /// </summary>
        /// <param name="ledValueEventArgs">Led status value.</param>
        protected void ControlDisplayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            LedValueEventArgs displayValue;
            if (m_control.DisplayDataValid)
            {
                displayValue = ledValueEventArgs;
                // Only On and Off are swapped. Any other LED status is passed on unchanged, and
                // the main and alternate colours are kept.
                if (ledValueEventArgs.LedStatus == LedStatus.On)
                {
                    displayValue = LedValueEventArgs.Create(LedStatus.Off, ledValueEventArgs.MainColour, ledValueEventArgs.AltColour);
                }
                else if (ledValueEventArgs.LedStatus == LedStatus.Off)
                {
                    displayValue = LedValueEventArgs.Create(LedStatus.On, ledValueEventArgs.MainColour, ledValueEventArgs.AltColour);
                }
            }
            else
            {
                // When the adapted function's output is not valid, the LEDs are forced On instead
                // of showing an inverted value.
                displayValue = LedValueEventArgs.On;
            }
            m_function.SendToDisplays(displayValue);
        }
    }
}
