using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// User created disableable function that will allow the user to disable the input and/or output
    /// of a function by assigning a switch control to this disableable function
    /// </summary>
    public class DisableableSwitch
    {
        #region Fields

        /// <summary>
        /// Wraps a function behind a switch control so the published switch function can be enabled
        /// or disabled as a whole through SetAdaptorFunctionDisable.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DisableableSwitch");
        private static readonly string[] s_switchFunctionLegends = new[] { "----" };
        private readonly DisableableSwitchControl m_disableableSwitchControl;
        private readonly DisableableSwitchFunction m_disableableSwitchFunction;
        #endregion Fields

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="originalFunctionId">Id of the function to constrain</param>
        /// <param name="disableableSwitchFunctionName">name of the disableable switch function</param>
        /// <param name="originalFunctionLocation">location of the function to constrain</param>
        public DisableableSwitch(FunctionId originalFunctionId, string disableableSwitchFunctionName,
            AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.Here)
        {
            var assigner = Assigner.TheAssigner;

            // Placeholder legend. It is expected to be replaced, since Prepare passes legends
            // through.
            var functionLegends = s_switchFunctionLegends;
            // The suffix keeps the control name distinct from the published function, which reuses
            // the original's regularity, regular and index.
            var switchName = disableableSwitchFunctionName + "DisableableSwitchControl";
            m_disableableSwitchControl = new DisableableSwitchControl(switchName, originalFunctionId.Regularity,
                                                                             originalFunctionId.Regular, originalFunctionId.Index,
                                                                             this);
            m_disableableSwitchFunction = new DisableableSwitchFunction(disableableSwitchFunctionName, originalFunctionId.Regularity,
                                                                               originalFunctionId.Regular, originalFunctionId.Index,
                                                                               this, functionLegends);
            // assigns the new control to the function that we want to constrain

            assigner.AssignById(m_disableableSwitchControl, originalFunctionId, originalFunctionLocation);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="originalFunctionName">name of the function to constrain</param>
        /// <param name="originalFunctionRegularity">regularity of the function</param>
        /// <param name="originalFunctionRegular">regular of the function</param>
        /// <param name="originalFunctionIndex">index of the function</param>
        /// <param name="disableableSwitchFunctionName">name of the disableable switch function</param>
        /// <param name="originalFunctionLocation">location of the function to constrain</param>
        public DisableableSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex,
                       string disableableSwitchFunctionName, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.Here)
            : this(
                   new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex),
                   disableableSwitchFunctionName, originalFunctionLocation) { }

        #endregion Construction

        #region Properties
        /// <summary>
        /// gets the disableable switch assigner function
        /// </summary>
        public AssignerFunction DisableableAssignerFunction
        {
            get { return m_disableableSwitchFunction; }
        }

        /// <summary>
        /// gets the disableable switch assigner function Id
        /// </summary>
        public FunctionId DisableableFunctionId
        {
            get { return m_disableableSwitchFunction.Id; }
        }
        #endregion Properties


        #region Methods
        /// <summary>
        /// Sets whether the adaptor's underliying function should be disabled or enabled.
        /// </summary>
        /// <param name="disabled">whether the function is disabled</param>
        public void SetAdaptorFunctionDisable(bool disabled)
        {
            // Disabling happens on the published DisableableAssignerFunction. The assigned control
            // and the original function are left alone.
            m_disableableSwitchFunction.SetEnable(disabled ? FunctionEnableState.Disabled : FunctionEnableState.Enabled);
        }

        /// <summary>
        /// called when there is a change to the display control
        /// </summary>
        /// <param name="valueEventArgs">event args containing the value</param>
        protected void ControlDisplayValueChanged(ValueEventArgs valueEventArgs)
        {
            // Display values from the original function are repeated on the published function.
            m_disableableSwitchFunction.SendToDisplays(valueEventArgs);
        }
        #endregion Methods

        #region Nested Types

        /// <summary>
        /// User created switch that is assigned to the protected function. The DisableableSwitch will send all function inputs
        /// to this switch, and the switch will repeat the value back to the DisableableSwitch. The DisableableSwitch's
        /// Display() function will be called
        /// </summary>
        protected class DisableableSwitchControl : AssignerControl
        {
            #region Fields

            protected readonly DisableableSwitch m_adaptor;
            #endregion Fields

            #region Constructor
            public DisableableSwitchControl(string name, AssignerRegularity regularity, int regular, int index, DisableableSwitch adaptor)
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
                m_adaptor.ControlDisplayValueChanged(e);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // All prepare data, including legends and validity, is copied onto the published
                // function.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_disableableSwitchFunction, true, true, true, true);
            }
            #endregion Base Overrides
        }


        protected class DisableableSwitchFunction : DisableableAssignerFunction
        {
            #region Fields

            private readonly DisableableSwitch m_adaptor;
            #endregion Fields

            #region Constructor
            public DisableableSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity,
                                               int functionToCreateRegular, int functionToCreateIndex, DisableableSwitch adaptor, string[] initialLegends)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex,
                       DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
                       LedColourType.Green)
            {
                m_adaptor = adaptor;
                AddLegends(initialLegends);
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
                // Inputs reach the original function through the assigned control. Whether a
                // disabled function still calls Input depends on DisableableAssignerFunction.
                m_adaptor.m_disableableSwitchControl.Send(e);

            }
            #endregion Base Overrides
        }
        #endregion Nested Types
    }
}
