using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// User created disableable function that will allow the user to disable the input and/or output
    /// of a function by assigning a switch control to this disableable function
    /// </summary>
    public class DisableableSwitchControl
    {
        #region Fields

        /// <summary>
        /// Empty initial legend. The function starts with validity NA until a prepare arrives.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DisableableSwitchControl");
        private static readonly string[] s_switchFunctionLegends = new[] { "" };
        private readonly DisableableSwitchControlControl m_disableableSwitchControlControl;
        private readonly DisableableSwitchControlFunction m_disableableSwitchControlFunction;

        private bool m_inputDisabled;
        private bool m_outputDisabled;
        #endregion Fields

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="switchFunctionName">prefix of the names of the created control and function</param>
        /// <param name="regularity">regularity of the function</param>
        /// <param name="regular">regular of the function</param>
        /// <param name="index">index of the function</param>
        /// <param name="disableInputFunctionId">function Id that disables the input</param>
        /// <param name="disableOutputFunctionId">function Id that disables the output</param>
        public DisableableSwitchControl(string switchFunctionName,
                                      AssignerRegularity regularity, int regular, int index,
                                      FunctionId disableInputFunctionId = null, FunctionId disableOutputFunctionId = null)
        {
            // With neither id given there is nothing to watch, so both flags would stay false
            // forever.
            PriroraAssert.Assert(disableInputFunctionId != null || disableOutputFunctionId != null,
                             "DisableableSwitchControl expected to have an disable input or output functionId");

            string[] initialLegends = s_switchFunctionLegends;
            m_disableableSwitchControlControl = new DisableableSwitchControlControl(switchFunctionName + ".DisableableSwitchControl",
                                                                                 regularity, regular, index, this);
            m_disableableSwitchControlFunction = new DisableableSwitchControlFunction(switchFunctionName + ".DisableableSwitchFunction",
                                                                                    regularity, regular, index, this, initialLegends);

            if (disableInputFunctionId != null)
            {
                var eventAssignerControl = new EventAssignerControl(switchFunctionName + ".IsInputDisabled",
                    regularity, regular, index);
                // Any LED status other than Green on the watched function marks input as disabled.
                eventAssignerControl.DisplayChanged += (_, e) => FunctionInputDisabledValueChanged(_, e);
                Assigner.TheAssigner.AssignById(eventAssignerControl, disableInputFunctionId);
            }
            if (disableOutputFunctionId != null)
            {
                var eventAssignerControl = new EventAssignerControl(switchFunctionName + ".IsOutputDisabled",
                                                                    regularity, regular, index);
                eventAssignerControl.DisplayChanged += (_, e) => FunctionOutputDisabledValueChanged(_, e);
                Assigner.TheAssigner.AssignById(eventAssignerControl, disableOutputFunctionId);
            }
        }
        #endregion Construction


        #region Properties
        /// <summary>
        /// gets or sets whether the DisabelableSwitch input has been disabled.
        /// </summary>
        internal bool InputDisabled
        {
            get { return m_inputDisabled; }
            private set { m_inputDisabled = value; }
        }

        /// <summary>
        /// gets or sets whether the DisabelableSwitch output has been disabled.
        /// </summary>
        internal bool OutputDisabled
        {
            get { return m_outputDisabled; }
            private set { m_outputDisabled = value; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// This event handler is called whenever the DisabeSwitch control's display value
        /// is changed. This should occur whenever the server changes the value of the function, such as the disable function indicator.
        /// </summary>
        /// <param name="valueEventArgs">the event args containing the value</param>
        private void FunctionInputDisabledValueChanged(object _, ValueEventArgs valueEventArgs)
        {
            var ledValueEventArgs = valueEventArgs as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                   String.Format("InputValidity Unexpected ValueEventArgs. Expected LedValueEventArgs, got {0}",
                                                 valueEventArgs));
                return;
            }
            // A non-Green status, including an unlit one, counts as disabled.
            InputDisabled = ledValueEventArgs.LedStatus != LedStatus.Green;
            // Validity is recalculated straight away so the exposed function reflects the change
            // without waiting for another prepare.
            m_disableableSwitchControlControl.CheckForDisable();
        }
        
        /// <summary>
        /// This event handler is called whenever the DisabeSwitch control's display value
        /// is changed. This should occur whenever the server changes the value of the function, such as the disable function indicator.
        /// </summary>
        /// <param name="valueEventArgs">the event args containing the value</param>
        private void FunctionOutputDisabledValueChanged(object _, ValueEventArgs valueEventArgs)
        {
            var ledValueEventArgs = valueEventArgs as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                   String.Format("OutputValidity Unexpected ValueEventArgs. Expected LedValueEventArgs, got {0}",
                                                 valueEventArgs));
                return;
            }
            // The same non-Green rule as for input, applied to output.
            OutputDisabled = ledValueEventArgs.LedStatus != LedStatus.Green;
            m_disableableSwitchControlControl.CheckForDisable();
        }

        /// <summary>
        /// called when there is a change to the display control
        /// </summary>
        /// <param name="valueEventArgs">event args containing the value</param>
        protected void ControlDisplayValueChanged(ValueEventArgs valueEventArgs)
        {
            // Display values from the assigned function are repeated on the exposed switch
            // function.
            m_disableableSwitchControlFunction.SendToDisplays(valueEventArgs);
        }
        #endregion Methods

        #region Nested Types

        /// <summary>
        /// The disable switch control that acts as the user console button.
        /// </summary>
        protected class DisableableSwitchControlControl : AssignerControl
        {
            #region Fields

            protected readonly DisableableSwitchControl m_adaptor;
            private PrepareEventArgs m_previousPrepareEventArgs;
            #endregion Fields

            #region Constructor
            public DisableableSwitchControlControl(string name, AssignerRegularity regularity, int regular, int index, DisableableSwitchControl adaptor)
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
                // we clone e as we may overwrite the input/output validity
                m_previousPrepareEventArgs = (PrepareEventArgs) e.Clone();
                // This must run after the clone is stored, or it would compute from the previous
                // prepare's validity.
                CheckForDisable();
                // The clone is passed on, so the caller's PrepareEventArgs is never modified.
                HelperFunctions.PassOnPrepareData(m_previousPrepareEventArgs, m_adaptor.m_disableableSwitchControlFunction, true, true, false, false);
            }
            #endregion Base Overrides

            #region Private Methods
            /// <summary>
            /// Checks for any change to in/output validity in the disable in/outputs were sent in the prepare
            /// </summary>
            internal void CheckForDisable()
            {
                // Before any prepare there is no source validity, so both directions stay NA even
                // when nothing is disabled.
                InputValidity inputValidity = m_adaptor.InputDisabled || m_previousPrepareEventArgs == null ? InputValidity.NA : m_previousPrepareEventArgs.InputValid;
                OutputValidity outputValidity = m_adaptor.OutputDisabled || m_previousPrepareEventArgs == null ? OutputValidity.NA : m_previousPrepareEventArgs.OutputValid;
                // This is called from both disable handlers and from Prepare, so validity is
                // always recalculated from the stored prepare and the current flags.
                m_adaptor.m_disableableSwitchControlFunction.SetInputValidity(inputValidity, true);
                m_adaptor.m_disableableSwitchControlFunction.SetOutputValidity(outputValidity, true);
            }
            #endregion Private Methods
        }

        protected class DisableableSwitchControlFunction : AssignerFunction
        {
            #region Fields

            private readonly DisableableSwitchControl m_adaptor;
            #endregion Fields

            #region Constructor
            public DisableableSwitchControlFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity,
                                               int functionToCreateRegular, int functionToCreateIndex, DisableableSwitchControl adaptor, string[] initialLegends)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.StringLeft,
                       null, InputValidity.NA, OutputValidity.NA, DisplayUnits.NA,
                       LedColourType.Green, true)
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
                //Switch switch control
                m_adaptor.m_disableableSwitchControlControl.Send(e);
            }
            #endregion Base Overrides
        }
        #endregion Nested Types
    }
}
