/*
 * Wraps an existing LED switch function in a second function whose enable state this object
 * controls. A control assigned to the original function forwards its display values and prepare
 * data to the new function, and the new function's Input sends values back through that control to
 * the original. The two therefore mirror each other, and SetAdaptorFunctionDisable is the only
 * extra behaviour: it changes only the new function's enable state. The control and function must
 * both exist before the control is assigned, because the control's callbacks reach the function
 * through this adaptor.
 */
using PRIRORA.NetworkTypes;
using System;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class DisableableSwitch
    {
        #region Constructor functions
        /// <summary>
        /// Constructs a <see cref="DisableableSwitch"/> objects
        /// </summary>
        /// <param name="originalFunctionId">The original Led switch function that is to have its availability managed</param>
        /// <param name="disableableSwitchFunctionName">The name of the new function being wrapped around the original function</param>
        public DisableableSwitch(FunctionId originalFunctionId, string disableableSwitchFunctionName)
        {
            // Create new LED switch function: Controls new LED switch function and outputs to displays the actual LED desired; (Will assert if this function already exists)
            Assigner assigner = Assigner.TheAssigner;

            // Every wrapper starts with the same single "----" legend rather than the original
            // function's legends.
            var legends = m_defaultLegends;

            // Use original function regular, index and regularity
            string newControlname = disableableSwitchFunctionName + "DisableableSwitchControl";
            // The control and new function take the original's regularity, regular and index, so
            // only the names tell the wrapper apart; the control name is the new function name
            // plus a fixed suffix.
            m_disableableSwitchControl = new DisableableSwitchControl(newControlname, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this);
            m_disableableSwitchFunction = new DisableableSwitchFunction(disableableSwitchFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this, legends);
            // Assignment comes last, after both fields are set, since the control's Display and
            // Prepare dereference m_disableableSwitchFunction.
            assigner.AssignById(m_disableableSwitchControl, originalFunctionId);
        }

        public DisableableSwitch(String originalFunctionName, AssignerRegularity originalFunctionRegularity, 
            Int32 originalFunctionRegular, Int32 originalFunctionIndex, string disableableSwitchFunctionName) : 
            this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex), disableableSwitchFunctionName)
        {
            // Do nothing
        }
        #endregion
        #region Public Properties
        public AssignerFunction DisableableAssignerFunction => m_disableableSwitchFunction;

        public FunctionId DisableableFunctionId => m_disableableSwitchFunction.Id;
        #endregion

        /// <summary>
        /// True maps to FunctionEnableState.Disabled and false to Enabled; the original function is
        /// not touched.
        /// </summary>
        public void SetAdaptorFunctionDisable(Boolean disabled)
        {
            m_disableableSwitchFunction.SetEnable(disabled ? FunctionEnableState.Disabled : FunctionEnableState.Enabled);
        }

        #region Callbacks
        /// <summary>
        /// Called by the <see cref="DisableableSwitch.DisableableSwitchControl"/> handling the original function to be disableable
        /// </summary>
        /// <param name="valueEventArgs"></param>
        protected void ControlDisplayValueChanged(ValueEventArgs valueEventArgs)
        {
            // Merely pass through
            m_disableableSwitchFunction.SendToDisplays(valueEventArgs);
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// The legends given to the new function
        /// </summary>
        static readonly String[] m_defaultLegends = new String[]{"----"};

        /// <summary>
        /// Used by the nested function's Input trace.
        /// </summary>
        private static readonly SeverityTraceSource ss = new SeverityTraceSource("DisableableSwitch");


        readonly DisableableSwitchControl m_disableableSwitchControl;
        readonly DisableableSwitchFunction m_disableableSwitchFunction;
        #endregion

        #region Local types

        protected class DisableableSwitchControl : AssignerControl
        {
            public DisableableSwitchControl(string name, AssignerRegularity regularity, int regular, int index, DisableableSwitch adaptor) : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            #region Implementation of AssignerControl

            /// <summary>
            /// Every value is passed on unchanged, with no type check, unlike adaptors that expect
            /// LED values.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                m_adaptor.ControlDisplayValueChanged(e);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data from the original function is copied onto the wrapper each time it
                // arrives, keeping it in step.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_disableableSwitchFunction, true, true, true, true);
            }
            #endregion
            #region Fields
            protected readonly DisableableSwitch m_adaptor;
            #endregion
        }

        protected class DisableableSwitchFunction : DisableableAssignerFunction
        {
            public DisableableSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, Int32 functionToCreateRegular, Int32 functionToCreateIndex, DisableableSwitch adaptor, string[] initialLegends) : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex)
            {
                m_adaptor = adaptor;
                AddLegends(initialLegends);
            }

            /// <summary>
            /// Input from users of the wrapper goes back through the control to the original
            /// function, closing the loop with Display.
            /// </summary>
            protected internal override void Input(ValueEventArgs e)
            {
                ss.TraceEvent(TraceEventType.Verbose, 0,
                                       "Adaptor sending {0} to underlying function via control", e);
                m_adaptor.m_disableableSwitchControl.Send(e);
            }
            readonly DisableableSwitch m_adaptor;
        }
        #endregion
    }
}
