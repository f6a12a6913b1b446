/*
 * Combines several assigned switch functions into one switch whose LED is on when any contributing
 * switch reads as on. Helper callbacks drive ControlDisplayed, which stores the result in
 * m_onState and sends it to the displays. Input goes either only to the first function or to all
 * of them, depending on the input mode. In assert mode, On and Off presses are dropped while the
 * combined state is on.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    public class OrSwitchFunction : CombineSwitchesFunction {

        /// <summary>
        /// This sets which combined functions receive input. In InputToFirstFunction mode, input
        /// validity also depends on the first function alone.
        /// </summary>
        public enum SwitchInputBehaviour {
            InputToFirstFunction,
            InputToAllFunctions,
        }

        private readonly SwitchInputBehaviour m_inputMode;
        /// <summary>
        /// When set, On and Off presses are ignored while any contributing switch is on.
        /// </summary>
        private readonly bool m_useAssert;
        private bool m_onState;

        public OrSwitchFunction(string name, AssignerRegularity regularity, int regular, int index,
            string[] legends, IReadOnlyList<FunctionId> functionIdsToCombine, SwitchInputBehaviour inputMode = SwitchInputBehaviour.InputToFirstFunction,
            LedColourType baseColour = LedColourType.NotSet, bool useAssert = false, bool outputAlwaysValid = false, bool[] desiredStates = null,
            bool[] switchContributesToCombinedState = null)
            : base(name, regularity, regular, index, legends, functionIdsToCombine, outputAlwaysValid, baseColour,
                   desiredStates, switchContributesToCombinedState) {
            m_inputMode = inputMode;
            m_useAssert = useAssert;
            DoInitialUpdate();
        }

        protected override void ControlDisplayed() {
            if (m_initComplete) {
                bool anyOn = false;
                for (int i = 0; i < m_switchControls.Length; ++i) {
                    if (SwitchContributesToCombinedState(i)) {
                        bool thisOn = false;
                        HelperControl thisControl = m_switchControls[i];
                        // A switch without valid output or a display value counts as off. Switches
                        // that are not contributing are skipped, so they cannot turn the result
                        // on.
                        if (thisControl.PrepareData != null && thisControl.PrepareData.OutputValid == OutputValidity.OutputValid && thisControl.DisplayData != null) {
                            bool instance = thisControl.DisplayData.LedStatus != LedStatus.Off;
                            // With desiredStates, "on" means the LED matches the wanted state. For
                            // example, if desiredStates[i] is false, an unlit switch i lights the
                            // combined LED.
                            thisOn = m_desiredStates == null ? instance : instance == m_desiredStates[i];
                        }
                        if (thisOn) {
                            anyOn = true;
                            break;
                        }
                    }
                }
                m_onState = anyOn;
                SendToDisplays(anyOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        /// <summary>
        /// In first-function mode only helper 0 must be input-valid, because it alone receives
        /// presses. An empty list is never valid.
        /// </summary>
        protected override bool CombinedInputValid() => m_inputMode != SwitchInputBehaviour.InputToFirstFunction
                                                        ? base.CombinedInputValid()
                                                        : m_switchControls.Length != 0 && m_switchControls[0].PrepareData != null &&
                                                          m_switchControls[0].PrepareData.InputValid == InputValidity.InputValid;

        protected internal override void Input(ValueEventArgs e) {
            if (e is SwitchValueEventArgs switchEvent) {
                // This reads as (not On and not Off) or not m_onState. So when assert mode is on
                // and the combined state is on, other event types still pass, but On and Off are
                // dropped.
                if (!m_useAssert || (switchEvent.SwitchValue != SwitchEventType.On && switchEvent.SwitchValue != SwitchEventType.Off || !m_onState)) {
                    switch (m_inputMode) {
                        case SwitchInputBehaviour.InputToFirstFunction:
                            if (m_switchControls.Length != 0) m_switchControls[0].SendValueToFunction(switchEvent);
                            break;
                        case SwitchInputBehaviour.InputToAllFunctions:
                            foreach (HelperControl switchCtl in m_switchControls) {
                                switchCtl.SendValueToFunction(switchEvent);
                            }
                            break;
                    }
                }
            }
            else {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}", e.GetType());
            }
        }

    }
}
