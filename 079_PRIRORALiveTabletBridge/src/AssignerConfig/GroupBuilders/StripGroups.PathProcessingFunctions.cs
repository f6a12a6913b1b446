/*
 * Builds, for every path specifier drawn from the layerable path regularities, the tree of
 * function groups behind a path's processing views. The tree holds header and fader controls,
 * insert contexts, bypass toggles, the full EQ, dynamics, aux and stem send selection, master bus
 * routing, pan, VCA and mute group details, delay, all-pass, input details and EQ band resets.
 * Each optional feature is looked up in PathRegularityConfig, and when a regularity lacks it,
 * placeholder functions or blank groups of the same shape take its place, so the children that
 * follow keep their positions. Paging functions and several function ids come from instance fields
 * set elsewhere in the class. One static blank EQ group is created on first use and shared by
 * every path without EQ.
 */
using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.GraphicsAssignerLib.Functions;

namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    internal partial class StripGroups : GroupBuilder
    {
        /// <summary>
        /// Appends children in a fixed order, and the order is the layout. Nearly every optional
        /// branch adds as many slots in its else case as in its then case. A change to the count on
        /// one side moves every later child of that group for the affected regularities, so keep
        /// both sides the same length.
        /// </summary>
        private void BuildPathProcessingFunctionGroup()
        {
            // SelectMany flattens the specifiers of all regularities into one sequence, so the
            // loop body runs once per specifier, not once per regularity, and a regularity that
            // yields several specifiers gets several trees. An empty list of regularities builds
            // nothing.
            var allPathFunctionSpecifiers = PathRegularityConfig.AllLayerablePathRegularities.SelectMany(curRegularity => GroupBuilder.GetFunctionGroupSpecifiers(curRegularity));
            foreach (var specifier in allPathFunctionSpecifiers)
            {
                // The regularity drives every PathRegularityConfig query below, and the regular is
                // passed only to the number display and the insert effect type function.
                var regularity = specifier.Regularity;
                var regular = specifier.Regular;
                // A slave regularity is replaced by its master only for the label text on the next
                // lines, so slave paths show their master's label. Every feature check below still
                // uses the slave regularity itself.
                var dataConfigRegularity = regularity.IsSlaveRegularity() ? AssignerRegularityHelper.GetMasterRegularity(regularity) : regularity;
                // Read only when the small screen EQ group is built, where it chooses between the
                // "In/Activate" and "In" forms of the EQ and filter switch ids.
                var hasActivate = PathRegularityConfig.HasBlockActivate(regularity);
                // The display id comes from the label of the master regularity for slave paths, so
                // a slave and its master share the same display function id. The same id is reused
                // in the fader control group further down.
                var custoDisplayText = CommonFunctionStore.GetDisplayFunctionId(AssignerRegularityHelper.Label(dataConfigRegularity));
                // In .NET formatting, "{0:000}" zero-pads a number to at least three digits, so a
                // value of 7 would read "007" and 123 stays "123". This id is also reused in the
                // fader control group.
                var pathRegularExpanding = CommonTempestFunctionStore.GetRegularFormatDisplayFunction(regularity, regular, "{0:000}", false);

                // The header slots are ordered: tablet lock, label display, regular number
                // display, then PathLabel from the audio server. The group id is the specifier
                // combined with PathProcessingFunctionGroupName.
                var pathProcessingGroup = new FunctionGroup(specifier.ToFunctionGroupId(PathProcessingFunctionGroupName))
                    .AddFunction(m_tabletLockFunctionId)
                    .AddFunction(custoDisplayText)
                    .AddFunction(pathRegularExpanding).AddFunction("PathLabel", AssignerFunctionLocation.AudioServer);

                // Only a formatted path that is not a slave gets FormatShortName. Every other path
                // gets one placeholder, which keeps PathColourLed in the same slot for all paths.
                // The fader control group repeats this exact condition further down.
                if(PathRegularityConfig.IsFormattedPath(specifier.Regularity) && !specifier.Regularity.IsSlaveRegularity())
                {
                    pathProcessingGroup.AddFunction("FormatShortName", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathProcessingGroup.AddFunction(NoFunctionId);
                }
                
                // Added whether or not FormatShortName was, so the colour LED always sits in the
                // sixth slot of the header.
                pathProcessingGroup.AddFunction("PathColourLed", AssignerFunctionLocation.AudioServer);

                // Runs twice, for insert contexts A and B. Each pass nests two groups,
                // InsertContextFunctions.InsertA holding InsertContextAFXImage and then the same
                // for B, and the letter becomes part of the group ids and the function names.
                foreach(var insertContext in new[] {"A","B"})
                {
                    // The context group is added to the path group before it is filled, so the
                    // context groups come right after the header functions, A first and B second.
                    var insertContextGroup = new FunctionGroup(specifier.ToFunctionGroupId($"InsertContextFunctions.Insert{insertContext}"));
                    pathProcessingGroup.AddFunctionGroup(insertContextGroup);

                    var insertContextFXGroup = new FunctionGroup(specifier.ToFunctionGroupId($"InsertContext{insertContext}FXImage"));
                    insertContextGroup.AddFunctionGroup(insertContextFXGroup);

                    // With two inserts, the FX image group gets an effect type function and the
                    // rack slot for that context. Without them it gets two placeholders, so each
                    // FX image group always has two slots.
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        // A new InsertEffectTypeFunction is built here with 0 and the context
                        // letter, and only its Id is added. The object is not kept by this method.
                        insertContextFXGroup.AddFunction(new InsertEffectTypeFunction($"InsertEffectType.{insertContext}", regularity, regular, 0, insertContext).Id);
                        insertContextFXGroup.AddFunction($"InsertRackSlot{insertContext}", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        insertContextFXGroup.AddFunction(NoFunctionId);
                        insertContextFXGroup.AddFunction(NoFunctionId);
                    }
                }

                // Holds the fader strip controls in this order: label, fader gain, colour LED,
                // meter, label display, number display, mute, solo, one always-empty slot and
                // format short name. That makes ten slots in every case.
                var pathFaderControlFunctions = new FunctionGroup(specifier.ToFunctionGroupId($"PathFaderControlFunctions"));
                pathProcessingGroup.AddFunctionGroup(pathFaderControlFunctions);
                pathFaderControlFunctions.AddFunction("PathLabel", AssignerFunctionLocation.AudioServer);
                pathFaderControlFunctions.AddFunction("FaderGain", AssignerFunctionLocation.AudioServer);
                pathFaderControlFunctions.AddFunction("PathColourLed", AssignerFunctionLocation.AudioServer);

                // The meter check passes true as its second argument. Either branch adds exactly
                // one slot, so the display functions after it stay at the same positions.
                if (PathRegularityConfig.HasMeter(specifier.Regularity, true))
                {
                    pathFaderControlFunctions.AddFunction("Meter", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathFaderControlFunctions.AddFunction(NoFunctionId);
                }

                // These are the same two display ids the header used, so the header and the fader
                // group show the same label and number text.
                pathFaderControlFunctions.AddFunction(custoDisplayText);
                pathFaderControlFunctions.AddFunction(pathRegularExpanding);
                pathFaderControlFunctions.AddFunction("FaderMute", AssignerFunctionLocation.AudioServer);

                if (PathRegularityConfig.HasSolo(regularity))
                {
                    // Solo is the only control in this group asked here, where the bridge makes it;
                    // the other controls are the audio server's.
                    pathFaderControlFunctions.AddFunction("Momentary.Solo", location: AssignerFunctionLocation.Here);
                }
                else
                {
                    // Paths without solo get one placeholder, so the always-empty slot and format
                    // short name that follow keep their positions.
                    pathFaderControlFunctions.AddFunction(NoFunctionId);
                }
                
                // Added for every path, whatever its features, so this position in the fader group
                // is always empty.
                pathFaderControlFunctions.AddFunction(NoFunctionId);

                // The same formatted, non-slave test as the header. Keep the two in step if either
                // changes.
                if (PathRegularityConfig.IsFormattedPath(specifier.Regularity) && !specifier.Regularity.IsSlaveRegularity())
                {
                    pathFaderControlFunctions.AddFunction("FormatShortName", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathFaderControlFunctions.AddFunction(NoFunctionId);
                }

                // With EQ, two one-function groups are added, EQ bypass and then filter bypass.
                // Without EQ, two blank groups keep the children that follow at the same indices.
                if (PathRegularityConfig.HasEQ(regularity))
                {
                    var eqBypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassEQFunctions"));
                    pathProcessingGroup.AddFunctionGroup(eqBypassFunctionGroup);
                    eqBypassFunctionGroup.AddFunction("EQIn", AssignerFunctionLocation.AudioServer);

                    var filterBypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassFilterFunctions"));
                    pathProcessingGroup.AddFunctionGroup(filterBypassFunctionGroup);
                    filterBypassFunctionGroup.AddFunction("FilterIn", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                    pathProcessingGroup.AddBlankFunctionGroup();
                }

                // Dynamics paths get a compressor bypass group and a gate bypass group. Other
                // paths get two blank groups in their place.
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    var compBypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassCompFunctions"));
                    pathProcessingGroup.AddFunctionGroup(compBypassFunctionGroup);
                    compBypassFunctionGroup.AddFunction("CompIn", AssignerFunctionLocation.AudioServer);

                    var gateBypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassGateFunctions"));
                    pathProcessingGroup.AddFunctionGroup(gateBypassFunctionGroup);
                    gateBypassFunctionGroup.AddFunction("GateIn", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                    pathProcessingGroup.AddBlankFunctionGroup();
                }

                // Delay bypass takes one child slot, or one blank group when the path has no
                // delay.
                if(PathRegularityConfig.HasDelay(regularity))
                {
                    var delayBypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassDelayFunctions"));
                    pathProcessingGroup.AddFunctionGroup(delayBypassFunctionGroup);
                    delayBypassFunctionGroup.AddFunction("DelayIn", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }

                // All-pass bypass likewise takes exactly one child slot, either a group holding
                // AllPassIn or a blank group.
                if(PathRegularityConfig.HasAllPass(regularity))
                {
                    var delayBypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassAllPassFunctions"));
                    pathProcessingGroup.AddFunctionGroup(delayBypassFunctionGroup);
                    delayBypassFunctionGroup.AddFunction("AllPassIn", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }

                // Insert A and insert B bypass groups come last among the bypass groups. Paths
                // with fewer than two inserts get two blanks instead.
                if (PathRegularityConfig.HasTwoInserts(regularity))
                {
                    var insertABypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassInsertAFunctions"));
                    pathProcessingGroup.AddFunctionGroup(insertABypassFunctionGroup);
                    insertABypassFunctionGroup.AddFunction("InsertInA", AssignerFunctionLocation.AudioServer);
                    var insertBBypassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("BypassInsertBFunctions"));
                    pathProcessingGroup.AddFunctionGroup(insertBBypassFunctionGroup);
                    insertBBypassFunctionGroup.AddFunction("InsertInB", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                    pathProcessingGroup.AddBlankFunctionGroup();
                }

                //A group of blank functions so that Small Screen User Vars can be contiguous
                if (!PathRegularityConfig.HasEQ(regularity))
                {
                    // Created only the first time a path without EQ reaches this point, and kept
                    // in a static field. Every later path without EQ reuses the same instance,
                    // including paths built by later calls, as long as the field stays set.
                    if (s_blankFullEQFunctionGroup == null)
                    {
                        // This shared group is PerConsole with both numeric arguments 0. Its id is
                        // the fixed string "BlankBayFullEQFunctions" and is not built from the
                        // specifier, because one instance serves every path.
                        s_blankFullEQFunctionGroup = new FunctionGroup("BlankBayFullEQFunctions", AssignerRegularity.PerConsole, 0, 0);
                        //Filter In/Activate and EQ In/Activate
                        for (var count = 0; count < 2; count++)
                        {
                            // The five loops give 2 + 20 + 8 = 30 placeholder functions and 4 + 1
                            // = 5 blank groups. That matches the 30 functions and 5 child groups
                            // that the small screen EQ group gets below.
                            s_blankFullEQFunctionGroup.AddFunction(NoFunctionId);
                        }
                        //20 EQ band controls
                        for (var count = 0; count < 20; count++)
                        {
                            s_blankFullEQFunctionGroup.AddFunction(NoFunctionId);
                        }
                        //8 Filter controls
                        for (var count = 0; count < 8; count++)
                        {
                            s_blankFullEQFunctionGroup.AddFunction(NoFunctionId);
                        }
                        //4 EQ band graphs
                        for (var count = 0; count < 4; count++)
                        {
                            s_blankFullEQFunctionGroup.AddBlankFunctionGroup();
                        }
                        //1 Filter band graph
                        s_blankFullEQFunctionGroup.AddBlankFunctionGroup();
                    }
                    // Adds the shared instance, not a copy of it, so any change made to it through
                    // one parent is seen through every parent that holds it.
                    pathProcessingGroup.AddFunctionGroup(s_blankFullEQFunctionGroup);

                }
                // This test is the complement of the one above, so each path gets exactly one of
                // the two EQ groups at this position.
                if (PathRegularityConfig.HasEQ(regularity))
                {
                    // Filled in this order: two switch functions, 20 band functions, 8 filter
                    // functions, then four band label groups and one type picker group.
                    var fullEQSmallScreenFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("SmallScreenFullEQFunctions"));
                    pathProcessingGroup.AddFunctionGroup(fullEQSmallScreenFunctionGroup);



                    foreach (var eqOrFilterName in new[] {"EQ","Filter"})
                    {

                            // When hasActivate is true the ids are "EQIn/Activate" and then
                            // "FilterIn/Activate". When it is false they are "EQIn" and
                            // "FilterIn". These two functions match the first two placeholders of
                            // the blank group.
                            fullEQSmallScreenFunctionGroup.AddFunction(eqOrFilterName + (hasActivate ? @"In/Activate" : "In"), AssignerFunctionLocation.AudioServer);
                    }


                    // There are 5 functions per band across 4 bands, which makes 20 slots. The
                    // index is the band number and is 1-based.
                    for (int bandIndex = 1; bandIndex <= 4; bandIndex++)
                    {
                        fullEQSmallScreenFunctionGroup.AddFunction("EQGraph", index: bandIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunction("EQFreq", index: bandIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunction("EQGain", index: bandIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunction("EQQ", index: bandIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunction("EQSectionReset", index: bandIndex, location: AssignerFunctionLocation.AudioServer);
                    }

                    // Two filters with four functions each add 8 slots. The filter frequency id
                    // appears twice in each pass, and each occurrence takes its own slot, so the
                    // total matches the 8 filter placeholders.
                    for (int filterTypeIndex = 1; filterTypeIndex <= 2; filterTypeIndex++)
                    {
                        fullEQSmallScreenFunctionGroup.AddFunction("FilterGraph", index: filterTypeIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunction("FilterFreq", index: filterTypeIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunction("FilterSectionReset", index: filterTypeIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunction("FilterFreq", index: filterTypeIndex, location: AssignerFunctionLocation.AudioServer);
                    }

                    //4 x band function groups (columns of objects in the user var) that will receive the gain, freq, and Q controls for each band
                    //this is so that the aspect ratio of each control group is closer to square, to ensure that the Shortnames in the user controls can fit inside the outlines
                    for (int eqBandIndex = 1; eqBandIndex <= 4; eqBandIndex++)
                    {
                        // The ids end in ".1" through ".4", taken from the band index. Each group
                        // holds the band's frequency, gain and Q at that 1-based index, and the
                        // four groups become the first four child groups of the small screen EQ
                        // group.
                        var oneEQBandLabelFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId($"SmallScreenFullEQLabelFunctions.{eqBandIndex.ToString()}"));
                        oneEQBandLabelFunctionGroup.AddFunction("EQFreq", index: eqBandIndex, location: AssignerFunctionLocation.AudioServer);
                        oneEQBandLabelFunctionGroup.AddFunction("EQGain", index: eqBandIndex, location: AssignerFunctionLocation.AudioServer);
                        oneEQBandLabelFunctionGroup.AddFunction("EQQ", index: eqBandIndex, location: AssignerFunctionLocation.AudioServer);
                        fullEQSmallScreenFunctionGroup.AddFunctionGroup(oneEQBandLabelFunctionGroup);
                    }

                    // Holds 22 functions in total. First come four band type labels, then three
                    // type choices for each EQ band, then three slopes for each of the two
                    // filters, and the index names the band or filter.
                    var eqTypeFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("FilterTypePickerFunctions"));
                    for (int eqBandIndex = 1; eqBandIndex <= 4; eqBandIndex++)
                    {
                        eqTypeFunctionGroup.AddFunction("EQTypeLabel", index: eqBandIndex, location: AssignerFunctionLocation.AudioServer);
                    }
                    // Band 1 offers low shelf, constant Q and parametric. Bands 2 and 3 offer
                    // constant Q, parametric and notch. Band 4 offers high shelf, constant Q and
                    // parametric. Filter 1 offers high-pass at 24, 18 and 12 dB, and filter 2
                    // offers low-pass at the same three slopes.
                    eqTypeFunctionGroup.AddFunction("EQTypeLowShelve", index: 1, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeConstantQ", index: 1, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeParametric", index: 1, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeConstantQ", index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeParametric", index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeNotch", index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeConstantQ", index: 3, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeParametric", index: 3, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeNotch", index: 3, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeHighShelve", index: 4, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeConstantQ", index: 4, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("EQTypeParametric", index: 4, location: AssignerFunctionLocation.AudioServer)

                        .AddFunction("FilterTypeHighPass24dB", index: 1, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("FilterTypeHighPass18dB", index: 1, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("FilterTypeHighPass12dB", index: 1, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("FilterTypeLowPass24dB", index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("FilterTypeLowPass18dB", index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("FilterTypeLowPass12dB", index: 2, location: AssignerFunctionLocation.AudioServer);



                    // Added after the four band label groups, so it is the fifth child group. That
                    // matches the fifth blank group in the shared blank EQ group.
                    fullEQSmallScreenFunctionGroup.AddFunctionGroup(eqTypeFunctionGroup);
                }

                // This position holds either one blank group or the compressor and gate group,
                // never both.
                if (!PathRegularityConfig.HasDynamics(regularity))
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }
                else
                {
                    // The group gets 52 functions in this order. Several ids, for example the
                    // attack, release, threshold, filter frequency, makeup gain and output mix
                    // controls, appear at two positions. Each occurrence is a separate slot, so
                    // removing a repeat shifts every slot after it.
                    var compAndGateFunctions = new FunctionGroup(specifier.ToFunctionGroupId("CompGateFunctions"));
                    pathProcessingGroup.AddFunctionGroup(compAndGateFunctions);
                    compAndGateFunctions.AddFunction("CompReset", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateReset", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompAutoMakeupGain", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompMeter", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateStatusMeter", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateIn", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompExternalSidechain", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateExternalSidechain", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompFiltIn", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateFiltIn", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompAttackTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompReleaseTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompHoldoffTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateAttackTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateReleaseTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateHoldoffTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompThreshold", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompKnee", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompRatio", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateThreshold", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateKnee", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateRange", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompMomentaryKeySolo", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompEnableWarmth", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateMomentaryKeySolo", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateExpand", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompAttackTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompReleaseTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompHoldoffTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateAttackTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateReleaseTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateHoldoffTime", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompThreshold", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompKnee", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompRatio", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateThreshold", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateKnee", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateRange", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateSlope", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompHPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompHPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompLPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompLPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateHPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateHPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateLPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateLPFFrequency", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompMakeupGain", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompMakeupGain", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompOutputMix", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("CompOutputMix", AssignerFunctionLocation.AudioServer);
                    compAndGateFunctions.AddFunction("GateDuckMode", AssignerFunctionLocation.AudioServer);
                }

                var outputToBusBusDetailFunctionsName = "AuxDetailsFunctions";

                // The aux detail group is created and added for every path. Only the extra name
                // argument and the gain and pan groups built by MakeBusGainAndPanGroups depend on
                // aux routing.
                var auxDetailsFunctions = new FunctionGroup(specifier.ToFunctionGroupId(outputToBusBusDetailFunctionsName));

                // The routing check passes true as its second argument. The same check gates the
                // aux select functions below.
                if(PathRegularityConfig.RoutesToAuxes(regularity, true))
                {
                    pathProcessingGroup.AddFunctionGroup(auxDetailsFunctions, "AuxDetailsPerAux");
                    // Builds the per-aux gain and pan groups for this specifier, paged by
                    // AuxPagingFunction.
                    MakeBusGainAndPanGroups(specifier, AssignerRegularity.PerAux, AuxPagingFunction);
                }
                else
                {
                    pathProcessingGroup.AddFunctionGroup(auxDetailsFunctions);
                }

                // The loop runs from 1 to the count inclusive, so the aux detail group always gets
                // exactly s_numBusControls[PerAux] blank groups, in the routed case as well. A
                // count of 8, for example, gives 8 blanks, and a count of 0 leaves the group
                // empty.
                for (var blankIndex = 1; blankIndex <= s_numBusControls[AssignerRegularity.PerAux]; blankIndex++)
                {
                    auxDetailsFunctions.AddBlankFunctionGroup();
                }

                var auxSelectFunctionsName = "AuxSelectFunctions";

                // The select group is added for every path, so its position never depends on
                // routing. Only its contents do.
                var auxSelectFunctions = new FunctionGroup(specifier.ToFunctionGroupId(auxSelectFunctionsName));

                pathProcessingGroup.AddFunctionGroup(auxSelectFunctions);

                // A routed path gets 13 functions: gain, six pan slots, paging, the full and dry
                // bus pages functions, the full and dry max path counts, and the display. Paths
                // that do not route to auxes get 13 placeholders, so both shapes match.
                if(PathRegularityConfig.RoutesToAuxes(regularity, true))
                {
                    auxSelectFunctions.AddFunction("SelectAuxGain", AssignerRegularity.PerConsole);
                    // The six pan controls, or six placeholders, fill slots 2 to 7 whether or not
                    // the path has crosspoint pan to auxes.
                    if(PathRegularityConfig.HasCrosspointPanControlToBusRegularity(regularity, AssignerRegularity.PerAux))
                    {
                        auxSelectFunctions.AddFunction("SelectAuxPan", AssignerRegularity.PerConsole);
                        auxSelectFunctions.AddFunction("SelectAuxDivergence", AssignerRegularity.PerConsole);
                        auxSelectFunctions.AddFunction("SelectAuxWidth", AssignerRegularity.PerConsole);
                        auxSelectFunctions.AddFunction("SelectAuxFrontRearPan", AssignerRegularity.PerConsole);
                        auxSelectFunctions.AddFunction("SelectAuxDepth", AssignerRegularity.PerConsole);
                        auxSelectFunctions.AddFunction("SelectAuxLFEGain", AssignerRegularity.PerConsole);
                    }
                    else
                    {
                        auxSelectFunctions.AddFunction(NoFunctionId);
                        auxSelectFunctions.AddFunction(NoFunctionId);
                        auxSelectFunctions.AddFunction(NoFunctionId);
                        auxSelectFunctions.AddFunction(NoFunctionId);
                        auxSelectFunctions.AddFunction(NoFunctionId);
                        auxSelectFunctions.AddFunction(NoFunctionId);
                    }
                    auxSelectFunctions.AddFunction("TabletAuxPaging", AssignerRegularity.PerConsole);

                    // Full and dry page functions come in pairs here and in the max path counts
                    // below, full first and dry second.
                    auxSelectFunctions.AddFunction(m_auxBusPagesFunction.Id);
                    auxSelectFunctions.AddFunction(m_dryAuxBusPagesFunction.Id);

                    auxSelectFunctions.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerAux));
                    auxSelectFunctions.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerDryAux));

                    // The display is built with two texts, one for full and one for dry sends, and
                    // the colour type is NotSet.
                    auxSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Aux Sends", LedColourType.NotSet, "Dry Aux Sends"));
                }
                else
                {
                    // Thirteen placeholders, one for each function a routed path gets above.
                    // Adding or removing a select function needs the same change here.
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                    auxSelectFunctions.AddFunction(NoFunctionId);
                }

                var outputToStemBusDetailFunctionsName = "StemDetailsFunctions";

                var stemDetailsFunctions = new FunctionGroup(specifier.ToFunctionGroupId(outputToStemBusDetailFunctionsName));

                // Stem routing mirrors the aux case, including the true argument, the extra group
                // name and the gain and pan groups paged by StemPagingFunction.
                if(PathRegularityConfig.RoutesToStems(regularity, true))
                {
                    pathProcessingGroup.AddFunctionGroup(stemDetailsFunctions, "StemDetailsPerStem");
                    MakeBusGainAndPanGroups(specifier, AssignerRegularity.PerStem, StemPagingFunction);
                }
                else
                {
                    pathProcessingGroup.AddFunctionGroup(stemDetailsFunctions);
                }
                // As with auxes, the stem detail group always gets s_numBusControls[PerStem] blank
                // groups, whether or not the path routes to stems.
                for (var blankIndex = 1; blankIndex <= s_numBusControls[AssignerRegularity.PerStem]; blankIndex++)
                {
                    stemDetailsFunctions.AddBlankFunctionGroup();
                }

                var stemSelectFunctionsName = "StemSelectFunctions";

                var stemSelectFunctions = new FunctionGroup(specifier.ToFunctionGroupId(stemSelectFunctionsName));

                pathProcessingGroup.AddFunctionGroup(stemSelectFunctions);

                // Stem select functions follow the same 13-slot pattern as aux select: gain, six
                // pan slots, paging, full and dry pages, full and dry max counts, and display.
                if(PathRegularityConfig.RoutesToStems(regularity, true))
                {
                    stemSelectFunctions.AddFunction("SelectStemGain", AssignerRegularity.PerConsole);
                    if(PathRegularityConfig.HasCrosspointPanControlToBusRegularity(regularity, AssignerRegularity.PerStem))
                    {
                        stemSelectFunctions.AddFunction("SelectStemPan", AssignerRegularity.PerConsole);
                        stemSelectFunctions.AddFunction("SelectStemDivergence", AssignerRegularity.PerConsole);
                        stemSelectFunctions.AddFunction("SelectStemWidth", AssignerRegularity.PerConsole);
                        stemSelectFunctions.AddFunction("SelectStemFrontRearPan", AssignerRegularity.PerConsole);
                        stemSelectFunctions.AddFunction("SelectStemDepth", AssignerRegularity.PerConsole);
                        stemSelectFunctions.AddFunction("SelectStemLFEGain", AssignerRegularity.PerConsole);
                    }
                    else
                    {
                        stemSelectFunctions.AddFunction(NoFunctionId);
                        stemSelectFunctions.AddFunction(NoFunctionId);
                        stemSelectFunctions.AddFunction(NoFunctionId);
                        stemSelectFunctions.AddFunction(NoFunctionId);
                        stemSelectFunctions.AddFunction(NoFunctionId);
                        stemSelectFunctions.AddFunction(NoFunctionId);
                    }
                    stemSelectFunctions.AddFunction("TabletStemPaging", AssignerRegularity.PerConsole);

                    stemSelectFunctions.AddFunction(m_stemBusPagesFunction.Id);
                    stemSelectFunctions.AddFunction(m_dryStemBusPagesFunction.Id);

                    stemSelectFunctions.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerStem));
                    stemSelectFunctions.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerDryStem));

                    stemSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Stem Sends", LedColourType.NotSet, "Dry Stem Sends"));
                }
                else
                {
                    // Thirteen placeholders to match the 13 stem select functions of a routed
                    // path.
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                    stemSelectFunctions.AddFunction(NoFunctionId);
                }

                // Adds one detail group per entry of m_masterRgularities, each with exactly
                // s_numMasterControls[busRegularity] child slots. So the total number of children
                // here depends only on those counts and not on the path's routing.
                foreach (var busRegularity in m_masterRgularities)
                {
                    var busRegularityName = busRegularity.ToString();
                    var numBusControls = s_numMasterControls[busRegularity];

                    // Computed once per bus regularity and reused for every slot, so a bus type is
                    // either routed in all of its slots or blank in all of them.
                    var routesToRegularityBusses = PathRegularityConfig.RoutesToBusRegularity(regularity, busRegularity);

                    // The bus regularity's name is appended to "AuxDetailsFunctions." so that each
                    // bus type gets a distinct group id.
                    var outputToBusBusDetailFunctions = new FunctionGroup(specifier.ToFunctionGroupId($"AuxDetailsFunctions.{busRegularityName}"));

                    pathProcessingGroup.AddFunctionGroup(outputToBusBusDetailFunctions);

                    for (var groupIndex = 0; groupIndex < numBusControls; groupIndex++)
                    {
                        if (routesToRegularityBusses)
                        {
                            // Each slot is a paged group whose id carries the bus regularity and
                            // the slot index. It is paged by that regularity's entry in
                            // m_masterPagingFunctions.
                            var auxDetailOutputToBusFunctions = new BusPageFunctionGroup(specifier.ToFunctionGroupId($"BDFunctions.{busRegularity.ToString()}", groupIndex), m_masterPagingFunctions[busRegularity]);

                            outputToBusBusDetailFunctions.AddFunctionGroup(auxDetailOutputToBusFunctions);
                            // The route takes the paged bus's regularity into its name and the bus
                            // as its index.
                            auxDetailOutputToBusFunctions.AddFunction("RouteIn", index: BusPageFunctionGroup.ReplaceIndexAndPrefixName, location: AssignerFunctionLocation.AudioServer);
                            // The -1 argument is passed to these functions as it stands.
                            auxDetailOutputToBusFunctions.AddFunction("PathLabel", default(AssignerRegularity), -1, location: AssignerFunctionLocation.AudioServer);
                            // Like PathLabel just above, FormatName is added with the default
                            // regularity and -1, and each slot ends up with three functions:
                            // route, label and format name.
                            auxDetailOutputToBusFunctions.AddFunction("FormatName", default(AssignerRegularity), -1, location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            // A blank group keeps the slot count at numBusControls for bus types
                            // the path does not route to.
                            outputToBusBusDetailFunctions.AddBlankFunctionGroup();
                        }
                    }
                }

                var masterPathType = AssignerRegularity.PerMaster;

                // Routing to PerMaster is checked separately from the loop above, and the answer
                // decides whether the single paged group below is built.
                var routesToMasterBusses = PathRegularityConfig.RoutesToBusRegularity(regularity, masterPathType);

                // Always added, so the master bus details group holds its position even for paths
                // that do not route to masters.
                var masterBusDetailFunctions = new FunctionGroup(specifier.ToFunctionGroupId( $"BusDetails{masterPathType.ToString()}"));

                pathProcessingGroup.AddFunctionGroup(masterBusDetailFunctions);

                if (routesToMasterBusses)
                {
                    // A single paged group with slot index 0, paged by MasterSinglePagingFunction,
                    // rather than one group per bus.
                    var busFunctionGroup = new BusPageFunctionGroup(specifier.ToFunctionGroupId( $"BusDetailsPaged{masterPathType.ToString()}", 0), MasterSinglePagingFunction);
                    masterBusDetailFunctions.AddFunctionGroup(busFunctionGroup);

                    // Six functions in full and dry pairs: the bus pages functions, then the
                    // paging functions looked up in m_masterPagingFunctions under PerMaster and
                    // its ToDry form, then the max path counts for each.
                    busFunctionGroup.AddFunction(m_masterBusPagesFunction.Id);
                    busFunctionGroup.AddFunction(m_dryMasterBusPagesFunction.Id);
                    busFunctionGroup.AddFunction(m_masterPagingFunctions[masterPathType].Id);
                    busFunctionGroup.AddFunction(m_masterPagingFunctions[masterPathType.ToDry()].Id);

                    busFunctionGroup.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(masterPathType));
                    busFunctionGroup.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(masterPathType.ToDry()));
                }
                else
                {
                    // One blank group, so the master bus details group has one child whichever
                    // branch runs.
                    masterBusDetailFunctions.AddBlankFunctionGroup();
                }
                if (PathRegularityConfig.HasPan(regularity))
                {
                    // The group built here is only the start of the chain below. The value added
                    // to the path group is the one returned at the end of the chain.
                    var busDetailsPanFunctions = new FunctionGroup(specifier.ToFunctionGroupId("SsPanFunctions"));
                    // Each AddFunction call returns a function group that the next call continues.
                    // Reset comes first, then left-right, width, divergence, front-rear, depth and
                    // LFE gain, and then those six are added a second time, for 13 slots in all.
                    var panResetFunctionGroup = busDetailsPanFunctions.AddFunction("PanReset", AssignerFunctionLocation.AudioServer);
                    var panLeftRightFunctionGroup = panResetFunctionGroup.AddFunction("PanLeftRight", AssignerFunctionLocation.AudioServer);
                    var panWidthFunctionGroup = panLeftRightFunctionGroup.AddFunction("PanWidth", AssignerFunctionLocation.AudioServer);
                    var panDivergenceFunctionGroup = panWidthFunctionGroup.AddFunction("PanDivergence", AssignerFunctionLocation.AudioServer);
                    var panFrontRearFunctionGroup = panDivergenceFunctionGroup.AddFunction("PanFrontRear", AssignerFunctionLocation.AudioServer);
                    var panDepthFunctionGroup = panFrontRearFunctionGroup.AddFunction("PanDepth", AssignerFunctionLocation.AudioServer);
                    var panLFEGainFunctionGroup = panDepthFunctionGroup.AddFunction("PanLFEGain", AssignerFunctionLocation.AudioServer);
                    var panGroup = panLFEGainFunctionGroup.AddFunction("PanLeftRight", AssignerFunctionLocation.AudioServer).
                        AddFunction("PanWidth", AssignerFunctionLocation.AudioServer).
                        AddFunction("PanDivergence", AssignerFunctionLocation.AudioServer).
                        AddFunction("PanFrontRear", AssignerFunctionLocation.AudioServer).
                        AddFunction("PanDepth", AssignerFunctionLocation.AudioServer).
                        AddFunction("PanLFEGain", AssignerFunctionLocation.AudioServer);

                    // Adds the final result of the pan chain as one child slot. A path without pan
                    // gets one blank group instead.
                    pathProcessingGroup.AddFunctionGroup(panGroup);
                }
                else
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }

                // The VCA group is always added. Its first NumVcasInVcaMgDisplay children are
                // either paged VCA slots or blanks, and three functions follow them.
                var vcaDetailFunctions = new FunctionGroup(specifier.ToFunctionGroupId("VCADetailsFunctions"));
                pathProcessingGroup.AddFunctionGroup(vcaDetailFunctions);

                if (!PathRegularityConfig.ControlledByVcas(regularity))
                {
                    // A path that VCAs do not control gets one blank group per displayed VCA, so
                    // the three functions below keep their positions.
                    for (var groupIndex = 0; groupIndex < NumVcasInVcaMgDisplay; groupIndex++)
                    {
                        vcaDetailFunctions.AddBlankFunctionGroup();
                    }
                }
                else
                {
                    for (var groupIndex = 0; groupIndex < NumVcasInVcaMgDisplay; groupIndex++)
                    {
                        // Each slot is paged by VcaPagingFunction, with the slot index in its id.
                        // Its four functions are a placeholder, the path label, fader grouping and
                        // the VCA index format, and the last three take index -1.
                        var busDFunctions = new BusPageFunctionGroup(specifier.ToFunctionGroupId("VcaDetailFunction", groupIndex), VcaPagingFunction);
                        vcaDetailFunctions.AddFunctionGroup(busDFunctions);
                        busDFunctions.AddFunction(NoFunctionId);
                        busDFunctions.AddFunction("PathLabel", default(AssignerRegularity), -1, location: AssignerFunctionLocation.AudioServer);
                        busDFunctions.AddFunction("FaderGrouping", index: -1, location: AssignerFunctionLocation.AudioServer);
                        busDFunctions.AddFunction(VcaIndexFormatFuncName, index: -1);
                    }
                }

                // Appended in both branches, so the VCA pages, paging function and VCA regular
                // count are present even for paths that VCAs do not control.
                vcaDetailFunctions.AddFunction(m_vcaBusPagesFunction.Id);
                vcaDetailFunctions.AddFunction(VcaPagingFunction.Id);
                vcaDetailFunctions.AddFunction(m_perVcaNumRegularsFunctionId);

                var mgDetailFunctions = new FunctionGroup(specifier.ToFunctionGroupId("MGDetailsFunctions"));
                pathProcessingGroup.AddFunctionGroup(mgDetailFunctions);
                // Adds NumMuteGroupsInVcaMgDisplay slots. The mute group check inside the loop
                // gives the same answer on every pass, so all slots are either paged groups or
                // blanks.
                for (var groupIndex = 0; groupIndex < NumMuteGroupsInVcaMgDisplay; groupIndex++)
                {
                    if (PathRegularityConfig.ControlledByMuteGroups(specifier.Regularity))
                    {
                        // Each slot is paged by MuteGroupDetailViewPagingFunction and gets four
                        // functions: select, an "MG" display, mute grouping and the index format.
                        var mgDetailFunctionGroup = new BusPageFunctionGroup(specifier.ToFunctionGroupId( "MGDetailFunction", groupIndex), MuteGroupDetailViewPagingFunction);
                        mgDetailFunctions.AddFunctionGroup(mgDetailFunctionGroup);
                        mgDetailFunctionGroup.AddFunction("MuteGroupSelect", default(AssignerRegularity), -1);
                        mgDetailFunctionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MG"));

                        mgDetailFunctionGroup.AddFunction("MuteGrouping", index: -1, location: AssignerFunctionLocation.AudioServer);

                        // The index format is PerConsole with 0 and -1 and is located Here, the
                        // only function in this slot that does not come from the audio server.
                        mgDetailFunctionGroup.AddFunction(MgIndexFormatFuncName, AssignerRegularity.PerConsole, 0, -1, AssignerFunctionLocation.Here);
                    }
                    else
                    {
                        mgDetailFunctions.AddBlankFunctionGroup();
                    }
                }

                // The safe group is appended after the mute group slots, so it is always the last
                // child of the mute group details. A blank group takes its place for paths that
                // mute groups do not control.
                if (PathRegularityConfig.ControlledByMuteGroups(specifier.Regularity))
                {
                    var mgDetailSafeFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("MGDetailsSafeFunctions"));
                    mgDetailFunctions.AddFunctionGroup(mgDetailSafeFunctionGroup);
                    // Four slots: a placeholder, fader safe twice, then a "MUTE SAFE" display.
                    mgDetailSafeFunctionGroup.AddFunction(NoFunctionId);
                    mgDetailSafeFunctionGroup.AddFunction("FaderSafe", AssignerFunctionLocation.AudioServer);
                    mgDetailSafeFunctionGroup.AddFunction("FaderSafe", AssignerFunctionLocation.AudioServer);
                    mgDetailSafeFunctionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MUTE SAFE"));
                }
                else
                {
                    mgDetailFunctions.AddBlankFunctionGroup();
                }

                // Always added, and always given 10 function slots: 4 for delay and then 6 for
                // all-pass, filled with real functions or placeholders.
                var delayAllPassFunctions = new FunctionGroup(specifier.ToFunctionGroupId("DelayAllPass"));
                pathProcessingGroup.AddFunctionGroup(delayAllPassFunctions);

                if(PathRegularityConfig.HasDelay(regularity))
                {
                    // Delay appears twice, followed by decrement and increment, for four slots
                    // that match the four placeholders below.
                    delayAllPassFunctions.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("DelayDec", AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("DelayInc", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    for (int index = 1; index <= 4; index++)
                    {
                        delayAllPassFunctions.AddFunction(NoFunctionId);
                    }
                }

                if (PathRegularityConfig.HasAllPass(regularity))
                {
                    // Frequency and Q each appear twice at index 1, then the second order type and
                    // polarity, for six slots that match the six placeholders below.
                    delayAllPassFunctions.AddFunction("AllPassFreq", index: 1, location: AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("AllPassFreq", index: 1, location: AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("AllPassQ", index: 1, location: AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("AllPassQ", index: 1, location: AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("AllPassTypeSecondOrder", index: 1, location: AssignerFunctionLocation.AudioServer);
                    delayAllPassFunctions.AddFunction("AllPassPolarity", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    for (int index = 1; index <= 6; index++)
                    {
                        delayAllPassFunctions.AddFunction(NoFunctionId);
                    }
                }

                // The delay time group and the delay distance group each take one child slot. Each
                // starts with its mode function and then Delay, or is a blank group when the path
                // has no delay.
                if(!PathRegularityConfig.HasDelay(regularity))
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }
                else
                {
                    var delayTimeFunctions = new FunctionGroup(specifier.ToFunctionGroupId("DelayTimeFunctions"));
                    pathProcessingGroup.AddFunctionGroup(delayTimeFunctions);
                    delayTimeFunctions.AddFunction("DelayModeTime", AssignerFunctionLocation.AudioServer);
                    delayTimeFunctions.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                }

                if(!PathRegularityConfig.HasDelay(regularity))
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }
                else
                {
                    var delayDistanceFunctions = new FunctionGroup(specifier.ToFunctionGroupId("DelayDistanceFunctions"));
                    pathProcessingGroup.AddFunctionGroup(delayDistanceFunctions);
                    delayDistanceFunctions.AddFunction("DelayModeDistance", AssignerFunctionLocation.AudioServer);
                    delayDistanceFunctions.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                }

                if (!PathRegularityConfig.HasAllPass(regularity))
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }
                else
                {
                    // The all-pass detail group holds eight functions: switch, graph, a
                    // placeholder, then frequency and Q twice and the second order type, all at
                    // index 1 where indexed.
                    var allPassFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("AllPassFunctions"));
                    pathProcessingGroup.AddFunctionGroup(allPassFunctionGroup);

                    allPassFunctionGroup.AddFunction("AllPassIn", AssignerFunctionLocation.AudioServer);
                    allPassFunctionGroup.AddFunction("AllPassGraph", index: 1, location: AssignerFunctionLocation.AudioServer);
                    allPassFunctionGroup.AddFunction(NoFunctionId);
                    allPassFunctionGroup.AddFunction("AllPassFreq", index: 1, location: AssignerFunctionLocation.AudioServer);
                    allPassFunctionGroup.AddFunction("AllPassQ", index: 1, location: AssignerFunctionLocation.AudioServer);
                    allPassFunctionGroup.AddFunction("AllPassFreq", index: 1, location: AssignerFunctionLocation.AudioServer);
                    allPassFunctionGroup.AddFunction("AllPassQ", index: 1, location: AssignerFunctionLocation.AudioServer);
                    allPassFunctionGroup.AddFunction("AllPassTypeSecondOrder", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                // Always added. A path with standard input gets A and B source groups, and any
                // other path gets two blank groups.
                var channelInputDetailsFunctions = new FunctionGroup(specifier.ToFunctionGroupId("ChannelInputDetailsFunctions.AB"));
                pathProcessingGroup.AddFunctionGroup(channelInputDetailsFunctions);
                if (PathRegularityConfig.HasStandardInput(regularity))
                {

                    foreach (var abPair in new[] { "A", "B" })
                    {
                        // Each source group has two slots: the source input switch and either a
                        // pre-trim solo for that source or a placeholder. The solo is given only
                        // when the path has both solo and a single trim.
                        var sourcePerAFunctions = new FunctionGroup(specifier.ToFunctionGroupId($"ChannelInputDetailsFunctions.Source{abPair}In"));
                        channelInputDetailsFunctions.AddFunctionGroup(sourcePerAFunctions);
                        sourcePerAFunctions.AddFunction($"Source{abPair}In", AssignerFunctionLocation.AudioServer);

                        var hasSolo = PathRegularityConfig.HasSolo(regularity);

                        if (hasSolo && PathRegularityConfig.HasSingleTrim(regularity))
                        {
                            sourcePerAFunctions.AddFunction("MomentaryPreTrimSolo " + abPair, AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            sourcePerAFunctions.AddFunction(NoFunctionId);
                        }

                    }


                }
                else
                {

                    channelInputDetailsFunctions.AddBlankFunctionGroup();
                    channelInputDetailsFunctions.AddBlankFunctionGroup();
                }

                // Always added. It gets ten functions in a fixed layout: three trim slots, one
                // polarity slot and six stereo slots, each filled with real functions or
                // placeholders.
                var channelInputDetailsDigitalFunctions = new FunctionGroup(specifier.ToFunctionGroupId("ChannelInputDetailsFunctions.Digital"));
                pathProcessingGroup.AddFunctionGroup(channelInputDetailsDigitalFunctions);
                if (PathRegularityConfig.HasSingleTrim(regularity))
                {
                    // Trim appears twice, and a pre-trim solo or a placeholder follows, for three
                    // slots that match the three placeholders in the else branch.
                    channelInputDetailsDigitalFunctions.AddFunction("Trim", AssignerFunctionLocation.AudioServer).AddFunction("Trim", AssignerFunctionLocation.AudioServer);




                    if (PathRegularityConfig.HasSolo(regularity))
                    {
                        channelInputDetailsDigitalFunctions.AddFunction("MomentaryPreTrimSolo", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasSinglePolarityInvert(regularity))
                {
                    channelInputDetailsDigitalFunctions.AddFunction("InputPolarity", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasStereoInputFunctions(regularity))
                {
                    // Four mono modes and then Balance twice make six slots, matched by the six
                    // placeholders below.
                    channelInputDetailsDigitalFunctions.AddFunction("MonoModeLeft", AssignerFunctionLocation.AudioServer)
                        .AddFunction("MonoModeRight", AssignerFunctionLocation.AudioServer)
                        .AddFunction("MonoModeLeftAndRight", AssignerFunctionLocation.AudioServer)
                        .AddFunction("MonoModeLeftRightReverse", AssignerFunctionLocation.AudioServer)
                        .AddFunction("Balance", AssignerFunctionLocation.AudioServer)
                        .AddFunction("Balance", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);
                    channelInputDetailsDigitalFunctions.AddFunction(NoFunctionId);

                }

                // Paths with standard input get one per-source group of eleven functions, from
                // active gain through ActiveHpfLimiterFudgeToGetItWorking. Any other path gets one
                // blank group.
                if (PathRegularityConfig.HasStandardInput(regularity))
                {
                    var channelInputDetailsPerSourceFunctions =
                    new FunctionGroup(specifier.ToFunctionGroupId($"ChannelInputDetails.PerSource"));
                    pathProcessingGroup.AddFunctionGroup(channelInputDetailsPerSourceFunctions);
                    channelInputDetailsPerSourceFunctions.AddFunction("ActiveGain", AssignerFunctionLocation.AudioServer)
                        .AddFunction("ActiveGain", AssignerFunctionLocation.AudioServer)
                        .AddFunction("ActivePad", AssignerFunctionLocation.AudioServer)
                        .AddFunction("ActivePhantomPower", AssignerFunctionLocation.AudioServer)
                        .AddFunction("GainShare", AssignerFunctionLocation.AudioServer)
                        .AddFunction("Attention", AssignerFunctionLocation.AudioServer)
                        .AddFunction("ClearAllAttentionLeds", AssignerFunctionLocation.AudioServer)
                        .AddFunction("Family", AssignerFunctionLocation.AudioServer)
                        .AddFunction("GainAudition", AssignerFunctionLocation.AudioServer)
                        .AddFunction("ActiveHighGainSensitivity", AssignerFunctionLocation.AudioServer)
                        .AddFunction("ActiveHpfLimiterFudgeToGetItWorking", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }

                // This is the last child added for each specifier. It is either the six-function
                // EQ band reset group or a blank group.
                if(!PathRegularityConfig.HasEQ(regularity))
                {
                    pathProcessingGroup.AddBlankFunctionGroup();
                }
                else
                {
                    // The order is filter 1, then EQ bands 1 through 4, then filter 2. The
                    // index is 1-based.
                    var eqBandResetFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("EQBandResetFunctions"));
                    pathProcessingGroup.AddFunctionGroup(eqBandResetFunctionGroup);
                    eqBandResetFunctionGroup.AddFunction("FilterSectionReset", index: 1, location: AssignerFunctionLocation.AudioServer);
                    eqBandResetFunctionGroup.AddFunction("EQSectionReset", index: 1, location: AssignerFunctionLocation.AudioServer);
                    eqBandResetFunctionGroup.AddFunction("EQSectionReset", index: 2, location: AssignerFunctionLocation.AudioServer);
                    eqBandResetFunctionGroup.AddFunction("EQSectionReset", index: 3, location: AssignerFunctionLocation.AudioServer);
                    eqBandResetFunctionGroup.AddFunction("EQSectionReset", index: 4, location: AssignerFunctionLocation.AudioServer);
                    eqBandResetFunctionGroup.AddFunction("FilterSectionReset", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
            }
        }
    }
}
