/*
 * Sits between an existing function and a new function with a different base colour. The inner
 * control is assigned to the original function. The original's display values arrive at that
 * control, are checked to be LED values, and are resent to the new function's displays. Input
 * arriving at the new function goes back through the control to the original function. Prepare
 * data from the original is passed on to the new function, and its legends are passed through only
 * when the caller supplied no legends.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Assigns a switch control to an original function and exposes a new function
    /// with a different base colour that repeats the original function's displays
    /// </summary>
    public class BaseColourChangeSwitch
    {
        #region Fields

        /// <summary>
        /// One trace source shared by every instance and by both nested types.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("BaseColourChangeSwitch");
        /// <summary>
        /// The default legend given to the new function when the caller supplies none.
        /// </summary>
        private static readonly string[] s_switchFunctionLegends = new[] { "----" };
        private readonly BaseColourChangeSwitchControl m_baseColourChangeSwitchControl;
        private readonly BaseColourChangeSwitchFunction m_baseColourChangeSwitchFunction;
        private readonly bool m_useOriginalControlLegends;
        private readonly object m_syncRoot = new object();

        #endregion Fields

        #region Construction

        public BaseColourChangeSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex,
                                      string recolouredSwitchFunctionName, LedColourType newBaseColour,
                                      string[] baseColourChangeSwitchFunctionLegends = null, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.local)
        {
            var assigner = Assigner.TheAssigner;

            // True only when no legends were supplied. In that case the new function gets the
            // default legend, and Prepare is told to pass the original function's legends through.
            m_useOriginalControlLegends = baseColourChangeSwitchFunctionLegends == null;
            var functionLegends = baseColourChangeSwitchFunctionLegends ?? s_switchFunctionLegends;

            // The control's name is derived from the new function's name; for example, "Rec" gives
            // "RecBaseColourChangeSwitchControl".
            var switchName = recolouredSwitchFunctionName + "BaseColourChangeSwitchControl";
            // The control and the new function both reuse the original function's regularity,
            // regular and index, so only their names tell them apart.
            m_baseColourChangeSwitchControl = new BaseColourChangeSwitchControl(switchName, originalFunctionRegularity,
                                                                             originalFunctionRegular, originalFunctionIndex,
                                                                             this);
            m_baseColourChangeSwitchFunction = new BaseColourChangeSwitchFunction(recolouredSwitchFunctionName, originalFunctionRegularity,
                                                                               originalFunctionRegular, originalFunctionIndex,
                                                                               this, functionLegends, newBaseColour);
            // Both inner objects exist before AssignById runs, because the control reaches the new
            // function through this adaptor when its callbacks fire.
            var originalFunctionId = new FunctionId(originalFunctionName, originalFunctionRegularity,
                                                                                   originalFunctionRegular, originalFunctionIndex);
            // assigns the new control to the function that we want to constrain
            assigner.AssignById(m_baseColourChangeSwitchControl, originalFunctionId, originalFunctionLocation);
        }
        #endregion Construction


        #region Properties

        /// <summary>
        /// gets the the property that determines whether we use the original legends of the original function
        /// </summary>
        public bool PassLegendsThrough
        {
            get { return m_useOriginalControlLegends; }
        }

        /// <summary>
        /// gets the recoloured switch assigner function
        /// </summary>
        public AssignerFunction MomentaryAssignerFunction
        {
            get { return m_baseColourChangeSwitchFunction; }
        }
        #endregion Properties


        #region Methods

        /// <summary>
        /// called when there is a change to the display control
        /// </summary>
        /// <param name="ledValueEventArgs">event args containing the value</param>
        protected void ControlDispayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            // Forwards the original function's LED value unchanged to the displays of the
            // recoloured function.
            m_baseColourChangeSwitchFunction.SendToDisplays(ledValueEventArgs);
        }
        #endregion Methods

        #region Nested Types

        protected class BaseColourChangeSwitchControl : AssignerControl
        {
            #region Fields

            /// <summary>
            /// The back-reference through which this control reaches the adaptor's recoloured
            /// function.
            /// </summary>
            private readonly BaseColourChangeSwitch m_adaptor;

            #endregion Fields

            #region Constructor

            public BaseColourChangeSwitchControl(string name, AssignerRegularity regularity, int regular, int index, BaseColourChangeSwitch adaptor)
                : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }
            #endregion Constructor

            #region Base Overrides

            /// <summary>
            /// Overrides the Display method of AssignerControl
            /// </summary>
            /// <param name="e"></param>
            public override void Display(ValueEventArgs e)
            {
                // Values that are not LedValueEventArgs are traced as errors and dropped, so the
                // new function's displays only ever receive LED values.
                var ledValueEventArgs = e as LedValueEventArgs;
                if (ledValueEventArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                       "BaseColourChangeSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(),
                                       typeof (LedValueEventArgs));
                    return;
                }
                m_adaptor.ControlDispayValueChanged(ledValueEventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Copies the original function's prepare data onto the recoloured function;
                // PassLegendsThrough decides whether the original's legends come along.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_baseColourChangeSwitchFunction, m_adaptor.PassLegendsThrough, false, true, true);
            }
            #endregion Base Overrides
        }


        protected class BaseColourChangeSwitchFunction : AssignerFunction
        {
            public const int ShortLegendLength = 4;

            #region Fields

            private readonly BaseColourChangeSwitch m_adaptor;
            #endregion Fields

            #region Constructor

            /// <summary>
            /// Fixed base settings: string-left display, UI32 input and output validity, no units,
            /// and the caller's base colour.
            /// </summary>
            public BaseColourChangeSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity,
                                               int functionToCreateRegular, int functionToCreateIndex, BaseColourChangeSwitch adaptor, string[] legends,
                                               LedColourType baseColour)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex,
                       DisplayAs.StringLeft, null, InputValidity.UI32, OutputValidity.UI32, DisplayUnits.NA, baseColour, true)
            {
                m_adaptor = adaptor;
                // Registers either the caller's legends or the single default legend.
                AddLegends(legends);
            }
            #endregion Constructor

            #region Base Overrides

            /// <summary>
            /// Input (from server to the control)
            /// </summary>
            /// <param name="e">data is passed to control</param>
            protected internal override void Input(ValueEventArgs e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Adaptor sending {0} to underlying function via control", e);
                // Sends the input through the control that is assigned to the original function,
                // so user input on the recoloured function reaches the original.
                m_adaptor.m_baseColourChangeSwitchControl.Send(e);

            }
            #endregion Base Overrides
        }
        #endregion Nested Types
    }
}
