/*
 * Combines several assigned switch functions into one switch whose LED is on only when every
 * contributing switch reads as on. Each helper control reports back to ControlDisplayed, which
 * recomputes and sends the combined LED and remembers it. Input fans a press out to all combined
 * switches, and may first turn an On into an Off.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    public class AndSwitchFunction : CombineSwitchesFunction {
        /// <summary>
        /// When set, every On press is sent to the combined switches as Off.
        /// </summary>
        private readonly bool m_resetOnCancel;
        /// <summary>
        /// When set, an On press is sent as Off only while the combined state is off.
        /// </summary>
        private readonly bool m_useCancel;
        /// <summary>
        /// The last combined result from ControlDisplayed, which Input reads for the useCancel
        /// rule.
        /// </summary>
        private bool m_onState;

        public AndSwitchFunction(string name, AssignerRegularity regularity, int regular, int index,
            string[] legends, IReadOnlyList<FunctionId> functionIdsToCombine, bool resetOnCancel = false, bool useCancel = false,
            LedColourType baseColour = LedColourType.NotSet, bool outputAlwaysValid = false, bool[] desiredStates = null,
            bool[] switchContributesToCombinedState = null)
            : base(name, regularity, regular, index, legends, functionIdsToCombine, outputAlwaysValid, baseColour,
                   desiredStates, switchContributesToCombinedState) {
            m_resetOnCancel = resetOnCancel;
            m_useCancel = useCancel;
            // This runs after the flags are stored, so the first combined state is worked out with
            // them in place.
            DoInitialUpdate();
        }

        protected override void ControlDisplayed() {
            if (m_initComplete) {
                bool allOn = true;
                for (int i = 0; i < m_switchControls.Length; ++i) {
                    // Switches left out by switchContributesToCombinedState can never make the
                    // result false.
                    if (SwitchContributesToCombinedState(i)) {
                        bool thisOn = false;
                        HelperControl thisControl = m_switchControls[i];
                        // A switch with no prepare data, invalid output or no display value counts
                        // as off. So one unconnected contributing switch keeps the combined LED
                        // off.
                        if (thisControl.PrepareData != null &&
                            thisControl.PrepareData.OutputValid == OutputValidity.OutputValid &&
                            thisControl.DisplayData != null) {
                            bool instance = thisControl.DisplayData.LedStatus != LedStatus.Off;
                            // With desiredStates, a switch counts as "on" when its LED matches the
                            // wanted state. For example, desiredStates {true,false} is satisfied
                            // by LEDs On and Off.
                            thisOn = m_desiredStates == null ? instance : instance == m_desiredStates[i];
                        }
                        if (!thisOn) {
                            allOn = false;
                            break;
                        }
                    }
                }
                SendToDisplays(allOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
                m_onState = allOn;
            }
        }

        protected internal override void Input(ValueEventArgs e) {
            if (e is SwitchValueEventArgs switchValue) {
                // Example: with useCancel set and the combined state off, an On from the surface
                // goes out as Off. Off and other events always pass through unchanged.
                var event2 = (m_resetOnCancel || (m_useCancel && !m_onState)) && switchValue.SwitchValue == SwitchEventType.On
                                 ? new SwitchValueEventArgs(SwitchEventType.Off, switchValue.SurfaceId)
                                 : switchValue;

                foreach (HelperControl switchCtl in m_switchControls) {
                    switchCtl.SendValueToFunction(event2);
                }
            } else {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}", e.GetType());
            }
        }
    }
}
