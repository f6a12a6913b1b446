/*
 * Provides an assigner control shown as a switch, starting with its LED off, that runs a
 * caller-supplied action whenever it receives a press event and ignores every other input.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    internal class DownMixLsRsGenericAssignerFunction : DisableableAssignerFunction
    {
        private readonly Action _switchAction;
        public DownMixLsRsGenericAssignerFunction(string name, AssignerRegularity assignerRegularity,
            int assignerSection, int assignPart, Action switchInput, string[] legends) : base(name,
            assignerRegularity, assignerSection, assignPart, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off,
            InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet)
        {
            // The legends are attached during construction, so they are in place before any input
            // can reach the control.
            AddLegends(legends);
            _switchAction = switchInput;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Inputs that are not switch events yield null here and are ignored.
            SwitchValueEventArgs switchValueEventArgs = e as SwitchValueEventArgs;
            if (switchValueEventArgs != null)
            {
                switch (switchValueEventArgs.SwitchValue)
                {
                    // Only Press runs the action; other switch event types match no case and do
                    // nothing.
                    case SwitchEventType.Press:
                        _switchAction();
                        break;
                }
            }
        }
    }
}
