/*
 * Builds the assigner function-group structure for the bay knobs, once per path group specifier
 * derived from PathRegularityConfig.AllPathRegularities. For each specifier, BuildFunctionGroups
 * creates a top-level group plus EQ, dynamics, all-pass/delay and external-control section groups.
 * It fills their sub-pages with function ids or NoFunctionId padding according to the HasEQ,
 * HasDynamics, HasAllPass and HasDelay checks on the regularity. A regularity lacking a feature
 * gets a shared blank page built once in the static constructor, and BuildSelectionFunctions
 * registers radio-group selection functions that use the same group names and selector strings
 * ("Page", "SubPage") as the group building.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// The group names are exposed as public static strings, and the selection functions below
    /// refer to groups through these same strings, so renaming one must keep both uses in step.
    /// </summary>
    internal class BayKnobsFunctionGroups : GroupBuilder
    {
        /// <summary>
        /// Every path regularity contributes its specifiers through GetFunctionGroupSpecifiers, and
        /// SelectMany flattens them into one array; BuildFunctionGroups iterates this array, so a
        /// regularity that yields no specifiers gets no groups at all.
        /// </summary>
        private static readonly FunctionGroupSpecifier[] s_allPathGroupSpecifiers = PathRegularityConfig.AllPathRegularities.SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        /// <summary>
        /// Restricted to regularities where HasDynamics is true, the same test that decides whether
        /// comp and gate pages are built, so the comp and gate radio groups are set up only for
        /// specifiers that received those pages.
        /// </summary>
        private static readonly FunctionGroupSpecifier[] s_dynamicsPathGroupSpecifiers = PathRegularityConfig.AllPathRegularities.Where(r => PathRegularityConfig.HasDynamics(r)).SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        /// <summary>
        /// Requires both HasAllPass and HasDelay, which matches the case in BuildFunctionGroups
        /// where the all-pass/delay list holds two pages and the page is added with the "Page"
        /// string; a regularity with only one of the two is left out of the page radio group.
        /// </summary>
        private static readonly FunctionGroupSpecifier[] s_allPassAndDelayPathGroupSpecifiers = PathRegularityConfig.AllPathRegularities.Where(r => PathRegularityConfig.HasAllPass(r) && PathRegularityConfig.HasDelay(r)).SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        /// <summary>
        /// A single-element legend array shared by every FunctionDetails entry in
        /// BuildSelectionFunctions.
        /// </summary>
        private static readonly string[] s_emptyLegends = { "" };

        /// <summary>
        /// Specifier used for the shared blank groups; its regularity is PerConsole rather than a
        /// path regularity, and because the blank groups are static they are created once and
        /// reused under every path specifier.
        /// </summary>
        public static FunctionGroupSpecifier BlankGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);

        public static string TopLevelGroupName = "BayKnobsFunctions";
        public static string BlankSectionGroupName = "BayKnobsSection.Blank";
        public static string BlankPageGroupName = "BayKnobsPage.Blank";
        public static string BlankSubPageGroupName = "BayKnobsSubPage.Blank";
        public static string EqSectionGroupName = "BayKnobsSection.EQ";
        public static string EqHpfPageGroupName = "BayKnobsPage.EQ.HPF";
        public static string EqLpfPageGroupName = "BayKnobsPage.EQ.LPF";
        public static string EqFFTPageGroupName = "BayKnobsPage.EQ.FFT";
        /// <summary>
        /// The stub is joined with a number by string concatenation, so EqBandPageGroupNameStub + 2
        /// gives "BayKnobsPage.EQ.Band2"; the band loop in BuildFunctionGroups builds its page
        /// names with the same expression, so its band 2 page gets the name held in
        /// EqBand2PageGroupName.
        /// </summary>
        private const string EqBandPageGroupNameStub = "BayKnobsPage.EQ.Band";
        public static string EqBand1PageGroupName = EqBandPageGroupNameStub + 1;
        public static string EqBand2PageGroupName = EqBandPageGroupNameStub + 2;
        public static string EqBand3PageGroupName = EqBandPageGroupNameStub + 3;
        public static string EqBand4PageGroupName = EqBandPageGroupNameStub + 4;
        public static string DynamicsSectionGroupName = "BayKnobsSection.Dynamics";
        public static string CompPageGroupName = "BayKnobsPage.Dynamics.Comp";
        public static string GatePageGroupName = "BayKnobsPage.Dynamics.Gate";
        public static string CompMainSubPageGroupName = "BayKnobsSubPage.Dynamics.Comp.Main";
        public static string CompTimingSubPageGroupName = "BayKnobsSubPage.Dynamics.Comp.Timing";
        public static string CompFiltersSubPageGroupName = "BayKnobsSubPage.Dynamics.Comp.Filters";
        public static string GateMainSubPageGroupName = "BayKnobsSubPage.Dynamics.Gate.Main";
        public static string GateTimingSubPageGroupName = "BayKnobsSubPage.Dynamics.Gate.Timing";
        public static string GateFiltersSubPageGroupName = "BayKnobsSubPage.Dynamics.Gate.Filters";
        public static string AllPassDelaySectionGroupName = "BayKnobsSection.AllPassDelay";
        public static string AllPassPageGroupName = "BayKnobsPage.AllPassDelay.AllPass";
        public static string DelayPageGroupName = "BayKnobsPage.AllPassDelay.Delay";
        public static string ExternalControlSectionGroupName = "BayKnobsPage.ExternalControl";

        /// <summary>
        /// These initializers read BlankGroupSpecifier and the blank name fields declared above
        /// them; static field initializers run in textual order, so moving these lines above those
        /// fields would pass null names.
        /// </summary>
        private static readonly FunctionGroup s_bayKnobsBlankSectionFunctionGroup = new FunctionGroup(BlankGroupSpecifier.ToFunctionGroupId(BlankSectionGroupName));
        private static readonly FunctionGroup s_bayKnobsBlankPageFunctionGroup = new FunctionGroup(BlankGroupSpecifier.ToFunctionGroupId(BlankPageGroupName));

        /// <summary>
        /// Runs after all static field initializers, so both shared blank groups already exist
        /// here; it links section to page to sub-page and fills the sub-page with six NoFunctionId
        /// entries.
        /// </summary>
        static BayKnobsFunctionGroups()
        {
            // Kept as a local; after this constructor the code here refers to it only through the
            // blank page it is added to.
            FunctionGroup blankSubPageFunctionGroup = new FunctionGroup(BlankGroupSpecifier.ToFunctionGroupId(BlankSubPageGroupName));

            s_bayKnobsBlankSectionFunctionGroup.AddFunctionGroup(s_bayKnobsBlankPageFunctionGroup);
            s_bayKnobsBlankPageFunctionGroup.AddFunctionGroup(blankSubPageFunctionGroup);
            // Six placeholder entries, the same count as every sub-page filled in
            // BuildFunctionGroups.
            blankSubPageFunctionGroup.AddFunction(NoFunctionId);
            blankSubPageFunctionGroup.AddFunction(NoFunctionId);
            blankSubPageFunctionGroup.AddFunction(NoFunctionId);
            blankSubPageFunctionGroup.AddFunction(NoFunctionId);
            blankSubPageFunctionGroup.AddFunction(NoFunctionId);
            blankSubPageFunctionGroup.AddFunction(NoFunctionId);
        }

        /// <summary>
        /// Empty override: this builder adds no control groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
        }

        /// <summary>
        /// Builds a fresh set of groups for each specifier in s_allPathGroupSpecifiers; only the
        /// blank section and blank page groups are shared between iterations. Each sub-page gets
        /// exactly six entries, and wherever selection functions appear, the one for slot i sits at
        /// slot i+3, for example EQFreq at slot 0 and SelectAllBayParamEqFreqSubPages at slot 3.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            foreach (FunctionGroupSpecifier functionGroupSpecifier in s_allPathGroupSpecifiers)
            {
                // The regularity on the specifier drives every feature test below, so two
                // specifiers from the same regularity get the same layout.
                AssignerRegularity regularity = functionGroupSpecifier.Regularity;

                // This local holds the group named by TopLevelGroupName for the current specifier;
                // the shared blank section is attached to it with the "Section" string.
                FunctionGroup blankSectionFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(TopLevelGroupName));
                blankSectionFunctionGroup.AddFunctionGroup(s_bayKnobsBlankSectionFunctionGroup, "Section");
                // The EQ section group is created for every specifier; the HasEQ test below only
                // decides whether it receives real pages or the shared blank page.
                FunctionGroup eqSectionFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(EqSectionGroupName));

                if (PathRegularityConfig.HasEQ(regularity))
                {
                    FunctionGroup hpfPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(EqHpfPageGroupName));
                    eqSectionFunctionGroup.AddFunctionGroup(hpfPageFunctionGroup, "Page");
                    // Sub-page names such as "BayKnobsSubPage.EQ.HPF.HPF" are literals rather than
                    // fields, and nothing in BuildSelectionFunctions refers to them.
                    FunctionGroup hpfSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayKnobsSubPage.EQ.HPF.HPF"));
                    hpfPageFunctionGroup.AddFunctionGroup(hpfSubPageFunctionGroup);
                    // FilterFreq is added here with 1 and in the LPF sub-page with 2, so the two
                    // entries share a function name and differ only in that argument; the
                    // remaining five slots are NoFunctionId padding to reach six.
                    hpfSubPageFunctionGroup.AddFunction("FilterFreq", null, null, 1, AssignerFunctionLocation.FrontPanel);
                    hpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    hpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    hpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    hpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    hpfSubPageFunctionGroup.AddFunction(NoFunctionId);

                    FunctionGroup lpfPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(EqLpfPageGroupName));
                    FunctionGroup lpfSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayKnobsSubPage.EQ.LPF.LPF"));
                    lpfPageFunctionGroup.AddFunctionGroup(lpfSubPageFunctionGroup);
                    lpfSubPageFunctionGroup.AddFunction("FilterFreq", null, null, 2, AssignerFunctionLocation.FrontPanel);
                    lpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    lpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    lpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    lpfSubPageFunctionGroup.AddFunction(NoFunctionId);
                    lpfSubPageFunctionGroup.AddFunction(NoFunctionId);

                    // The FFT sub-page holds only NoFunctionId entries, six of them.
                    FunctionGroup fftPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(EqFFTPageGroupName));
                    FunctionGroup fftSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayKnobsSubPage.EQ.FFT.Ofst"));
                    fftPageFunctionGroup.AddFunctionGroup(fftSubPageFunctionGroup);
                    fftSubPageFunctionGroup.AddFunction(NoFunctionId);
                    fftSubPageFunctionGroup.AddFunction(NoFunctionId);
                    fftSubPageFunctionGroup.AddFunction(NoFunctionId);
                    fftSubPageFunctionGroup.AddFunction(NoFunctionId);
                    fftSubPageFunctionGroup.AddFunction(NoFunctionId);
                    fftSubPageFunctionGroup.AddFunction(NoFunctionId);

                    // Builds one page and one sub-page per band; for bandNumber 3 the page name is
                    // "BayKnobsPage.EQ.Band3" and the sub-page name "BayKnobsSubPage.EQ.Band3".
                    for (int bandNumber = 1; bandNumber <= 4; ++bandNumber)
                    {
                        FunctionGroup bandPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(EqBandPageGroupNameStub + bandNumber));
                        FunctionGroup bandSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayKnobsSubPage.EQ.Band" + bandNumber));
                        bandPageFunctionGroup.AddFunctionGroup(bandSubPageFunctionGroup);
                        // The band number goes in the same argument position as the 1 and 2 used
                        // for FilterFreq, so the four band sub-pages differ in that value; the
                        // three selection functions after them take no band number, so every band
                        // sub-page adds the same three.
                        bandSubPageFunctionGroup.AddFunction("EQFreq", null, null, bandNumber, AssignerFunctionLocation.FrontPanel);
                        bandSubPageFunctionGroup.AddFunction("EQQ", null, null, bandNumber, AssignerFunctionLocation.FrontPanel);
                        bandSubPageFunctionGroup.AddFunction("EQGain", null, null, bandNumber, AssignerFunctionLocation.FrontPanel);
                        // The selection functions use AssignerRegularity.NotSet because they are
                        // not bound to a path regularity, unlike the knob parameters above them.
                        bandSubPageFunctionGroup.AddFunction("SelectAllBayParamEqFreqSubPages", AssignerRegularity.NotSet);
                        bandSubPageFunctionGroup.AddFunction("SelectAllBayParamEqQSubPages", AssignerRegularity.NotSet);
                        bandSubPageFunctionGroup.AddFunction("SelectAllBayParamEqGainSubPages", AssignerRegularity.NotSet);
                    }
                }
                else
                {
                    // Without EQ, the section holds the shared blank page, added without a string
                    // argument.
                    eqSectionFunctionGroup.AddFunctionGroup(s_bayKnobsBlankPageFunctionGroup);
                }

                // As with EQ, the dynamics section exists for every specifier, and HasDynamics
                // only chooses its content.
                FunctionGroup dynamicsSectionFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(DynamicsSectionGroupName));

                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    // The "SubPage" string passed when sub-pages are added to the comp and gate
                    // pages is the same one BuildSelectionFunctions passes with CompPageGroupName
                    // and GatePageGroupName.
                    FunctionGroup compPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(CompPageGroupName));
                    dynamicsSectionFunctionGroup.AddFunctionGroup(compPageFunctionGroup, "Page");
                    FunctionGroup compMainSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(CompMainSubPageGroupName));
                    compPageFunctionGroup.AddFunctionGroup(compMainSubPageFunctionGroup, "SubPage");
                    // Compressor parameters pass null in the argument where EQ entries pass a band
                    // number.
                    compMainSubPageFunctionGroup.AddFunction("CompThreshold", null, null, null, AssignerFunctionLocation.FrontPanel);
                    compMainSubPageFunctionGroup.AddFunction("CompRatio", null, null, null, AssignerFunctionLocation.FrontPanel);
                    compMainSubPageFunctionGroup.AddFunction("CompKnee", null, null, null, AssignerFunctionLocation.FrontPanel);
                    // The selection functions follow in the same order as the parameters above:
                    // threshold, ratio, knee.
                    compMainSubPageFunctionGroup.AddFunction("SelectBayParamDynCompThreshSubPage", AssignerRegularity.NotSet);
                    compMainSubPageFunctionGroup.AddFunction("SelectBayParamDynCompRatioSubPage", AssignerRegularity.NotSet);
                    compMainSubPageFunctionGroup.AddFunction("SelectBayParamDynCompKneeSubPage", AssignerRegularity.NotSet);
                    // The timing and filter sub-pages use the names in CompTimingSubPageGroupName
                    // and CompFiltersSubPageGroupName, which the comp radio group lists as its
                    // second and third choices.
                    FunctionGroup compTimingSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(CompTimingSubPageGroupName));
                    compTimingSubPageFunctionGroup.AddFunction("CompAttackTime", null, null, null, AssignerFunctionLocation.FrontPanel);
                    compTimingSubPageFunctionGroup.AddFunction("CompReleaseTime", null, null, null, AssignerFunctionLocation.FrontPanel);
                    compTimingSubPageFunctionGroup.AddFunction("CompHoldoffTime", null, null, null, AssignerFunctionLocation.FrontPanel);
                    compTimingSubPageFunctionGroup.AddFunction("SelectBayParamDynCompAttackSubPage", AssignerRegularity.NotSet);
                    compTimingSubPageFunctionGroup.AddFunction("SelectBayParamDynCompReleaseSubPage", AssignerRegularity.NotSet);
                    compTimingSubPageFunctionGroup.AddFunction("SelectBayParamDynCompHoldSubPage", AssignerRegularity.NotSet);
                    FunctionGroup compFiltersSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(CompFiltersSubPageGroupName));
                    compFiltersSubPageFunctionGroup.AddFunction("CompHPFFrequency", null, null, null, AssignerFunctionLocation.FrontPanel);
                    compFiltersSubPageFunctionGroup.AddFunction("CompLPFFrequency", null, null, null, AssignerFunctionLocation.FrontPanel);
                    // NoFunctionId keeps slot 2 empty, so the LPF selection function still lands
                    // at slot 4, three after CompLPFFrequency at slot 1.
                    compFiltersSubPageFunctionGroup.AddFunction(NoFunctionId);
                    compFiltersSubPageFunctionGroup.AddFunction("SelectBayParamDynCompHpfFreqSubPage", AssignerRegularity.NotSet);
                    compFiltersSubPageFunctionGroup.AddFunction("SelectBayParamDynCompLpfFreqSubPage", AssignerRegularity.NotSet);
                    compFiltersSubPageFunctionGroup.AddFunction(NoFunctionId);

                    // The gate page follows the compressor layout, with range in place of ratio
                    // and its own Gate function and group names.
                    FunctionGroup gatePageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(GatePageGroupName));
                    FunctionGroup gateMainSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(GateMainSubPageGroupName));
                    gatePageFunctionGroup.AddFunctionGroup(gateMainSubPageFunctionGroup, "SubPage");
                    gateMainSubPageFunctionGroup.AddFunction("GateThreshold", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateMainSubPageFunctionGroup.AddFunction("GateRange", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateMainSubPageFunctionGroup.AddFunction("GateKnee", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateMainSubPageFunctionGroup.AddFunction("SelectBayParamDynGateThreshSubPage", AssignerRegularity.NotSet);
                    gateMainSubPageFunctionGroup.AddFunction("SelectBayParamDynGateRangeSubPage", AssignerRegularity.NotSet);
                    gateMainSubPageFunctionGroup.AddFunction("SelectBayParamDynGateKneeSubPage", AssignerRegularity.NotSet);
                    FunctionGroup gateTimingSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(GateTimingSubPageGroupName));
                    gateTimingSubPageFunctionGroup.AddFunction("GateAttackTime", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateTimingSubPageFunctionGroup.AddFunction("GateReleaseTime", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateTimingSubPageFunctionGroup.AddFunction("GateHoldoffTime", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateTimingSubPageFunctionGroup.AddFunction("SelectBayParamDynGateAttackSubPage", AssignerRegularity.NotSet);
                    gateTimingSubPageFunctionGroup.AddFunction("SelectBayParamDynGateReleaseSubPage", AssignerRegularity.NotSet);
                    gateTimingSubPageFunctionGroup.AddFunction("SelectBayParamDynGateHoldSubPage", AssignerRegularity.NotSet);
                    FunctionGroup gateFiltersSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(GateFiltersSubPageGroupName));
                    gateFiltersSubPageFunctionGroup.AddFunction("GateHPFFrequency", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateFiltersSubPageFunctionGroup.AddFunction("GateLPFFrequency", null, null, null, AssignerFunctionLocation.FrontPanel);
                    gateFiltersSubPageFunctionGroup.AddFunction(NoFunctionId);
                    gateFiltersSubPageFunctionGroup.AddFunction("SelectBayParamDynGateHpfFreqSubPage", AssignerRegularity.NotSet);
                    gateFiltersSubPageFunctionGroup.AddFunction("SelectBayParamDynGateLpfFreqSubPage", AssignerRegularity.NotSet);
                    gateFiltersSubPageFunctionGroup.AddFunction(NoFunctionId);
                }
                else
                {
                    // Without dynamics neither the comp nor the gate pages are built, and the
                    // section gets the shared blank page.
                    dynamicsSectionFunctionGroup.AddFunctionGroup(s_bayKnobsBlankPageFunctionGroup);
                }

                // The all-pass and delay pages are collected in a list because either, both or
                // neither may exist, and the section's content is chosen from the list's size
                // afterwards.
                FunctionGroup allPassDelaySectionFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(AllPassDelaySectionGroupName));
                // List<T> is written fully qualified because the file does not import
                // System.Collections.Generic.
                var allPassPageFunctionGroups = new System.Collections.Generic.List<FunctionGroup>();

                if (PathRegularityConfig.HasAllPass(regularity))
                {
                    FunctionGroup allPassPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(AllPassPageGroupName));
                    allPassPageFunctionGroups.Add(allPassPageFunctionGroup);
                    FunctionGroup allPassSubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayKnobsSubPage.AllPassDelay.AllPass.AllPass"));
                    allPassPageFunctionGroup.AddFunctionGroup(allPassSubPageFunctionGroup);
                    allPassSubPageFunctionGroup.AddFunction(NoFunctionId);
                    // Slot 0 is empty, so AllPassFreq and AllPassQ take slots 1 and 2, and their
                    // selection functions take slots 4 and 5.
                    allPassSubPageFunctionGroup.AddFunction("AllPassFreq", null, null, 1, AssignerFunctionLocation.FrontPanel);
                    allPassSubPageFunctionGroup.AddFunction("AllPassQ", null, null, 1, AssignerFunctionLocation.FrontPanel);
                    allPassSubPageFunctionGroup.AddFunction(NoFunctionId);
                    allPassSubPageFunctionGroup.AddFunction("SelectBayParamAllPassFreqSubPage", AssignerRegularity.NotSet);
                    allPassSubPageFunctionGroup.AddFunction("SelectBayParamAllPassQSubPage", AssignerRegularity.NotSet);
                }
                // Tested independently of HasAllPass; when both hold, the list is ordered all-pass
                // first and delay second.
                if (PathRegularityConfig.HasDelay(regularity))
                {
                    FunctionGroup delayPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(DelayPageGroupName));
                    allPassPageFunctionGroups.Add(delayPageFunctionGroup);
                    FunctionGroup delaySubPageFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("BayKnobsSubPage.AllPassDelay.Delay.Delay"));
                    delayPageFunctionGroup.AddFunctionGroup(delaySubPageFunctionGroup);
                    delaySubPageFunctionGroup.AddFunction(NoFunctionId);
                    // Delay sits in slot 1 with no selection function; the other five slots are
                    // NoFunctionId.
                    delaySubPageFunctionGroup.AddFunction("Delay", null, null, null, AssignerFunctionLocation.FrontPanel);
                    delaySubPageFunctionGroup.AddFunction(NoFunctionId);
                    delaySubPageFunctionGroup.AddFunction(NoFunctionId);
                    delaySubPageFunctionGroup.AddFunction(NoFunctionId);
                    delaySubPageFunctionGroup.AddFunction(NoFunctionId);
                }

                // Worked cases: with both all-pass and delay the list has two items, and element
                // 0, the all-pass page, is added with the "Page" string; with only delay it has
                // one item and the delay page is added without a string; with neither, the shared
                // blank page is used.
                if (allPassPageFunctionGroups.Any())
                {
                    // The two-item case covers exactly the regularities in
                    // s_allPassAndDelayPathGroupSpecifiers, for which BuildSelectionFunctions sets
                    // up the "Page" radio group on AllPassDelaySectionGroupName.
                    if (allPassPageFunctionGroups.Count > 1)
                    {
                        allPassDelaySectionFunctionGroup.AddFunctionGroup(allPassPageFunctionGroups[0], "Page");
                    }
                    else
                    {
                        allPassDelaySectionFunctionGroup.AddFunctionGroup(allPassPageFunctionGroups[0]);
                    }
                }
                else
                {
                    allPassDelaySectionFunctionGroup.AddFunctionGroup(s_bayKnobsBlankPageFunctionGroup);
                }

                // The external control section is created for every specifier and holds only the
                // shared blank page.
                FunctionGroup externalControlSectionFunctionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(ExternalControlSectionGroupName));
                externalControlSectionFunctionGroup.AddFunctionGroup(s_bayKnobsBlankPageFunctionGroup);
            }
        }

        /// <summary>
        /// Each RadioGroupSelectionFunctions call pairs a group name and selector string with a
        /// specifier set and a list of FunctionDetails; each detail names a selection function, the
        /// shared s_emptyLegends array and the group it selects. All three calls use
        /// AssignerRegularity.NotSet and zero for the two numeric arguments, and their group names
        /// and selectors match those used in BuildFunctionGroups.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            // All pass+delay pathways
            new RadioGroupSelectionFunctions(AssignerRegularity.NotSet, 0, 0, AllPassDelaySectionGroupName,
                "Page", s_allPassAndDelayPathGroupSpecifiers,
                new[] { new RadioGroupSelectionFunctions.FunctionDetails("SelectBayKnobsAllPassPage", s_emptyLegends,
                                                                 AllPassPageGroupName),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectBayKnobsDelayPage", s_emptyLegends,
                                                                 DelayPageGroupName) });

            // Dynamics pathways only
            new RadioGroupSelectionFunctions(AssignerRegularity.NotSet, 0, 0, CompPageGroupName, "SubPage",
                s_dynamicsPathGroupSpecifiers, new[] { new RadioGroupSelectionFunctions.FunctionDetails(
                    "SelectBayKnobsDynCompMainSubPage", s_emptyLegends, CompMainSubPageGroupName),
                new RadioGroupSelectionFunctions.FunctionDetails(
                    "SelectBayKnobsDynCompTimingSubPage", s_emptyLegends, CompTimingSubPageGroupName),
                new RadioGroupSelectionFunctions.FunctionDetails(
                    "SelectBayKnobsDynCompFiltersSubPage", s_emptyLegends, CompFiltersSubPageGroupName) });

            // Mirrors the compressor radio group above with GatePageGroupName and the three gate
            // sub-page names, restricted to the same dynamics specifiers.
            new RadioGroupSelectionFunctions(AssignerRegularity.NotSet, 0, 0, GatePageGroupName, "SubPage",
                s_dynamicsPathGroupSpecifiers, new[] { new RadioGroupSelectionFunctions.FunctionDetails(
                    "SelectBayKnobsDynGateMainSubPage", s_emptyLegends, GateMainSubPageGroupName),
                new RadioGroupSelectionFunctions.FunctionDetails(
                    "SelectBayKnobsDynGateTimingSubPage", s_emptyLegends, GateTimingSubPageGroupName),
                new RadioGroupSelectionFunctions.FunctionDetails(
                    "SelectBayKnobsDynGateFiltersSubPage", s_emptyLegends, GateFiltersSubPageGroupName) });
        }
    }
}
