using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Base for functions built from several network switch functions, each followed by a
    /// HelperControl.
    /// </summary>
    public abstract class CombineSwitchesFunction : AssignerFunction
    {
        protected readonly HelperControl[] m_switchControls;
        protected readonly bool[] m_desiredStates;
        /// <summary>
        /// Stays false until a derived constructor calls DoInitialUpdate, so callbacks during
        /// construction do nothing.
        /// </summary>
        protected bool m_initComplete;
        protected readonly bool m_outputAlwaysValid;
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CombineSwitchesFunction");

        protected abstract void ControlDisplayed();

        protected void DoInitialUpdate()
        {
            // Must be set first, because both calls below return early while it is false.
            m_initComplete = true;
            ControlPrepared();
            ControlDisplayed();
        }

        protected CombineSwitchesFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, NetworkFunctionId[] functionIdsToCombine, bool outputAlwaysValid, LedColourType baseColour = LedColourType.Grey, bool[] desiredStates = null)
            : base(name, regularity, regular, index, DisplayAs.LED, LedValueEventArgs.Off, InputValidity.Invalid, outputAlwaysValid ? OutputValidity.Valid : OutputValidity.Invalid, DisplayUnits.None, baseColour)
        {
            // A desiredStates array of the wrong length raises an assert and is left unused, so
            // every control is then simply tested for on.
            if (desiredStates != null)
            {
                if (desiredStates.Length == functionIdsToCombine.Length)
                {
                    m_desiredStates = desiredStates;
                }
                else
                {
                    PriroraAssert.Assert(false, "CombinedSwitchesFunction " + name + " given invalid desiredStates");
                }
            }
            m_outputAlwaysValid = outputAlwaysValid;
            AddLegends(legends);

            int count = functionIdsToCombine.Count();

            m_switchControls = new HelperControl[count];

            for (int i = 0; i < count; i++)
            {
                NetworkFunctionId fid = functionIdsToCombine[i];
                // Each helper is created before it is assigned, so its callbacks can find
                // m_switchControls filled in.
                m_switchControls[i] = new HelperControl(fid, this);

                // add the control, use any AssignerControlLocation as these are only needed when creating AssignerControls (not needed in this case)
                // must use overload specifying functionLocation parameter in order for Assigner to look for function at correct location (will fail to find if not specified)
                Assigner.TheAssigner.AssignById(m_switchControls[i].Id, AssignerControlLocation.Local, fid, fid.Location);
            }
        }


        /// <summary>
        /// default behaviour of an AndSwitchFunction is to treat output as invalid whenever any input is invalid;
        /// for some reason (a mystery of history) the CombineSwitchesFunction class allowed this behaviour to be overridden
        /// however there do not appear to be any derived classes using this functionality, not even the remote q buttons which 
        /// technically should not allow this
        /// </summary>
        protected virtual bool CombinedInputValid()
        {
            return m_switchControls.All(helperControl => helperControl.PrepareData != null && helperControl.PrepareData.InputValid == InputValidity.Valid);
        }


        protected void ControlPrepared()
        {
            if (m_initComplete)
            {
                // Both validity flags are set with prepare suppressed, so the update is not
                // applied twice.
                bool allInputsValid = CombinedInputValid();

                bool allOutputsValid = m_switchControls.All(helperControl => helperControl.PrepareData != null && helperControl.PrepareData.OutputValid == OutputValidity.Valid);

                SetInputValidity(allInputsValid ? InputValidity.Valid : InputValidity.Invalid, suppressCallToPrepare: true);
                // m_outputAlwaysValid forces a valid output even when some combined outputs are
                // invalid.
                SetOutputValidity(m_outputAlwaysValid || allOutputsValid ? OutputValidity.Valid : OutputValidity.Invalid, suppressCallToPrepare: true);

                if (!allOutputsValid)
                {
                    // if output was invalid or is becoming invalid, then that is displayed
                    ControlDisplayed();
                }
            }
        }


        /// <summary>
        /// this class is instantiated by CombineSwitchesFunction to carry out the real work
        /// the instances are created, as children of AssignerControl, to act as a means of taking areas of
        ///  the editable script which specifically refer to a CombineSwitchesFunction function and redirect 
        /// the information the child to the parent class
        /// 
        /// these control are then adopted by their respective function
        /// </summary>
        protected class HelperControl : AssignerControl
        {
            PrepareEventArgs m_prepareData;
            LedValueEventArgs m_displayData;
            readonly CombineSwitchesFunction m_parent;

            public HelperControl(FunctionId functionId, CombineSwitchesFunction parentFunction)
                : base(new ControlId(parentFunction.Id.Name + parentFunction.Id.Regularity + parentFunction.Id.Regular + "." + parentFunction.Id.Index + "." + functionId.Name + ".LogicalOperatorHelperControl", functionId.Regularity, functionId.Regular, functionId.Index))
            {
                m_parent = parentFunction;
            }

            public PrepareEventArgs PrepareData
            {
                get { return m_prepareData; }
                private set { m_prepareData = value; }
            }

            public LedValueEventArgs DisplayData
            {
                get { return m_displayData; }
                private set { m_displayData = value; }
            }


            public override void Prepare(PrepareEventArgs e)
            {
                PrepareData = e;
                m_parent.ControlPrepared();
            }

            
            public override void Display(ValueEventArgs e)
            {
                // Only LED values are kept; any other type leaves DisplayData null and logs an
                // error.
                DisplayData = e as LedValueEventArgs;

                if (DisplayData != null)
                {
                    m_parent.ControlDisplayed();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "control {0} called with value of type {1}.", Id, (e == null) ? "null" : e.GetType().ToString());
                    return;
                }
            }

            public void SendValueToFunction(SwitchValueEventArgs switchValue)
            {
                Send(switchValue);
            }
        }
    }
}
