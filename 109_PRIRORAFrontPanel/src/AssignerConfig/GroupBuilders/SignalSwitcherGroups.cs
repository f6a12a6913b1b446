/*
 * Sets up the signal switcher settings as one console-wide control group and one console-wide
 * function group. Both are filled by looping over every PerSignalSwitcher regular and adding five
 * fixed settings plus a run of per-detector entries.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    class SignalSwitcherGroups : GroupBuilder
    {
        public SignalSwitcherGroups()
        {
        }

        protected override void BuildControlGroups()
        {
            // A single group at PerConsole index 0 holds the controls of all signal switchers, so
            // one switcher's controls are told apart from another's only by the name prefix.
            ControlGroup controlGroup = new ControlGroup(new ControlGroupId("SignalSwitcherControls", AssignerRegularity.PerConsole, 0, 0));

            foreach(int rackSlotRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSignalSwitcher))
            {
                string signalSwitcherRegularPrefix = "SignalSwitchers." + rackSlotRegular + ".";
                controlGroup.AddControl(signalSwitcherRegularPrefix + "InputBSelect")
                    .AddControl(signalSwitcherRegularPrefix + "EnableBidirectionalSwitching")
                    .AddControl(signalSwitcherRegularPrefix + "InputARouteNames")
                    .AddControl(signalSwitcherRegularPrefix + "InputBRouteNames")
                    .AddControl(signalSwitcherRegularPrefix + "NumLegs");
                // The loop runs from 0 up to the rack slot count inclusive, giving one more
                // detector select than there are rack slots; with 4 rack slots it adds
                // Detector.Select0 through Detector.Select4.
                for(int detector = 0; detector < 1 + AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerRackSlot); detector++)
                {
                    controlGroup.AddControl(signalSwitcherRegularPrefix + "Detector.Select" + detector);
                }
            }
        }

        protected override void BuildFunctionGroups()
        {
            FunctionGroup signalSwitcherGroup = new FunctionGroup(new FunctionGroupId("SignalSwitcherFunctions", AssignerRegularity.PerConsole, 0, 0));

            foreach (int rackSlotRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSignalSwitcher))
            {
                // Unlike the controls, the functions carry the switcher index as their regular
                // argument rather than in the name, and every one of them is located on the audio
                // server.
                signalSwitcherGroup
                    .AddFunction("SignalSwitcherInputB", AssignerRegularity.PerSignalSwitcher, rackSlotRegular, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("SignalSwitcherBidirectional", AssignerRegularity.PerSignalSwitcher, rackSlotRegular, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Input A Route Names", AssignerRegularity.PerSignalSwitcher, rackSlotRegular, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Input B Route Names", AssignerRegularity.PerSignalSwitcher, rackSlotRegular, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("SignalSwitcherNumLegs", AssignerRegularity.PerSignalSwitcher, rackSlotRegular, 0, AssignerFunctionLocation.AudioServer);

                // The loop starts one below the first rack slot regular and stops at the last,
                // inclusive; if rack slots ran 1 to 4 it adds Switch0 through Switch4, the same
                // count as the detector selects.
                for(int detector = AssignerRegularityHelper.Min(AssignerRegularity.PerRackSlot) - 1; detector <= AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot); detector++)
                {
                    signalSwitcherGroup
                        .AddFunction("SignalSwitcherAutoSwitch.RackSlotRegular.Switch" + detector, AssignerRegularity.PerSignalSwitcher, rackSlotRegular, 0, AssignerFunctionLocation.AudioServer);
                }
            }
        }
    }
}
