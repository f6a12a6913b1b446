/*
 * Lets one switch step through a list of assigned switch functions in turn. On each On press, it
 * lights its own LED. It then finds the switch whose LED currently shows On and sends an On then
 * Off press to the next one in the list, wrapping at the end. An Off press only turns its own LED
 * off. Output is always valid, and the combined display callback does nothing.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    public class CycleSwitchesFunction : CombineSwitchesFunction {
        public CycleSwitchesFunction(string name, AssignerRegularity regularity, int regular, int index,
            string[] legends, FunctionId[] functionIdsToCycle, LedColourType baseColour = LedColourType.NotSet) :
                base(name, regularity, regular, index, legends, functionIdsToCycle, true, baseColour) {
            DoInitialUpdate();
        }

        /// <summary>
        /// The LED here follows presses, not the combined switches, so display feedback is ignored.
        /// </summary>
        protected override void ControlDisplayed() { }

        protected internal override void Input(ValueEventArgs e) {
            if (!(e is SwitchValueEventArgs switchValue)) {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}", e.GetType());
                return;
            }

            // If no switch is found to be on, the first switch is chosen.
            int funcIndex = 0;
            if (switchValue.SwitchValue == SwitchEventType.On) {
                SendToDisplays(LedValueEventArgs.On);

                // search for the currently active switch
                for (int i = 0; i < m_switchControls.Length; ++i) {
                    if (!(m_switchControls.GetValue(i) is HelperControl ctrl)) {
                        continue;
                    }

                    if (ctrl.PrepareData != null && ctrl.PrepareData.OutputValid == OutputValidity.OutputValid &&
                        ctrl.DisplayData != null && ctrl.DisplayData.LedStatus == LedStatus.On) {
                        // If several switches show On, the last one found wins. Example: with 3
                        // switches and switch 2 lit, funcIndex becomes 3 % 3 = 0.
                        funcIndex = i + 1; // that's our new current switch
                        funcIndex %= m_switchControls.Length;
                    }
                }

                // cycle to and select the new current switch
                if (m_switchControls.GetValue(funcIndex) is HelperControl helperControl) {
                    // The On and Off pair acts as one momentary press on the chosen switch.
                    helperControl.SendValueToFunction(new SwitchValueEventArgs(SwitchEventType.On,
                    switchValue.SurfaceId));
                    helperControl.SendValueToFunction(new SwitchValueEventArgs(SwitchEventType.Off,
                    switchValue.SurfaceId));
                }
            }
            else if (switchValue.SwitchValue == SwitchEventType.Off) {
                SendToDisplays(LedValueEventArgs.Off);
            }
        }
    }
}
