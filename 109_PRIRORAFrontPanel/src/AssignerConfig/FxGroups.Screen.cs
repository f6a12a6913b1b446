// The effects screen's builders that FxGroups' overrides call and that no
// file of the first commit holds. The screen control group ("EffectsFXScreen", "ChannelDetailsFXScreen")
// is the one the main window assigns, through the selected FX slot, to that slot's "FXFunctions" group;
// "FXFunctions" holds the slot's DSP state and the two swap points ("FXParams", "FXMultiParams") whose
// contents MakeParamsSelectFunction's selectors swap in.
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class FxGroups
    {
        private void BuildScreenControlGroups(string prefix)
        {
            ControlGroup fxScreenGroup = new ControlGroup(GetControlGroupId(prefix + "FXScreen"));
            fxScreenGroup.AddControl(prefix + "DSPDeallocated");
        }

        private void BuildScreenFunctionGroups()
        {
            // One group per FX slot, so the screen follows whichever slot is selected.
            foreach (FunctionGroupSpecifier groupSpecifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot))
            {
                FunctionGroup fxFunctions = new FunctionGroup(groupSpecifier.ToFunctionGroupId("FXFunctions"));
                fxFunctions.AddFunction("DSPDeallocated", AssignerFunctionLocation.AudioServer);
                fxFunctions.AddBlankFunctionGroup("FXParams");
                fxFunctions.AddBlankFunctionGroup("FXMultiParams");
            }
        }
    }
}
