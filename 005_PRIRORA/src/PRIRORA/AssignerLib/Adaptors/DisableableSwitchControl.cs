using PRIRORA.NetworkTypes;
using System;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Wraps a switch so that boolean functions can force its input and/or output validity to
    /// PotentiallyInvalid.
    /// </summary>
    public class DisableableSwitchControl
    {

        #region Constructor functions
        /// <summary>
        /// Constructs a <see cref="DisableableSwitchControl"/> object.  The name of the function and control created will be <paramref name="wrappedPrefix"/> with a suffix appended.
        /// </summary>
        /// <param name="wrappedPrefix">The prefix for both the function and control that will be created in the <see cref="m_fixedSwitchControl"/> wrapper</param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        /// <param name="disableInputFunctionId">the <see cref="FunctionId"/> of a boolean function indicating if the input to the control should be disabled</param>
        /// <param name="disableOutputFunctionId">the <see cref="FunctionId"/> of a boolean function indicating if the output to the control should be disabled</param>
        public DisableableSwitchControl(string wrappedPrefix, AssignerRegularity regularity, Int32 regular, Int32 index,
            FunctionId disableInputFunctionId = null, FunctionId disableOutputFunctionId = null)
        {
            // At least one of the disable function ids is required; with neither, the wrapper
            // would only pass values through.
            PriroraAssert.Assert(disableInputFunctionId != null || disableOutputFunctionId != null, "DisableableSwitchControl expected to have an disable input or output functionId");

            var legends = m_defaultLegends;

            m_fixedSwitchControl = new DisableableSwitchControlControl(wrappedPrefix + ".DisableableSwitchControl", regularity, regular, index, this);
            m_fixedSwitchFunction = new DisableableSwitchControlFunction(wrappedPrefix + ".DisableableSwitchFunction", regularity, regular, index, this, legends);

            if (disableInputFunctionId != null)
            {
                // create event assigner control for input
                var inputControl = new EventAssignerControl(wrappedPrefix + ".IsInputDisabled", regularity, regular, index);
                // The handler is wired up before the control is assigned to the disable function,
                // so the function's first display already reaches it.
                inputControl.DisplayChanged += OnInputDisabledChanged;
                Assigner.TheAssigner.AssignById(inputControl, disableInputFunctionId);
                // (will be assigned on load)
            }
            if (disableOutputFunctionId != null)
            {
                // create event assigner control for output
                var outputControl = new EventAssignerControl(wrappedPrefix + ".IsOutputDisabled", regularity, regular, index);
                outputControl.DisplayChanged += OnOutputDisabledChanged;
                Assigner.TheAssigner.AssignById(outputControl, disableOutputFunctionId);
                // (will be assigned on load)
            }

        }
        #endregion

        #region Local types

        protected class DisableableSwitchControlControl : AssignerControl
        {
            protected readonly DisableableSwitchControl m_adaptor;

            public DisableableSwitchControlControl(string name, AssignerRegularity regularity, Int32 regular, Int32 index, DisableableSwitchControl adaptor) : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            #region Implementation of AssignerControl

            public override void Display(ValueEventArgs e)
            {
                m_adaptor.ControlDisplayValueChanged(e);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // The args are cloned so that the validity overrides set later never modify the
                // caller's prepare data.
                m_lastPrepareArgs = (PrepareEventArgs) e.Clone();
                UpdateValidity();
                // The validity flags are excluded when passing on prepare data, so the values set
                // by UpdateValidity are not overwritten.
                HelperFunctions.PassOnPrepareData(m_lastPrepareArgs, m_adaptor.m_fixedSwitchFunction, true, true, false, false);
            }
            #endregion

            internal void UpdateValidity()
            {
                // Both conditions force PotentiallyInvalid: before the first Prepare there is no
                // source validity to copy, and while disabled the source validity is overridden.
                var inputValid = m_adaptor.InputDisabled || m_lastPrepareArgs == null ? InputValidity.InputValid : m_lastPrepareArgs.InputValid;
                var outputValid = m_adaptor.OutputDisabled || m_lastPrepareArgs == null ? OutputValidity.OutputValid : m_lastPrepareArgs.OutputValid;
                m_adaptor.m_fixedSwitchFunction.SetInputValidity(inputValid);
                m_adaptor.m_fixedSwitchFunction.SetOutputValidity(outputValid);
            }

            #region Private Fields

            PrepareEventArgs m_lastPrepareArgs;

            #endregion
        }

        protected class DisableableSwitchControlFunction : AssignerFunction
        {
            public DisableableSwitchControlFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity,
                Int32 functionToCreateRegular, Int32 functionToCreateIndex, DisableableSwitchControl adaptor, string[] initialLegends) :
                base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.DisplayAsSwitch,
                    inputValid: InputValidity.InputValid, outputValid: OutputValidity.OutputValid, addFunction: true)
            {
                m_adaptor = adaptor;
                AddLegends(initialLegends);
            }
            protected internal override void Input(ValueEventArgs e)
            {
                ss.TraceEvent(TraceEventType.Verbose, 0,
                                       "Adaptor sending {0} to underlying function via control", e);
                m_adaptor.m_fixedSwitchControl.Send(e);
            }
            readonly DisableableSwitchControl m_adaptor;
        }
        #endregion

        #region Callbacks


        void OnInputDisabledChanged(object sender, ValueEventArgs e)
        {
            var valueEventArgs = e as LedValueEventArgs;
            if (valueEventArgs == null)
            {
                ss.TraceEvent(TraceEventType.Warning, 0,String.Format("InputValidity Unexpected ValueEventArgs. Expected LedValueEventArgs, got {0}", e));
                return;
            }
            // Any status other than Off counts as disabled, including Flashing or similar.
            InputDisabled = valueEventArgs.LedStatus != LedStatus.Off;
            // Validity is recomputed immediately, so a disable takes effect without waiting for
            // the next Prepare.
            m_fixedSwitchControl.UpdateValidity();
        }

        void OnOutputDisabledChanged(object sender, ValueEventArgs e)
        {
            var valueEventArgs = e as LedValueEventArgs;
            if (valueEventArgs == null)
            {
                ss.TraceEvent(TraceEventType.Warning, 0, String.Format("OutputValidity Unexpected ValueEventArgs. Expected LedValueEventArgs, got {0}", e));
                return;
            }
            OutputDisabled = valueEventArgs.LedStatus != LedStatus.Off;
            m_fixedSwitchControl.UpdateValidity();
        }


        /// <summary>
        /// Called by the <see cref="DisableableSwitchControl.DisableableSwitchControlControl"/> handling the wrapped function.
        /// </summary>
        /// <param name="valueEventArgs"></param>
        protected void ControlDisplayValueChanged(ValueEventArgs valueEventArgs)
        {
            // Merely pass through
            m_fixedSwitchFunction.SendToDisplays(valueEventArgs);
        }


        #endregion

        #region Internal and Private and Member Properties

        internal Boolean InputDisabled { get; private set; }
        internal Boolean OutputDisabled { get; private set; }

        #endregion

        #region Private Fields

        private static readonly SeverityTraceSource ss = new SeverityTraceSource("DisableableSwitchControl");


        readonly DisableableSwitchControlControl m_fixedSwitchControl;
        readonly DisableableSwitchControlFunction m_fixedSwitchFunction;
        /// <summary>
        /// The legends given to the new function
        /// </summary>
        static readonly String[] m_defaultLegends = new String[]{""};
        #endregion
    }
}
