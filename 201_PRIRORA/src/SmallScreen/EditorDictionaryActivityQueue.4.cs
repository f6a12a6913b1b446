/*
 * Builds, for each path specifier derived from the configured path regularities, a tree of
 * function groups that lays out one path's small-screen assignments. The tree starts with
 * navigation and label entries, then holds one child group per page: inserts, delay and all-pass,
 * dynamics, EQ, pan, input, mute groups, VCAs, fader, auxes, stems and masters. Capability queries
 * on PathRegularityConfig for the specifier's regularity decide whether a page gets real
 * functions. When a feature is absent, NoFunctionId, LedOffId or blank groups are added in the
 * same count, so each slot is filled either way. Class members such as ids, paging functions and
 * the counts categoryList, lockCount and firstHandler are reused in every specifier's tree.
 */
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace SmallScreen
{
    internal partial class EditorDictionaryActivityQueue : GroupBuilder
    {
        /// <summary>
        /// Takes no arguments and returns nothing; all of its work is in the FunctionGroup,
        /// BusPageFunctionGroup and InsertEffectTypeFunction objects it builds and in SavePartition
        /// calls. Within each group, the order of AddFunction and AddFunctionGroup calls is the
        /// order of entries and child groups, and the placeholder branches are counted to match it.
        /// Moving, adding or removing a call shifts every later position in that group. Any change
        /// to a real branch needs the same change in its placeholder branch.
        /// </summary>
        private void FormatAssembly()
        {
            // SelectMany passes each regularity in AllPathRegularities to
            // h.queryHeader.BuildAssistant and flattens the specifiers it returns. A regularity
            // that yields no specifiers builds no tree. One that yields two builds two full trees,
            // in the order they are returned. Every specifier is handled independently, with no
            // state carried from one iteration to the next apart from the class members referenced
            // below.
            foreach (var regSpecifier in PathRegularityConfig.AllPathRegularities.SelectMany(h.queryHeader.BuildAssistant))
            {
                // pathRegularity drives every capability query in the loop body. regularName is
                // used only by the insert-effect-type and insert route-name entries, which take
                // both values.
                var pathRegularity = regSpecifier.Regularity;
                var regularName = regSpecifier.Regular;
                // Root group for this specifier. It receives six direct entries: five fixed and
                // one DSP entry or placeholder. It then receives 29 child group slots in a fixed
                // order, each either a real group or a blank group. Every group id below comes
                // from regSpecifier.ToFunctionGroupId, so each specifier's groups are named from
                // its own specifier. Where several groups share a base name, the two-argument
                // overload also takes a loop value.
                var smallScreenFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("SmallScreenFunctions"));

                // These five entries are added for every specifier with no capability check. The
                // first and fifth are decrement and increment entries at Button location with
                // ControllerFeedback and arguments 0, 0. Between them sit two BottomRowLabel
                // entries with the same regularity and a plain PathLabel at TopRowLabel.
                smallScreenFunctions.AddFunction("SmallScreen.DecrementSelectedPath", AssignerRegularity.ControllerFeedback, 0, 0, AssignerFunctionLocation.Button);
                smallScreenFunctions.AddFunction("SmallScreenPathShortFormatRegularity", AssignerRegularity.ControllerFeedback, 0, 0, AssignerFunctionLocation.BottomRowLabel);
                smallScreenFunctions.AddFunction("SmallScreenPathShortFormatRegular", AssignerRegularity.ControllerFeedback, 0, 0, AssignerFunctionLocation.BottomRowLabel);
                smallScreenFunctions.AddFunction("PathLabel", textLabel: AssignerFunctionLocation.TopRowLabel);
                smallScreenFunctions.AddFunction("SmallScreen.IncrementSelectedPath", AssignerRegularity.ControllerFeedback, 0, 0, AssignerFunctionLocation.Button);

                // The sixth direct entry is DSPDeallocated only when the regularity has DSP
                // interop. Otherwise NoFunctionId holds the position, so the root always has six
                // direct entries before its child groups.
                if (PathRegularityConfig.HasDspInterop(pathRegularity))
                {
                    smallScreenFunctions.AddFunction("DSPDeallocated", textLabel: AssignerFunctionLocation.TopRowLabel);
                }
                else
                {
                    smallScreenFunctions.AddFunction(NoFunctionId);
                }

                // Two passes, "A" then "B", each add one insert-context group and nest an image
                // group inside it. For "A" the ids are built from "InsertContextFunctions.InsertA"
                // and "InsertContextAFXImage". These two groups are the first two child slots of
                // the root.
                foreach (var typeLabel in new[] { "A", "B" })
                {
                    // The outer insert group is added to the root, and its only child in this code
                    // is the image group created next. That image group holds the four insert
                    // entries.
                    var insertContextFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId(string.Concat("InsertContextFunctions.Insert", typeLabel)));
                    smallScreenFunctions.AddFunctionGroup(insertContextFunctions);
                    var insertContextImageFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId(string.Concat("InsertContext", typeLabel, "FXImage")));
                    insertContextFunctions.AddFunctionGroup(insertContextImageFunctions);

                    // With two inserts the image group gets four real entries. Without them it
                    // gets two NoFunctionId and then two LedOffId, so the count stays at four. The
                    // route-name positions take LedOffId rather than NoFunctionId.
                    if (PathRegularityConfig.HasTwoInserts(pathRegularity))
                    {
                        // Only the Id of the new InsertEffectTypeFunction is added. It is
                        // constructed with the id "InsertEffectType.A" or "InsertEffectType.B",
                        // the regularity, regularName, 0 and the type label.
                        insertContextImageFunctions.AddFunction(new InsertEffectTypeFunction(string.Concat("InsertEffectType.", typeLabel), pathRegularity, regularName, 0, typeLabel).Id);
                        // The rack slot entry is "InsertRackSlotA" or "InsertRackSlotB" at
                        // TopRowLabel. The two route-name entries after it use the overload taking
                        // regularity, regularName and 0. Their ids include spaces from the literal
                        // pieces, for example "Insert Send A Route Names" and "Insert Return A
                        // Route Names".
                        insertContextImageFunctions.AddFunction(string.Concat("InsertRackSlot", typeLabel), textLabel: AssignerFunctionLocation.TopRowLabel);
                        insertContextImageFunctions.AddFunction(string.Concat("Insert Send ", typeLabel, " Route Names"), pathRegularity, regularName, 0, AssignerFunctionLocation.TopRowLabel);
                        insertContextImageFunctions.AddFunction(string.Concat("Insert Return ", typeLabel, " Route Names"), pathRegularity, regularName, 0, AssignerFunctionLocation.TopRowLabel);
                    }
                    else
                    {
                        insertContextImageFunctions.AddFunction(NoFunctionId);
                        insertContextImageFunctions.AddFunction(NoFunctionId);
                        insertContextImageFunctions.AddFunction(LedOffId);
                        insertContextImageFunctions.AddFunction(LedOffId);
                    }
                }

                {
                    // DelayAllPass is the third child slot and is added unconditionally. It always
                    // ends with eleven entries. The first three are the delay entries or three
                    // placeholders, and the remaining eight are the all-pass entries or eight
                    // placeholders.
                    var delayAllPassFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("DelayAllPass"));
                    smallScreenFunctions.AddFunctionGroup(delayAllPassFunctions);

                    if (PathRegularityConfig.HasDelay(pathRegularity))
                    {
                        delayAllPassFunctions.AddFunction("Delay", textLabel: AssignerFunctionLocation.TopRowLabel);
                        delayAllPassFunctions.AddFunction("DelayDec", textLabel: AssignerFunctionLocation.TopRowLabel);
                        delayAllPassFunctions.AddFunction("DelayInc", textLabel: AssignerFunctionLocation.TopRowLabel);
                    }
                    else
                    {
                        // Three placeholders match the three delay entries Delay, DelayDec and
                        // DelayInc, keeping the all-pass block at entries 4 to 11.
                        for (int i = 1; i <= 3; ++i)
                        {
                            delayAllPassFunctions.AddFunction(NoFunctionId);
                        }
                    }

                    if (PathRegularityConfig.HasAllPass(pathRegularity))
                    {
                        // AllPassFreq and AllPassQ are each added twice, all on text page 1. They
                        // are followed by the second-order type on page 1 and AllPassPolarity with
                        // no page argument.
                        delayAllPassFunctions.AddFunction("AllPassFreq", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                        delayAllPassFunctions.AddFunction("AllPassFreq", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                        delayAllPassFunctions.AddFunction("AllPassQ", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                        delayAllPassFunctions.AddFunction("AllPassQ", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                        delayAllPassFunctions.AddFunction("AllPassTypeSecondOrder", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                        delayAllPassFunctions.AddFunction("AllPassPolarity", textLabel: AssignerFunctionLocation.TopRowLabel);

                        // i takes 5 and 6, adding two SelectThumb buttons with those values as the
                        // fourth argument. That brings this branch to eight entries. The value 5
                        // also appears on the SelectThumb in DelayFunctions, and 6 on the one in
                        // AllPassFunctions.
                        for (int i = 5; i <= 6; ++i)
                        {
                            delayAllPassFunctions.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, i, AssignerFunctionLocation.Button);
                        }
                    }
                    else
                    {
                        // Eight placeholders match the six all-pass entries plus the two
                        // SelectThumb buttons of the other branch.
                        for (int i = 1; i <= 8; ++i)
                        {
                            delayAllPassFunctions.AddFunction(NoFunctionId);
                        }
                    }

                    {
                        // The bare braces around this and later sections only narrow variable
                        // scope. Statements still run top to bottom, and each group is added to
                        // the root after the one before it, whatever the indentation depth.
                        // CompGate is the fourth child slot. In either branch it ends with 87
                        // entries followed by one blank child group.
                        var compGateFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("CompGateFunctions"));
                        smallScreenFunctions.AddFunctionGroup(compGateFunctions);

                        if (PathRegularityConfig.HasDynamics(pathRegularity))
                        {
                            // Two passes of eight compressor entries each, with the seventh of
                            // each eight a placeholder. This gives entries 1 to 16. Each chained
                            // call adds one entry, so each pass contributes exactly eight.
                            for (int i = 0; i < 2; ++i)
                            {
                                compGateFunctions.AddFunction("CompThreshold", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("CompRatio", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("CompKnee", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("CompAttackTime", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("CompHoldoffTime", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("CompReleaseTime", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction("CompMakeupGain", textLabel: AssignerFunctionLocation.TopRowLabel);
                            }

                            // Entries 17 to 21: three placeholders, then the external sidechain
                            // and auto makeup gain entries.
                            compGateFunctions
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction("CompExternalSidechain", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction("CompAutoMakeupGain", textLabel: AssignerFunctionLocation.TopRowLabel);

                            // Entries 22 to 55 are placeholders only. There are 16 from this loop,
                            // 5 from the next chain, 10 from the loop after that, and 3 from the
                            // final chain. This keeps the gate block at entry 56, so shortening
                            // any of these runs would move every gate and mode entry.
                            for (int i = 0; i < 2; ++i)
                            {
                                compGateFunctions
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId);
                            }

                            compGateFunctions
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId);

                            for (int i = 0; i < 2; ++i)
                            {
                                compGateFunctions
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId)
                                    .AddFunction(NoFunctionId);
                            }

                            compGateFunctions
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId);

                            // Two passes of seven gate entries, each ending in a placeholder, give
                            // entries 56 to 69. The gate set has range where the compressor set
                            // has ratio, and it has no makeup gain.
                            for (int i = 0; i < 2; ++i)
                            {
                                compGateFunctions
                                    .AddFunction("GateThreshold", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("GateRange", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("GateKnee", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("GateAttackTime", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("GateHoldoffTime", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction("GateReleaseTime", textLabel: AssignerFunctionLocation.TopRowLabel)
                                    .AddFunction(NoFunctionId);
                            }

                            // Entries 70 to 77: GateIn, four placeholders, then duck mode, gate
                            // external sidechain and the gate status meter.
                            compGateFunctions
                                .AddFunction("GateIn", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId)
                                .AddFunction("GateDuckMode", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction("GateExternalSidechain", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction("GateStatusMeter", textLabel: AssignerFunctionLocation.TopRowLabel);

                            // Entries 78 to 82: CompIn, a placeholder, CompMeter and two
                            // placeholders.
                            compGateFunctions
                                .AddFunction("CompIn", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction(NoFunctionId)
                                .AddFunction("CompMeter", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction(NoFunctionId)
                                .AddFunction(NoFunctionId);

                            // Entries 83 to 87 are the peak-mode, expand and filter-in switches.
                            // Adding them up (16 + 5 + 16 + 5 + 10 + 3 + 14 + 8 + 5 + 5) gives the
                            // 87 that the placeholder branch reproduces.
                            compGateFunctions.AddFunction("CompPeakMode", textLabel: AssignerFunctionLocation.TopRowLabel);
                            compGateFunctions.AddFunction("GatePeakMode", textLabel: AssignerFunctionLocation.TopRowLabel);
                            compGateFunctions.AddFunction("GateExpand", textLabel: AssignerFunctionLocation.TopRowLabel);
                            compGateFunctions.AddFunction("CompFiltIn", textLabel: AssignerFunctionLocation.TopRowLabel);
                            compGateFunctions.AddFunction("GateFiltIn", textLabel: AssignerFunctionLocation.TopRowLabel);

                            // The one child group of CompGate in this branch is a blank group
                            // named "SwitchingFilters". The other branch adds a null-named blank
                            // group in the same position.
                            compGateFunctions.AddBlankFunctionGroup("SwitchingFilters");

                            // For "HPF" the group id is built from
                            // "CompGateFunctions.Filters.HPF". It gets six entries:
                            // "CompHPFFrequency" twice, two placeholders, and "GateHPFFrequency"
                            // twice. "LPF" follows the same pattern.
                            foreach (var filterType in new[] { "HPF", "LPF" })
                            {
                                var filterFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId(string.Concat("CompGateFunctions.Filters.", filterType)));
                                for (int i = 0; i < 2; ++i)
                                {
                                    filterFunctions.AddFunction(string.Concat("Comp", filterType, "Frequency"), textLabel: AssignerFunctionLocation.TopRowLabel);
                                }

                                filterFunctions.AddFunction(NoFunctionId);
                                filterFunctions.AddFunction(NoFunctionId);

                                for (int i = 0; i < 2; ++i)
                                {
                                    filterFunctions.AddFunction(string.Concat("Gate", filterType, "Frequency"), textLabel: AssignerFunctionLocation.TopRowLabel);
                                }
                            }
                        }
                        else
                        {
                            // 87 placeholders match the 87 entries counted in the dynamics branch.
                            // The null-named blank group then takes the place of the
                            // SwitchingFilters group.
                            for (int i = 0; i < 87; ++i)
                            {
                                compGateFunctions.AddFunction(NoFunctionId);
                            }
                            compGateFunctions.AddBlankFunctionGroup(null);
                        }

                        // HasDynamics is checked again to fill the fifth and sixth child slots.
                        // They get either two blank groups or the comp graph and gate graph
                        // groups.
                        if (!PathRegularityConfig.HasDynamics(pathRegularity))
                        {
                            smallScreenFunctions.AddBlankFunctionGroup(null);
                            smallScreenFunctions.AddBlankFunctionGroup(null);
                        }
                        else
                        {
                            var compGraphFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("CompGraphFunctions"));
                            smallScreenFunctions.AddFunctionGroup(compGraphFunctions);

                            // The comp graph group has six entries in two triples. Each triple is
                            // a SelectThumb button followed by two parameters: thumb 1 with
                            // threshold and knee, then thumb 2 with ratio and makeup gain.
                            compGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, 1, AssignerFunctionLocation.Button);
                            compGraphFunctions.AddFunction("CompThreshold", textLabel: AssignerFunctionLocation.TopRowLabel);
                            compGraphFunctions.AddFunction("CompKnee", textLabel: AssignerFunctionLocation.TopRowLabel);
                            compGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, 2, AssignerFunctionLocation.Button);
                            compGraphFunctions.AddFunction("CompRatio", textLabel: AssignerFunctionLocation.TopRowLabel);
                            compGraphFunctions.AddFunction("CompMakeupGain", textLabel: AssignerFunctionLocation.TopRowLabel);

                            var gateGraphFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("GateGraphFunctions"));
                            smallScreenFunctions.AddFunctionGroup(gateGraphFunctions);

                            // The gate graph group repeats the pattern with thumbs 3 and 4:
                            // threshold and knee, then range and slope. It then adds GateDuckMode
                            // as a seventh entry.
                            gateGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, 3, AssignerFunctionLocation.Button);
                            gateGraphFunctions.AddFunction("GateThreshold", textLabel: AssignerFunctionLocation.TopRowLabel);
                            gateGraphFunctions.AddFunction("GateKnee", textLabel: AssignerFunctionLocation.TopRowLabel);
                            gateGraphFunctions.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, 4, AssignerFunctionLocation.Button);
                            gateGraphFunctions.AddFunction("GateRange", textLabel: AssignerFunctionLocation.TopRowLabel);
                            gateGraphFunctions.AddFunction("GateSlope", textLabel: AssignerFunctionLocation.TopRowLabel);
                            gateGraphFunctions.AddFunction("GateDuckMode", textLabel: AssignerFunctionLocation.TopRowLabel);
                        }

                        // Seventh child slot. It is a blank group, or an eight-entry all-pass
                        // group whose SelectThumb uses 6 and whose frequency and Q entries are on
                        // text page 1.
                        if (!PathRegularityConfig.HasAllPass(pathRegularity))
                        {
                            smallScreenFunctions.AddBlankFunctionGroup(null);
                        }
                        else
                        {
                            var allPassFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("AllPassFunctions"));
                            smallScreenFunctions.AddFunctionGroup(allPassFunctions);

                            allPassFunctions.AddFunction("AllPassIn", textLabel: AssignerFunctionLocation.TopRowLabel);
                            allPassFunctions.AddFunction("AllPassGraph", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                            allPassFunctions.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, 6, AssignerFunctionLocation.Button);
                            allPassFunctions.AddFunction("AllPassFreq", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                            allPassFunctions.AddFunction("AllPassQ", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                            allPassFunctions.AddFunction("AllPassFreq", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                            allPassFunctions.AddFunction("AllPassQ", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                            allPassFunctions.AddFunction("AllPassTypeSecondOrder", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                        }

                        // The eighth, ninth and tenth slots are each guarded by their own HasDelay
                        // check, so a path without delay gets three blank groups. The first delay
                        // group has DelayIn, a SelectThumb with 5, and Delay twice.
                        if (!PathRegularityConfig.HasDelay(pathRegularity))
                        {
                            smallScreenFunctions.AddBlankFunctionGroup(null);
                        }
                        else
                        {
                            var delayParamsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("DelayFunctions"));
                            smallScreenFunctions.AddFunctionGroup(delayParamsFunctions);

                            delayParamsFunctions.AddFunction("DelayIn", textLabel: AssignerFunctionLocation.TopRowLabel);
                            delayParamsFunctions.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, 5, AssignerFunctionLocation.Button);
                            delayParamsFunctions.AddFunction("Delay", textLabel: AssignerFunctionLocation.TopRowLabel);
                            delayParamsFunctions.AddFunction("Delay", textLabel: AssignerFunctionLocation.TopRowLabel);
                        }

                        if (!PathRegularityConfig.HasDelay(pathRegularity))
                        {
                            smallScreenFunctions.AddBlankFunctionGroup(null);
                        }
                        else
                        {
                            // The delay time and delay distance groups each hold two entries:
                            // their mode entry followed by Delay.
                            var delayTimeFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("DelayTimeFunctions"));
                            smallScreenFunctions.AddFunctionGroup(delayTimeFunctions);

                            delayTimeFunctions
                                .AddFunction("DelayModeTime", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction("Delay", textLabel: AssignerFunctionLocation.TopRowLabel);
                        }

                        if (!PathRegularityConfig.HasDelay(pathRegularity))
                        {
                            smallScreenFunctions.AddBlankFunctionGroup(null);
                        }
                        else
                        {
                            var delayDistanceFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("DelayDistanceFunctions"));
                            smallScreenFunctions.AddFunctionGroup(delayDistanceFunctions);

                            delayDistanceFunctions
                                .AddFunction("DelayModeDistance", textLabel: AssignerFunctionLocation.TopRowLabel)
                                .AddFunction("Delay", textLabel: AssignerFunctionLocation.TopRowLabel);
                        }

                        {
                            // BayFullEQ is the eleventh child slot and is added unconditionally.
                            // In either branch it ends with 54 entries and five child groups: the
                            // label group plus four filter-type picker groups, or five blank
                            // groups.
                            var funcs = new FunctionGroup(regSpecifier.ToFunctionGroupId("BayFullEQFunctions"));
                            smallScreenFunctions.AddFunctionGroup(funcs);

                            if (!PathRegularityConfig.HasEQ(pathRegularity))
                            {
                                // 54 placeholders match the EQ branch count: 8 type and in
                                // entries, 2 filter graphs, 4 EQ graphs, 32 band entries and 8
                                // filter-channel entries.
                                for (int i = 0; i < 54; ++i)
                                {
                                    funcs.AddFunction(NoFunctionId);
                                }

                                funcs.AddBlankFunctionGroup(null);
                                funcs.AddBlankFunctionGroup(null);
                                funcs.AddBlankFunctionGroup(null);
                                funcs.AddBlankFunctionGroup(null);
                                funcs.AddBlankFunctionGroup(null);
                            }
                            else
                            {
                                // Entries 1 to 8: three high-pass slopes on text page 1, three
                                // low-pass slopes on text page 2, then EQIn and FilterIn with no
                                // page argument.
                                funcs.AddFunction("FilterTypeHighPass24dB", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                funcs.AddFunction("FilterTypeHighPass18dB", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                funcs.AddFunction("FilterTypeHighPass12dB", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                funcs.AddFunction("FilterTypeLowPass24dB", textPage: 2, textLabel: AssignerFunctionLocation.TopRowLabel);
                                funcs.AddFunction("FilterTypeLowPass18dB", textPage: 2, textLabel: AssignerFunctionLocation.TopRowLabel);
                                funcs.AddFunction("FilterTypeLowPass12dB", textPage: 2, textLabel: AssignerFunctionLocation.TopRowLabel);
                                funcs.AddFunction("EQIn", textLabel: AssignerFunctionLocation.TopRowLabel);
                                funcs.AddFunction("FilterIn", textLabel: AssignerFunctionLocation.TopRowLabel);

                                // FilterGraph on pages 1 and 2 gives entries 9 and 10. EQGraph on
                                // pages 1 to 4 then gives entries 11 to 14.
                                for (int page = 1; page <= 2; page++)
                                {
                                    funcs.AddFunction("FilterGraph", textPage: page, textLabel: AssignerFunctionLocation.TopRowLabel);
                                }

                                for (int band = 1; band <= 4; band++)
                                {
                                    funcs.AddFunction("EQGraph", textPage: band, textLabel: AssignerFunctionLocation.TopRowLabel);
                                }

                                // Each band adds eight entries: a SelectThumb, frequency, gain and
                                // Q twice on the band's page, and EQIn on page 0. The thumb value
                                // is band + 6, so band 1 gets 7 and band 4 gets 10. The four bands
                                // fill entries 15 to 46.
                                for (int band = 1; band <= 4; band++)
                                {
                                    var actualBand = band + 6;

                                    funcs.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, actualBand, AssignerFunctionLocation.Button);
                                    funcs.AddFunction("EQFreq", textPage: band, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("EQGain", textPage: band, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("EQQ", textPage: band, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("EQFreq", textPage: band, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("EQGain", textPage: band, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("EQQ", textPage: band, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("EQIn", textPage: 0, textLabel: AssignerFunctionLocation.TopRowLabel);
                                }

                                // Each filter channel adds four entries: a SelectThumb, FilterFreq
                                // twice on the channel's page, and FilterIn on page 0. The thumb
                                // value is channel + 10, so channel 1 gets 11 and channel 2 gets
                                // 12. These fill entries 47 to 54.
                                for (int channel = 1; channel <= 2; channel++)
                                {
                                    var actualChannel = channel + 10;

                                    funcs.AddFunction("SelectThumb", AssignerRegularity.ControllerFeedback, 0, actualChannel, AssignerFunctionLocation.Button);
                                    funcs.AddFunction("FilterFreq", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("FilterFreq", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    funcs.AddFunction("FilterIn", textPage: 0, textLabel: AssignerFunctionLocation.TopRowLabel);
                                }

                                // The label group is the first child of the EQ group and holds
                                // three placeholders.
                                var switchFiltersLabelFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("BayFullEQLabelFunctions"));
                                funcs.AddFunctionGroup(switchFiltersLabelFunctions);

                                switchFiltersLabelFunctions.AddFunction(NoFunctionId);
                                switchFiltersLabelFunctions.AddFunction(NoFunctionId);
                                switchFiltersLabelFunctions.AddFunction(NoFunctionId);

                                // Picker group 1 offers a label, low shelve, constant Q and
                                // parametric, all on text page 1. Groups 2 and 3 replace the
                                // shelve with notch. Group 4 uses high shelve. In each group the
                                // text page equals the group number.
                                var switchFilterTypesFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("FilterTypePickerFunctions.1"));
                                funcs.AddFunctionGroup(switchFilterTypesFunctions);

                                switchFilterTypesFunctions.AddFunction("EQTypeLabel", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                switchFilterTypesFunctions.AddFunction("EQTypeLowShelve", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                switchFilterTypesFunctions.AddFunction("EQTypeConstantQ", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                switchFilterTypesFunctions.AddFunction("EQTypeParametric", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);

                                for (int switchFiltersFunctionsChannel = 2; switchFiltersFunctionsChannel <= 3; switchFiltersFunctionsChannel++)
                                {
                                    // Reassigning the local only changes which group the name
                                    // refers to; each earlier picker group was already added to
                                    // funcs. For switchFiltersFunctionsChannel 2 the id is built
                                    // from "FilterTypePickerFunctions.2", and all four entries use
                                    // text page 2.
                                    switchFilterTypesFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId(string.Concat("FilterTypePickerFunctions.", switchFiltersFunctionsChannel.ToString())));
                                    funcs.AddFunctionGroup(switchFilterTypesFunctions);

                                    switchFilterTypesFunctions.AddFunction("EQTypeLabel", textPage: switchFiltersFunctionsChannel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    switchFilterTypesFunctions.AddFunction("EQTypeConstantQ", textPage: switchFiltersFunctionsChannel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    switchFilterTypesFunctions.AddFunction("EQTypeParametric", textPage: switchFiltersFunctionsChannel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                    switchFilterTypesFunctions.AddFunction("EQTypeNotch", textPage: switchFiltersFunctionsChannel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                }

                                switchFilterTypesFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("FilterTypePickerFunctions.4"));
                                funcs.AddFunctionGroup(switchFilterTypesFunctions);

                                switchFilterTypesFunctions.AddFunction("EQTypeLabel", textPage: 4, textLabel: AssignerFunctionLocation.TopRowLabel);
                                switchFilterTypesFunctions.AddFunction("EQTypeHighShelve", textPage: 4, textLabel: AssignerFunctionLocation.TopRowLabel);
                                switchFilterTypesFunctions.AddFunction("EQTypeConstantQ", textPage: 4, textLabel: AssignerFunctionLocation.TopRowLabel);
                                switchFilterTypesFunctions.AddFunction("EQTypeParametric", textPage: 4, textLabel: AssignerFunctionLocation.TopRowLabel);
                            }

                            {
                                // Twelfth child slot. It always holds one entry: FormatName only
                                // when AssignerRegularityHelper reports a master regularity, and a
                                // placeholder otherwise.
                                var formatNameDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("FormatNameDetailsFunctions"));
                                smallScreenFunctions.AddFunctionGroup(formatNameDetailsFunctions);

                                if (AssignerRegularityHelper.IsMasterRegularity(pathRegularity))
                                {
                                    formatNameDetailsFunctions.AddFunction("FormatName", textLabel: AssignerFunctionLocation.TopRowLabel);
                                }
                                else
                                {
                                    formatNameDetailsFunctions.AddFunction(NoFunctionId);
                                }

                                // Thirteenth slot. It is a blank group or a 21-entry pan group.
                                // The group has two runs of six pan parameters, then reset and
                                // feed-LFE-only, then four parameters without divergence or LFE
                                // gain. It ends with three shortcut entries that use
                                // ControllerScalarWidgetUnion with 1, 0 and no location argument.
                                if (!PathRegularityConfig.HasPan(pathRegularity))
                                {
                                    smallScreenFunctions.AddBlankFunctionGroup(null);
                                }
                                else
                                {
                                    var panDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("PanDetailsFunctions"));
                                    smallScreenFunctions.AddFunctionGroup(panDetailsFunctions);

                                    panDetailsFunctions.AddFunction("PanLeftRight", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanWidth", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanDivergence", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanFrontRear", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanDepth", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanLFEGain", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanLeftRight", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanWidth", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanDivergence", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanFrontRear", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanDepth", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanLFEGain", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanReset", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanFeedLfeOnly", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanLeftRight", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanWidth", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanFrontRear", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("PanDepth", textLabel: AssignerFunctionLocation.TopRowLabel);
                                    panDetailsFunctions.AddFunction("Pan.PanShortcutLeft", AssignerRegularity.ControllerScalarWidgetUnion, 1, 0);
                                    panDetailsFunctions.AddFunction("Pan.PanShortcutCentre", AssignerRegularity.ControllerScalarWidgetUnion, 1, 0);
                                    panDetailsFunctions.AddFunction("Pan.PanShortcutRight", AssignerRegularity.ControllerScalarWidgetUnion, 1, 0);
                                }

                                {
                                    // Fourteenth slot, added unconditionally. With standard input
                                    // it gets two child groups, "A" and "B", each with a source-in
                                    // entry and a solo entry or placeholder. Without standard
                                    // input it gets two blank groups.
                                    var channelInputDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("ChannelInputDetailsFunctions.AB"));
                                    smallScreenFunctions.AddFunctionGroup(channelInputDetailsFunctions);

                                    if (PathRegularityConfig.HasStandardInput(pathRegularity))
                                    {
                                        foreach (var type in new[] { "A", "B" })
                                        {
                                            var sourceFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId(string.Concat("ChannelInputDetailsFunctions.Source", type, "In")));
                                            channelInputDetailsFunctions.AddFunctionGroup(sourceFunctions);

                                            // For "B" the entry ids are "SourceBIn" and, when
                                            // allowed, "MomentaryPreTrimSolo B", which has a space
                                            // before the type letter. The solo entry needs both
                                            // HasSolo and HasSingleTrim. Either one missing leaves
                                            // a placeholder.
                                            sourceFunctions.AddFunction(string.Concat("Source", type, "In"), textLabel: AssignerFunctionLocation.TopRowLabel);

                                            if (PathRegularityConfig.HasSolo(pathRegularity) && PathRegularityConfig.HasSingleTrim(pathRegularity))
                                            {
                                                sourceFunctions.AddFunction(string.Concat("MomentaryPreTrimSolo ", type), textLabel: AssignerFunctionLocation.TopRowLabel);
                                            }
                                            else
                                            {
                                                sourceFunctions.AddFunction(NoFunctionId);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        channelInputDetailsFunctions.AddBlankFunctionGroup(null);
                                        channelInputDetailsFunctions.AddBlankFunctionGroup(null);
                                    }

                                    {
                                        // Fifteenth slot. It always holds ten entries: three trim
                                        // and solo entries, one polarity entry, and six
                                        // stereo-input entries, with placeholders standing in for
                                        // each absent part.
                                        var chanInputDetailsFunctionsDigital = new FunctionGroup(regSpecifier.ToFunctionGroupId("ChannelInputDetailsFunctions.Digital"));
                                        smallScreenFunctions.AddFunctionGroup(chanInputDetailsFunctionsDigital);

                                        // Trim is added twice. The third entry is the pre-trim
                                        // solo only when solo is also supported. Without single
                                        // trim, all three positions are placeholders, so solo
                                        // never appears without trim here.
                                        if (PathRegularityConfig.HasSingleTrim(pathRegularity))
                                        {
                                            chanInputDetailsFunctionsDigital.AddFunction("Trim", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsFunctionsDigital.AddFunction("Trim", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            if (PathRegularityConfig.HasSolo(pathRegularity))
                                            {
                                                chanInputDetailsFunctionsDigital.AddFunction("MomentaryPreTrimSolo", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            }
                                            else
                                            {
                                                chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            }
                                        }
                                        else
                                        {
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                        }

                                        if (PathRegularityConfig.HasSinglePolarityInvert(pathRegularity))
                                        {
                                            chanInputDetailsFunctionsDigital.AddFunction("InputPolarity", textLabel: AssignerFunctionLocation.TopRowLabel);
                                        }
                                        else
                                        {
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                        }

                                        // Stereo paths get the four mono-mode entries and Balance
                                        // twice. Other paths get six placeholders in those
                                        // positions.
                                        if (PathRegularityConfig.HasStereoInputFunctions(pathRegularity))
                                        {
                                            chanInputDetailsFunctionsDigital.AddFunction("MonoModeLeft", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsFunctionsDigital.AddFunction("MonoModeRight", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsFunctionsDigital.AddFunction("MonoModeLeftAndRight", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsFunctionsDigital.AddFunction("MonoModeLeftRightReverse", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsFunctionsDigital.AddFunction("Balance", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsFunctionsDigital.AddFunction("Balance", textLabel: AssignerFunctionLocation.TopRowLabel);
                                        }
                                        else
                                        {
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                            chanInputDetailsFunctionsDigital.AddFunction(NoFunctionId);
                                        }

                                        // Sixteenth slot. It is an eleven-entry per-source group
                                        // when the path has standard input, and a blank group
                                        // otherwise.
                                        if (PathRegularityConfig.HasStandardInput(pathRegularity))
                                        {
                                            var chanInputDetailsPerSource = new FunctionGroup(regSpecifier.ToFunctionGroupId("ChannelInputDetails.PerSource"));
                                            smallScreenFunctions.AddFunctionGroup(chanInputDetailsPerSource);

                                            chanInputDetailsPerSource.AddFunction("ActiveGain", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("ActiveGain", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("ActivePad", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("PhantomPower", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("GainShare", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("Attention", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("ClearAllAttentionLeds", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("Family", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("MomentaryGainAudition", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("ActiveHighGainSensitivity", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            chanInputDetailsPerSource.AddFunction("ActiveHpfLimiterFudgeToGetItWorking", textLabel: AssignerFunctionLocation.TopRowLabel);
                                        }
                                        else
                                        {
                                            smallScreenFunctions.AddBlankFunctionGroup(null);
                                        }

                                        // The seventeenth and eighteenth slots are one group or
                                        // blank group per channel. The channel number goes into
                                        // both the group id and every entry's text page, so
                                        // channel 2's entries all carry page 2.
                                        for (int channel = 1; channel <= 2; channel++)
                                        {
                                            if (PathRegularityConfig.HasDoubleInput(pathRegularity))
                                            {
                                                var channelInputDetailsTalkbackFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("TalkbackInputDetailsFunctions", channel));
                                                smallScreenFunctions.AddFunctionGroup(channelInputDetailsTalkbackFunctions);

                                                // Each talkback input group holds eighteen entries:
                                                // four input and trim entries, a polarity entry or
                                                // placeholder at position 5, and thirteen gain, pad,
                                                // phantom, attention and limiter entries.
                                                channelInputDetailsTalkbackFunctions.AddFunction("MultiInputIn", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("MultiInputTrim", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("MultiInputTrim", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("MomentaryPreTrimSolo", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);

                                                if (PathRegularityConfig.HasPolarityInvert(pathRegularity))
                                                {
                                                    channelInputDetailsTalkbackFunctions.AddFunction("InputPolarity", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                }
                                                else
                                                {
                                                    channelInputDetailsTalkbackFunctions.AddFunction(NoFunctionId);
                                                }

                                                channelInputDetailsTalkbackFunctions.AddFunction("ActiveGain", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("ActiveGain", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("GainShare", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("HighSensitivity", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("ActivePad", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("HpfIn", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("PhantomPower", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("Attention", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("ClearAllAttentionLeds", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("Family", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("MomentaryGainAudition", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("LimiterIn", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsTalkbackFunctions.AddFunction("NetIoAnalogueMicInputMode", textPage: channel, textLabel: AssignerFunctionLocation.TopRowLabel);
                                            }
                                            else
                                            {
                                                smallScreenFunctions.AddBlankFunctionGroup(null);
                                            }
                                        }

                                        {
                                            // Nineteenth slot. Its first four entries follow the
                                            // same trim, solo and polarity rules as the digital
                                            // group. Nine external-input entries or nine
                                            // placeholders follow, so it always holds thirteen
                                            // entries.
                                            var channelInputDetailsSoloChanFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("SoloChanInputDetailsFunctions"));
                                            smallScreenFunctions.AddFunctionGroup(channelInputDetailsSoloChanFunctions);

                                            if (PathRegularityConfig.HasSingleTrim(pathRegularity))
                                            {
                                                channelInputDetailsSoloChanFunctions.AddFunction("Trim", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsSoloChanFunctions.AddFunction("Trim", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                if (PathRegularityConfig.HasSolo(pathRegularity))
                                                {
                                                    channelInputDetailsSoloChanFunctions.AddFunction("MomentaryPreTrimSolo", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                }
                                                else
                                                {
                                                    channelInputDetailsSoloChanFunctions.AddFunction(NoFunctionId);
                                                }
                                            }
                                            else
                                            {
                                                channelInputDetailsSoloChanFunctions.AddFunction(NoFunctionId);
                                                channelInputDetailsSoloChanFunctions.AddFunction(NoFunctionId);
                                                channelInputDetailsSoloChanFunctions.AddFunction(NoFunctionId);
                                            }

                                            if (PathRegularityConfig.HasSinglePolarityInvert(pathRegularity))
                                            {
                                                channelInputDetailsSoloChanFunctions.AddFunction("InputPolarity", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            }
                                            else
                                            {
                                                channelInputDetailsSoloChanFunctions.AddFunction(NoFunctionId);
                                            }

                                            if (PathRegularityConfig.HasExtAndDefaultInputs(pathRegularity))
                                            {
                                                // ExtSelectInput is added once for each text page
                                                // from 1 to 6, followed by the three selector
                                                // entries, for nine in all. The other branch adds
                                                // nine placeholders.
                                                for (int record = 1; record <= 6; record++)
                                                {
                                                    channelInputDetailsSoloChanFunctions.AddFunction("ExtSelectInput", textPage: record, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                }

                                                channelInputDetailsSoloChanFunctions.AddFunction("ExtInputSelect", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsSoloChanFunctions.AddFunction("DirectInputSum", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                channelInputDetailsSoloChanFunctions.AddFunction("DefaultInputSelect", textLabel: AssignerFunctionLocation.TopRowLabel);
                                            }
                                            else
                                            {
                                                for (int record = 1; record <= 9; record++)
                                                {
                                                    channelInputDetailsSoloChanFunctions.AddFunction(NoFunctionId);
                                                }
                                            }

                                            {
                                                // Twentieth slot. In both branches it receives
                                                // categoryList + 1 child groups: one per record plus
                                                // a final safe group. The loops start at 1 and at 0
                                                // respectively, but both run categoryList times.
                                                // With categoryList 3, for example, that is three
                                                // blanks plus one, or records 0, 1 and 2 plus the
                                                // safe group. If categoryList is 0 or less, only the
                                                // final slot is added.
                                                var mgDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("MGDetailsFunctions"));
                                                smallScreenFunctions.AddFunctionGroup(mgDetailsFunctions);

                                                if (!PathRegularityConfig.ControlledByMuteGroups(pathRegularity))
                                                {
                                                    for (int record = 1; record <= categoryList; record++)
                                                    {
                                                        mgDetailsFunctions.AddBlankFunctionGroup(null);
                                                    }

                                                    mgDetailsFunctions.AddBlankFunctionGroup(null);
                                                }
                                                else
                                                {
                                                    for (int record = 0; record < categoryList; record++)
                                                    {
                                                        /// <summary>
                                                        /// Each record gets its own BusPageFunctionGroup,
                                                        /// with the record number in its id and
                                                        /// MgPagingFunction as its paging function. It holds
                                                        /// four entries: SelectMG with ControllerFeedback and
                                                        /// 0, -1; the "MG" display; MuteGrouping on text page
                                                        /// -1; and the query member under MethodologyJson
                                                        /// with 0, -1.
                                                        /// </summary>
                                                        var mgDetailsFunction = new BusPageFunctionGroup(regSpecifier.ToFunctionGroupId("MGDetailFunction", record), ImageListActivityQueue.MgPagingFunction);
                                                        mgDetailsFunctions.AddFunctionGroup(mgDetailsFunction);

                                                        mgDetailsFunction.AddFunction("SelectMG", AssignerRegularity.ControllerFeedback, 0, -1);
                                                        mgDetailsFunction.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MG", LedColourType.None));
                                                        mgDetailsFunction.AddFunction("MuteGrouping", textPage: -1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        mgDetailsFunction.AddFunction(query, AssignerRegularity.MethodologyJson, 0, -1);
                                                    }

                                                    // The safe group always holds four entries. SelectMG
                                                    // here takes 11 as its last argument instead of -1,
                                                    // followed by a placeholder. Then come FaderSafe and
                                                    // the "MUTE SAFE" display when mute safe is
                                                    // supported, or two placeholders.
                                                    var mgDetailsSafeFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("MGDetailsSafeFunctions"));
                                                    mgDetailsFunctions.AddFunctionGroup(mgDetailsSafeFunctions);

                                                    mgDetailsSafeFunctions.AddFunction("SelectMG", AssignerRegularity.ControllerFeedback, 0, 11);
                                                    mgDetailsSafeFunctions.AddFunction(NoFunctionId);

                                                    if (PathRegularityConfig.HasMuteSafe(pathRegularity))
                                                    {
                                                        mgDetailsSafeFunctions.AddFunction("FaderSafe", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        mgDetailsSafeFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MUTE SAFE", LedColourType.None));
                                                    }
                                                    else
                                                    {
                                                        mgDetailsSafeFunctions.AddFunction(NoFunctionId);
                                                        mgDetailsSafeFunctions.AddFunction(NoFunctionId);
                                                    }
                                                }

                                                {
                                                    // Twenty-first slot. It gets lockCount child groups,
                                                    // blank or per-VCA, and then three direct entries
                                                    // whether or not the path is VCA-controlled:
                                                    // namesInstance.Id, the VCA paging function's Id and
                                                    // querySet.
                                                    var vcaDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("VCADetailsFunctions"));
                                                    smallScreenFunctions.AddFunctionGroup(vcaDetailsFunctions);

                                                    if (!PathRegularityConfig.ControlledByVcas(pathRegularity))
                                                    {
                                                        for (int record = 0; record < lockCount; record++)
                                                        {
                                                            vcaDetailsFunctions.AddBlankFunctionGroup(null);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        for (int record = 0; record < lockCount; record++)
                                                        {
                                                            /// <summary>
                                                            /// Each VCA record group uses VcaPagingFunction and
                                                            /// holds four entries. PathLabel uses ControllerNone
                                                            /// with -1, 0, and FaderGrouping is on text page -1.
                                                            /// </summary>
                                                            var vcaDetailsFunction = new BusPageFunctionGroup(regSpecifier.ToFunctionGroupId("VcaDetailFunction", record), ImageListActivityQueue.VcaPagingFunction);
                                                            vcaDetailsFunctions.AddFunctionGroup(vcaDetailsFunction);

                                                            vcaDetailsFunction.AddFunction("SelectVCA", AssignerRegularity.ControllerFeedback, 0, -1);
                                                            vcaDetailsFunction.AddFunction("PathLabel", AssignerRegularity.ControllerNone, -1, 0, AssignerFunctionLocation.TopRowLabel);
                                                            vcaDetailsFunction.AddFunction("FaderGrouping", textPage: -1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            vcaDetailsFunction.AddFunction(childNames, AssignerRegularity.MethodologyJson, 0, -1);
                                                        }
                                                    }

                                                    vcaDetailsFunctions.AddFunction(namesInstance.Id);
                                                    vcaDetailsFunctions.AddFunction(ImageListActivityQueue.VcaPagingFunction.Id);
                                                    vcaDetailsFunctions.AddFunction(querySet);

                                                    {
                                                        // Twenty-second slot. It always holds seventeen
                                                        // entries: 2 gain, 1 placeholder, 1 fader-to-zero, 3
                                                        // talkback or dim, 2 solo-in-place, 1 solo, 1 mute,
                                                        // 1 safe, 4 solo feed and 1 auto-dim. Each optional
                                                        // part falls back to the same number of
                                                        // placeholders.
                                                        var faderControlFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("FaderControlFunctions"));
                                                        smallScreenFunctions.AddFunctionGroup(faderControlFunctions);

                                                        faderControlFunctions.AddFunction("FaderGain", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        faderControlFunctions.AddFunction("FaderGain", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        faderControlFunctions.AddFunction(NoFunctionId);

                                                        if (PathRegularityConfig.HasFaderToZeroFunction(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("FaderToZero", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else
                                                        {
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                        }

                                                        // Talkback inject takes precedence over fader dim. A
                                                        // regularity reporting both gets only the talkback
                                                        // entries, and one reporting neither gets three
                                                        // placeholders, so this step always adds three
                                                        // entries.
                                                        if (PathRegularityConfig.HasTalkbackInject(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("TalkbackInjectDim", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("TalkbackInjectDim", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("TalkbackOnOffSwitch", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else if (PathRegularityConfig.HasFaderDim(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("FaderDimLevel", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("FaderDimLevel", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("FaderDim", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else
                                                        {
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                        }

                                                        if (PathRegularityConfig.HasSoloInPlace(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("SIPIsolate", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("PressHold.SIP", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else
                                                        {
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                        }

                                                        // Momentary solo takes precedence over plain solo
                                                        // and is the only entry in this group placed at
                                                        // Button rather than TopRowLabel. Exactly one entry
                                                        // is added in each case.
                                                        if (PathRegularityConfig.HasMomentarySolo(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("Momentary.Solo", textLabel: AssignerFunctionLocation.Button);
                                                        }
                                                        else if (PathRegularityConfig.HasSolo(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("Solo", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else
                                                        {
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                        }

                                                        faderControlFunctions.AddFunction("FaderMute", textLabel: AssignerFunctionLocation.TopRowLabel);

                                                        if (PathRegularityConfig.HasMuteSafe(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("FaderSafe", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else
                                                        {
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                        }

                                                        // The main solo feed and the feed select entries are
                                                        // each added for text pages 1 and 2, giving four
                                                        // entries or four placeholders.
                                                        if (PathRegularityConfig.HasConfigurableSolo(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("MainSoloFeed", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("MainSoloFeed", textPage: 2, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("MainSoloFeedSelect", textPage: 1, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            faderControlFunctions.AddFunction("MainSoloFeedSelect", textPage: 2, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else
                                                        {
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                        }

                                                        // The auto solo dim entry is on text page 2. A path
                                                        // without it gets a single placeholder, which is the
                                                        // seventeenth entry.
                                                        if (PathRegularityConfig.HasFaderAutoSoloDim(pathRegularity))
                                                        {
                                                            faderControlFunctions.AddFunction("SoloBusActiveAutoFaderDim", textPage: 2, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                        }
                                                        else
                                                        {
                                                            faderControlFunctions.AddFunction(NoFunctionId);
                                                        }

                                                        {
                                                            // Twenty-third slot. It holds two unconditional
                                                            // entries for every path.
                                                            var channelConfigFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("ChannelConfigFunctions"));
                                                            smallScreenFunctions.AddFunctionGroup(channelConfigFunctions);

                                                            channelConfigFunctions.AddFunction("PathRalvodor", textLabel: AssignerFunctionLocation.TopRowLabel);
                                                            channelConfigFunctions.AddFunction("PathColour", textLabel: AssignerFunctionLocation.TopRowLabel);

                                                            {
                                                                // The aux group is created before the routing check
                                                                // so that it can be added on either branch. When the
                                                                // path routes to auxes, it is added with the extra
                                                                // "AuxDetailsPerAux" argument, and SavePartition is
                                                                // called with ControllerRotaryWidget and the aux
                                                                // paging function. The same regularity is later
                                                                // passed to HasCrosspointPanControlToBusRegularity.
                                                                var auxDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("AuxDetailsFunctions"));

                                                                if (PathRegularityConfig.RoutesToAuxes(pathRegularity, true))
                                                                {
                                                                    smallScreenFunctions.AddFunctionGroup(auxDetailsFunctions, "AuxDetailsPerAux");
                                                                    SavePartition(regSpecifier, AssignerRegularity.ControllerRotaryWidget, ImageListActivityQueue.AuxPagingFunction);
                                                                }
                                                                else
                                                                {
                                                                    smallScreenFunctions.AddFunctionGroup(auxDetailsFunctions);
                                                                }

                                                                // These blank groups are added after the aux group
                                                                // has been passed to the root, on both branches. The
                                                                // loop runs firstHandler times, the same count the
                                                                // stem and master details groups use.
                                                                for (int record = 1; record <= firstHandler; record++)
                                                                {
                                                                    auxDetailsFunctions.AddBlankFunctionGroup(null);
                                                                }

                                                                {
                                                                    // Twenty-fifth slot. It always holds thirteen
                                                                    // entries. When the path routes to auxes these are
                                                                    // gain, six pan entries or placeholders, the paging
                                                                    // function, four members and a display. Otherwise
                                                                    // they are ten placeholders, Zero twice and one
                                                                    // placeholder.
                                                                    var auxSelectFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("AuxSelectFunctions"));
                                                                    smallScreenFunctions.AddFunctionGroup(auxSelectFunctions);

                                                                    if (PathRegularityConfig.RoutesToAuxes(pathRegularity, true))
                                                                    {
                                                                        auxSelectFunctions.AddFunction("SelectAuxGain", AssignerRegularity.MethodologyJson, 0, 0);

                                                                        // All six pan-related send selectors depend on
                                                                        // crosspoint pan control for ControllerRotaryWidget.
                                                                        // Without it, six placeholders keep the paging entry
                                                                        // at position 8.
                                                                        if (PathRegularityConfig.HasCrosspointPanControlToBusRegularity(pathRegularity, AssignerRegularity.ControllerRotaryWidget))
                                                                        {
                                                                            auxSelectFunctions.AddFunction("SelectAuxPan", AssignerRegularity.MethodologyJson, 0, 0);
                                                                            auxSelectFunctions.AddFunction("SelectAuxDivergence", AssignerRegularity.MethodologyJson, 0, 0);
                                                                            auxSelectFunctions.AddFunction("SelectAuxWidth", AssignerRegularity.MethodologyJson, 0, 0);
                                                                            auxSelectFunctions.AddFunction("SelectAuxFrontRearPan", AssignerRegularity.MethodologyJson, 0, 0);
                                                                            auxSelectFunctions.AddFunction("SelectAuxDepth", AssignerRegularity.MethodologyJson, 0, 0);
                                                                            auxSelectFunctions.AddFunction("SelectAuxLFEGain", AssignerRegularity.MethodologyJson, 0, 0);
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

                                                                        // Positions 8 to 13 are the paging function's Id,
                                                                        // the Ids of childUri and wrapperInstance, the
                                                                        // sessionInitialized and activeHandler members, and
                                                                        // a display entry built from two strings.
                                                                        auxSelectFunctions.AddFunction(ImageListActivityQueue.AuxPagingFunction.Id);
                                                                        auxSelectFunctions.AddFunction(childUri.Id);
                                                                        auxSelectFunctions.AddFunction(wrapperInstance.Id);
                                                                        auxSelectFunctions.AddFunction(sessionInitialized);
                                                                        auxSelectFunctions.AddFunction(activeHandler);
                                                                        auxSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Aux Sends", LedColourType.None, "Dry Aux Sends"));
                                                                    }
                                                                    else
                                                                    {
                                                                        for (int record = 1; record <= 10; record++)
                                                                        {
                                                                            auxSelectFunctions.AddFunction(NoFunctionId);
                                                                        }

                                                                        auxSelectFunctions.AddFunction("Zero", AssignerRegularity.MethodologyJson, 0, 0);
                                                                        auxSelectFunctions.AddFunction("Zero", AssignerRegularity.MethodologyJson, 0, 0);
                                                                        auxSelectFunctions.AddFunction(NoFunctionId);
                                                                    }

                                                                    {
                                                                        // Stems follow the aux pattern, using
                                                                        // ControllerToggle, StemPagingFunction and the
                                                                        // "StemDetailsPerStem" argument. SavePartition is
                                                                        // called only when the path routes to stems.
                                                                        var stemDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("StemDetailsFunctions"));

                                                                        if (PathRegularityConfig.RoutesToStems(pathRegularity, true))
                                                                        {
                                                                            smallScreenFunctions.AddFunctionGroup(stemDetailsFunctions, "StemDetailsPerStem");
                                                                            SavePartition(regSpecifier, AssignerRegularity.ControllerToggle, ImageListActivityQueue.StemPagingFunction);
                                                                        }
                                                                        else
                                                                        {
                                                                            smallScreenFunctions.AddFunctionGroup(stemDetailsFunctions);
                                                                        }

                                                                        for (int record = 1; record <= firstHandler; record++)
                                                                        {
                                                                            stemDetailsFunctions.AddBlankFunctionGroup(null);
                                                                        }

                                                                        {
                                                                            // Twenty-seventh slot. It always holds thirteen
                                                                            // entries in the same layout as the aux select
                                                                            // group. Its positions 9 to 12 are the previousQuery
                                                                            // and parentOptions Ids and the lineID and
                                                                            // reasonCount members.
                                                                            var stemSelectFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("StemSelectFunctions"));
                                                                            smallScreenFunctions.AddFunctionGroup(stemSelectFunctions);

                                                                            if (PathRegularityConfig.RoutesToStems(pathRegularity, true))
                                                                            {
                                                                                stemSelectFunctions.AddFunction("SelectStemGain", AssignerRegularity.MethodologyJson, 0, 0);

                                                                                if (PathRegularityConfig.HasCrosspointPanControlToBusRegularity(pathRegularity, AssignerRegularity.ControllerToggle))
                                                                                {
                                                                                    stemSelectFunctions.AddFunction("SelectStemPan", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                    stemSelectFunctions.AddFunction("SelectStemDivergence", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                    stemSelectFunctions.AddFunction("SelectStemWidth", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                    stemSelectFunctions.AddFunction("SelectStemFrontRearPan", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                    stemSelectFunctions.AddFunction("SelectStemDepth", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                    stemSelectFunctions.AddFunction("SelectStemLFEGain", AssignerRegularity.MethodologyJson, 0, 0);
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

                                                                                stemSelectFunctions.AddFunction(ImageListActivityQueue.StemPagingFunction.Id);
                                                                                stemSelectFunctions.AddFunction(previousQuery.Id);
                                                                                stemSelectFunctions.AddFunction(parentOptions.Id);
                                                                                stemSelectFunctions.AddFunction(lineID);
                                                                                stemSelectFunctions.AddFunction(reasonCount);
                                                                                stemSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Stem Sends", LedColourType.None, "Dry Stem Sends"));
                                                                            }
                                                                            else
                                                                            {
                                                                                for (int record = 1; record <= 10; record++)
                                                                                {
                                                                                    stemSelectFunctions.AddFunction(NoFunctionId);
                                                                                }

                                                                                stemSelectFunctions.AddFunction("Zero", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                stemSelectFunctions.AddFunction("Zero", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                stemSelectFunctions.AddFunction(NoFunctionId);
                                                                            }

                                                                            {
                                                                                // Twenty-eighth slot. It gets firstHandler child
                                                                                // groups, the same count the aux and stem details
                                                                                // loops give from their 1-based loops.
                                                                                // RoutesToMasters is called on each pass. When it is
                                                                                // true, the record number is passed to the group id.
                                                                                var masterDetailsFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("MasterDetailsFunctions"));
                                                                                smallScreenFunctions.AddFunctionGroup(masterDetailsFunctions);

                                                                                for (int record = 0; record < firstHandler; record++)
                                                                                {
                                                                                    if (PathRegularityConfig.RoutesToMasters(pathRegularity, true))
                                                                                    {
                                                                                        var bdFunctionsPerMaster = new BusPageFunctionGroup(regSpecifier.ToFunctionGroupId("BDFunctions.PerMaster", record), ImageListActivityQueue.MasterPagingFunction);
                                                                                        masterDetailsFunctions.AddFunctionGroup(bdFunctionsPerMaster);

                                                                                        // Each per-master group holds six entries. PathInUse
                                                                                        // and PathLabel use ControllerNone with -1, 0, and
                                                                                        // RouteIn is on text page -2. Two placeholders sit
                                                                                        // between them, and the group ends with a display
                                                                                        // built from a single space.
                                                                                        bdFunctionsPerMaster.AddFunction("PathInUse", AssignerRegularity.ControllerNone, -1, 0, AssignerFunctionLocation.TopRowLabel);
                                                                                        bdFunctionsPerMaster.AddFunction("RouteIn", textPage: -2, textLabel: AssignerFunctionLocation.TopRowLabel);
                                                                                        bdFunctionsPerMaster.AddFunction(NoFunctionId);
                                                                                        bdFunctionsPerMaster.AddFunction(NoFunctionId);
                                                                                        bdFunctionsPerMaster.AddFunction("PathLabel", AssignerRegularity.ControllerNone, -1, 0, AssignerFunctionLocation.TopRowLabel);
                                                                                        bdFunctionsPerMaster.AddFunction(CommonFunctionStore.GetDisplayFunctionId(" ", LedColourType.None));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        masterDetailsFunctions.AddBlankFunctionGroup(null);
                                                                                    }
                                                                                }

                                                                                {
                                                                                    // Twenty-ninth and last slot, with thirteen entries
                                                                                    // in either branch. The seven leading placeholders
                                                                                    // fill the positions where aux and stem select
                                                                                    // groups put gain and pan. This puts the master
                                                                                    // paging function at position 8, as in those groups,
                                                                                    // followed by queryMap and containerID Ids,
                                                                                    // category, idInstance and the display.
                                                                                    var masterSelectFunctions = new FunctionGroup(regSpecifier.ToFunctionGroupId("MasterSelectFunctions"));
                                                                                    smallScreenFunctions.AddFunctionGroup(masterSelectFunctions);

                                                                                    if (PathRegularityConfig.RoutesToMasters(pathRegularity, true))
                                                                                    {
                                                                                        for (int record = 1; record <= 7; record++)
                                                                                        {
                                                                                            masterSelectFunctions.AddFunction(NoFunctionId);
                                                                                        }

                                                                                        masterSelectFunctions.AddFunction(ImageListActivityQueue.MasterPagingFunction.Id);
                                                                                        masterSelectFunctions.AddFunction(queryMap.Id);
                                                                                        masterSelectFunctions.AddFunction(containerID.Id);
                                                                                        masterSelectFunctions.AddFunction(category);
                                                                                        masterSelectFunctions.AddFunction(idInstance);
                                                                                        masterSelectFunctions.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Full Master Sends", LedColourType.None, "Dry Master Sends"));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Without master routing, the layout matches the
                                                                                        // non-routing aux and stem branches: ten
                                                                                        // placeholders, Zero twice and a final placeholder,
                                                                                        // for thirteen entries.
                                                                                        for (int record = 1; record <= 10; record++)
                                                                                        {
                                                                                            masterSelectFunctions.AddFunction(NoFunctionId);
                                                                                        }

                                                                                        masterSelectFunctions.AddFunction("Zero", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                        masterSelectFunctions.AddFunction("Zero", AssignerRegularity.MethodologyJson, 0, 0);
                                                                                        masterSelectFunctions.AddFunction(NoFunctionId);
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
