/*
 * Switch assigner bound to a ConditionType target that also tells the target when the switch is
 * pushed or released, and lets other code drive the switch on and off while keeping the state it
 * had before.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ContextProvider : SwitchGenericAssignerFunction
    {
        private readonly ConditionType target;
        private bool switchedOn;

        public ContextProvider(string name, AssignerRegularity regularity, int regular, int index, string[] legends,
            ConditionType target)
            : base(name, regularity, regular, index, legends, target)
        {
            this.target = target;
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
            out bool ignoreAction)
        {
            // Push and release are only acted on when the raw input is a switch event and the
            // ungrouped value is a bool; the base behaviour runs in every case.
            if (linkedRawInputVal is SwitchValueEventArgs edgeType && currentUngroupedValue is BoolValueEventArgs toggleState)
            {
                if (edgeType.SwitchValue == SwitchEventType.Push)
                {
                    target.ClearDeployment();
                }
                else if (edgeType.SwitchValue == SwitchEventType.Release)
                {
                    target.RemoveToolbar();
                }
            }
            return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
        }

        public void SaveStore(bool active)
        {
            if (active)
            {
                // Records whether this call is what turns the target on, so deactivation switches
                // it off only if it was off before, e.g. a target already on stays on.
                switchedOn = !target.LocallyOnWithoutGrouping;
                Input(SwitchValueEventArgs.On);
                target.ClearDeployment();
            }
            else
            {
                if (switchedOn)
                {
                    Input(SwitchValueEventArgs.Off); switchedOn = false;
                }
                target.RemoveToolbar();
            }
        }

        public void ConnectActivator(LedValue ledValue)
        {
            // A null LED value falls back to the default off LED.
            SetLedStates(null, ledValue ?? s_defaultOffLedValue, null);
        }
    }
}
