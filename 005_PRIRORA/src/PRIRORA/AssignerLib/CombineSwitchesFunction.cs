/*
 * Base class for functions that build one switch out of several other assigned functions. The
 * constructor creates one HelperControl per combined function id and assigns it through the
 * assigner. Each helper caches the prepare and display data it receives and calls back into
 * ControlPrepared or ControlDisplayed. Derived classes set their own fields and then call
 * DoInitialUpdate, which sets m_initComplete and runs both callbacks once. Until that call, the
 * callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib {
    public abstract class CombineSwitchesFunction : AssignerFunction {

        /// <summary>
        /// There is one helper per entry of functionIdsToCombine, in the same order, so index i
        /// matches desiredStates[i] and switchContributesToCombinedState[i].
        /// </summary>
        protected readonly HelperControl[] m_switchControls;
        /// <summary>
        /// Null means the raw LED state is used. Otherwise it holds one wanted state per combined
        /// switch.
        /// </summary>
        protected readonly bool[] m_desiredStates;
        /// <summary>
        /// Stays false until DoInitialUpdate. This lets derived constructors finish storing their
        /// fields before any callback acts.
        /// </summary>
        protected bool m_initComplete;
        protected readonly bool m_outputAlwaysValid;
        private readonly bool[] m_switchContributesToCombinedState;

        protected abstract void ControlDisplayed();

        protected CombineSwitchesFunction(string name, AssignerRegularity regularity, int regular, int index,
            string[] legends, IReadOnlyList<FunctionId> functionIdsToCombine, bool outputAlwaysValid,
            LedColourType baseColour = LedColourType.NotSet, bool[] desiredStates = null,
            bool[] switchContributesToCombinedState = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch,
                   LedValueEventArgs.Off, InputValidity.InputValid,
                   outputAlwaysValid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown,
                   baseColour)
        {
            if (desiredStates != null) {
                // The array is stored only when its length matches the number of combined
                // functions. Otherwise the assert fires and the field is not set.
                if (desiredStates.Length == functionIdsToCombine.Count) {
                    m_desiredStates = desiredStates;
                }
                else {
                    PriroraAssert.Assert(false, "CombinedSwitchesFunction " + name + " given invalid desiredStates");
                }
            }
            if (switchContributesToCombinedState != null) {
                if (switchContributesToCombinedState.Length == functionIdsToCombine.Count) {
                    // If every entry were false, no switch could affect the result.
                    PriroraAssert.Assert(switchContributesToCombinedState.Any(x => x), "At least one switch must contribute to the combined state");
                    m_switchContributesToCombinedState = switchContributesToCombinedState;
                }
                else {
                    PriroraAssert.Assert(false, "CombinedSwitchesFunction " + name + " given invalid switchContributesToCombinedState");
                }
            }
            m_outputAlwaysValid = outputAlwaysValid;
            AddLegends(legends);
            int funcCount = functionIdsToCombine.Count;
            m_switchControls = new HelperControl[funcCount];
            for (int i = 0; i < funcCount; ++i) {
                var funcIds = functionIdsToCombine[i];
                m_switchControls[i] = new HelperControl(funcIds, this);
                // Creating and assigning the helpers is the last step, once the validation and
                // legends are done.
                Assigner.TheAssigner.AssignById(m_switchControls[i], funcIds);
            }
        }

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CombineSwitchesFunction");

        protected bool SwitchContributesToCombinedState(int switchIndex)
            => m_switchContributesToCombinedState?[switchIndex] ?? true;

        protected void DoInitialUpdate() {
            m_initComplete = true;
            ControlPrepared();
            ControlDisplayed();
        }

        /// <summary>
        /// By default the combined input is valid only when every helper has prepare data marked
        /// input-valid. An empty helper array gives true.
        /// </summary>
        protected virtual bool CombinedInputValid() => m_switchControls.All(x => x.PrepareData != null && x.PrepareData.InputValid == InputValidity.InputValid);

        protected void ControlPrepared() {
            if (m_initComplete) {
                bool allSwitchesConnected = CombinedInputValid();
                // The output is valid when every helper has prepare data whose output is valid, or
                // when outputAlwaysValid is set.
                bool allOutputsConnected = m_switchControls.All(x => x.PrepareData != null && x.PrepareData.OutputValid == OutputValidity.OutputValid);
                SetInputValidity(allSwitchesConnected ? InputValidity.InputValid : InputValidity.InputValid, true);
                SetOutputValidity(m_outputAlwaysValid || allOutputsConnected ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);

                if (!allOutputsConnected) {
                    ControlDisplayed(); // display NOW (if not already done because a switch has fed back a display value)
                }
            }
        }


        protected class HelperControl : AssignerControl {
            /// <summary>
            /// The helper's control id name combines the parent id and the target function name, so
            /// helpers of different parents get different names. The regularity, regular and index
            /// fields come from the target function id.
            /// </summary>
            public HelperControl(FunctionId functionId, CombineSwitchesFunction parentFunction) :
                base(new ControlId(
                    parentFunction.Id.Name + parentFunction.Id.Regularity + parentFunction.Id.Regular + "." + parentFunction.Id.Index +
                    "." + functionId.Name + ".LogicalOperatorHelperControl", functionId.Regularity, functionId.Regular, functionId.Index)) {
                m_parentFunction = parentFunction;
            }

            /// <summary>
            /// This holds the latest prepare data. It stays null until the assigned function first
            /// prepares this control.
            /// </summary>
            public PrepareEventArgs PrepareData { get; private set; }
            public LedValueEventArgs DisplayData { get; private set; }

            public override void Prepare(PrepareEventArgs e) {
                PrepareData = e;
                m_parentFunction.ControlPrepared();
            }

            public override void Display(ValueEventArgs e) {
                // Only LED values are accepted. Any other type is logged, and the previously
                // stored DisplayData is replaced by null.
                DisplayData = e as LedValueEventArgs;
                if (DisplayData != null) {
                    m_parentFunction.ControlDisplayed();
                }
                else {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "control {0} called with value of type {1}.", Id, (e == null) ? "null" : e.GetType().ToString());
                }
            }

            public void SendValueToFunction(SwitchValueEventArgs switchValue) => Send(switchValue);

            private readonly CombineSwitchesFunction m_parentFunction;
        }

    }
}
