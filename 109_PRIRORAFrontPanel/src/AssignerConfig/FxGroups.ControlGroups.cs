/*
 * Builds the assigner's FX control and function groups for the front panel as trees of
 * ControlGroup and FunctionGroup objects. Most builders assemble one tree: per-strip bay labels, a
 * flat set of strip controls, per-rack-slot groups with nested image and button subgroups, and
 * console-level DSP functions that live on the audio server. The static MakeParamsSelectFunction
 * creates a group selection function that swaps the FXFunctions group for a params or multi-params
 * group. All selection functions made for the same group specifier share one intercancel set kept
 * in s_paramsSelectionIntercancelSets.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    partial class FxGroups : GroupBuilder
    {
        /// <summary>
        /// Builds one parent group named from the prefix, plus one child group for each strip index
        /// from 1 to 12 inclusive, so the same label layout can be built under different prefixes.
        /// </summary>
        void BuildGlobalFxBayLabelControlGroups(string prefix)
        {
            ControlGroup fxBayLabelsGroup = new ControlGroup(GetControlGroupId(prefix + "FXBayLabels"));
            for (int i = 1; i <= 12; ++i)
            {
                // Each child is keyed PerStrip, with the loop index as its regular value and 0 as
                // its index; for example, i = 3 gives prefix + "FXLabelGroup" at regular 3. All
                // twelve children carry the same four control names, so only the group's regular
                // value tells the strips apart.
                ControlGroup fxRackLabelGroup = new ControlGroup(new ControlGroupId(prefix + "FXLabelGroup", AssignerRegularity.PerStrip, i, 0));
                fxBayLabelsGroup.AddControlGroup(fxRackLabelGroup);

                fxRackLabelGroup.AddControl(prefix + "FXLabel.ExtendedLabelBorder");
                fxRackLabelGroup.AddControl(prefix + "FXLabel.ExtendedLabelName");
                fxRackLabelGroup.AddControl(prefix + "FXLabel.ExtendedLabelValue1");
                fxRackLabelGroup.AddControl(prefix + "FXLabel.ExtendedLabelValue2");
            }
        }

        void BuildFxStripControlGroups()
        {
            // This group has no nested groups; each of the six racks adds its name, number and
            // solo controls in rack order, followed by the list and DSP usage controls.
            ControlGroup fxStripControlsGroup = new ControlGroup(GetControlGroupId("FXStripControls"));
            fxStripControlsGroup.AddControl("FXRack1.RackName");
            fxStripControlsGroup.AddControl("FXRack1.RackNumber");
            fxStripControlsGroup.AddControl("MiscFXSolo1");
            fxStripControlsGroup.AddControl("FXRack2.RackName");
            fxStripControlsGroup.AddControl("FXRack2.RackNumber");
            fxStripControlsGroup.AddControl("MiscFXSolo2");
            fxStripControlsGroup.AddControl("FXRack3.RackName");
            fxStripControlsGroup.AddControl("FXRack3.RackNumber");
            fxStripControlsGroup.AddControl("MiscFXSolo3");
            fxStripControlsGroup.AddControl("FXRack4.RackName");
            fxStripControlsGroup.AddControl("FXRack4.RackNumber");
            fxStripControlsGroup.AddControl("MiscFXSolo4");
            fxStripControlsGroup.AddControl("FXRack5.RackName");
            fxStripControlsGroup.AddControl("FXRack5.RackNumber");
            fxStripControlsGroup.AddControl("MiscFXSolo5");
            fxStripControlsGroup.AddControl("FXRack6.RackName");
            fxStripControlsGroup.AddControl("FXRack6.RackNumber");
            fxStripControlsGroup.AddControl("MiscFXSolo6");
            fxStripControlsGroup.AddControl("FXList");
            fxStripControlsGroup.AddControl("PerEffectTypeDspUsage");
        }

        void BuildFxSlotControlGroups()
        {
            ControlGroup fxSlotsGroup = new ControlGroup(GetControlGroupId("FXSlots"));
            // The slot range comes from AssignerRegularityHelper for PerRackSlot, so the number of
            // slots follows that helper and not a literal written here.
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.PerRackSlot); i <= AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot); ++i)
            {
                // The slot group and its four nested subgroups all use the same PerRackSlot
                // regular value i, which keeps every control in a slot aligned with that slot.
                ControlGroup fxSlotGroup = new ControlGroup("FXSlot", AssignerRegularity.PerRackSlot, i, 0);
                fxSlotsGroup.AddControlGroup(fxSlotGroup);

                // Common FX Slot items.
                fxSlotGroup.AddControl("FXSlotSelect");
                fxSlotGroup.AddControl("FXSlotNo");
                fxSlotGroup.AddControl("FXLabel");
                fxSlotGroup.AddControl("FXName");
                fxSlotGroup.AddControl("DSPDeallocated");

                // FXImage groups.
                ControlGroup fxSlotImageGroup = new ControlGroup("FXImage", AssignerRegularity.PerRackSlot, i, 0);
                fxSlotGroup.AddControlGroup(fxSlotImageGroup);
                fxSlotImageGroup.AddControl("FXImage.SelectedFX");
                fxSlotImageGroup.AddControl("FXImage.FxOnOff");

                // InButton groups.
                ControlGroup inButtonGroup = new ControlGroup("InButton", AssignerRegularity.PerRackSlot, i, 0);
                fxSlotGroup.AddControlGroup(inButtonGroup);
                inButtonGroup.AddControl("InButton.OnOffLedLabel");
                inButtonGroup.AddControl("InButton.ButtonName");

                // OutButton groups.
                ControlGroup outButtonGroup = new ControlGroup("OutButton", AssignerRegularity.PerRackSlot, i, 0);
                fxSlotGroup.AddControlGroup(outButtonGroup);
                outButtonGroup.AddControl("OutButton.OnOffLedLabel");
                outButtonGroup.AddControl("OutButton.ButtonName");

                // KeyButton groups.
                ControlGroup keyButtonGroup = new ControlGroup("KeyButton", AssignerRegularity.PerRackSlot, i, 0);
                fxSlotGroup.AddControlGroup(keyButtonGroup);
                keyButtonGroup.AddControl("KeyButton.OnOffLedLabel");
                keyButtonGroup.AddControl("KeyButton.ButtonName");
            }
        }

        void BuildOverallDspFunctionGroups()
        {
            // The group and all five of its functions are PerConsole with regular and index 0, and
            // each function is placed at AssignerFunctionLocation.AudioServer.
            FunctionGroup overallDspFunctionsGroup = new FunctionGroup("FXOverallDspFunctions", AssignerRegularity.PerConsole, 0, 0);

            overallDspFunctionsGroup.AddFunction("FXRackMaxSlotsAllowedInUse", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            overallDspFunctionsGroup.AddFunction("FXRackMaxSlotsAllowedDsp", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            overallDspFunctionsGroup.AddFunction("FXRackNumSlotsInUse", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            overallDspFunctionsGroup.AddFunction("FXRackNumSlotsWithDsp", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            overallDspFunctionsGroup.AddFunction("FXRackDspUsed", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        static FunctionId GetParamsSelectFunctionId(FunctionGroupSpecifier groupSpecifier, string fxParamsGroupName, string fxMultiParamsGroupName)
        {
            // The name joins both group names; for example, "A" and "B" give "FXGroupsSelect.A.B".
            // The regularity, regular value and index are copied from the specifier.
            return new FunctionId($"FXGroupsSelect.{fxParamsGroupName}.{fxMultiParamsGroupName}", groupSpecifier.Regularity, groupSpecifier.Regular, groupSpecifier.Index);
        }

        public static FunctionId MakeParamsSelectFunction(FunctionGroupSpecifier groupSpecifier, string fxParamsGroupName, string fxMultiParamsGroupName)
        {
            GroupSelectionFunctionIntercancelSet intercancelSet;
            // Intercancel sets are created lazily, one per group specifier, so every selection
            // function built for the same specifier receives the same set instance.
            if (!s_paramsSelectionIntercancelSets.TryGetValue(groupSpecifier, out intercancelSet))
            {
                intercancelSet = new GroupSelectionFunctionIntercancelSet();
                s_paramsSelectionIntercancelSets.Add(groupSpecifier, intercancelSet);
            }

            FunctionId functionId = GetParamsSelectFunctionId(groupSpecifier, fxParamsGroupName, fxMultiParamsGroupName);
            GroupSelectionFunction groupSelectionFunction = new GroupSelectionFunction(
                functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, s_fxParamsSelectLegends, intercancelSet);

            // Both swaps replace the same FXFunctions group id: "FXParams" swaps in the params
            // group and "FXMultiParams" swaps in the multi-params group, with all ids derived from
            // one specifier.
            groupSelectionFunction.FunctionGroupSwapper.AddGroup("FXParams", groupSpecifier.ToFunctionGroupId("FXFunctions"), groupSpecifier.ToFunctionGroupId(fxParamsGroupName));
            groupSelectionFunction.FunctionGroupSwapper.AddGroup("FXMultiParams", groupSpecifier.ToFunctionGroupId("FXFunctions"), groupSpecifier.ToFunctionGroupId(fxMultiParamsGroupName));

            // Only the id is returned. It is built by the same helper that named the function, so
            // it matches that function's name, regularity, regular value and index.
            return functionId;
        }
    }
}
