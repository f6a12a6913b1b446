/*
 * Builds, for every function-group specifier that any path regularity yields, a tree of assigner
 * function groups describing what a strip's front-panel sections show and control. For each
 * specifier the strip's visibility group is built first, then a root group whose direct functions
 * and child groups (snapshot protect, VCA list, fader panel, upper-panel LEDs, pan, dynamics,
 * input, routing, bus pages, lower panel) are appended in a fixed order. Each PathRegularityConfig
 * feature test picks either real function ids or placeholders (NoFunctionId, LED on/off ids, dash
 * text or blank groups), so most groups keep the same entry count whatever the path supports. One
 * blank assigned-items group is held in a field and shared by every strip built.
 */
using PRIRORA.AssignerGroups;
using System.Linq;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.UIConfig;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.Routing;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal sealed partial class StripGroups : GroupBuilder
    {
        /// <summary>
        /// Runs once per call and produces one complete strip group tree per specifier. Nothing is
        /// returned here, and the groups are only linked to one another through AddFunction and
        /// AddFunctionGroup. The positional layout matters throughout: inside each group, every
        /// feature test adds the same number of entries in both of its branches. A new slot must
        /// therefore be added to both branches, or every later slot in that group moves.
        /// </summary>
        private void BuildStripFunctionGroups()
        {
            // SelectMany flattens the specifiers from every regularity in AllPathRegularities into
            // one sequence. A regularity can contribute any number of specifiers, none included,
            // and the whole body below is repeated for each one. The variable holds a
            // FunctionGroupSpecifier, not a regularity.
            foreach (FunctionGroupSpecifier regularRegularity in
                PathRegularityConfig.AllPathRegularities.SelectMany(curRegularity => GetFunctionGroupSpecifiers(
                                                                       curRegularity)))
            {
                // The specifier's regularity and regular number are cached here because almost
                // every feature test and explicit-regular AddFunction call below needs them.
                AssignerRegularity functionRegularity = regularRegularity.Regularity;
                int currentRegular = regularRegularity.Regular;

                // The visibility group is built for this specifier before its strip functions. It
                // is a separate group and is not attached to the root group built next.
                BuildStripVisibilityFunctionGroup(regularRegularity);

                // This is the root of the strip tree. Every child group below is attached to it,
                // either directly or through a nested group. ToFunctionGroupId combines the
                // specifier with the "StripFunctions" suffix, so each specifier gets its own id.
                FunctionGroup stripFpFunction = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("StripFunctions"));

                // The first three direct functions of the root group are the shared lock-disabled
                // function, the assigned regularity/regular function and the snapshot-protect
                // slot. The root group's final direct function is the DSPDeallocated slot added at
                // the very end.
                stripFpFunction.AddFunction(GroupSharedFunctions.LockDisabledFunction.Id);

                stripFpFunction.AddFunction(
                    CreatePathRegularRegularityFunctionId("AssignedRegularityRegular", regularRegularity));

                // Paths without snapshot protect still get one entry here, NoFunctionId, so that
                // the root's later direct functions keep their positions.
                if (PathRegularityConfig.HasSnapshotProtect(functionRegularity))
                {
                    stripFpFunction.AddFunction("PathSnapshotProtect", AssignerFunctionLocation.AudioServer);
                } 
                else
                {
                    stripFpFunction.AddFunction(NoFunctionId);
                }
                

                // The path-protect child group is attached right after it is created, so it is the
                // root's first child group. It always receives 17 entries, whichever branch runs.
                FunctionGroup pathProtect_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("StripFunctions.PathProtect"));
                stripFpFunction.AddFunctionGroup(pathProtect_g);

                // With snapshot protect there are six feature slots: input, fader mute, EQ
                // filters, panning, delay/all-pass and dynamics. Ten empty slots follow, then the
                // display indicator, giving 6 + 10 + 1 = 17 entries. Each feature slot passes the
                // strip's own regularity and regular explicitly, with sub-index 0, to the audio
                // server.
                if (PathRegularityConfig.HasSnapshotProtect(functionRegularity))
                {
                    pathProtect_g.AddFunction("PathSnapshotProtectInput", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    if (PathRegularityConfig.HasFader(functionRegularity))
                    {
                        pathProtect_g.AddFunction("PathSnapshotProtectFaderPathMute", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        pathProtect_g.AddFunction(NoFunctionId);
                    }

                    if (PathRegularityConfig.HasEQ(functionRegularity))
                    {
                        pathProtect_g.AddFunction("PathSnapshotProtectEQFilters", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        pathProtect_g.AddFunction(NoFunctionId);
                    }
                
                    if (PathRegularityConfig.HasPan(functionRegularity))
                    {
                        pathProtect_g.AddFunction("PathSnapshotProtectPanning", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        pathProtect_g.AddFunction(NoFunctionId);
                    }
              
                    // One slot covers both delay and all-pass. The combined function wins when
                    // both features exist, then delay alone, then all-pass alone, and the slot is
                    // otherwise empty. For example, a path with all-pass but no delay gets
                    // PathSnapshotProtectAllPassFilter.
                    if (PathRegularityConfig.HasDelay(functionRegularity)
                        && PathRegularityConfig.HasAllPass(functionRegularity))
                    {
                        pathProtect_g.AddFunction("PathSnapshotProtectAllPassDelay", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    else if (PathRegularityConfig.HasDelay(functionRegularity))
                    {
                        pathProtect_g.AddFunction("PathSnapshotProtectDelay", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    else if (PathRegularityConfig.HasAllPass(functionRegularity))
                    {
                        pathProtect_g.AddFunction("PathSnapshotProtectAllPassFilter", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        pathProtect_g.AddFunction(NoFunctionId);
                    }
                   
                    if (PathRegularityConfig.HasDynamics(functionRegularity))
                    {
                        pathProtect_g.AddFunction("PathSnapshotProtectDynamics", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        pathProtect_g.AddFunction(NoFunctionId);
                    }
                    
                    // These ten NoFunctionId entries fill the gap between the dynamics slot and
                    // the display indicator. Removing any of them moves the indicator to a
                    // different position.
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);

                    //display indicator
                    pathProtect_g.AddFunction("PathSnapshotProtectDisplayIndicator", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    // A path without snapshot protect gets 17 empty entries, the same count as the
                    // other branch, so groups built for different regularities line up slot for
                    // slot.
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                    pathProtect_g.AddFunction(NoFunctionId);
                }

                // The VCA-list group always ends up with 13 entries: one per regularity in the
                // array below, an LED id, and two MeterExpanded entries.
                FunctionGroup vcaInRegulars_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("StripFunctions.VcaList"));
                stripFpFunction.AddFunctionGroup(vcaInRegulars_g);

                // The order of this array sets the order of the ten grouped-value slots. Both
                // branches below loop over its full length, so adding or removing a regularity
                // changes the slot count in both branches together.
                AssignerRegularity[] assignerRegularities = new AssignerRegularity[]
                                                            {
                                                                AssignerRegularity.PerChan,
                                                                AssignerRegularity.PerMuteGroup,
                                                                AssignerRegularity.PerAux,
                                                                AssignerRegularity.PerDryAux,
                                                                AssignerRegularity.PerStem,
                                                                AssignerRegularity.PerVca,
                                                                AssignerRegularity.PerMaster,
                                                                AssignerRegularity.PerDryMaster,
                                                                AssignerRegularity.PerTalkbackChan,
                                                                AssignerRegularity.PerMatrixChan
                                                            };

                // Only VCA paths get real grouped-value functions. Each function's name is built
                // from the regularity enum's name, so the PerChan element gives
                // "GroupedValues.FaderGrouping.PerChan". The strip's regularity and regular are
                // passed, together with "VcaInRegulars" and the target regularity.
                if (PathRegularityConfig.IsVca(regularRegularity.Regularity))
                {
                    for (int i = 0; i < assignerRegularities.Length; i++)
                    {
                        // A GroupedValuesFunction object is built here, but only its Id is added
                        // to the group.
                        vcaInRegulars_g.AddFunction(new GroupedValuesFunction(
                                                        "GroupedValues.FaderGrouping." +
                                                        assignerRegularities[i], functionRegularity, currentRegular, 0,
                                                        "VcaInRegulars", assignerRegularities[i]).Id);
                    }

                    // The trailing LED is on for VCA paths and off otherwise, so this slot reports
                    // whether the strip is a VCA path.
                    vcaInRegulars_g.AddFunction(LedOnId);
                }
                else
                {
                    // Non-VCA paths fill the same ten slots with the console-wide ZeroIntList
                    // function, at regular 0 and index 0, in place of per-regularity grouped
                    // values.
                    for (int i = 0; i < assignerRegularities.Length; i++)
                    {
                        vcaInRegulars_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                    }

                    vcaInRegulars_g.AddFunction(LedOffId);
                }

                // Meter Expand Widget state
                vcaInRegulars_g.AddFunction("MeterExpanded", AssignerRegularity.PerConsole, 0, 0);

                // This is a second, identical console-wide MeterExpanded entry. The group
                // therefore ends with two MeterExpanded slots in both branches.
                vcaInRegulars_g.AddFunction("MeterExpanded", AssignerRegularity.PerConsole, 0, 0);

                // The fader-panel group always receives 11 entries: two display texts, two
                // FaderGain, one empty slot, the fader-to-zero slot, three talkback slots, the
                // solo slot and FaderMute.
                FunctionGroup faderPanel_g = new FunctionGroup(regularRegularity.ToFunctionGroupId("StripFunctions.FaderPanel"));
                stripFpFunction.AddFunctionGroup(faderPanel_g);

                // Talkback-inject paths show the "Fad/TB" and "Fader/TB" texts. Other paths reuse
                // a single "Fader" display function id in both text slots.
                if (PathRegularityConfig.HasTalkbackInject(functionRegularity))
                {
                    faderPanel_g.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Fad/TB"));
                    faderPanel_g.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Fader/TB"));
                }
                else
                {
                    FunctionId displayFaderText_fId = CommonFunctionStore.GetDisplayFunctionId("Fader");
                    faderPanel_g.AddFunction(displayFaderText_fId);
                    faderPanel_g.AddFunction(displayFaderText_fId);
                }

                // FaderGain fills two consecutive slots, matching the two text slots above, and
                // one empty slot follows.
                faderPanel_g.AddFunction("FaderGain", AssignerFunctionLocation.AudioServer);
                faderPanel_g.AddFunction("FaderGain", AssignerFunctionLocation.AudioServer);
                faderPanel_g.AddFunction(NoFunctionId);

                if (PathRegularityConfig.HasFaderToZeroFunction(functionRegularity))
                {
                    faderPanel_g.AddFunction("FaderToZero", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    faderPanel_g.AddFunction(NoFunctionId);
                }

                // The talkback block adds three slots, dim twice and then the on/off switch, or
                // three empty slots. This talkback test is repeated separately from the one above
                // because the two sit in different parts of the group.
                if (PathRegularityConfig.HasTalkbackInject(functionRegularity))
                {
                    faderPanel_g.AddFunction("TalkbackInjectDim", AssignerFunctionLocation.AudioServer);
                    faderPanel_g.AddFunction("TalkbackInjectDim", AssignerFunctionLocation.AudioServer);
                    faderPanel_g.AddFunction("TalkbackOnOffSwitch", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    faderPanel_g.AddFunction(NoFunctionId);
                    faderPanel_g.AddFunction(NoFunctionId);
                    faderPanel_g.AddFunction(NoFunctionId);
                }

                // HasSolo also outputs whether solo is momentary. When solo exists, solo-in-place
                // takes priority, then momentary, and plain Solo is used otherwise. For example, a
                // path with solo, no solo-in-place and momentary solo gets "Momentary.Solo". The
                // first two choices use the name-only overload with no location argument.
                if (PathRegularityConfig.HasSolo(functionRegularity, out bool IsMomentarySolo))
                {
                    if (PathRegularityConfig.HasSoloInPlace(functionRegularity))
                    {
                        faderPanel_g.AddFunction("CombinedSoloSIP");
                    }
                    else if (IsMomentarySolo)
                    {
                        faderPanel_g.AddFunction("Momentary.Solo");
                    }
                    else
                    {
                        faderPanel_g.AddFunction("Solo", AssignerFunctionLocation.AudioServer);
                    }
                }
                else
                {
                    faderPanel_g.AddFunction(NoFunctionId);
                }

                // FaderMute closes the fader-panel group. It appears again in the upper-panel LED
                // group and the fader-context group.
                faderPanel_g.AddFunction("FaderMute", AssignerFunctionLocation.AudioServer);

                // The upper-panel LED group always receives 10 entries: two mute-group slots, one
                // VCA slot, two master-route slots, FaderMute, two stem-route slots and two
                // aux-route slots.
                FunctionGroup upperPanelLeds_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("StripFunctions.UpperPanelLeds"));
                stripFpFunction.AddFunctionGroup(upperPanelLeds_g);

                // Mute-group control adds the mute-group membership function with an explicit
                // regularity and regular but no location, followed by FaderSafe on the audio
                // server.
                if (PathRegularityConfig.ControlledByMuteGroups(functionRegularity))
                {
                    upperPanelLeds_g.AddFunction("MuteGroupInRegulars", functionRegularity, currentRegular, 0);
                    upperPanelLeds_g.AddFunction("FaderSafe", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.ControlledByVcas(functionRegularity))
                {
                    upperPanelLeds_g.AddFunction("VcaInRegulars", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                }

                // Each routing-target test adds a pair of slots, the normal route and the dry
                // route, or two empty slots.
                if (PathRegularityConfig.RoutesToMasters(functionRegularity))
                {
                    upperPanelLeds_g.AddFunction("PerMasterRouteInRegulars", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    upperPanelLeds_g.AddFunction("PerDryMasterRouteInRegulars", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                }

                // FaderMute sits between the master-route pair and the stem-route pair. That
                // position is fixed regardless of routing.
                upperPanelLeds_g.AddFunction("FaderMute", AssignerFunctionLocation.AudioServer);

                if (PathRegularityConfig.RoutesToStems(functionRegularity))
                {
                    upperPanelLeds_g.AddFunction("PerStemRouteInRegulars", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    upperPanelLeds_g.AddFunction("PerDryStemRouteInRegulars", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.RoutesToAuxes(functionRegularity))
                {
                    upperPanelLeds_g.AddFunction("PerAuxRouteInRegulars", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                    upperPanelLeds_g.AddFunction("PerDryAuxRouteInRegulars", functionRegularity, currentRegular, 0, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                    upperPanelLeds_g.AddFunction(NoFunctionId);
                }

                // The pan group is only created when the path has pan. Otherwise
                // AddBlankFunctionGroup keeps the root's child-group position. The same pattern is
                // used for dynamics, output context, inserts and scroll routes.
                if (PathRegularityConfig.HasPan(functionRegularity))
                {
                    FunctionGroup pan_g = new FunctionGroup(regularRegularity.ToFunctionGroupId("StripFunctions.Pan"));
                    stripFpFunction.AddFunctionGroup(pan_g);
                    pan_g.AddFunction("PanLeftRight", AssignerFunctionLocation.AudioServer);
                    pan_g.AddFunction("PanWidth", AssignerFunctionLocation.AudioServer);
                    pan_g.AddFunction("PanFrontRear", AssignerFunctionLocation.AudioServer);
                    pan_g.AddFunction("PanDepth", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    stripFpFunction.AddBlankFunctionGroup();
                }

                // The dynamics group holds six compressor functions and then seven gate functions,
                // 13 entries in all.
                if (PathRegularityConfig.HasDynamics(functionRegularity))
                {
                    FunctionGroup dynamics_g = new FunctionGroup(
                        regularRegularity.ToFunctionGroupId("StripFunctions.DynamicsSection"));
                    stripFpFunction.AddFunctionGroup(dynamics_g);
                    dynamics_g.AddFunction("CompIn", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("CompMeter", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("CompThreshold", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("CompKnee", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("CompRatio", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("CompMakeupGain", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("GateIn", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("GateStatusMeter", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("GateThreshold", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("GateKnee", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("GateRange", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("GateSlope", AssignerFunctionLocation.AudioServer);
                    dynamics_g.AddFunction("GateDuckMode", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    stripFpFunction.AddBlankFunctionGroup();
                }

                // The all-pass/delay group is always attached, unlike pan and dynamics. Its two
                // slots, delay and then all-pass graph, are filled or left empty one by one.
                FunctionGroup allPassDelay_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("StripFunctions.AllPassDelay"));
                stripFpFunction.AddFunctionGroup(allPassDelay_g);
                if (PathRegularityConfig.HasDelay(functionRegularity))
                {
                    allPassDelay_g.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    allPassDelay_g.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasAllPass(functionRegularity))
                {
                    // AllPassGraph is added with index 1 and no explicit regularity.
                    allPassDelay_g.AddFunction("AllPassGraph", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    allPassDelay_g.AddFunction(NoFunctionId);
                }

                // The fader-context group always receives six entries: two solo-feed slots,
                // FaderGain, two talkback slots and FaderMute.
                FunctionGroup faderContext_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("StripFunctions.FaderContext"));
                stripFpFunction.AddFunctionGroup(faderContext_g);

                // The dash display text fills slots that have nothing to show in certain places.
                // It is used instead of NoFunctionId there, so those slots display text rather
                // than nothing.
                FunctionId pipeSpaces = CommonFunctionStore.GetDisplayFunctionId("--------");
                // Configurable-solo paths get the active main solo feed at indexes 1 and 2. Other
                // paths get the dash text in both slots.
                if (PathRegularityConfig.HasConfigurableSolo(functionRegularity))
                {
                    faderContext_g.AddFunction("ActiveMainSoloFeed", index: 1, location: AssignerFunctionLocation.AudioServer);
                    faderContext_g.AddFunction("ActiveMainSoloFeed", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    faderContext_g.AddFunction(pipeSpaces);
                    faderContext_g.AddFunction(pipeSpaces);
                }

                faderContext_g.AddFunction("FaderGain", AssignerFunctionLocation.AudioServer);

                if (PathRegularityConfig.HasTalkbackInject(functionRegularity))
                {
                    faderContext_g.AddFunction("TalkbackInjectDim", AssignerFunctionLocation.AudioServer);
                    faderContext_g.AddFunction("TalkbackOnOffSwitch", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    // Without talkback inject, the dim slot shows dash text while the switch slot
                    // is left empty. The two fillers differ on purpose to match each slot's kind.
                    faderContext_g.AddFunction(pipeSpaces);
                    faderContext_g.AddFunction(NoFunctionId);
                }

                faderContext_g.AddFunction("FaderMute", AssignerFunctionLocation.AudioServer);

                // These feature flags are computed once per specifier and read by both the input
                // panel groups and the lower-panel input sections below. singleTrim, singleInput
                // and doubleInput decide between unindexed functions, functions with an index, and
                // placeholders.
                bool singleTrim = PathRegularityConfig.HasSingleTrim(functionRegularity);
                bool singleInput = PathRegularityConfig.HasStandardInput(functionRegularity);
                bool doubleInput = PathRegularityConfig.HasDoubleInput(functionRegularity);
                bool polarityInvert = PathRegularityConfig.HasPolarityInvert(functionRegularity);
                bool recordReturnInput = PathRegularityConfig.HasRecordReturnInputFunctions(functionRegularity);
                bool isDawControlPath = PathRegularityConfig.IsDawControlPath(functionRegularity);
                bool dawControlFunctions = PathRegularityConfig.HasDawControlFunctions(functionRegularity);

                // For a slave regularity, the label of its master regularity is shown in place of
                // its own label. The resulting display id is shared by all four input panel
                // groups.
                FunctionId gtCtrlText_fId = CommonFunctionStore.GetDisplayFunctionId(
                    AssignerRegularityHelper.IsSlaveRegularity(functionRegularity)
                        ? AssignerRegularityHelper.GetMasterRegularity(functionRegularity)
                        .Label() : functionRegularity.Label());
                // The format string "{0:000}" zero-pads to three digits, so the value 7 would
                // display as 007. The function is built once and reused by every input panel
                // group.
                FunctionId trimDisplayFormatFunctionId = CommonTempestFunctionStore.GetRegularFormatDisplayFunction(
                    functionRegularity, currentRegular, "{0:000}", functionRegularity.IsMaster());

                // The outer loop over i = 1, 2 and the inner loop over "Trim" and "Gain" produce
                // four groups in the order Trim1, Gain1, Trim2, Gain2, each with a distinct id
                // suffix. Each gets 20 entries, and only the trim/gain slot's content depends on
                // trimGain and i.
                for (int i = 1; i <= 2; i++)
                {
                    foreach(string trimGain in new string[] { "Trim", "Gain"})
                    {
                        string trimGainFormatted = $"{trimGain}{i}";

                        FunctionGroup inputPanel_g =
                            new FunctionGroup(regularRegularity.ToFunctionGroupId($"StripFunctions.Input.{trimGainFormatted}"));
                        
                        // Only the Trim1 group is attached to the root group, under the name
                        // "Input". The Gain1, Trim2 and Gain2 groups are filled here but not
                        // attached to the root.
                        if (trimGainFormatted == "Trim1")
                        {
                            stripFpFunction.AddFunctionGroup(inputPanel_g, "Input");
                        }

                        // The first LED is on for both talkback channel regularities. The second
                        // LED, after it, is on only for DAW control paths.
                        inputPanel_g.AddFunction(functionRegularity == AssignerRegularity.PerTalkbackChan ||
                                                 functionRegularity == AssignerRegularity.PerProcessingTalkbackChan
                                                     ? LedOnId
                                                     : LedOffId);

                        inputPanel_g.AddFunction(isDawControlPath ? LedOnId : LedOffId);

                        inputPanel_g.AddFunction(gtCtrlText_fId);

                        inputPanel_g.AddFunction(trimDisplayFormatFunctionId);

                        // A single-input path uses unindexed PhantomPower. A double-input path
                        // uses index 1 here and index 2 in the later slot, and a path with neither
                        // gets empty slots. Single input is checked first, so it wins when both
                        // flags are set.
                        if (singleInput)
                        {
                            inputPanel_g.AddFunction("PhantomPower", AssignerFunctionLocation.AudioServer);
                        }
                        else if (doubleInput)
                        {
                            inputPanel_g.AddFunction("PhantomPower", index: 1, location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                        }

                        // Polarity goes into the same first/second slot pattern as phantom power.
                        // The second polarity slot only holds a function when both polarity invert
                        // and double input apply.
                        if (polarityInvert)
                        {
                            if (doubleInput)
                            {
                                inputPanel_g.AddFunction("InputPolarity", index: 1, location: AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                inputPanel_g.AddFunction("InputPolarity", AssignerFunctionLocation.AudioServer);
                            }
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                        }

                        if (doubleInput)
                        {
                            inputPanel_g.AddFunction("PhantomPower", index: 2, location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                        }

                        if (polarityInvert && doubleInput)
                        {
                            inputPanel_g.AddFunction("InputPolarity", index: 2, location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                        }

                        // Only single-input paths get the A/B source select. Double-input paths
                        // instead fill the two MultiInputIn slots that follow, at indexes 1 and 2.
                        if (singleInput)
                        {
                            inputPanel_g.AddFunction("SourceABSelect", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                        }
                        
                        if (doubleInput)
                        {
                            inputPanel_g.AddFunction("MultiInputIn", index: 1, location: AssignerFunctionLocation.AudioServer);
                            inputPanel_g.AddFunction("MultiInputIn", index: 2, location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                            inputPanel_g.AddFunction(NoFunctionId);
                        }

                        // This slot is the only one that differs between Trim and Gain groups. For
                        // trim, a single trim takes priority over double input, and a double-input
                        // path uses MultiInputTrim at index i. For gain, single input takes
                        // priority and ActiveGain uses index i for double input. For example, the
                        // Trim2 group of a double-input path without single trim gets
                        // MultiInputTrim at index 2.
                        if (trimGain == "Trim")
                        {

                            if (singleTrim)
                            {
                                inputPanel_g.AddFunction("Trim", AssignerFunctionLocation.AudioServer);
                            }
                            else if (doubleInput)
                            {
                                inputPanel_g.AddFunction("MultiInputTrim", index: i, location: AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                inputPanel_g.AddFunction(NoFunctionId);
                            }
                        }
                        else if (trimGain == "Gain")
                        {
                            if (singleInput)
                            {
                                inputPanel_g.AddFunction("ActiveGain", AssignerFunctionLocation.AudioServer);
                            }
                            else if (doubleInput)
                            {
                                inputPanel_g.AddFunction("ActiveGain", index: i, location: AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                inputPanel_g.AddFunction(NoFunctionId);
                            }
                        }

                    // This still runs inside the trimGain loop, so each of the four input groups
                    // receives the record-return slot.
                    if(recordReturnInput)
                    {
                        inputPanel_g.AddFunction("RecordReturnActive", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        inputPanel_g.AddFunction(NoFunctionId);
                    }

                        // Channel Name & Path Colour Labels
                        inputPanel_g.AddFunction("PathLabel", AssignerFunctionLocation.AudioServer);
                        inputPanel_g.AddFunction("PathColour", AssignerFunctionLocation.AudioServer);

                        // DAW control functions take three slots: DAW select, record arm and
                        // automation mode.
                        if (dawControlFunctions)
                        {
                            inputPanel_g.AddFunction("DawSel", AssignerFunctionLocation.AudioServer);
                            inputPanel_g.AddFunction("RecArm", AssignerFunctionLocation.AudioServer);
                            inputPanel_g.AddFunction("AutoMode", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                            inputPanel_g.AddFunction(NoFunctionId);
                            inputPanel_g.AddFunction(NoFunctionId);
                        }

                        // The wireless stagebox RF power and battery bar slots are filled only for
                        // single-input paths.
                        if (singleInput)
                        {
                            inputPanel_g.AddFunction("WirelessStageboxRFPowerBars", AssignerFunctionLocation.AudioServer);
                            inputPanel_g.AddFunction("WirelessStageboxBatteryBars", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            inputPanel_g.AddFunction(NoFunctionId);
                            inputPanel_g.AddFunction(NoFunctionId);
                        }
                    }
                }

                // Routing output
                if (PathRegularityConfig.HasRoutableOutput(functionRegularity))
                {
                    FunctionGroup outputContext = new FunctionGroup(
                        regularRegularity.ToFunctionGroupId("StripFunctions.OutputContext"));
                    stripFpFunction.AddFunctionGroup(outputContext);

                    outputContext.AddFunction(PathRegularityConfig.IsTalkback(functionRegularity) ? "TB Out Route Names" : "Output Route Names");
                }
                else
                {
                    stripFpFunction.AddBlankFunctionGroup();
                }

                // Sides A and B each add either an insert group or a blank group, so the root
                // always gains two child slots here.
                foreach (string side in new string[] { "A", "B" })
                {

                    if (PathRegularityConfig.HasTwoInserts(functionRegularity))
                    {
                        // Each insert group holds seven entries: the send and return route-name
                        // pair twice, the effect type, insert in, and the DSP-deallocated status
                        // for that side.
                        FunctionGroup insert_g = new FunctionGroup(
                            regularRegularity.ToFunctionGroupId("StripFunctions.InsertContext" + side));
                        stripFpFunction.AddFunctionGroup(insert_g);
                        insert_g.AddFunction("Insert Send " + side + " Route Names");
                        insert_g.AddFunction("Insert Return " + side + " Route Names");
                        insert_g.AddFunction("Insert Send " + side + " Route Names");
                        insert_g.AddFunction("Insert Return " + side + " Route Names");
                        // InsertEffectTypeFunction and InsertEffectDspDeallocatedStatusFunction
                        // are built per side with ids such as "InsertEffectType.A". Only their ids
                        // are added.
                        insert_g.AddFunction(new InsertEffectTypeFunction($"InsertEffectType.{side}", functionRegularity,
                            currentRegular, 0, side).Id);
                        insert_g.AddFunction("InsertIn" + side, AssignerFunctionLocation.AudioServer);
                        insert_g.AddFunction(new InsertEffectDspDeallocatedStatusFunction($"InsertEffectDSPDeallocated.{side}", functionRegularity,
                            currentRegular, 0, side).Id);

                    }
                    else
                    {
                        stripFpFunction.AddBlankFunctionGroup();
                    }

                }
                //Pipes (IO Routing)
                FunctionGroup pipes_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("StripFunctions.InputOutputRoutes"));
                stripFpFunction.AddFunctionGroup(pipes_g);
                // These four entries do not depend on the strip's regularity. The input-route
                // selector is console-wide, and SelectRouting always targets PerTalkbackChan
                // regular 0 at indexes 1, 2 and 3.
                pipes_g.AddFunction("SelectFunctionPanelInputRoutes", AssignerRegularity.PerConsole, 0, 0);
                pipes_g.AddFunction("SelectRouting", AssignerRegularity.PerTalkbackChan, 0, 1);
                pipes_g.AddFunction("SelectRouting", AssignerRegularity.PerTalkbackChan, 0, 2);
                pipes_g.AddFunction("SelectRouting", AssignerRegularity.PerTalkbackChan, 0, 3);

                //pipes (Insert Routing)
                FunctionGroup pipes_insert_routing_g =
                    new FunctionGroup(regularRegularity.ToFunctionGroupId("StripFunctions.InsertRoutes"));
                stripFpFunction.AddFunctionGroup(pipes_insert_routing_g);
                // The insert-routes group starts with the shared insert-route select function and
                // then adds one entry per id listed by the strip insert-routes view configuration.
                // Its length is set by that configuration, not by this method.
                pipes_insert_routing_g.AddFunction(m_selectFunctionPanelInsertRoutesFunction.Id);
                foreach (NetworkFunctionId pipeButtonFunction in
                         m_stripInsertRoutesViewConfiguration.RoutingPointSelectionFunctionIds)
                {
                    pipes_insert_routing_g.AddFunction(pipeButtonFunction);
                }

                // Only audio paths get the scroll-routes group. Others get a blank group in that
                // position.
                if (PathRegularityConfig.IsAudioPath(functionRegularity))
                {
                    FunctionGroup pipes_g_ScrollRoutes = new FunctionGroup(
                        regularRegularity.ToFunctionGroupId("StripFunctions.ScrollRoutes"));
                    stripFpFunction.AddFunctionGroup(pipes_g_ScrollRoutes);
                    pipes_g_ScrollRoutes.AddFunction("ScrollRoutes");
                }
                else
                {
                    stripFpFunction.AddBlankFunctionGroup();
                }

                // This child group is added by its id string, not as a FunctionGroup object built
                // here.
                stripFpFunction.AddFunctionGroup("StripFPFunctions.Path");

                // The blank assigned-items group is created only the first time it is needed and
                // then reused by every later specifier. All AssignedGroup.Path groups point at the
                // same object, which holds two empty slots and uses NotSet regularity.
                if (m_blankAssignedItemsFunctionGroup == null)
                {
                    m_blankAssignedItemsFunctionGroup = new FunctionGroup("AssignedGroup.Blank",
                        AssignerRegularity.NotSet, 0, 0);
                    m_blankAssignedItemsFunctionGroup.AddFunction(NoFunctionId);
                    m_blankAssignedItemsFunctionGroup.AddFunction(NoFunctionId);
                }

                // The path assigned group wraps the shared blank group under the name
                // "AssignedBusItems" and is attached to the root.
                FunctionGroup assignedGroupPath_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("AssignedGroup.Path"));
                assignedGroupPath_g.AddFunctionGroup(m_blankAssignedItemsFunctionGroup, "AssignedBusItems");
                stripFpFunction.AddFunctionGroup(assignedGroupPath_g);

                // PerAux page
                FunctionGroup assignedGroupPerAux_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("AssignedGroup.PerAux"));
                if (PathRegularityConfig.RoutesToAuxes(functionRegularity))
                {
                    assignedGroupPerAux_g.AddFunction("PerAuxRouteInRegulars", index: 0, location: AssignerFunctionLocation.AudioServer);
                    assignedGroupPerAux_g.AddFunction("PerDryAuxRouteInRegulars", index: 0, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    assignedGroupPerAux_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                    assignedGroupPerAux_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                }

                // PerStem page
                FunctionGroup assignedGroupPerStem_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("AssignedGroup.PerStem"));
                if (PathRegularityConfig.RoutesToStems(functionRegularity))
                {
                    assignedGroupPerStem_g.AddFunction("PerStemRouteInRegulars", index: 0, location: AssignerFunctionLocation.AudioServer);
                    assignedGroupPerStem_g.AddFunction("PerDryStemRouteInRegulars", index: 0, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    assignedGroupPerStem_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                    assignedGroupPerStem_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                }

                // PerMaster page
                FunctionGroup assignedGroupPerMaster_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("AssignedGroup.PerMaster"));
                if (PathRegularityConfig.RoutesToMasters(functionRegularity))
                {
                    assignedGroupPerMaster_g.AddFunction("PerMasterRouteInRegulars", index: 0, location: AssignerFunctionLocation.AudioServer);
                    assignedGroupPerMaster_g.AddFunction("PerDryMasterRouteInRegulars", index: 0, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    assignedGroupPerMaster_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                    assignedGroupPerMaster_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                }

                // PerVCA page
                FunctionGroup assignedGroupPerVca_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("AssignedGroup.PerVCA"));
                // The VCA and mute-group pages have only one real function each, so their second
                // slot is always ZeroIntList, even when the path is controlled.
                if (PathRegularityConfig.ControlledByVcas(functionRegularity))
                {
                    assignedGroupPerVca_g.AddFunction("VcaInRegulars", index: 0, location: AssignerFunctionLocation.AudioServer);
                    assignedGroupPerVca_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                }
                else
                {
                    assignedGroupPerVca_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                    assignedGroupPerVca_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                }

                // PerMG page
                FunctionGroup assignedGroupPerMg_g = new FunctionGroup(
                    regularRegularity.ToFunctionGroupId("AssignedGroup.PerMG"));
                if (PathRegularityConfig.ControlledByMuteGroups(functionRegularity))
                {
                    // MuteGroupInRegulars here uses only index 0, with no location.
                    assignedGroupPerMg_g.AddFunction("MuteGroupInRegulars", index: 0);
                    assignedGroupPerMg_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                }
                else
                {
                    assignedGroupPerMg_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                    assignedGroupPerMg_g.AddFunction("ZeroIntList", AssignerRegularity.PerConsole, 0, 0);
                }

                // These four arrays are parallel and indexed together by i, so they must keep the
                // same length and the same Aux, Stem, Master order. A mismatch would pair a
                // regularity with the wrong page suffix or paging function, or overrun a shorter
                // array.
                AssignerRegularity[] pathRegorialities = new AssignerRegularity[]
                                                               {
                                                                   AssignerRegularity.PerAux,
                                                                   AssignerRegularity.PerStem,
                                                                   AssignerRegularity.PerMaster
                                                               };
                string[] upperPanelPagues = new string[] { "AuxPanel", "StemPanel", "MasterPanel" };
                string[] upperPerPagues = new string[] { "PerAux", "PerStem", "PerMaster" };
                PagingFunction[] upperPanelPagingFunctions = new PagingFunction[]{
                    GroupSharedFunctions.AuxUpperPanelPagingFunction,
                    GroupSharedFunctions.StemUpperPanelPagingFunction,
                    GroupSharedFunctions.MasterUpperPanelPagingFunction
                };
                for (int i = 0; i < pathRegorialities.Count(); i++)
                {
                    string upperPanelPageSuffix = upperPanelPagues[i];
                    AssignerRegularity panelRegularity = pathRegorialities[i];
                    string upperPageSuffix = upperPerPagues[i];
                    PagingFunction pagingFunction = upperPanelPagingFunctions[i];
                    // Three flags describe how this path relates to the bus regularity: crosspoint
                    // control decides whether pages are built at all, routing decides the route
                    // slots, and crosspoint gain decides the gain slot.
                    bool hasCrosspointControlling =
                        PathRegularityConfig.HasCrosspointControlToBusRegularity(functionRegularity,
                            panelRegularity);
                    bool routesToAux = PathRegularityConfig.RoutesToBusRegularity(functionRegularity, panelRegularity);
                    bool hasCrosspointGainControl =
                        PathRegularityConfig.HasCrosspointGainControlToBusRegularity(functionRegularity,
                            panelRegularity);
                    // The group id is the panel suffix plus "Functions", with ".PerAux" appended
                    // when the panel regularity counts as aux. For example, if PerAux counts as
                    // aux, the id becomes "AuxPanelFunctions.PerAux", while the stem panel gets
                    // "StemPanelFunctions".
                    string aux_group_id = upperPanelPageSuffix +
                                          (PathRegularityConfig.IsAux(panelRegularity)
                                              ? "Functions.PerAux"
                                              : "Functions");
                    FunctionGroup auxPanelFunction =
                        new FunctionGroup(regularRegularity.ToFunctionGroupId(aux_group_id));
                    stripFpFunction.AddFunctionGroup(auxPanelFunction);
                    // Each bus panel group starts with its paging function's range function and is
                    // followed by eight page children.
                    auxPanelFunction.AddFunction(pagingFunction.RangeFunctionId);
                    // j runs from 0 to 7 inclusive, giving eight pages. Each page id includes j,
                    // and the page is tied to the panel's paging function.
                    for (int j = 0; j <= 7; j++)
                    {
                        if (hasCrosspointControlling)
                        {
                            BusPageFunctionGroup auxPage = new BusPageFunctionGroup(
                                regularRegularity.ToFunctionGroupId("AuxFunctions" + upperPageSuffix, j),
                                pagingFunction);
                            auxPanelFunction.AddFunctionGroup(auxPage);
                            // The bus-side functions on a page use default(AssignerRegularity),
                            // which is the enum's zero value, with index -1. The crosspoint
                            // functions below use index -2. The two indexes mark different kinds
                            // of entry and must not be swapped.
                            auxPage.AddFunction("BusSelectAndSelectBus", default(AssignerRegularity), -1, 0);
                            // When there is crosspoint control but no routing, the route slot
                            // shows a lit LED in place of RouteIn.
                            if (routesToAux)
                            {
                                auxPage.AddFunction("RouteIn", index: -2, location: AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                auxPage.AddFunction(LedOnId);
                            }

                            // Master pages have four entries: bus select, route, FormatName and
                            // PathLabel. Other pages have eight: bus select, route, PathInUse,
                            // feed, width, left/right, gain and PathLabel.
                            if (PathRegularityConfig.IsMaster(panelRegularity))
                            {
                                auxPage.AddFunction("FormatName", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                auxPage.AddFunction("PathInUse", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.AudioServer);

                                if (routesToAux)
                                {
                                    auxPage.AddFunction("RouteFeed", index: -2, location: AssignerFunctionLocation.AudioServer);
                                    auxPage.AddFunction("PanWidth", index: -2, location: AssignerFunctionLocation.AudioServer);
                                    auxPage.AddFunction("PanLeftRight", index: -2, location: AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    auxPage.AddFunction(NoFunctionId);
                                    auxPage.AddFunction(NoFunctionId);
                                    auxPage.AddFunction(NoFunctionId);
                                }

                                if (hasCrosspointGainControl)
                                {
                                    auxPage.AddFunction("RouteGain", index: -2, location: AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    auxPage.AddFunction(NoFunctionId);
                                }
                            }

                            auxPage.AddFunction("PathLabel", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.AudioServer);
                        }
                        else if (PathRegularityConfig.IsMaster(panelRegularity))
                        {
                            auxPanelFunction.AddBlankFunctionGroup();
                        }
                        else
                        {
                            auxPanelFunction.AddBlankFunctionGroup();
                        }
                    }
                }

                //Per Mute Group
                {
                    // The mute-group panel holds NumMuteGroupsInStrip page children plus one safe
                    // group or blank group. Unlike the bus and VCA panels, it does not start with
                    // a paging range function.
                    FunctionGroup muteGroupUpperPanel_g = new FunctionGroup(
                        regularRegularity.ToFunctionGroupId("MGFunctions"));
                    stripFpFunction.AddFunctionGroup(muteGroupUpperPanel_g);

                    for (int j = 0; j < NumMuteGroupsInStrip; j++)
                    {
                        if (PathRegularityConfig.ControlledByMuteGroups(functionRegularity))
                        {
                            // Each mute-group page has four entries: select, the "MG" text,
                            // MuteGrouping at index -1, and MGIndexFormat. MGIndexFormat uses
                            // NotSet regularity, index -1 and location Here rather than the audio
                            // server.
                            BusPageFunctionGroup muteGroupFunctions = new BusPageFunctionGroup(
                                regularRegularity.ToFunctionGroupId("MGFunction", j),
                                GroupSharedFunctions.MuteGroupUpperPanelPagingFunction);
                            muteGroupUpperPanel_g.AddFunctionGroup(muteGroupFunctions);
                            muteGroupFunctions.AddFunction("MuteGroupSelect+SelectMuteGroup", default(AssignerRegularity), -1, 0);
                            muteGroupFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MG"));
                            muteGroupFunctions.AddFunction("MuteGrouping", index: -1, location: AssignerFunctionLocation.AudioServer);
                            muteGroupFunctions.AddFunction("MGIndexFormat", AssignerRegularity.NotSet, 0, -1,
                                AssignerFunctionLocation.Here);
                        }
                        else
                        {
                            muteGroupUpperPanel_g.AddBlankFunctionGroup();
                        }
                    }

                    // The mute-safe group follows all pages and combines the safe-select function,
                    // FaderSafe and the "MUTE SAFE" text. Paths without mute-group control get a
                    // blank group in the same slot.
                    if (PathRegularityConfig.ControlledByMuteGroups(functionRegularity))
                    {
                        FunctionGroup muteGroupUpperPanelMuteSafe_g = new FunctionGroup(
                            regularRegularity.ToFunctionGroupId("MGSafeFunctions"));
                        muteGroupUpperPanel_g.AddFunctionGroup(muteGroupUpperPanelMuteSafe_g);
                        muteGroupUpperPanelMuteSafe_g.AddFunction("MuteGroupSafeSelect+SelectMuteGroup", AssignerRegularity.PerConsole,
                            0, 0);
                        muteGroupUpperPanelMuteSafe_g.AddFunction(CommonFunctionStore.GetDisplayFunctionId(""));
                        muteGroupUpperPanelMuteSafe_g.AddFunction("FaderSafe", AssignerFunctionLocation.AudioServer);
                        muteGroupUpperPanelMuteSafe_g.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MUTE SAFE"));
                    }
                    else
                    {
                        muteGroupUpperPanel_g.AddBlankFunctionGroup();
                    }
                }

                // per VCA
                {
                    // This block also contains the lower panel and both input sections, so
                    // lowerpanel_fg and the input groups are scoped to it, and the trailing
                    // DSPDeallocated entries run inside it as well.
                    FunctionGroup vcaAssignedFunctionGroup = new FunctionGroup(
                        regularRegularity.ToFunctionGroupId("VCAPanelFunctions"));
                    stripFpFunction.AddFunctionGroup(vcaAssignedFunctionGroup);
                    vcaAssignedFunctionGroup.AddFunction(GroupSharedFunctions.VcaUpperPanelPagingFunction.RangeFunctionId);

                    // Eight VCA pages follow the range function. Each page holds select,
                    // PathLabel, FaderGrouping at index -1, and VCAIndexFormat evaluated at
                    // location Here. Without VCA control, each page is a blank group.
                    for (int j = 0; j < 8; j++)
                    {
                        if (PathRegularityConfig.ControlledByVcas(functionRegularity))
                        {
                            BusPageFunctionGroup vcaFunctions = new BusPageFunctionGroup(
                                regularRegularity.ToFunctionGroupId("VCAFunction", j),
                                GroupSharedFunctions.VcaUpperPanelPagingFunction);
                            vcaAssignedFunctionGroup.AddFunctionGroup(vcaFunctions);
                            vcaFunctions.AddFunction("VCASelect+SelectVCA", default(AssignerRegularity), -1, 0);
                            vcaFunctions.AddFunction("PathLabel", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.AudioServer);
                            vcaFunctions.AddFunction("FaderGrouping", index: -1, location: AssignerFunctionLocation.AudioServer);
                            vcaFunctions.AddFunction("VCAIndexFormat", AssignerRegularity.NotSet, 0, -1,
                                AssignerFunctionLocation.Here);
                        }
                        else
                        {
                            vcaAssignedFunctionGroup.AddBlankFunctionGroup();
                        }
                    }

                    // Before the input section, the lower panel's direct functions are six EQ
                    // slots, delay in, all-pass in and two insert-in slots. After the input
                    // section come PathLabel, PathRalvodor, PathColour and DSPDeallocated.
                    FunctionGroup lowerpanel_fg =
                        new FunctionGroup(regularRegularity.ToFunctionGroupId("StripFunctions.LowerPanel"));
                    stripFpFunction.AddFunctionGroup(lowerpanel_fg);

                    // EQ paths get filter graphs 1 and 2 and EQ graphs 1 to 4. Paths without EQ
                    // get six empty slots.
                    if (PathRegularityConfig.HasEQ(functionRegularity))
                    {
                        lowerpanel_fg.AddFunction("FilterGraph", index: 1, location: AssignerFunctionLocation.AudioServer);
                        lowerpanel_fg.AddFunction("FilterGraph", index: 2, location: AssignerFunctionLocation.AudioServer);
                        lowerpanel_fg.AddFunction("EQGraph", index: 1, location: AssignerFunctionLocation.AudioServer);
                        lowerpanel_fg.AddFunction("EQGraph", index: 2, location: AssignerFunctionLocation.AudioServer);
                        lowerpanel_fg.AddFunction("EQGraph", index: 3, location: AssignerFunctionLocation.AudioServer);
                        lowerpanel_fg.AddFunction("EQGraph", index: 4, location: AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        lowerpanel_fg.AddFunction(NoFunctionId);
                        lowerpanel_fg.AddFunction(NoFunctionId);
                        lowerpanel_fg.AddFunction(NoFunctionId);
                        lowerpanel_fg.AddFunction(NoFunctionId);
                        lowerpanel_fg.AddFunction(NoFunctionId);
                        lowerpanel_fg.AddFunction(NoFunctionId);
                    }

                    if (PathRegularityConfig.HasDelay(functionRegularity))
                    {
                        lowerpanel_fg.AddFunction("DelayIn", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        lowerpanel_fg.AddFunction(NoFunctionId);
                    }

                    if (PathRegularityConfig.HasAllPass(functionRegularity))
                    {
                        lowerpanel_fg.AddFunction("AllPassIn", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        lowerpanel_fg.AddFunction(NoFunctionId);
                    }

                    if (PathRegularityConfig.HasTwoInserts(functionRegularity))
                    {
                        lowerpanel_fg.AddFunction("InsertInA", AssignerFunctionLocation.AudioServer);
                        lowerpanel_fg.AddFunction("InsertInB", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        lowerpanel_fg.AddFunction(NoFunctionId);
                        lowerpanel_fg.AddFunction(NoFunctionId);
                    }

                    // This HasSolo overload takes no out argument. The flag only gates the
                    // pre-trim solo slots in the input sections.
                    bool hasSolo = PathRegularityConfig.HasSolo(functionRegularity);
                    FunctionId pipeFIdSpace = CommonFunctionStore.GetDisplayFunctionId("--------");
                //input A
                FunctionGroup inputA_g = new FunctionGroup(
                        regularRegularity.ToFunctionGroupId("StripFunctions.InputSection.InputA"));
                // Input section A is attached to the lower panel under the name "InputSection". It
                // always receives 20 entries.
                lowerpanel_fg.AddFunctionGroup(inputA_g, "InputSection");
            
                // With an empty prefix the interpolation gives " A", with a leading space.
                // Talkback channels give "TB A". Paths without double input get an empty slot
                // instead of a label.
                if (doubleInput)
                {
                    string prefix = functionRegularity == AssignerRegularity.PerTalkbackChan ||
                                    functionRegularity == AssignerRegularity.PerProcessingTalkbackChan
                                        ? "TB"
                                        : "";

                    inputA_g.AddFunction(
                        CommonFunctionStore.GetDisplayFunctionId(
                            $"{prefix} A"));
                }
                else
                {
                    inputA_g.AddFunction(NoFunctionId);
                }

                // Most input-section slots follow one rule: single input uses the unindexed
                // function, double input uses index 1 (section A) or 2 (section B), and anything
                // else gets a placeholder. The placeholder is dash text for the gain, trim and
                // format slots and an LED-off id for most switch slots.
                if (singleInput)
                {
                    inputA_g.AddFunction("ActiveGain", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("ActiveGain", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(pipeFIdSpace);
                }

                if (singleTrim)
                {
                    inputA_g.AddFunction("Trim", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("MultiInputTrim", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(pipeFIdSpace);
                }

                // The format slot uses AssignerRegularityHelper.IsMasterRegularity, not
                // PathRegularityConfig, and shows dash text for non-master paths.
                if (AssignerRegularityHelper.IsMasterRegularity(functionRegularity))
                {
                    inputA_g.AddFunction("Format", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(pipeFIdSpace);
                }

                inputA_g.AddFunction(functionRegularity == AssignerRegularity.PerTalkbackChan ||
                                     functionRegularity == AssignerRegularity.PerProcessingTalkbackChan
                    ? LedOnId
                    : LedOffId);
                if(singleInput)
                {
                    inputA_g.AddFunction("ActivePad", AssignerFunctionLocation.AudioServer);
                }
                else if(doubleInput)
                {
                    inputA_g.AddFunction("ActivePad", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);

                }

                if (singleInput)
                {
                    inputA_g.AddFunction("Mute", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("Mute", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputA_g.AddFunction("HighSensitivity", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("HighSensitivity", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputA_g.AddFunction("PhantomPower", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("PhantomPower", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                // Pre-trim solo needs solo plus either a single trim, which is unindexed, or
                // double input, which is indexed. For example, a double-input path with solo but
                // no single trim gets MomentaryPreTrimSolo at index 1.
                if (hasSolo && singleTrim)
                {
                    inputA_g.AddFunction("MomentaryPreTrimSolo", AssignerFunctionLocation.AudioServer);
                }
                else if (hasSolo && doubleInput)
                {
                    inputA_g.AddFunction("MomentaryPreTrimSolo", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                if (polarityInvert)
                {
                    if (doubleInput)
                    {
                        inputA_g.AddFunction("InputPolarity", index: 1, location: AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        inputA_g.AddFunction("InputPolarity", AssignerFunctionLocation.AudioServer);
                    }
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputA_g.AddFunction("HpfIn", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("HpfIn", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                if (doubleInput)
                {
                    inputA_g.AddFunction("MultiInputIn", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                // In section A this LED is lit for double-input paths. Section B always places
                // LED-off at the same position.
                if (doubleInput)
                {
                    inputA_g.AddFunction(LedOnId);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                // Both the A and B route-name functions go into each section when the path has
                // routable A/B inputs. Otherwise both slots are empty.
                if (PathRegularityConfig.HasRoutableABInputs(functionRegularity))
                {
                    inputA_g.AddFunction("Input A Route Names");
                    inputA_g.AddFunction("Input B Route Names");
                }
                else
                {
                    inputA_g.AddFunction(NoFunctionId);
                    inputA_g.AddFunction(NoFunctionId);
                }

                if (singleInput)
                {
                    inputA_g.AddFunction("Family", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("Family", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(NoFunctionId);
                }

                // The three NetIo slots for mic input mode, mic gain and line gain follow the
                // single/double/LED-off rule used by the other switch slots.
                if (singleInput)
                {
                    inputA_g.AddFunction("NetIoAnalogueMicInputMode", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("NetIoAnalogueMicInputMode", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputA_g.AddFunction("NetIoMicGain", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("NetIoMicGain", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputA_g.AddFunction("NetIoLineGain", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputA_g.AddFunction("NetIoLineGain", index: 1, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputA_g.AddFunction(LedOffId);
                }

                //input B
                FunctionGroup inputB_g = new FunctionGroup(
                        regularRegularity.ToFunctionGroupId("StripFunctions.InputSection.InputB"));

                // As in section A, the label is "TB B" for talkback channels and " B" with a
                // leading space otherwise.
                if (doubleInput)
                {
                    string prefix = functionRegularity == AssignerRegularity.PerTalkbackChan ||
                                    functionRegularity == AssignerRegularity.PerProcessingTalkbackChan
                                        ? "TB"
                                        : "";

                    inputB_g.AddFunction(
                        CommonFunctionStore.GetDisplayFunctionId(
                            $"{prefix} B"));
                }
                else
                {
                    inputB_g.AddFunction(NoFunctionId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("ActiveGain", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("ActiveGain", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(pipeFIdSpace);
                }

                if (singleTrim)
                {
                    inputB_g.AddFunction("Trim", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("MultiInputTrim", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(pipeFIdSpace);
                }

                if (AssignerRegularityHelper.IsMasterRegularity(functionRegularity))
                {
                    inputB_g.AddFunction("Format", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(pipeFIdSpace);
                }

                inputB_g.AddFunction(functionRegularity == AssignerRegularity.PerTalkbackChan ||
                                     functionRegularity == AssignerRegularity.PerProcessingTalkbackChan
                    ? LedOnId
                    : LedOffId);

                if (singleInput)
                {
                    inputB_g.AddFunction("ActivePad", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("ActivePad", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("Mute", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("Mute", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("HighSensitivity", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("HighSensitivity", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("PhantomPower", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("PhantomPower", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (hasSolo && singleTrim)
                {
                    inputB_g.AddFunction("MomentaryPreTrimSolo", AssignerFunctionLocation.AudioServer);
                }
                else if (hasSolo && doubleInput)
                {
                    inputB_g.AddFunction("MomentaryPreTrimSolo", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (polarityInvert)
                {
                    if (doubleInput)
                    {
                        inputB_g.AddFunction("InputPolarity", index: 2, location: AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        inputB_g.AddFunction("InputPolarity", AssignerFunctionLocation.AudioServer);
                    }
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("HpfIn", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("HpfIn", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (doubleInput)
                {
                    inputB_g.AddFunction("MultiInputIn", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                // This is the position where section A shows the double-input LED. Here it is
                // always off.
                inputB_g.AddFunction(LedOffId);

                if (PathRegularityConfig.HasRoutableABInputs(functionRegularity))
                {
                    inputB_g.AddFunction("Input A Route Names");
                    inputB_g.AddFunction("Input B Route Names");
                }
                else
                {
                    inputB_g.AddFunction(NoFunctionId);
                    inputB_g.AddFunction(NoFunctionId);
                }
                
                if (singleInput)
                {
                    inputB_g.AddFunction("Family", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("Family", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(NoFunctionId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("NetIoAnalogueMicInputMode", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("NetIoAnalogueMicInputMode", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("NetIoMicGain", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("NetIoMicGain", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                if (singleInput)
                {
                    inputB_g.AddFunction("NetIoLineGain", AssignerFunctionLocation.AudioServer);
                }
                else if (doubleInput)
                {
                    inputB_g.AddFunction("NetIoLineGain", index: 2, location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    inputB_g.AddFunction(LedOffId);
                }

                // The path label, ralvodor and colour slots follow the input sections in this
                // fixed order.
                lowerpanel_fg.AddFunction("PathLabel", AssignerFunctionLocation.AudioServer);

                lowerpanel_fg.AddFunction("PathRalvodor", AssignerFunctionLocation.AudioServer);

                lowerpanel_fg.AddFunction("PathColour", AssignerFunctionLocation.AudioServer);

                // The lower panel's last slot holds DSPDeallocated only for paths with DSP
                // interop.
                if (PathRegularityConfig.HasDspInterop(functionRegularity))
                {
                    lowerpanel_fg.AddFunction("DSPDeallocated", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    lowerpanel_fg.AddFunction(NoFunctionId);
                }

                // The same DSP interop test adds a final direct function to the root strip group,
                // after all its child groups have been built.
                if (PathRegularityConfig.HasDspInterop(functionRegularity))
                {
                    stripFpFunction.AddFunction("DSPDeallocated", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    stripFpFunction.AddFunction(NoFunctionId);
                }
                }
            }
        }
    }
}
