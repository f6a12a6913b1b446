/*
 * Registers the front panel's assigner functions for effects strips and effects rack slots, plus
 * legend and selection helpers for rack objects and parametric EQ bands. The strip builder adds
 * name, display and solo bus functions for six numbered strips and two console-wide rack functions
 * to one group. The slot builder walks every rack slot specifier and nests image, input, output
 * and key route groups under a per-slot group. A rack-object event handler registers one legend
 * function chosen by rack type, and the selection builder ties per-band radio selections to
 * per-parameter switch functions whose names must match exactly. The label helper fills the shared
 * s_fxLabelFunctionPanelLabelAdaptors collection with keys 1 to 12.
 */
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class FxGroups : GroupBuilder
    {
        #region Function Group Construction

        #region FxStrip Functions

        /// <summary>
        /// Builds one flat group holding three functions for each of strips 1 to 6 and two
        /// console-level functions, all located on the audio server except the display entries,
        /// which come from CommonFunctionStore.
        /// </summary>
        private void BuildFxStripFunctionGroups()
        {
            var fxStripsGroup = new FunctionGroup(
                "FXStripFunctions",
                AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan,
                1,
                0);

            // Each strip adds its entries in the same order (Name, display, SoloBusAssignment),
            // with the strip number as the third argument and a two-digit label for the display
            // id, so strip 6 pairs regular 6 with "06".
            fxStripsGroup.AddFunction("Name", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 1, 0, AssignerFunctionLocation.AudioServer);
            fxStripsGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("01"));
            fxStripsGroup.AddFunction("SoloBusAssignment", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 1, 0, AssignerFunctionLocation.AudioServer);

            fxStripsGroup.AddFunction("Name", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 2, 0, AssignerFunctionLocation.AudioServer);
            fxStripsGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("02"));
            fxStripsGroup.AddFunction("SoloBusAssignment", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 2, 0, AssignerFunctionLocation.AudioServer);

            fxStripsGroup.AddFunction("Name", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 3, 0, AssignerFunctionLocation.AudioServer);
            fxStripsGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("03"));
            fxStripsGroup.AddFunction("SoloBusAssignment", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 3, 0, AssignerFunctionLocation.AudioServer);

            fxStripsGroup.AddFunction("Name", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 4, 0, AssignerFunctionLocation.AudioServer);
            fxStripsGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("04"));
            fxStripsGroup.AddFunction("SoloBusAssignment", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 4, 0, AssignerFunctionLocation.AudioServer);

            fxStripsGroup.AddFunction("Name", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 5, 0, AssignerFunctionLocation.AudioServer);
            fxStripsGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("05"));
            fxStripsGroup.AddFunction("SoloBusAssignment", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 5, 0, AssignerFunctionLocation.AudioServer);

            fxStripsGroup.AddFunction("Name", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 6, 0, AssignerFunctionLocation.AudioServer);
            fxStripsGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("06"));
            fxStripsGroup.AddFunction("SoloBusAssignment", AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan, 6, 0, AssignerFunctionLocation.AudioServer);

            // Unlike the per-strip entries, these use PerConsole regularity and pass 0 for both
            // numeric arguments.
            fxStripsGroup.AddFunction("FXRackAvailableProcessing", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

            fxStripsGroup.AddFunction("FXTypeDspUsed", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

        }

        #endregion //FXStrip Functions

        #region FxSlot Functions

        /// <summary>
        /// Builds a tree of groups for each rack slot under the top-level "FXSlotsFunctions" group;
        /// every per-slot group id comes from the slot's specifier, so each slot gets its own set
        /// of group names.
        /// </summary>
        private void BuildFxSlotFunctionGroups()
        {
            var groupHelper = new FunctionGroup(
                "FXSlotsFunctions",
                AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan | AssignerRegularity.PerChan,
                1,
                0);

            // One iteration per specifier returned for PerRackSlot; if none are returned, the
            // top-level group stays empty.
            foreach (FunctionGroupSpecifier groupSpecifier in
                GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot))
            {
                // The slot group is attached to the parent before it is filled, and its child
                // groups are attached the same way below.
                FunctionGroup slotGroup = new FunctionGroup(groupSpecifier.ToFunctionGroupId("FXSlotFunction"));
                groupHelper.AddFunctionGroup(slotGroup);
                // The selected-slot function uses the specifier's regularity and regular with
                // location Here, while the content, name and deallocation functions that follow
                // take only a name and the audio server location.
                slotGroup.AddFunction(FxSlotSelectionBlock.GetSelectedFunction("FXSlots", groupSpecifier.Regularity, groupSpecifier.Regular, 0, AssignerFunctionLocation.Here).Id);
                slotGroup.AddFunction("FXSlots.RackElement");
                slotGroup.AddFunction(
                    functionName: "FXRackSlotContent",
                    location: AssignerFunctionLocation.AudioServer);
                slotGroup.AddFunction(
                    functionName: "Name",
                    location: AssignerFunctionLocation.AudioServer);
                slotGroup.AddFunction(
                    functionName: "DSPDeallocated",
                    location: AssignerFunctionLocation.AudioServer);

                // The image group is created with EffectsRackType.NoType and repeats
                // FXRackSlotContent next to EffectIn(), which uses PerRackObject regularity
                // instead of the slot's.
                EffectFunctionGroup slotImageGroup = new EffectFunctionGroup(groupSpecifier.ToFunctionGroupId("FXImageFunctions"), EffectsRackType.NoType);
                slotGroup.AddFunctionGroup(slotImageGroup);
                slotImageGroup.AddFunction(
                    functionName: "FXRackSlotContent",
                    location: AssignerFunctionLocation.AudioServer);
                slotImageGroup.AddFunction("EffectIn()", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

                // The input, output and key groups share one pattern: a route-names function for
                // this slot's regularity and regular, then the display function id for the
                // matching label.
                var inFunc = new FunctionGroup(groupSpecifier.ToFunctionGroupId("InButtonFunctions"));
                slotGroup.AddFunctionGroup(inFunc);
                inFunc.AddFunction("Input Route Names", groupSpecifier.Regularity, groupSpecifier.Regular, 0, AssignerFunctionLocation.AudioServer);
                inFunc.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Input"));

                var outFunc = new FunctionGroup(groupSpecifier.ToFunctionGroupId("OutButtonFunctions"));
                slotGroup.AddFunctionGroup(outFunc);
                outFunc.AddFunction("Output Route Names", groupSpecifier.Regularity, groupSpecifier.Regular, 0, AssignerFunctionLocation.AudioServer);
                outFunc.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Output"));

                var keyFunc = new FunctionGroup(groupSpecifier.ToFunctionGroupId("KeyButtonFunctions"));
                slotGroup.AddFunctionGroup(keyFunc);
                keyFunc.AddFunction("Key Input Route Names", groupSpecifier.Regularity, groupSpecifier.Regular, 0, AssignerFunctionLocation.AudioServer);
                keyFunc.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Key"));
            }
        }

        /// <summary>
        /// Adds one label adaptor per key from 1 to 12, each built with the "FxLabelDetail."
        /// prefix, PerChan regularity and the key as its number.
        /// </summary>
        private void BuildControlHelperFunctions()
        {
            for (var i = 1; i <= 12; i++)
            {
                s_fxLabelFunctionPanelLabelAdaptors.Add(i, new FunctionPanelLabelAdaptor("FxLabelDetail.", AssignerRegularity.PerChan, i));
            }
        }

        /// <summary>
        /// Handles the rack-object builder event by registering at most one legend function for the
        /// inserted rack type, using the regularity and regular carried in the event arguments.
        /// </summary>
        private void BuildEffectsRackObjectHelperFunctions(object sender, InsertRackObjectBuilder.InsertRackObjectBuilderEventArgs eventArgs)
        {
            var rackType = eventArgs.RackType;
            switch (rackType)
            {
                case EffectsRackType.GraphicEQ:
                    // GraphicEQ is matched by the switch itself, before any of the set checks
                    // below run.
                    CommonFunctionStore.GetLegendFunctionId("GraphicEQInputGain", eventArgs.Regularity, eventArgs.Regular, 0, AssignerFunctionLocation.AudioServer);
                    break;
                default:
                    // The checks run in order, so a type that is in both the MEQ and AutoGain sets
                    // only gets the MEQ name plus "InputGain"; an AutoGain type gets its type name
                    // plus "PostGain".
                    if(MEQEffectsRackTypes.Contains(rackType)){
                        CommonFunctionStore.GetLegendFunctionId(GetMEQTypeName(rackType) + "InputGain", eventArgs.Regularity, eventArgs.Regular, 0, AssignerFunctionLocation.AudioServer);
                    } else if (AutoGainEffectsRackTypes.Contains(rackType)){
                        CommonFunctionStore.GetLegendFunctionId(GetAutoGainTypeName(rackType) + "PostGain", eventArgs.Regularity, eventArgs.Regular, 0, AssignerFunctionLocation.AudioServer);
                    } else if(rackType == EffectsRackType.DrawEQ){
                        CommonFunctionStore.GetLegendFunctionId("DrawEQOutputGain", eventArgs.Regularity, eventArgs.Regular, 0, AssignerFunctionLocation.AudioServer);
                    } else if (rackType == EffectsRackType.LissajousPhaseScope){
                        CommonFunctionStore.GetLegendFunctionId("LissajousPhaseScopeReference", eventArgs.Regularity, eventArgs.Regular, 0, AssignerFunctionLocation.AudioServer);
                    } else if (rackType == EffectsRackType.JellyfishPhaseScope){
                        CommonFunctionStore.GetLegendFunctionId("JellyfishPhaseScopeReference", eventArgs.Regularity, eventArgs.Regular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    // A rack type that matches none of the branches registers no legend.
                    break;
            }
        }


        #endregion //FxSlot Functions


        /// <summary>
        /// For each of the two parametric EQ types and each rack slot, creates one radio selection
        /// group per band and then one switch function per parameter that lists every band's
        /// selection for that parameter.
        /// </summary>
        private void BuildGlobalSelectionFunctions()
        {
            // Bands are numbered from 1, so Enumerable.Range(1, bandCount) yields 1 through
            // bandCount in both the radio groups and the switch inputs.
            var baseFrequency = 1;

            foreach (var type in new []{ EffectsRackType.Parametric6EQ, EffectsRackType.ParametricEQ})
            {
                // The type name and band count come from helpers keyed by rack type; the name is
                // embedded in every function and group id built below.
                string typeName = GetParametricEQTypeName(type);
                int bandCount = GetParametricEQNumBands(type);
                    
                foreach (var groupSpecifier in
                    GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot))
                {
                    // For a type named X, band 3 yields group "FXMultiParamsFunctions.X.3" with
                    // "Page" and three choices, SelectXFreq3, SelectXGain3 and SelectXQ3, each
                    // targeting the matching ".Freq", ".Gain" or ".Q" id.
                    foreach (var i in Enumerable.Range(baseFrequency, bandCount))
                    {
                        new RadioGroupSelectionFunctions(
                            groupSpecifier.Regularity,
                            groupSpecifier.Regular,
                            groupSpecifier.Index,
                            "FXMultiParamsFunctions." + typeName + "." + i,
                            "Page",
                            new[] { groupSpecifier },
                            new[]
                            {
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "Select" + typeName + "Freq" + i,
                                    new[] { " " },
                                    "FXMultiParamsFunctions." + typeName + "." + i + ".Freq"
                                ),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "Select" + typeName + "Gain" + i,
                                    new[] { " " },
                                    "FXMultiParamsFunctions." + typeName + "." + i + ".Gain"
                                ),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "Select" + typeName + "Q" + i,
                                    new[] { " " },
                                    "FXMultiParamsFunctions." + typeName + "." + i + ".Q"
                                )
                            }
                        );
                    }

                    // Lists "Select" + typeName + "Freq" + i for every band at location Here with
                    // this slot's regularity, regular and index; these names must match the radio
                    // choices above exactly, or the switch would refer to functions that were
                    // never defined.
                    new AndSwitchFunction(
                        "Select" + typeName + "Freq",
                        groupSpecifier.Regularity,
                        groupSpecifier.Regular,
                        groupSpecifier.Index,
                        new[] { " " },
                        Enumerable.Range(baseFrequency, bandCount).Select(i => new NetworkFunctionId("Select" + typeName + "Freq" + i, groupSpecifier.Regularity, groupSpecifier.Regular, groupSpecifier.Index, AssignerFunctionLocation.Here)).ToArray());

                    // Same construction for the gain selections, so for a type named X the inputs
                    // run SelectXGain1 through SelectXGain(bandCount).
                    new AndSwitchFunction(
                        "Select" + typeName + "Gain",
                        groupSpecifier.Regularity,
                        groupSpecifier.Regular,
                        groupSpecifier.Index,
                        new[] { " " },
                        Enumerable.Range(baseFrequency, bandCount).Select(i => new NetworkFunctionId("Select" + typeName + "Gain" + i, groupSpecifier.Regularity, groupSpecifier.Regular, groupSpecifier.Index, AssignerFunctionLocation.Here)).ToArray());

                    // Same construction for the Q selections; changing the band numbering in one
                    // place without the other would leave the switch ids out of step with the
                    // radio choices.
                    new AndSwitchFunction(
                        "Select" + typeName + "Q",
                        groupSpecifier.Regularity,
                        groupSpecifier.Regular,
                        groupSpecifier.Index,
                        new[] { " " },
                        Enumerable.Range(baseFrequency, bandCount).Select(i => new NetworkFunctionId("Select" + typeName + "Q" + i, groupSpecifier.Regularity, groupSpecifier.Regular, groupSpecifier.Index, AssignerFunctionLocation.Here)).ToArray());
                }
            }
        }

        #endregion Function Group Construction
    }
}
