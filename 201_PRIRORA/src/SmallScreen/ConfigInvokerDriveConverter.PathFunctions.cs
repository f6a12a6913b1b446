/*
 * Builds a tree of function groups for every function group specifier drawn from every path
 * regularity, with one selector group at the top and named child groups for inserts, delay and
 * all-pass, dynamics, EQ, format and pan, inputs, mute groups, VCAs, fader controls and aux, stem
 * and master sends. Each section asks PathRegularityConfig, or AssignerRegularityHelper, whether
 * the specifier's regularity has a feature and adds real function ids when it does. When it does
 * not, the section adds NoFunctionId, LedOffId or Zero placeholders and blank groups, so every
 * section ends with the same number of entries and children for every regularity. The sequence of
 * Add calls defines each group's layout, so a change to one branch must be matched in the other
 * branch. The sections share the loop locals assignerRegularity and hub, plus class fields such as
 * NoFunctionId, outputCollection, addressPosition, urlEnabled and the paging functions on
 * DomainInfoDriveConverter.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.AssignerLib;
using PRIRORA.UIConfig;

namespace SmallScreen
{
    internal partial class ConfigInvokerDriveConverter : GroupBuilder
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Its input comes from PathRegularityConfig and
        /// fields of the class, and the same layout rules are applied to each specifier in turn.
        /// </summary>
        private void OpenProject()
        {
            // SelectMany flattens the specifiers of all regularities into one sequence, so a
            // regularity that yields several specifiers gets one selector tree for each. If
            // AllPathRegularities is empty, the body never runs. Every call passes the same
            // trailing arguments null, null, 0 and null.
            foreach (FunctionGroupSpecifier functionGroupSpecifier in PathRegularityConfig.AllPathRegularities.SelectMany(r => GetFunctionGroupSpecifiers(r, null, null, 0, null)))
            {
                
            // The regularity is read once per specifier, and every PathRegularityConfig check
            // below tests it, so all sections of one tree agree on which features exist.
            AssignerRegularity assignerRegularity = functionGroupSpecifier.Regularity;
                // hub is used only by the insert sections, where it goes into the effect type
                // function and the send and return route name entries.
                int hub = functionGroupSpecifier.Regular;
                // select regularity
                FunctionGroup selector = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("SmallScreenFunctions"));
                // The selector's first six direct entries are fixed in this order: decrement, two
                // short format labels, PathLabel, increment, and then the DSP slot. Decrement and
                // increment pass PerConsole with zeros and location Here, the format labels go to
                // FrontPanel, and PathLabel goes to AudioServer.
                selector.AddFunction("SmallScreen.DecrementSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                selector.AddFunction("SmallScreenPathShortFormatRegularity", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
                selector.AddFunction("SmallScreenPathShortFormatRegular", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
                selector.AddFunction("PathLabel", AssignerFunctionLocation.AudioServer);
                selector.AddFunction("SmallScreen.IncrementSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                // The sixth entry is DSPDeallocated only when the regularity has DSP interop;
                // otherwise NoFunctionId holds the slot, so the count of direct entries stays six
                // either way.
                if (PathRegularityConfig.HasDspInterop(assignerRegularity))
                {
                    selector.AddFunction("DSPDeallocated", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    selector.AddFunction(NoFunctionId);
                }

                // insert functions
                foreach (string insert in new[] { "A", "B" })
                {
                    // Each insert letter gives a group named from "InsertContextFunctions.Insert"
                    // plus the letter. A and B therefore become two sibling selector children in
                    // that order, and each holds one nested FX group.
                    FunctionGroup insertFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("InsertContextFunctions.Insert" + insert));
                    selector.AddFunctionGroup(insertFunctions);

                    // fx
                    FunctionGroup insertFxFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("InsertContext" + insert + "FXImage"));
                    // The FX group is attached inside its insert group, two levels below the
                    // selector, and is filled after it is attached.
                    insertFunctions.AddFunctionGroup(insertFxFunctions);
                    // A single HasTwoInserts check governs both letters, so a regularity gets real
                    // entries under both A and B or placeholders under both.
                    if (PathRegularityConfig.HasTwoInserts(assignerRegularity))
                    {                        
                        // Only the Id of the constructed InsertEffectTypeFunction is added. The
                        // function is built from the letter, the regularity and hub, so for insert
                        // "B" its name text is "InsertEffectType.B".
                        insertFxFunctions.AddFunction(new InsertEffectTypeFunction("InsertEffectType." + insert, assignerRegularity, hub, 0, insert).Id);
                        insertFxFunctions.AddFunction("InsertRackSlot" + insert, AssignerFunctionLocation.AudioServer);
                        // The send and return route name entries take the regularity, hub and 0
                        // with location Here, while the rack slot entry takes only AudioServer.
                        insertFxFunctions.AddFunction("Insert Send " + insert + " Route Names", assignerRegularity, hub, 0, AssignerFunctionLocation.Here);
                        insertFxFunctions.AddFunction("Insert Return " + insert + " Route Names", assignerRegularity, hub, 0, AssignerFunctionLocation.Here);
                    }
                    else
                    {
                        // The placeholder branch keeps the four-entry length: NoFunctionId in
                        // place of the effect type and rack slot, then LedOffId twice where the
                        // two route name entries would be.
                        insertFxFunctions.AddFunction(NoFunctionId);
                        insertFxFunctions.AddFunction(NoFunctionId);
                        insertFxFunctions.AddFunction(LedOffId);
                        insertFxFunctions.AddFunction(LedOffId);
                    }
                }

                // delay all pass functions
                {
                    // dapFunctions is always attached and always ends with 11 entries: three delay
                    // slots followed by eight all-pass slots, each block padded with NoFunctionId
                    // when its feature is absent.
                    FunctionGroup dapFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("DelayAllPass"));
                    selector.AddFunctionGroup(dapFunctions);

                    // delay
                    if (PathRegularityConfig.HasDelay(assignerRegularity))
                    {
                        // Delay names AudioServer, while DelayDec and DelayInc are added by id
                        // alone.
                        dapFunctions.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                        dapFunctions.AddFunction("DelayDec");
                        dapFunctions.AddFunction("DelayInc");
                    }
                    else
                    {
                        // Three placeholders stand in for Delay, DelayDec and DelayInc, so the
                        // all-pass block still starts at entry index 3.
                        for (int i = 1; i <= 3; i++)
                        {
                            dapFunctions.AddFunction(NoFunctionId);
                        }
                    }

                    // AllPassFreq and AllPassQ each appear twice with 1 as the fourth argument.
                    // Together with the second-order type, the polarity entry and two SelectThumb
                    // entries, the block has eight entries, matching the eight placeholders in the
                    // else branch.
                    if (PathRegularityConfig.HasAllPass(assignerRegularity))
                    {
                        // all pass 1
                        dapFunctions.AddFunction("AllPassFreq", null, null, 1, AssignerFunctionLocation.AudioServer);
                        dapFunctions.AddFunction("AllPassFreq", null, null, 1, AssignerFunctionLocation.AudioServer);
                        dapFunctions.AddFunction("AllPassQ", null, null, 1, AssignerFunctionLocation.AudioServer);
                        dapFunctions.AddFunction("AllPassQ", null, null, 1, AssignerFunctionLocation.AudioServer);
                        dapFunctions.AddFunction("AllPassTypeSecondOrder", null, null, 1, AssignerFunctionLocation.AudioServer);
                        dapFunctions.AddFunction("AllPassPolarity", AssignerFunctionLocation.AudioServer);
                        // all pass 2
                        for (int i = 5; i <= 6; i++)
                        {
                            // The loop adds thumbs 5 and 6 as i runs 5 then 6. The DelayFunctions
                            // group also uses thumb 5 and the AllPassFunctions group uses thumb 6,
                            // further down.
                            dapFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, i, AssignerFunctionLocation.Here);
                        }
                    }
                    else
                    {
                        // Eight placeholders, one per all-pass entry, keep the group at 11 entries
                        // for every regularity.
                        for (int i = 1; i <= 8; i++)
                        {
                            dapFunctions.AddFunction(NoFunctionId);
                        }
                    }
                }

                // comp gate functions
                {
                    // cgFunctions ends with 87 plain entries followed by one group in both
                    // branches. The dynamics branch reaches 87 as 16 compressor entries + 5 + 34
                    // placeholders + 14 gate entries + 8 + 6 + 2 + the two filter-in entries. Any
                    // count change in one branch needs the same change in the other.
                    FunctionGroup cgFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("CompGateFunctions"));
                    selector.AddFunctionGroup(cgFunctions);

                    // Two passes add the same eight compressor entries, with a NoFunctionId gap
                    // between release time and makeup gain. Indices 0–7 and 8–15 therefore hold
                    // identical ids, and the five-entry sidechain run that follows fills 16–20.
                    if (PathRegularityConfig.HasDynamics(assignerRegularity))
                    {
                        // compressors
                        for (int i = 0; i < 2; i++)
                        {
                            // comp threshold, comp ratio, comp knee, compAttackTime, comp holdoffTime
                            // comp release time, comp makeupgain                            
                            cgFunctions.AddFunction("CompThreshold", AssignerFunctionLocation.AudioServer).AddFunction("CompRatio", AssignerFunctionLocation.AudioServer).AddFunction("CompKnee", AssignerFunctionLocation.AudioServer).AddFunction("CompAttackTime", AssignerFunctionLocation.AudioServer)
                                .AddFunction("CompHoldoffTime", AssignerFunctionLocation.AudioServer).AddFunction("CompReleaseTime", AssignerFunctionLocation.AudioServer).AddFunction(NoFunctionId).AddFunction("CompMakeupGain", AssignerFunctionLocation.AudioServer);
                        }

                        // comp external sc, autoMakeupGain
                        cgFunctions.AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId)
                            .AddFunction("CompExternalSidechain").AddFunction("CompAutoMakeupGain", AssignerFunctionLocation.AudioServer);

                        // The runs of placeholders here and just below (8, 8, 5, 5, 5 and 3) add
                        // 34 NoFunctionId entries. They fill indices 21 to 54, so the first gate
                        // entry lands at index 55.
                        for (int i = 0; i < 2; i++)
                        {
                            // justifil
                            cgFunctions.AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId);
                        }

                        // justifil
                        cgFunctions.AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId)
                            .AddFunction(NoFunctionId);

                        // These two runs of five and the following run of three complete the
                        // 34-entry gap before the gate block.
                        for (int i = 0; i < 2; i++)
                        {
                            // justifil
                            cgFunctions.AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId);
                        }

                        // justifil
                        cgFunctions.AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId);

                        // Each gate pass adds seven entries ending in NoFunctionId. The two passes
                        // fill indices 55 to 68, and the eight-entry gate input run after them
                        // fills 69 to 76.
                        for (int i = 0; i < 2; i++)
                        {
                            // gate
                            // gate threshold, gate range, gate knee, gate attackTime, gate holdoffTime
                            // gate releaseTime, justifil
                            cgFunctions.AddFunction("GateThreshold", AssignerFunctionLocation.AudioServer).AddFunction("GateRange", AssignerFunctionLocation.AudioServer).AddFunction("GateKnee", AssignerFunctionLocation.AudioServer).AddFunction("GateAttackTime", AssignerFunctionLocation.AudioServer)
                                .AddFunction("GateHoldoffTime", AssignerFunctionLocation.AudioServer).AddFunction("GateReleaseTime", AssignerFunctionLocation.AudioServer).AddFunction(NoFunctionId);
                        }

                        // gate externalSc
                        cgFunctions.AddFunction("GateIn", AssignerFunctionLocation.AudioServer).AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction(NoFunctionId)
                            .AddFunction(NoFunctionId).AddFunction("GateDuckMode", AssignerFunctionLocation.AudioServer).AddFunction("GateExternalSidechain").AddFunction("GateStatusMeter", AssignerFunctionLocation.AudioServer);

                        // sc meters
                        cgFunctions.AddFunction("CompIn", AssignerFunctionLocation.AudioServer).AddFunction(NoFunctionId).AddFunction("CompMeter", AssignerFunctionLocation.AudioServer)
                            .AddFunction(NoFunctionId).AddFunction(NoFunctionId).AddFunction("CompPeakMode", AssignerFunctionLocation.AudioServer);
                        // The six sidechain meter entries fill 77 to 82. GatePeakMode and
                        // GateExpand take 83 and 84, leaving CompFiltIn and GateFiltIn at 85 and
                        // 86 before the SwitchingFilters blank group.
                        cgFunctions.AddFunction("GatePeakMode", AssignerFunctionLocation.AudioServer).AddFunction("GateExpand", AssignerFunctionLocation.AudioServer);

                        // filters
                        cgFunctions.AddFunction("CompFiltIn").AddFunction("GateFiltIn").AddBlankFunctionGroup("SwitchingFilters");
                        foreach (string filterType in new[] { "HPF", "LPF" })
                        {
                            FunctionGroup filterFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("CompGateFunctions.Filters." + filterType));

                            for (int i = 0; i < 2; i++)
                            {
                                filterFunctions.AddFunction("Comp" + filterType + "Frequency");
                            }

                            filterFunctions.AddFunction(NoFunctionId).AddFunction(NoFunctionId);

                            for (int i = 0; i < 2; i++)
                            {
                                filterFunctions.AddFunction("Gate" + filterType + "Frequency");
                            }
                        }
                    }
                    else
                    {
                        // Without dynamics, 87 NoFunctionId entries match the dynamics branch
                        // total, and one unnamed blank group takes the place of the
                        // SwitchingFilters group.
                        for (int i = 0; i < 87; i++)
                        {
                            cgFunctions.AddFunction(NoFunctionId);
                        }

                        cgFunctions.AddBlankFunctionGroup();
                    }

                    // A second HasDynamics check either adds the compressor and gate graph groups
                    // to the selector or adds two blank groups, so the selector children after
                    // them keep the same count.
                    if (PathRegularityConfig.HasDynamics(assignerRegularity))
                    {
                        // graph functions
                        FunctionGroup compGraphFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("CompGraphFunctions"));
                        selector.AddFunctionGroup(compGraphFunctions);
                        // The graph groups interleave a SelectThumb entry with the parameters that
                        // thumb edits. Compressor thumbs 1 and 2 are here and gate thumbs 3 and 4
                        // are below; every thumb passes PerConsole, 0 and location Here.
                        compGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, 1, AssignerFunctionLocation.Here); // compressor thumb 1
                        compGraphFunctions.AddFunction("CompThreshold", AssignerFunctionLocation.AudioServer).AddFunction("CompKnee", AssignerFunctionLocation.AudioServer);
                        compGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, 2, AssignerFunctionLocation.Here); // compressor thumb 2
                        compGraphFunctions.AddFunction("CompRatio", AssignerFunctionLocation.AudioServer).AddFunction("CompMakeupGain", AssignerFunctionLocation.AudioServer);

                        FunctionGroup gateGraphFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("GateGraphFunctions"));
                        selector.AddFunctionGroup(gateGraphFunctions);
                        gateGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, 3, AssignerFunctionLocation.Here); // gate thumb 3
                        gateGraphFunctions.AddFunction("GateThreshold", AssignerFunctionLocation.AudioServer).AddFunction("GateKnee", AssignerFunctionLocation.AudioServer);
                        gateGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, 4, AssignerFunctionLocation.Here); // gate thumb 4
                        // Thumb 4 is followed by three AudioServer parameters, so the gate graph
                        // group has seven entries against the compressor graph group's six.
                        gateGraphFunctions.AddFunction("GateRange", AssignerFunctionLocation.AudioServer).AddFunction("GateSlope", AssignerFunctionLocation.AudioServer).AddFunction("GateDuckMode", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        // Two blank groups stand in for the two graph groups when the regularity
                        // has no dynamics.
                        selector.AddBlankFunctionGroup();
                        selector.AddBlankFunctionGroup();
                    }
                }

                // all pass functions
                if (PathRegularityConfig.HasAllPass(assignerRegularity))
                {
                    // AllPassFunctions holds eight entries: in, graph, thumb 6, frequency and Q
                    // twice, and the second-order type. The fourth argument 1 on the all-pass
                    // entries matches the one used in the dapFunctions block.
                    FunctionGroup apFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("AllPassFunctions"));
                    selector.AddFunctionGroup(apFunctions);

                    apFunctions.AddFunction("AllPassIn", AssignerFunctionLocation.AudioServer);
                    apFunctions.AddFunction("AllPassGraph", null, null, 1, AssignerFunctionLocation.AudioServer);
                    apFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, 6, AssignerFunctionLocation.Here);
                    apFunctions.AddFunction("AllPassFreq", null, null, 1, AssignerFunctionLocation.AudioServer);
                    apFunctions.AddFunction("AllPassQ", null, null, 1, AssignerFunctionLocation.AudioServer);
                    apFunctions.AddFunction("AllPassFreq", null, null, 1, AssignerFunctionLocation.AudioServer);
                    apFunctions.AddFunction("AllPassQ", null, null, 1, AssignerFunctionLocation.AudioServer);
                    apFunctions.AddFunction("AllPassTypeSecondOrder", null, null, 1, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    // One blank selector group replaces the all-pass group.
                    selector.AddBlankFunctionGroup();
                }

                // delay functions
                if (PathRegularityConfig.HasDelay(assignerRegularity))
                {
                    // The three delay groups (main, time mode and distance mode) each repeat the
                    // HasDelay test and each fall back to one blank group, so the selector always
                    // gains three children here.
                    FunctionGroup delayFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("DelayFunctions"));
                    selector.AddFunctionGroup(delayFunctions);

                    delayFunctions.AddFunction("DelayIn", AssignerFunctionLocation.AudioServer);
                    // Thumb 5 is followed by Delay twice, the same doubled-entry pattern used for
                    // fader gain, trim, balance and active gain elsewhere.
                    delayFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, 5, AssignerFunctionLocation.Here);
                    delayFunctions.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                    delayFunctions.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    selector.AddBlankFunctionGroup();
                }

                // delay time functions
                if (PathRegularityConfig.HasDelay(assignerRegularity))
                {
                    // DelayTimeFunctions and DelayDistanceFunctions differ only in their first
                    // entry, a time or distance mode; each follows it with a Delay entry.
                    FunctionGroup delayMode = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("DelayTimeFunctions"));
                    selector.AddFunctionGroup(delayMode);

                    delayMode.AddFunction("DelayModeTime", AssignerFunctionLocation.AudioServer);
                    delayMode.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    selector.AddBlankFunctionGroup();
                }

                // delay distance functions
                if (PathRegularityConfig.HasDelay(assignerRegularity))
                {
                    FunctionGroup delayMode = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("DelayDistanceFunctions"));
                    selector.AddFunctionGroup(delayMode);

                    delayMode.AddFunction("DelayModeDistance", AssignerFunctionLocation.AudioServer);
                    delayMode.AddFunction("Delay", AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    selector.AddBlankFunctionGroup();
                }

                // bay eq
                {
                    // bayEqFunctions is always attached and always holds 54 entries followed by 5
                    // groups. With EQ, 6 filter types + 2 in + 6 graphs + 32 band entries + 8
                    // filter entries make 54, and the label group plus four picker groups make 5.
                    // Without EQ, it holds 54 NoFunctionId and 5 blank groups.
                    FunctionGroup bayEqFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayFullEQFunctions"));
                    selector.AddFunctionGroup(bayEqFunctions);

                    if (PathRegularityConfig.HasEQ(assignerRegularity))
                    {
                        // filter types
                        bayEqFunctions.AddFunction("FilterTypeHighPass24dB", null, null, 1, AssignerFunctionLocation.AudioServer);
                        // High-pass types carry 1 and low-pass types carry 2 in the fourth
                        // argument, the same 1 and 2 used for the two filter graphs and the two
                        // filter thumbs below.
                        bayEqFunctions.AddFunction("FilterTypeHighPass18dB", null, null, 1, AssignerFunctionLocation.AudioServer);
                        bayEqFunctions.AddFunction("FilterTypeHighPass12dB", null, null, 1, AssignerFunctionLocation.AudioServer);
                        bayEqFunctions.AddFunction("FilterTypeLowPass24dB", null, null, 2, AssignerFunctionLocation.AudioServer);
                        bayEqFunctions.AddFunction("FilterTypeLowPass18dB", null, null, 2, AssignerFunctionLocation.AudioServer);
                        bayEqFunctions.AddFunction("FilterTypeLowPass12dB", null, null, 2, AssignerFunctionLocation.AudioServer);

                        // in
                        bayEqFunctions.AddFunction("EQIn", AssignerFunctionLocation.AudioServer);
                        // EQIn and FilterIn appear here without an index, and again inside each
                        // band and filter block with 0 as the fourth argument.
                        bayEqFunctions.AddFunction("FilterIn", AssignerFunctionLocation.AudioServer);

                        // graphs
                        for (int i = 1; i <= 2; i++)
                        {
                            // FilterGraph with 1 and 2, then EQGraph with 1 to 4, add six entries
                            // at indices 8 to 13.
                            bayEqFunctions.AddFunction("FilterGraph", null, null, i, AssignerFunctionLocation.AudioServer);
                        }

                        for (int i = 1; i <= 4; i++)
                        {
                            bayEqFunctions.AddFunction("EQGraph", null, null, i, AssignerFunctionLocation.AudioServer);
                        }

                        // eq thumbs
                        for (int i = 1; i <= 4; i++)
                        {
                            // Band thumbs continue numbering after the all-pass thumb: i = 1 gives
                            // thumb 7 and i = 4 gives thumb 10. Each band adds eight entries:
                            // thumb, then frequency, gain and Q twice, then EQIn with 0.
                            int thumbIndex = i + 6;

                            bayEqFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, thumbIndex, AssignerFunctionLocation.Here);
                            bayEqFunctions.AddFunction("EQFreq", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("EQGain", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("EQQ", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("EQFreq", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("EQGain", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("EQQ", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("EQIn", null, null, 0, AssignerFunctionLocation.AudioServer);
                        }

                        // filter thumbs
                        for (int i = 1; i <= 2; i++)
                        {
                            // Filter thumbs follow the band thumbs: i = 1 gives 11 and i = 2 gives
                            // 12. Each filter adds four entries: thumb, frequency twice, and
                            // FilterIn with 0.
                            int thumbIndex = i + 10;

                            bayEqFunctions.AddFunction("SelectThumb", AssignerRegularity.PerConsole, 0, thumbIndex, AssignerFunctionLocation.Here);
                            bayEqFunctions.AddFunction("FilterFreq", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("FilterFreq", null, null, i, AssignerFunctionLocation.AudioServer);
                            bayEqFunctions.AddFunction("FilterIn", null, null, 0, AssignerFunctionLocation.AudioServer);
                        }

                        // filter types
                        FunctionGroup bayEqLabelFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayFullEQLabelFunctions"));
                        // The label group holds three NoFunctionId entries for every EQ-capable
                        // regularity.
                        bayEqFunctions.AddFunctionGroup(bayEqLabelFunctions);
                        bayEqLabelFunctions.AddFunction(NoFunctionId);
                        bayEqLabelFunctions.AddFunction(NoFunctionId);
                        bayEqLabelFunctions.AddFunction(NoFunctionId);

                        // filter1
                        FunctionGroup filter1GraphFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("FilterTypePickerFunctions.1"));
                        // Picker groups are numbered 1 to 4, and each holds four entries starting
                        // with EQTypeLabel. Band 1 offers a low shelf, bands 2 and 3 a notch, and
                        // band 4 a high shelf, each alongside constant Q and parametric.
                        bayEqFunctions.AddFunctionGroup(filter1GraphFunctions);
                        filter1GraphFunctions.AddFunction("EQTypeLabel", null, null, 1, AssignerFunctionLocation.AudioServer);
                        filter1GraphFunctions.AddFunction("EQTypeLowShelve", null, null, 1, AssignerFunctionLocation.AudioServer);
                        filter1GraphFunctions.AddFunction("EQTypeConstantQ", null, null, 1, AssignerFunctionLocation.AudioServer);
                        filter1GraphFunctions.AddFunction("EQTypeParametric", null, null, 1, AssignerFunctionLocation.AudioServer);

                        // filters 2-3
                        for (int i = 2; i <= 3; i++)
                        {
                            // The local filter1GraphFunctions is reused for pickers 2, 3 and 4.
                            // Each new group is attached before the variable is overwritten, so
                            // the earlier groups stay in bayEqFunctions.
                            filter1GraphFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("FilterTypePickerFunctions." + i));
                            bayEqFunctions.AddFunctionGroup(filter1GraphFunctions);
                            filter1GraphFunctions.AddFunction("EQTypeLabel", null, null, i, AssignerFunctionLocation.AudioServer);
                            filter1GraphFunctions.AddFunction("EQTypeConstantQ", null, null, i, AssignerFunctionLocation.AudioServer);
                            filter1GraphFunctions.AddFunction("EQTypeParametric", null, null, i, AssignerFunctionLocation.AudioServer);
                            filter1GraphFunctions.AddFunction("EQTypeNotch", null, null, i, AssignerFunctionLocation.AudioServer);
                        }

                        // filter 4
                        filter1GraphFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("FilterTypePickerFunctions.4"));
                        bayEqFunctions.AddFunctionGroup(filter1GraphFunctions);
                        filter1GraphFunctions.AddFunction("EQTypeLabel", null, null, 4, AssignerFunctionLocation.AudioServer);
                        filter1GraphFunctions.AddFunction("EQTypeHighShelve", null, null, 4, AssignerFunctionLocation.AudioServer);
                        filter1GraphFunctions.AddFunction("EQTypeConstantQ", null, null, 4, AssignerFunctionLocation.AudioServer);
                        filter1GraphFunctions.AddFunction("EQTypeParametric", null, null, 4, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        // The 54 placeholders match the EQ branch count, and the five blank groups
                        // stand for the label group and the four pickers.
                        for (int i = 0; i < 54; i++)
                        {
                            bayEqFunctions.AddFunction(NoFunctionId);
                        }

                        bayEqFunctions.AddBlankFunctionGroup();
                        bayEqFunctions.AddBlankFunctionGroup();
                        bayEqFunctions.AddBlankFunctionGroup();
                        bayEqFunctions.AddBlankFunctionGroup();
                        bayEqFunctions.AddBlankFunctionGroup();
                    }
                }

                // format name details
                {
                    // This group always holds exactly one entry: FormatName when
                    // AssignerRegularityHelper judges the regularity a master regularity,
                    // otherwise NoFunctionId.
                    FunctionGroup formatNameDetailFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("FormatNameDetailsFunctions"));
                    selector.AddFunctionGroup(formatNameDetailFunctions);

                    if (AssignerRegularityHelper.IsMasterRegularity(assignerRegularity))
                    {
                        formatNameDetailFunctions.AddFunction("FormatName", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        formatNameDetailFunctions.AddFunction(NoFunctionId);
                    }

                    // The pan group is attached to the selector, not to the format-name group.
                    // When the regularity has no pan, one blank selector group replaces it.
                    if (PathRegularityConfig.HasPan(assignerRegularity))
                    {
                        FunctionGroup formatPanDetailFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("PanDetailsFunctions"));
                        selector.AddFunctionGroup(formatPanDetailFunctions);

                        // left/right
                        formatPanDetailFunctions.AddFunction("PanLeftRight", AssignerFunctionLocation.AudioServer);
                        // The pan group holds 21 entries: six parameters, the same six again plus
                        // reset and the LFE-only feed, four more parameters, and three shortcut
                        // entries.
                        formatPanDetailFunctions.AddFunction("PanWidth", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanDivergence", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanFrontRear", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanDepth", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanLFEGain", AssignerFunctionLocation.AudioServer);

                        // shortcuts
                        formatPanDetailFunctions.AddFunction("PanLeftRight", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanWidth", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanDivergence", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanFrontRear", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanDepth", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanLFEGain", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanReset", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanFeedLfeOnly", AssignerFunctionLocation.AudioServer);

                        // two sets required for cursors
                        formatPanDetailFunctions.AddFunction("PanLeftRight", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanWidth", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanFrontRear", AssignerFunctionLocation.AudioServer);
                        formatPanDetailFunctions.AddFunction("PanDepth", AssignerFunctionLocation.AudioServer);

                        // shortcuts
                        formatPanDetailFunctions.AddFunction("Pan.PanShortcutLeft", AssignerRegularity.NotSet, 1, 0);
                        // The shortcut entries pass NotSet with 1 and 0 and no location argument,
                        // unlike the other pan entries, which name AudioServer.
                        formatPanDetailFunctions.AddFunction("Pan.PanShortcutCentre", AssignerRegularity.NotSet, 1, 0);
                        formatPanDetailFunctions.AddFunction("Pan.PanShortcutRight", AssignerRegularity.NotSet, 1, 0);
                    }
                    else
                    {
                        // One blank selector group stands in for the pan group.
                        selector.AddBlankFunctionGroup();
                    }
                }

                // channel input details
                {
                    // The AB group is always attached. With standard input it holds one subgroup
                    // per source letter, otherwise two blank groups, so it has two children either
                    // way.
                    FunctionGroup sourceInputDetailFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("ChannelInputDetailsFunctions.AB"));
                    selector.AddFunctionGroup(sourceInputDetailFunctions);

                    // source trim and solo id
                    if (PathRegularityConfig.HasStandardInput(assignerRegularity))
                    {
                        foreach (string input in new[] { "A", "B" })
                        {
                            // For letter "A", the subgroup holds "SourceAIn" and then either
                            // "MomentaryPreTrimSolo A", with a space before the letter, or
                            // NoFunctionId.
                            FunctionGroup sourceInput = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("ChannelInputDetailsFunctions.Source" + input + "In"));
                            sourceInputDetailFunctions.AddFunctionGroup(sourceInput);
                            sourceInput.AddFunction("Source" + input + "In", AssignerFunctionLocation.AudioServer);

                            // The per-source solo entry needs both HasSolo and HasSingleTrim; if
                            // either check fails, the slot gets NoFunctionId.
                            if (PathRegularityConfig.HasSolo(assignerRegularity) && PathRegularityConfig.HasSingleTrim(assignerRegularity))
                            {
                                sourceInput.AddFunction("MomentaryPreTrimSolo " + input, AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                sourceInput.AddFunction(NoFunctionId);
                            }
                        }
                    }
                    else
                    {
                        sourceInputDetailFunctions.AddBlankFunctionGroup();
                        sourceInputDetailFunctions.AddBlankFunctionGroup();
                    }

                    // digital
                    {
                        // The digital group is a direct child of the selector, not of the AB
                        // group, and always holds ten entries: three trim and solo slots, one
                        // polarity slot and six stereo slots.
                        FunctionGroup digitalFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("ChannelInputDetailsFunctions.Digital"));
                        selector.AddFunctionGroup(digitalFunctionGroup);

                        // Trim appears twice and is followed by solo. Without a single trim, all
                        // three slots become NoFunctionId even if the regularity has solo.
                        if (PathRegularityConfig.HasSingleTrim(assignerRegularity))
                        {
                            digitalFunctionGroup.AddFunction("Trim", AssignerFunctionLocation.AudioServer);
                            digitalFunctionGroup.AddFunction("Trim", AssignerFunctionLocation.AudioServer);

                            if (PathRegularityConfig.HasSolo(assignerRegularity))
                            {
                                digitalFunctionGroup.AddFunction("MomentaryPreTrimSolo", AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                digitalFunctionGroup.AddFunction(NoFunctionId);
                            }
                        }
                        else
                        {
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                        }

                        // polarity
                        if (PathRegularityConfig.HasSinglePolarityInvert(assignerRegularity))
                        {
                            // InputPolarity fills the fourth digital slot whenever single polarity
                            // invert is present, independent of the trim check.
                            digitalFunctionGroup.AddFunction("InputPolarity", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                        }

                        // stereo input stuff
                        if (PathRegularityConfig.HasStereoInputFunctions(assignerRegularity))
                        {
                            // new family with mono
                            digitalFunctionGroup.AddFunction("MonoModeLeft", AssignerFunctionLocation.AudioServer);
                            // Four mono mode entries and two Balance entries make six, matched by
                            // six NoFunctionId in the else branch.
                            digitalFunctionGroup.AddFunction("MonoModeRight", AssignerFunctionLocation.AudioServer);
                            digitalFunctionGroup.AddFunction("MonoModeLeftAndRight", AssignerFunctionLocation.AudioServer);
                            digitalFunctionGroup.AddFunction("MonoModeLeftRightReverse", AssignerFunctionLocation.AudioServer);
                            digitalFunctionGroup.AddFunction("Balance", AssignerFunctionLocation.AudioServer);
                            digitalFunctionGroup.AddFunction("Balance", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                            digitalFunctionGroup.AddFunction(NoFunctionId);
                        }

                        // HasStandardInput is tested again for the per-source group, which holds
                        // eleven entries. Unlike the always-attached AB group, it is replaced by a
                        // blank selector group when the check fails.
                        if (PathRegularityConfig.HasStandardInput(assignerRegularity))
                        {
                            // input detail per source
                            FunctionGroup inputDetailPerSourceFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("ChannelInputDetails.PerSource"));
                            selector.AddFunctionGroup(inputDetailPerSourceFunctionGroup);
                            inputDetailPerSourceFunctionGroup.AddFunction("ActiveGain", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("ActiveGain", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("ActivePad", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("PhantomPower", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("GainShare", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("Attention", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("ClearAllAttentionLeds", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("Family", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("MomentaryGainAudition", AssignerFunctionLocation.AudioServer);
                            inputDetailPerSourceFunctionGroup.AddFunction("ActiveHighGainSensitivity");
                            inputDetailPerSourceFunctionGroup.AddFunction("ActiveHpfLimiterFudgeToGetItWorking", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            selector.AddBlankFunctionGroup();
                        }
                    }

                    //HI and LO talkback inputs
                    for (int loHiIndex = 1; loHiIndex <= 2; loHiIndex++)
                    {
                        // HasDoubleInput is tested on each pass, so the selector gains either two
                        // talkback groups, for indices 1 and 2, or two blank groups.
                        if (PathRegularityConfig.HasDoubleInput(assignerRegularity))
                        {
                            // The overload taking loHiIndex gives each pass its own group id.
                            // loHiIndex is also the fourth argument of every entry in that group.
                            FunctionGroup talkbackInput = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("TalkbackInputDetailsFunctions", loHiIndex));
                            selector.AddFunctionGroup(talkbackInput);

                            // source trim and solo id
                            talkbackInput.AddFunction("MultiInputIn", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("MultiInputTrim", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("MultiInputTrim", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("MomentaryPreTrimSolo", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);

                            // Every talkback group holds 18 entries, and only the polarity slot
                            // varies. It depends on HasPolarityInvert, a different check from the
                            // HasSinglePolarityInvert used by the digital and solo channel groups.
                            if (PathRegularityConfig.HasPolarityInvert(assignerRegularity))
                            {
                                talkbackInput.AddFunction("InputPolarity", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                talkbackInput.AddFunction(NoFunctionId);
                            }

                            talkbackInput.AddFunction("ActiveGain", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("ActiveGain", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("GainShare", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("HighSensitivity", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("ActivePad", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("HpfIn", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("PhantomPower", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("Attention", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("ClearAllAttentionLeds", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("Family", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("MomentaryGainAudition", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("LimiterIn", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                            talkbackInput.AddFunction("NetIoAnalogueMicInputMode", null, null, loHiIndex, AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            selector.AddBlankFunctionGroup();
                        }
                    }

                    // sender trim and solo id
                    {
                        // The solo channel group always holds 13 entries: three trim and solo
                        // slots, one polarity slot and nine extra or default input slots.
                        FunctionGroup soloChannelFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("SoloChanInputDetailsFunctions"));
                        selector.AddFunctionGroup(soloChannelFunctionGroup);

                        if (PathRegularityConfig.HasSingleTrim(assignerRegularity))
                        {
                            // The trim and solo rule matches the digital group's: Trim twice then
                            // solo, with solo dropped to NoFunctionId when absent and all three
                            // dropped without a single trim.
                            soloChannelFunctionGroup.AddFunction("Trim", AssignerFunctionLocation.AudioServer);
                            soloChannelFunctionGroup.AddFunction("Trim", AssignerFunctionLocation.AudioServer);

                            if (PathRegularityConfig.HasSolo(assignerRegularity))
                            {
                                soloChannelFunctionGroup.AddFunction("MomentaryPreTrimSolo", AssignerFunctionLocation.AudioServer);
                            }
                            else
                            {
                                soloChannelFunctionGroup.AddFunction(NoFunctionId);
                            }
                        }
                        else
                        {
                            soloChannelFunctionGroup.AddFunction(NoFunctionId);
                            soloChannelFunctionGroup.AddFunction(NoFunctionId);
                            soloChannelFunctionGroup.AddFunction(NoFunctionId);
                        }

                        // polarity invert
                        if (PathRegularityConfig.HasSinglePolarityInvert(assignerRegularity))
                        {
                            soloChannelFunctionGroup.AddFunction("InputPolarity", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            soloChannelFunctionGroup.AddFunction(NoFunctionId);
                        }

                        // extra/default inputs
                        if (PathRegularityConfig.HasExtAndDefaultInputs(assignerRegularity))
                        {
                            // positionIndex runs 0 to 5, so the ExtSelectInput entries carry 1 to
                            // 6. With the three select and sum entries after them that makes nine,
                            // the same as the nine placeholders.
                            for (int positionIndex = 0; positionIndex < 6; positionIndex++)
                            {
                                soloChannelFunctionGroup.AddFunction("ExtSelectInput", null, null, positionIndex + 1, AssignerFunctionLocation.AudioServer);
                            }

                            soloChannelFunctionGroup.AddFunction("ExtInputSelect", AssignerFunctionLocation.AudioServer);
                            soloChannelFunctionGroup.AddFunction("DirectInputSum", AssignerFunctionLocation.AudioServer);
                            soloChannelFunctionGroup.AddFunction("DefaultInputSelect", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            for (int positionIndex = 0; positionIndex < 9; positionIndex++)
                            {
                                soloChannelFunctionGroup.AddFunction(NoFunctionId);
                            }
                        }
                    }
                }

                // mute group detail functions
                {
                    // MGDetailsFunctions gets outputCollection plus one children in both branches.
                    // With outputCollection = 4, the uncontrolled branch loops 1 to 4 for four
                    // blank groups and adds a fifth. The controlled branch loops 0 to 3 for four
                    // paged groups and adds the safe group.
                    FunctionGroup muteGroupChoice = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("MGDetailsFunctions"));
                    selector.AddFunctionGroup(muteGroupChoice);

                    // all mg choices single bus type
                    if (!PathRegularityConfig.ControlledByMuteGroups(assignerRegularity))
                    {
                        // This loop counts from 1 while the controlled loop counts from 0. Only
                        // the number of passes matters, because the index is not used inside.
                        for (int outputIndex = 1; outputIndex <= outputCollection; outputIndex++)
                        {
                            muteGroupChoice.AddBlankFunctionGroup();
                        }

                        muteGroupChoice.AddBlankFunctionGroup();
                    }
                    else
                    {
                        // per output, use bus paging
                        for (int outputIndex = 0; outputIndex < outputCollection; outputIndex++)
                        {
                            // Each output gets a BusPageFunctionGroup whose id includes
                            // outputIndex and which is tied to the mute group paging function. Its
                            // four entries use -1 where other entries pass a fixed number.
                            BusPageFunctionGroup busFunctionGroup = new BusPageFunctionGroup(functionGroupSpecifier.ToFunctionGroupId("MGDetailFunction", outputIndex), DomainInfoDriveConverter.MgPagingFunction);
                            muteGroupChoice.AddFunctionGroup(busFunctionGroup);
                            // SelectMG here passes -1, while the safe group's SelectMG passes 11.
                            busFunctionGroup.AddFunction("SelectMG", AssignerRegularity.PerConsole, 0, -1);
                            busFunctionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MG"));
                            busFunctionGroup.AddFunction("MuteGrouping", null, null, -1, AssignerFunctionLocation.AudioServer);
                            busFunctionGroup.AddFunction("SyncObject", AssignerRegularity.PerConsole, 0, -1);
                        }

                        // safes for all path types
                        FunctionGroup muteGroupDetailSafeChoice = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("MGDetailsSafeFunctions"));
                        muteGroupChoice.AddFunctionGroup(muteGroupDetailSafeChoice);
                        // The safe group holds four entries: SelectMG with 11, a NoFunctionId, and
                        // then either FaderSafe with the MUTE SAFE display or two NoFunctionId.
                        muteGroupDetailSafeChoice.AddFunction("SelectMG", AssignerRegularity.PerConsole, 0, 11);

                        // mute safe
                        muteGroupDetailSafeChoice.AddFunction(NoFunctionId);

                        if (PathRegularityConfig.HasMuteSafe(assignerRegularity))
                        {
                            muteGroupDetailSafeChoice.AddFunction("FaderSafe", AssignerFunctionLocation.AudioServer);
                            // The display id comes from CommonFunctionStore.GetDisplayFunctionId
                            // and sits right after FaderSafe.
                            muteGroupDetailSafeChoice.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MUTE SAFE"));
                        }
                        else
                        {
                            muteGroupDetailSafeChoice.AddFunction(NoFunctionId);
                            muteGroupDetailSafeChoice.AddFunction(NoFunctionId);
                        }
                    }
                }

                // vca detail functions
                {
                    // VCADetailsFunctions gets addressPosition children, blank or paged, and then
                    // the same three trailing entries whatever the VCA check returns.
                    FunctionGroup vcaChoice = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("VCADetailsFunctions"));
                    selector.AddFunctionGroup(vcaChoice);

                    // all vca choices single bus type
                    if (!PathRegularityConfig.ControlledByVcas(assignerRegularity))
                    {
                        // Both branches count 0 to addressPosition - 1, so the blank and paged
                        // layouts give the same number of children.
                        for (int vcaGroupIndex = 0; vcaGroupIndex < addressPosition; vcaGroupIndex++)
                        {
                            vcaChoice.AddBlankFunctionGroup();
                        }
                    }
                    else
                    {
                        // per bus, use bus paging
                        for (int vcaGroupIndex = 0; vcaGroupIndex < addressPosition; vcaGroupIndex++)
                        {
                            BusPageFunctionGroup vcaFunctionGroup = new BusPageFunctionGroup(functionGroupSpecifier.ToFunctionGroupId("VcaDetailFunction", vcaGroupIndex), DomainInfoDriveConverter.VcaPagingFunction);
                            vcaChoice.AddFunctionGroup(vcaFunctionGroup);
                            vcaFunctionGroup.AddFunction("SelectVCA", AssignerRegularity.PerConsole, 0, -1);

                            // This PathLabel passes NotSet, -1 and 0, a different argument form
                            // from the PathLabel near the top of the selector.
                            vcaFunctionGroup.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);
                            vcaFunctionGroup.AddFunction("FaderGrouping", null, null, -1, AssignerFunctionLocation.AudioServer);

                            vcaFunctionGroup.AddFunction("ContainerCache", AssignerRegularity.PerConsole, 0, -1);
                        }
                    }

                    // These three entries are added for every regularity after the child groups:
                    // the lastValues id, the VCA paging function id and captionLength.
                    vcaChoice.AddFunction(lastValues.Id);
                    vcaChoice.AddFunction(DomainInfoDriveConverter.VcaPagingFunction.Id);
                    vcaChoice.AddFunction(captionLength);
                }

                // fader control functions
                {
                    // The fader group always holds 17 entries: gain twice and a gap,
                    // fader-to-zero, three talkback or dim slots, two SIP slots, one solo slot,
                    // mute, mute safe, four solo feed slots and auto solo dim.
                    FunctionGroup faderControlFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("FaderControlFunctions"));
                    selector.AddFunctionGroup(faderControlFunctions);

                    // fader
                    faderControlFunctions.AddFunction("FaderGain", AssignerFunctionLocation.AudioServer);
                    faderControlFunctions.AddFunction("FaderGain", AssignerFunctionLocation.AudioServer);
                    faderControlFunctions.AddFunction(NoFunctionId);

                    // fader to zero
                    if (PathRegularityConfig.HasFaderToZeroFunction(assignerRegularity))
                    {
                        faderControlFunctions.AddFunction("FaderToZero", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        faderControlFunctions.AddFunction(NoFunctionId);
                    }

                    // talkback injection
                    if (PathRegularityConfig.HasTalkbackInject(assignerRegularity))
                    {
                        // Talkback inject takes precedence over fader dim. When HasTalkbackInject
                        // is true, HasFaderDim is never consulted, and every branch fills the same
                        // three slots.
                        faderControlFunctions.AddFunction("TalkbackInjectDim", AssignerFunctionLocation.AudioServer);
                        faderControlFunctions.AddFunction("TalkbackInjectDim", AssignerFunctionLocation.AudioServer);
                        faderControlFunctions.AddFunction("TalkbackOnOffSwitch", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        // dim control function
                        if (PathRegularityConfig.HasFaderDim(assignerRegularity))
                        {
                            faderControlFunctions.AddFunction("FaderDimLevel", AssignerFunctionLocation.AudioServer);
                            faderControlFunctions.AddFunction("FaderDimLevel", AssignerFunctionLocation.AudioServer);
                            faderControlFunctions.AddFunction("FaderDim", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            faderControlFunctions.AddFunction(NoFunctionId);
                            faderControlFunctions.AddFunction(NoFunctionId);
                            faderControlFunctions.AddFunction(NoFunctionId);
                        }
                    }

                    // sip
                    if (PathRegularityConfig.HasSoloInPlace(assignerRegularity))
                    {
                        // SIP takes two slots: the isolate entry and the press-hold entry, or two
                        // NoFunctionId.
                        faderControlFunctions.AddFunction("SIPIsolate", AssignerFunctionLocation.AudioServer);
                        faderControlFunctions.AddFunction("PressHold.SIP", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        faderControlFunctions.AddFunction(NoFunctionId);
                        faderControlFunctions.AddFunction(NoFunctionId);
                    }

                    // solo momentary
                    if (PathRegularityConfig.HasMomentarySolo(assignerRegularity))
                    {
                        // Momentary solo takes precedence over plain solo in the single solo slot.
                        // Momentary.Solo is added without a location argument, while Solo names
                        // AudioServer.
                        faderControlFunctions.AddFunction("Momentary.Solo");
                    }
                    else
                    {
                        if (PathRegularityConfig.HasSolo(assignerRegularity))
                        {
                            faderControlFunctions.AddFunction("Solo", AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            faderControlFunctions.AddFunction(NoFunctionId);
                        }
                    }

                    // mute
                    faderControlFunctions.AddFunction("FaderMute", AssignerFunctionLocation.AudioServer);

                    // mute safe
                    if (PathRegularityConfig.HasMuteSafe(assignerRegularity))
                    {
                        // FaderSafe is added under the same HasMuteSafe check used by the mute
                        // group safe group, so a regularity with mute safe gets the entry in both
                        // places.
                        faderControlFunctions.AddFunction("FaderSafe", AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        faderControlFunctions.AddFunction(NoFunctionId);
                    }

                    // configurable solo feed functions
                    if (PathRegularityConfig.HasConfigurableSolo(assignerRegularity))
                    {
                        // Each solo feed contributes a feed entry and a select entry, and 1 and 2
                        // in the fourth argument tell the two feeds apart.
                        faderControlFunctions.AddFunction("MainSoloFeed", null, null, 1, AssignerFunctionLocation.AudioServer);
                        faderControlFunctions.AddFunction("MainSoloFeed", null, null, 2, AssignerFunctionLocation.AudioServer);
                        faderControlFunctions.AddFunction("MainSoloFeedSelect", null, null, 1, AssignerFunctionLocation.AudioServer);
                        faderControlFunctions.AddFunction("MainSoloFeedSelect", null, null, 2, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        faderControlFunctions.AddFunction(NoFunctionId);
                        faderControlFunctions.AddFunction(NoFunctionId);
                        faderControlFunctions.AddFunction(NoFunctionId);
                        faderControlFunctions.AddFunction(NoFunctionId);
                    }

                    // auto solo dim
                    if (PathRegularityConfig.HasFaderAutoSoloDim(assignerRegularity))
                    {
                        // Auto solo dim passes 2 as the fourth argument, or leaves one
                        // NoFunctionId.
                        faderControlFunctions.AddFunction("SoloBusActiveAutoFaderDim", null, null, 2, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        faderControlFunctions.AddFunction(NoFunctionId);
                    }
                }

                // channel config functions
                {
                    FunctionGroup pathConfigFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("ChannelConfigFunctions"));
                    selector.AddFunctionGroup(pathConfigFunctions);
                    // This group always holds the same two entries, with no regularity check.
                    pathConfigFunctions.AddFunction("PathRalvodor", AssignerFunctionLocation.AudioServer);
                    pathConfigFunctions.AddFunction("PathColour", AssignerFunctionLocation.AudioServer);
                }

                // aux detail functions
                {
                    // aux functions
                    FunctionGroup auxDetailFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("AuxDetailsFunctions"));
                    // RoutesToAuxes with true decides whether the group is attached with the extra
                    // name "AuxDetailsPerAux" and whether EditDockingPane is called with PerAux
                    // and the aux paging function. The group is attached in both branches; only
                    // the call form differs.
                    if (PathRegularityConfig.RoutesToAuxes(assignerRegularity, true))
                    {
                        selector.AddFunctionGroup(auxDetailFunctions, "AuxDetailsPerAux");
                        // EditDockingPane runs after the group is attached and before its blank
                        // children are added.
                        EditDockingPane(functionGroupSpecifier, AssignerRegularity.PerAux, DomainInfoDriveConverter.AuxPagingFunction);
                    }
                    else
                    {
                        selector.AddFunctionGroup(auxDetailFunctions);
                    }
                    // urlEnabled blank groups are added in both cases. The per-aux
                    // content is not filled here.
                    for (int auxIndex = 1; auxIndex <= urlEnabled; auxIndex++)
                    {
                        auxDetailFunctions.AddBlankFunctionGroup();
                    }

                    {
                        // select aux functions
                        FunctionGroup auxSelectFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("AuxSelectFunctions"));
                        // The aux select group holds 13 entries in both branches. With auxes, it
                        // has a gain select, six pan-style selects or NoFunctionId, the paging id
                        // at 7, two Id entries at 8 and 9, two field values at 10 and 11, and the
                        // display at 12.
                        selector.AddFunctionGroup(auxSelectFunctions);
                        if (PathRegularityConfig.RoutesToAuxes(assignerRegularity, true))
                        {
                            // select aux
                            auxSelectFunctions.AddFunction("SelectAuxGain", AssignerRegularity.PerConsole, 0, 0);
                            // The six pan-style selects need crosspoint pan control to the PerAux
                            // bus regularity, which is checked separately from RoutesToAuxes.
                            if (PathRegularityConfig.HasCrosspointPanControlToBusRegularity(assignerRegularity, AssignerRegularity.PerAux))
                            {
                                auxSelectFunctions.AddFunction("SelectAuxPan", AssignerRegularity.PerConsole, 0, 0);
                                auxSelectFunctions.AddFunction("SelectAuxDivergence", AssignerRegularity.PerConsole, 0, 0);
                                auxSelectFunctions.AddFunction("SelectAuxWidth", AssignerRegularity.PerConsole, 0, 0);
                                auxSelectFunctions.AddFunction("SelectAuxFrontRearPan", AssignerRegularity.PerConsole, 0, 0);
                                auxSelectFunctions.AddFunction("SelectAuxDepth", AssignerRegularity.PerConsole, 0, 0);
                                auxSelectFunctions.AddFunction("SelectAuxLFEGain", AssignerRegularity.PerConsole, 0, 0);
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
                            auxSelectFunctions.AddFunction(DomainInfoDriveConverter.AuxPagingFunction.Id);
                            auxSelectFunctions.AddFunction(previousOutput.Id);
                            auxSelectFunctions.AddFunction(categoryHeader.Id);
                            auxSelectFunctions.AddFunction(parentAddress);
                            auxSelectFunctions.AddFunction(currentData);
                            // The display entry names "Full Aux Sends" with "Dry Aux Sends" as its
                            // alternative string.
                            auxSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Aux Sends", altDisplayString: "Dry Aux Sends"));
                        }
                        else
                        {
                            // select aux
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
                            // Without auxes, the two Zero entries sit at indices 10 and 11, where
                            // the routed branch places parentAddress and currentData; the last
                            // slot is NoFunctionId.
                            auxSelectFunctions.AddFunction("Zero", AssignerRegularity.PerConsole, 0, 0);
                            auxSelectFunctions.AddFunction("Zero", AssignerRegularity.PerConsole, 0, 0);
                            auxSelectFunctions.AddFunction(NoFunctionId);
                        }
                    }
                }

                // stem detail functions
                {
                    // stem functions
                    FunctionGroup stemDetailFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("StemDetailsFunctions"));
                    // Stems mirror auxes: RoutesToStems with true selects the "StemDetailsPerStem"
                    // name and the EditDockingPane call with PerStem and the stem paging function.
                    if (PathRegularityConfig.RoutesToStems(assignerRegularity, true))
                    {
                        selector.AddFunctionGroup(stemDetailFunctions, "StemDetailsPerStem");
                        EditDockingPane(functionGroupSpecifier, AssignerRegularity.PerStem, DomainInfoDriveConverter.StemPagingFunction);
                    }
                    else
                    {
                        selector.AddFunctionGroup(stemDetailFunctions);
                    }
                    // The stem detail group also gets urlEnabled blank groups in both branches,
                    // the same count used for the aux detail and master detail groups.
                    for (int stemIndex = 1; stemIndex <= urlEnabled; stemIndex++)
                    {
                        stemDetailFunctions.AddBlankFunctionGroup();
                    }

                    // select stem
                    {
                        // Stem select uses the same 13-entry layout as aux select.
                        // optionsInitialized.Id and optionsSet.Id sit at 8 and 9, parentGenerator
                        // and uriHandle at 10 and 11, and the Full/Dry Stem display at 12.
                        FunctionGroup stemSelectFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("StemSelectFunctions"));
                        selector.AddFunctionGroup(stemSelectFunctions);
                        if (PathRegularityConfig.RoutesToStems(assignerRegularity, true))
                        {
                            stemSelectFunctions.AddFunction("SelectStemGain", AssignerRegularity.PerConsole, 0, 0);
                            if (PathRegularityConfig.HasCrosspointPanControlToBusRegularity(assignerRegularity, AssignerRegularity.PerStem))
                            {
                                stemSelectFunctions.AddFunction("SelectStemPan", AssignerRegularity.PerConsole, 0, 0);
                                stemSelectFunctions.AddFunction("SelectStemDivergence", AssignerRegularity.PerConsole, 0, 0);
                                stemSelectFunctions.AddFunction("SelectStemWidth", AssignerRegularity.PerConsole, 0, 0);
                                stemSelectFunctions.AddFunction("SelectStemFrontRearPan", AssignerRegularity.PerConsole, 0, 0);
                                stemSelectFunctions.AddFunction("SelectStemDepth", AssignerRegularity.PerConsole, 0, 0);
                                stemSelectFunctions.AddFunction("SelectStemLFEGain", AssignerRegularity.PerConsole, 0, 0);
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
                            stemSelectFunctions.AddFunction(DomainInfoDriveConverter.StemPagingFunction.Id);
                            stemSelectFunctions.AddFunction(optionsInitialized.Id);
                            stemSelectFunctions.AddFunction(optionsSet.Id);
                            stemSelectFunctions.AddFunction(parentGenerator);
                            stemSelectFunctions.AddFunction(uriHandle);
                            stemSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Stem Sends", altDisplayString: "Dry Stem Sends"));
                        }
                        else
                        {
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
                            // Without stems, Zero again fills indices 10 and 11.
                            stemSelectFunctions.AddFunction("Zero", AssignerRegularity.PerConsole, 0, 0);
                            stemSelectFunctions.AddFunction("Zero", AssignerRegularity.PerConsole, 0, 0);
                            stemSelectFunctions.AddFunction(NoFunctionId);
                        }
                    }
                }

                // master detail functions
                {
                    // The master detail group gets one child for each index from 0 to urlEnabled -
                    // 1. Each child is a paged group when RoutesToMasters holds, otherwise a blank
                    // group.
                    FunctionGroup masterDetailFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("MasterDetailsFunctions"));
                    selector.AddFunctionGroup(masterDetailFunctions);
                    for (int masterIndex = 0; masterIndex < urlEnabled; masterIndex++)
                    {
                        if (PathRegularityConfig.RoutesToMasters(assignerRegularity, true))
                        {
                            // per master, use master paging
                            BusPageFunctionGroup masterBusFunctionGroup = new BusPageFunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BDFunctions.PerMaster", masterIndex), DomainInfoDriveConverter.MasterPagingFunction);
                            masterDetailFunctions.AddFunctionGroup(masterBusFunctionGroup);
                            // Each paged master group holds six entries. RouteIn takes -2 as the
                            // fourth argument, PathInUse and PathLabel pass NotSet, -1 and 0, and
                            // the two middle slots are NoFunctionId.
                            masterBusFunctionGroup.AddFunction("PathInUse", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);
                            masterBusFunctionGroup.AddFunction("RouteIn", null, null, -2, AssignerFunctionLocation.AudioServer);
                            masterBusFunctionGroup.AddFunction(NoFunctionId);
                            masterBusFunctionGroup.AddFunction(NoFunctionId);
                            masterBusFunctionGroup.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);
                            // The display entry's text is a single space.
                            masterBusFunctionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId(" "));
                        }
                        else
                        {
                            masterDetailFunctions.AddBlankFunctionGroup();
                        }
                    }

                    // select master
                    FunctionGroup masterSelectFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("MasterSelectFunctions"));
                    // Master select also holds 13 entries, but with masters the first seven are
                    // NoFunctionId instead of gain and pan selects. The paging id is at 7,
                    // generatorHandle.Id and uriPosition.Id at 8 and 9, generatorDisposed and
                    // filterPosition at 10 and 11, and the display at 12.
                    selector.AddFunctionGroup(masterSelectFunctions);
                    if (PathRegularityConfig.RoutesToMasters(assignerRegularity, true))
                    {
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(DomainInfoDriveConverter.MasterPagingFunction.Id);
                        masterSelectFunctions.AddFunction(generatorHandle.Id);
                        masterSelectFunctions.AddFunction(uriPosition.Id);
                        masterSelectFunctions.AddFunction(generatorDisposed);
                        masterSelectFunctions.AddFunction(filterPosition);
                        masterSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Master Sends", altDisplayString: "Dry Master Sends"));
                    }
                    else
                    {
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                        // Without masters, Zero fills indices 10 and 11 as in the aux and stem
                        // select groups, with NoFunctionId in the last slot.
                        masterSelectFunctions.AddFunction("Zero", AssignerRegularity.PerConsole, 0, 0);
                        masterSelectFunctions.AddFunction("Zero", AssignerRegularity.PerConsole, 0, 0);
                        masterSelectFunctions.AddFunction(NoFunctionId);
                    }
                }
        }
        }
    }
}
