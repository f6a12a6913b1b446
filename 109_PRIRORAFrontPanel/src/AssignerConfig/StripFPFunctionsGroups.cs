/*
 * Builds the strip function panel's function-group tree for every layerable path, along with a
 * shared blank chain, shared title-only pages, per-matrix crosspoint pages and one paging function
 * per bus regularity. The GroupBuilder overrides drive the work. BuildHelperFunctions fills
 * m_pagingFunctions, and BuildPathFunctionPanelStripFunctionGroups later reads that map for the
 * per-bus pages, so the helpers have to exist before the function groups are built. Groups nest as
 * functions, section, subsection and page, and every page this code fills entry by entry holds
 * exactly ten entries. Related pages keep the same entry in the same position. Which pages a path
 * gets, and what goes in each position, is decided by PathRegularityConfig queries on the path's
 * regularity.
 */
using PRIRORA.FrontPanel.Shared.AssignerConfig;
using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.Groups;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using static PRIRORA.DisplayUtils.ColourConstants;
using static PRIRORA.GraphicsAssignerLib.Functions.CommonTempestFunctionStore;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Implements GroupBuilder's build steps for the strip function panel. Between those steps the
    /// instance holds two things: the nine shared title-only pages, built inside the function-group
    /// step, and the map of bus paging functions, built in the helper step and read in the
    /// function-group step.
    /// </summary>
    class StripFPFunctionsGroups : GroupBuilder
    {
        /// <summary>
        /// Nine title-only pages, each shared by every path that lacks the matching feature, so one
        /// object can be attached under many paths' subsections. All of them stay null until
        /// BuildTitleOnlyPageFunctionGroups runs, so that call must come before any
        /// AddFunctionGroup that passes one of these fields.
        /// </summary>
        private FunctionGroup m_delayPageTitleOnlyFunctionGroup;
        private FunctionGroup m_allPassPageTitleOnlyFunctionGroup;
        private FunctionGroup m_eqPageTitleOnlyFunctionGroup;
        private FunctionGroup m_filtersPageTitleOnlyFunctionGroup;
        private FunctionGroup m_compPageTitleOnlyFunctionGroup;
        private FunctionGroup m_gatePageTitleOnlyFunctionGroup;
        private FunctionGroup m_pannerPageTitleOnlyFunctionGroup;
        /// <summary>
        /// Insert A and Insert B each have their own title-only page because their titles and
        /// colours differ, even though HasTwoInserts decides the fallback for both at once.
        /// </summary>
        private FunctionGroup m_insertAPageTitleOnlyFunctionGroup;
        private FunctionGroup m_insertBPageTitleOnlyFunctionGroup;

        /// <summary>
        /// Page titles are shown in position 0 through CommonFunctionStore.GetDisplayFunctionId.
        /// DelayTitle is also passed as the function name of the delay control itself on the full
        /// delay page, so changing its text renames that function as well as the title.
        /// </summary>
        private const string FaderTitle = "Fader";
        private const string DelayTitle = "Delay";
        private const string AllPassTitle = "All Pass";
        private const string EQTitle = "EQ";
        private const string FiltersTitle = "Filters";
        private const string CompTitle = "Comp";
        private const string GateTitle = "Gate";
        private const string PannerTitle = "Panner";
        private const string InsertATitle = "Insert A";
        private const string InsertBTitle = "Insert B";
        /// <summary>
        /// InputTitle labels both trim indices of a path without dual input; InputATitle and
        /// InputBTitle label trim index 1 and 2 of a dual-input path on the trim and line pages.
        /// </summary>
        private const string InputTitle = "Input";
        private const string InputATitle = "Input A";
        private const string InputBTitle = "Input B";
        /// <summary>
        /// RoutesTitle heads both per-trim routing pages of a path, shown in yellow whatever the
        /// trim index.
        /// </summary>
        private const string RoutesTitle = "Routes";
        /// <summary>
        /// Title colour of the line pages. The trim pages pass LedColourType.Blue directly, which
        /// is the same value, so changing only this constant makes the two input pages of a trim
        /// index show different title colours.
        /// </summary>
        private const LedColourType InputIoSourceControlColour = LedColourType.Blue;

        /// <summary>
        /// Paging function per bus regularity. BuildBusPagingFunctions writes it, and the route
        /// loop at the end of each path build reads it through the Dictionary indexer, which throws
        /// KeyNotFoundException for a key with no entry. It is filled once per builder instance and
        /// never cleared.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, PagingFunction> m_pagingFunctions = new Dictionary<AssignerRegularity, PagingFunction>();

        /// <summary>
        /// Layerable path regularities without a static quick control assignment, computed once
        /// when the type is first used. It has to stay declared above
        /// SwappableStripFpFunctionGroupSpecifiers. Static initializers run in textual order, and
        /// the later initializer reads this array, which would still be null if the order were
        /// swapped.
        /// </summary>
        public static AssignerRegularity[] SwappableStripFpRegularities { get; } =
            PathRegularityConfig.AllLayerablePathRegularities.Where(curRegularity =>
                // We don't want any that are static, as they don't page.
                !PathRegularityConfig.HasStaticQuickControlAssignment(curRegularity)).ToArray();

        /// <summary>
        /// All function group specifiers of every swappable regularity, flattened into one array.
        /// They are ordered by regularity first and then in whatever order
        /// GetFunctionGroupSpecifiers yields them.
        /// </summary>
        public static FunctionGroupSpecifier[] SwappableStripFpFunctionGroupSpecifiers { get; } =
            SwappableStripFpRegularities.SelectMany(curRegularity =>
                GetFunctionGroupSpecifiers(curRegularity)).ToArray();

        /// <summary>
        /// Non-dry bus regularities, computed once. The same array drives both
        /// BuildBusPagingFunctions, which creates the pagers, and the per-path route loop, which
        /// builds one bus section per entry and reads the pager stored under
        /// AssignerRegularityHelper.FromDry of that entry.
        /// </summary>
        private static readonly AssignerRegularity[] s_fullBusRegularities =
            PathRegularityConfig.AllBusRoutingDestRegularities.Where(curBusRegularity =>
                // We don't want Dry as they don't page as Faders or Panels.
                !AssignerRegularityHelper.IsDry(curBusRegularity)).ToArray();

        /// <summary>
        /// Left empty, so this builder contributes no control groups of its own.
        /// </summary>
        protected override void BuildControlGroups()
        {
        }

        /// <summary>
        /// The blank chain is built first. The path build then attaches
        /// "StripFPBlankFunctionsSection" and "StripFPBlankFunctionsSubSection" by id, and the path
        /// build itself fills the title-only fields before its loop. The matrix crosspoint groups
        /// refer to neither.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildBlankFunctionPanelStripFunctionGroups();
            BuildPathFunctionPanelStripFunctionGroups();
            BuildMatrixCrosspointFunctionPanelStripFunctionGroups();
        }

        /// <summary>
        /// Builds one PagingFunction per non-dry bus regularity into m_pagingFunctions. The path
        /// build indexes that map for every bus section, so this step has to run before
        /// BuildFunctionGroups does.
        /// </summary>
        protected override void BuildHelperFunctions()
        {
            BuildBusPagingFunctions();
        }

        /// <summary>
        /// Only when DAW control is enabled: passes every function group specifier of the
        /// DAW-controlled layerable paths to
        /// DawGroupHelper.BuildDawPathStripFunctionPanelGroupSwapper. Otherwise no selection
        /// functions are built here.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            if (Options.Options.HasDawControl)
            {
                // Where and SelectMany are turned into an array with ToArray before the call, so
                // the helper receives a fixed set of specifiers rather than a query that would run
                // again on each enumeration.
                DawGroupHelper.BuildDawPathStripFunctionPanelGroupSwapper(
                    PathRegularityConfig.AllLayerablePathRegularities.Where(curRegularity =>
                        PathRegularityConfig.IsDawControlPath(curRegularity)
                    ).SelectMany((curRegularity) =>
                        GetFunctionGroupSpecifiers(curRegularity)
                    ).ToArray());
            }
        }

        /// <summary>
        /// Builds the shared blank chain of a top group, one section and one subsection whose only
        /// page comes from AddBlankFunctionGroup. Path groups refer to the section and subsection
        /// by the literal ids "StripFPBlankFunctionsSection" and "StripFPBlankFunctionsSubSection"
        /// with the same PerConsole, 0, 0 arguments. Renaming one of them here means renaming those
        /// literals in the path build too.
        /// </summary>
        private void BuildBlankFunctionPanelStripFunctionGroups()
        {
            // One console-wide specifier produces every id in the chain, so there is a single
            // blank chain however many paths refer to it.
            var blankGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);
            var blankFunctionGroup = new FunctionGroup(blankGroupSpecifier.ToFunctionGroupId("StripFPBlankFunctions"));
            {
                var blankSectionFunctionGroup = new FunctionGroup(blankGroupSpecifier.ToFunctionGroupId("StripFPBlankFunctionsSection"));
                blankFunctionGroup.AddFunctionGroup(blankSectionFunctionGroup);
                {
                    var blankSubSectionFunctionGroup = new FunctionGroup(blankGroupSpecifier.ToFunctionGroupId("StripFPBlankFunctionsSubSection"));
                    blankSectionFunctionGroup.AddFunctionGroup(blankSubSectionFunctionGroup);
                    // The blank page is the subsection's only child; what entries it holds is left
                    // to FunctionGroup.AddBlankFunctionGroup rather than filled here.
                    blankSubSectionFunctionGroup.AddBlankFunctionGroup();
                }
            }
        }

        /// <summary>
        /// Fills a page with the title display in position 0 and NoFunctionId in positions 1 to 9,
        /// ten entries in all. That is the same length as every full feature page, so a title-only
        /// page can sit where a feature page would. The colour defaults to white, but every caller
        /// here passes the colour of the full page it stands in for.
        /// </summary>
        private void AddTitleOnlyBlankPageFunctions(FunctionGroup pageFunctionGroup, string title, LedColourType titleColour = LedColourType.White)
        {
            pageFunctionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId(title, titleColour));
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
            pageFunctionGroup.AddFunction(NoFunctionId);
        }

        /// <summary>
        /// Creates the nine shared title-only pages. All of them use the console-wide specifier, so
        /// their ids differ only in the name string. Each one copies the title and colour of the
        /// full page it replaces; for example, the delay page is orange, the gate page is orange
        /// and Insert B is light green.
        /// </summary>
        private void BuildTitleOnlyPageFunctionGroups()
        {
            var titleOnlyGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);

            // Used in a path's delay subsection when PathRegularityConfig.HasDelay is false for
            // that path.
            m_delayPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.Delay.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_delayPageTitleOnlyFunctionGroup, DelayTitle, LedColourType.Orange);

            m_allPassPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.AllPass.TitleOnly"));
            // Used in the all pass subsection when HasAllPass is false; its pink matches the full
            // all pass pages.
            AddTitleOnlyBlankPageFunctions(m_allPassPageTitleOnlyFunctionGroup, AllPassTitle, LedColourType.Pink);

            // For a path without EQ, this one group is attached to each of the four band
            // subsections, so it gains four parents from that single path.
            m_eqPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.EQ.Bands.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_eqPageTitleOnlyFunctionGroup, EQTitle, LedColourType.Yellow);

            // The filters subsection falls back to its own cyan "Filters" page rather than the EQ
            // page, although both fallbacks depend on the same HasEQ test.
            m_filtersPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.EQ.Filters.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_filtersPageTitleOnlyFunctionGroup, FiltersTitle, LedColourType.Cyan);

            // Comp and gate both depend on HasDynamics, so a path without dynamics gets both of
            // these title-only pages, one in each dynamics subsection.
            m_compPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.Dynamics.Comp.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_compPageTitleOnlyFunctionGroup, CompTitle, LedColourType.Green);

            m_gatePageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.Dynamics.Gate.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_gatePageTitleOnlyFunctionGroup, GateTitle, LedColourType.Orange);

            // Used only when HasPan is false, inside a "StripFPSubSection.Panner.Panner"
            // subsection that exists only in that case.
            m_pannerPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.Panner.Panner.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_pannerPageTitleOnlyFunctionGroup, PannerTitle, LedColourType.Blue);

            m_insertAPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.InsertA.InsertA.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_insertAPageTitleOnlyFunctionGroup, InsertATitle, LedColourType.Red);

            m_insertBPageTitleOnlyFunctionGroup = new FunctionGroup(titleOnlyGroupSpecifier.ToFunctionGroupId("StripFPPage.InsertB.InsertB.TitleOnly"));
            AddTitleOnlyBlankPageFunctions(m_insertBPageTitleOnlyFunctionGroup, InsertBTitle, LedColourType.LightGreen);
        }

        /// <summary>
        /// Loops over every function group specifier of every layerable path regularity and builds
        /// that specifier's path group, path fader, query fader and query encoder groups. A path
        /// with a static quick control assignment then gets only a static section. Every other path
        /// gets the full set of feature sections: fader, delay and all pass, EQ, dynamics, panner,
        /// inserts, input, VCA, mute group, config, external control, and one section per bus
        /// regularity. Features a path lacks fall back to the shared title-only pages.
        /// </summary>
        private void BuildPathFunctionPanelStripFunctionGroups()
        {
            // Must come before the loop, because the fallback branches inside it attach the
            // m_…TitleOnlyFunctionGroup fields, which stay null until this call.
            BuildTitleOnlyPageFunctionGroups();

            // One pass per specifier. A regularity with several specifiers therefore gets a
            // separate copy of every group below, each with ids drawn from its own specifier.
            foreach (var curPathGroupSpecifier in PathRegularityConfig.AllLayerablePathRegularities.SelectMany(curRegularity =>
                         GetFunctionGroupSpecifiers(curRegularity)))
            {
                // Local function that builds one ten-entry DAW page for the current path.
                // CentreScrib goes in position 0, bound to the DAW MIDI port that
                // DawPortChanMapping.PortForDawChan returns for the specifier's Regular value. The
                // given upper-left function goes in position 1, VPot in position 3 and the given
                // encoder-press function in position 4. A foreach variable is fresh on each pass,
                // so each captured specifier is that pass's own path.
                FunctionGroup BuildDawPageGroup(string pageSuffix, string encoderPressFunctionName, string upperLeftFunctionName)
                {
                    return new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.DawControl.Page." + pageSuffix))
                        .AddFunction("CentreScrib", AssignerRegularity.PerDawControlMidiPort, DawPortChanMapping.PortForDawChan(curPathGroupSpecifier.Regular), null, AssignerFunctionLocation.AudioServer)
                        .AddFunction(upperLeftFunctionName, null, null, null, AssignerFunctionLocation.AudioServer)
                        .AddFunction(NoFunctionId)
                        .AddFunction("VPot", null, null, null, AssignerFunctionLocation.AudioServer)
                        .AddFunction(encoderPressFunctionName, null, null, null, AssignerFunctionLocation.AudioServer)
                        .AddFunction(NoFunctionId)
                        .AddFunction(NoFunctionId)
                        .AddFunction(NoFunctionId)
                        .AddFunction(NoFunctionId)
                        .AddFunction(NoFunctionId);
                }

                // Top group for the path; its first child depends on whether the path has a static
                // quick control assignment.
                var curPathFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPFunctions.Path"));
                {
                    FunctionGroupId defaultSectionFunctionGroupId;
                    // A static path gets "StripFPSection.Static" attached by id here, before the
                    // group with that id is constructed in the static branch further on. The two
                    // id strings must therefore stay identical.
                    if (PathRegularityConfig.HasStaticQuickControlAssignment(curPathGroupSpecifier.Regularity))
                    {
                        defaultSectionFunctionGroupId = curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Static");
                        curPathFunctionGroup.AddFunctionGroup(defaultSectionFunctionGroupId);
                    }
                    else
                    {
                        // Non-static paths get the shared blank section by id under the name
                        // "Section". The id and the PerConsole, 0, 0 arguments must match what
                        // BuildBlankFunctionPanelStripFunctionGroups used.
                        curPathFunctionGroup.AddFunctionGroup("StripFPBlankFunctionsSection", AssignerRegularity.PerConsole, 0, 0, "Section");
                    }

                    // Path fader
                    var curPathFunctionGroupPathFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPFunctions.Path-Fader"));
                    {
                        // The path fader chain is built for every path, static or not. Its single
                        // page holds PathLabel in position 0 and FaderGain in position 3, with
                        // NoFunctionId in the other eight positions.
                        var curPathSectionFunctionGroupPathFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Path-Fader"));
                        curPathFunctionGroupPathFader.AddFunctionGroup(curPathSectionFunctionGroupPathFader);
                        {
                            var curPathSubSectionFunctionGroupPathFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Path-Fader"));
                            curPathSectionFunctionGroupPathFader.AddFunctionGroup(curPathSubSectionFunctionGroupPathFader);
                            {
                                var curPathPageFunctionGroupPathFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Path-Fader"));
                                curPathPageFunctionGroupPathFader.AddFunction("PathLabel", null, null, null, AssignerFunctionLocation.AudioServer);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathPageFunctionGroupPathFader.AddFunction("FaderGain", null, null, null, AssignerFunctionLocation.AudioServer);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathPageFunctionGroupPathFader.AddFunction(NoFunctionId);
                                curPathSubSectionFunctionGroupPathFader.AddFunctionGroup(curPathPageFunctionGroupPathFader);
                            }
                        }
                    }

                    // Query fader
                    var curPathFunctionGroupQueryFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPFunctions.QueryFader"));
                    {
                        // The query fader chain follows the same section, subsection and page
                        // nesting. Its page, however, is a QueryFunctionGroup tied to the
                        // QueryManager singleton and attached under the name "PageGain".
                        var curPathSectionFunctionGroupQueryFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.QueryFader"));
                        curPathFunctionGroupQueryFader.AddFunctionGroup(curPathSectionFunctionGroupQueryFader);
                        {
                            var curPathSubSectionFunctionGroupQueryFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.QueryFader"));
                            curPathSectionFunctionGroupQueryFader.AddFunctionGroup(curPathSubSectionFunctionGroupQueryFader);
                            {
                                var curPathQuickControlsQueryGainFunctionGroup = new QueryFunctionGroup(
                                    curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.QueryFader.Gain"),
                                    Singleton<QueryManager>.Instance);
                                curPathSubSectionFunctionGroupQueryFader.AddFunctionGroup(curPathQuickControlsQueryGainFunctionGroup, "PageGain");
                                {
                                    // Positions 0, 1 and 3 hold PathLabel, QueryRouteInFunction()
                                    // and QueryGainFunction(). Their extra arguments (NotSet and
                                    // -1 on the label, -2 on the query functions) are repeated
                                    // exactly on the query encoder pages, so changes have to be
                                    // kept in step.
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, null, AssignerFunctionLocation.AudioServer);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction("QueryRouteInFunction()", null, null, -2, AssignerFunctionLocation.AudioServer);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction(NoFunctionId);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction("QueryGainFunction()", null, null, -2, AssignerFunctionLocation.AudioServer);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction(NoFunctionId);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction(NoFunctionId);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction(NoFunctionId);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction(NoFunctionId);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction(NoFunctionId);
                                    curPathQuickControlsQueryGainFunctionGroup.AddFunction(NoFunctionId);
                                }
                            }
                        }
                    }

                    // Query encoder
                    var curPathFunctionGroupQueryEncoder = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPFunctions.QueryEncoder"));
                    {
                        // The query encoder chain is built for every path. Its subsection gets
                        // four query pages from the loops below, but only the first page is
                        // attached.
                        var curPathSectionFunctionGroupQueryEncoder = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.QueryEncoder"));
                        curPathFunctionGroupQueryEncoder.AddFunctionGroup(curPathSectionFunctionGroupQueryEncoder);
                        {
                            var curPathSubSectionFunctionGroupQueryEncoder = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.QueryEncoder"));
                            curPathSectionFunctionGroupQueryEncoder.AddFunctionGroup(curPathSubSectionFunctionGroupQueryEncoder);
                            {
                                // Each of the two names produces two pages in the inner loop, four
                                // pages in all. The array order decides which page is built first
                                // and which name each page's position-4 button jumps to.
                                string[] queryEncoderFunctionNames = new[] { "QueryPanLeftRightFunction()", "QueryPanWidthFunction()" };
                                // Only the first page built across both loops is attached to the
                                // subsection, under "QueryPage". The flag stays false after that
                                // first page.
                                var isFirstQueryEncoderPage = true;
                                for (int curQueryEncoderIndex = 0; curQueryEncoderIndex < queryEncoderFunctionNames.Length; curQueryEncoderIndex++)
                                {
                                    var curQueryFunctionName = queryEncoderFunctionNames[curQueryEncoderIndex];
                                    // The next name wraps with a modulo. Index 0 gives index 1,
                                    // "QueryPanWidthFunction()", and index 1 gives (1 + 1) % 2 =
                                    // 0, "QueryPanLeftRightFunction()", so the buttons cycle
                                    // between the two names.
                                    var nextQueryFunctionName = queryEncoderFunctionNames[(curQueryEncoderIndex + 1) % queryEncoderFunctionNames.Length];

                                    // true comes first, so each name's gain variant is built
                                    // before its plain variant. The attached page is therefore the
                                    // one with id
                                    // "StripFPPage.Query.QueryPanLeftRightFunction()Gain".
                                    foreach (var isVpot in new[] { true, false })
                                    {
                                        // "Gain" is appended to the id only for the vpot variant,
                                        // so each name yields one id with the suffix and one
                                        // without.
                                        var curPathControlQueryVpotFunctionGroup = new QueryFunctionGroup(
                                            curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Query." + curQueryFunctionName + (isVpot ? "Gain" : string.Empty), 0),
                                            Singleton<QueryManager>.Instance
                                        );
                                        if (isFirstQueryEncoderPage)
                                        {
                                            isFirstQueryEncoderPage = false;
                                            curPathSubSectionFunctionGroupQueryEncoder.AddFunctionGroup(curPathControlQueryVpotFunctionGroup, "QueryPage");
                                        }

                                        // Positions 0 to 2 are the same on all four query pages:
                                        // the path label, the query route-in function and an empty
                                        // slot.
                                        curPathControlQueryVpotFunctionGroup.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, null, AssignerFunctionLocation.AudioServer);
                                        curPathControlQueryVpotFunctionGroup.AddFunction("QueryRouteInFunction()", null, null, -2, AssignerFunctionLocation.AudioServer);
                                        curPathControlQueryVpotFunctionGroup.AddFunction(NoFunctionId);

                                        // Position 3 is the only entry that differs between the
                                        // two pages of a name. The vpot variant carries
                                        // QueryGainFunction(), and the other carries the pan query
                                        // function itself.
                                        if (isVpot)
                                        {
                                            curPathControlQueryVpotFunctionGroup.AddFunction("QueryGainFunction()", null, null, -2, AssignerFunctionLocation.AudioServer);
                                        }
                                        else
                                        {
                                            curPathControlQueryVpotFunctionGroup.AddFunction(curQueryFunctionName, null, null, null, AssignerFunctionLocation.AudioServer);
                                        }

                                        // Position 4 names the next query function's pan page. On
                                        // both left-right pages it is
                                        // "PanPage.QueryPanWidthFunction()", and on both width
                                        // pages it wraps back to
                                        // "PanPage.QueryPanLeftRightFunction()".
                                        curPathControlQueryVpotFunctionGroup.AddFunction("PanPage." + nextQueryFunctionName, AssignerRegularity.PerConsole, 0, 0);
                                        curPathControlQueryVpotFunctionGroup.AddFunction(NoFunctionId);
                                        // Positions 6 and 8 name "Colour.GainPage." and
                                        // "Colour.PanPage." functions after the current query
                                        // function, both with PerConsole, 0, -3, followed by empty
                                        // slots for a total of ten entries.
                                        curPathControlQueryVpotFunctionGroup.AddFunction(string.Format("Colour.GainPage.{0}", curQueryFunctionName), AssignerRegularity.PerConsole, 0, -3);
                                        curPathControlQueryVpotFunctionGroup.AddFunction(NoFunctionId);
                                        curPathControlQueryVpotFunctionGroup.AddFunction(string.Format("Colour.PanPage.{0}", curQueryFunctionName), AssignerRegularity.PerConsole, 0, -3);
                                        curPathControlQueryVpotFunctionGroup.AddFunction(NoFunctionId);
                                    }
                                }
                            }
                        }
                    }

                    // Same test as at the top of the loop. Here it builds the
                    // "StripFPSection.Static" group that was already attached by id, or, for a
                    // non-static path, every feature section that follows.
                    if (PathRegularityConfig.HasStaticQuickControlAssignment(curPathGroupSpecifier.Regularity))
                    {
                        var curPathSectionStaticFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Static"));
                        // A DAW path's static section gets a DAW subsection whose "Normal" page,
                        // with VSel in both the upper-left and encoder-press positions, is
                        // attached under "dawFunctionPanelPageSwap". A non-DAW static path gets
                        // the shared blank subsection instead.
                        if (PathRegularityConfig.IsDawControlPath(curPathGroupSpecifier.Regularity))
                        {
                            var curPathSubSectionDawFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.DawControl.SubSection"));
                            curPathSectionStaticFunctionGroup.AddFunctionGroup(curPathSubSectionDawFunctionGroup);
                            var dawNormalPageFunctionGroup = BuildDawPageGroup("Normal", "VSel", "VSel");
                            // Builds the MuteMode DAW page, with MuteColour.VSel in both the
                            // upper-left and encoder-press positions, under the id suffix
                            // "Page.MuteMode".
                            BuildDawPageGroup("MuteMode", "MuteColour.VSel", "MuteColour.VSel");
                            curPathSubSectionDawFunctionGroup.AddFunctionGroup(dawNormalPageFunctionGroup, "dawFunctionPanelPageSwap");
                        }
                        else
                        {
                            // The shared blank subsection is attached by id with a null name,
                            // using the same id and arguments as the blank chain.
                            curPathSectionStaticFunctionGroup.AddFunctionGroup("StripFPBlankFunctionsSubSection", AssignerRegularity.PerConsole, 0, 0, null);
                        }
                    }
                    else
                    {
                        // Fader Section
                        var curPathSectionFaderFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Fader"));
                        {
                            // The fader subsection's gain page is attached as "Page". The dim page
                            // built after it uses the same title display.
                            var curPathSubSectionFunctionGroupFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Fader.Fader"));
                            curPathSectionFaderFunctionGroup.AddFunctionGroup(curPathSubSectionFunctionGroupFader);
                            {
                                // A single display id serves as the white "Fader" title on both
                                // the gain and the dim page.
                                var faderPageTitle = CommonFunctionStore.GetDisplayFunctionId(FaderTitle, LedColourType.White);

                                var curPathFunctionGroupFader = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Fader.Fader.Gain"));
                                curPathSubSectionFunctionGroupFader.AddFunctionGroup(curPathFunctionGroupFader, "Page");
                                {
                                    curPathFunctionGroupFader.AddFunction(faderPageTitle);
                                    // Positions 1 and 2 hold SIPIsolate and an empty slot for a
                                    // solo-in-place path; otherwise both are empty, which keeps
                                    // FaderGain at position 3.
                                    if (PathRegularityConfig.HasSoloInPlace(curPathGroupSpecifier.Regularity))
                                    {
                                        curPathFunctionGroupFader.AddFunction("SIPIsolate", null, null, null, AssignerFunctionLocation.AudioServer);
                                        curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                    }
                                    else
                                    {
                                        curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                        curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                    }
                                    curPathFunctionGroupFader.AddFunction("FaderGain", null, null, null, AssignerFunctionLocation.AudioServer);
                                    // Position 4 jumps to the dim page only when the path has
                                    // talkback inject. The dim page's own position 4 always jumps
                                    // back to the gain page.
                                    if (PathRegularityConfig.HasTalkbackInject(curPathGroupSpecifier.Regularity))
                                    {
                                        curPathFunctionGroupFader.AddFunction("SelectFunctionPanelFaderDimPage", AssignerRegularity.PerConsole, 0, 0);
                                    }
                                    else
                                    {
                                        curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                    }
                                    curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                    // isPathCuttable is assigned only by the HasSolo call in the
                                    // else-if and read only inside that branch, which satisfies C#
                                    // definite assignment without an initial value.
                                    bool isPathCuttable;
                                    // Positions 6 and 7 pick a solo in priority order. Solo in
                                    // place gives CombinedSoloSIP, located Here, even when HasSolo
                                    // is also true. Otherwise a solo on a cuttable path gives
                                    // Momentary.Solo, located Here. Otherwise a solo gives plain
                                    // Solo on the audio server. A path with no solo gets two empty
                                    // slots. For example, a path with solo that is neither
                                    // cuttable nor solo-in-place gets "Solo" at AudioServer.
                                    if (PathRegularityConfig.HasSoloInPlace(curPathGroupSpecifier.Regularity))
                                    {
                                        curPathFunctionGroupFader.AddFunction("CombinedSoloSIP", null, null, null, AssignerFunctionLocation.Here);
                                        curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                    }
                                    else if (PathRegularityConfig.HasSolo(curPathGroupSpecifier.Regularity,
                                        out isPathCuttable))
                                    {
                                        if (isPathCuttable)
                                        {
                                            curPathFunctionGroupFader.AddFunction("Momentary.Solo", null, null, null, AssignerFunctionLocation.Here);
                                            curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                        }
                                        else
                                        {
                                            curPathFunctionGroupFader.AddFunction("Solo", null, null, null, AssignerFunctionLocation.AudioServer);
                                            curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                        }
                                    }
                                    else
                                    {
                                        curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                        curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                    }
                                    // FaderMute in position 8 with an empty slot after it brings
                                    // the gain page to ten entries for every non-static path.
                                    curPathFunctionGroupFader.AddFunction("FaderMute", null, null, null, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupFader.AddFunction(NoFunctionId);
                                }

                                // The dim page leaves positions 1 and 2 empty. Its position 3
                                // holds TalkbackInjectDim when the path has talkback inject and is
                                // empty otherwise.
                                var curPathFunctionGroupFaderDimPage = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Fader.Fader.Dim"));
                                curPathFunctionGroupFaderDimPage.AddFunction(faderPageTitle);
                                curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                if (PathRegularityConfig.HasTalkbackInject(curPathGroupSpecifier.Regularity))
                                {
                                    curPathFunctionGroupFaderDimPage.AddFunction("TalkbackInjectDim", null, null, null, AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                }
                                // Position 4 always selects the fader gain page, even on a path
                                // without talkback inject, whose gain page has no button leading
                                // to this page.
                                curPathFunctionGroupFaderDimPage.AddFunction("SelectFunctionPanelFaderGainPage", AssignerRegularity.PerConsole, 0, 0);
                                // Tests the same talkback flag again, so position 6 holds
                                // MomentaryTalkbackSwitch exactly when position 3 holds
                                // TalkbackInjectDim. Both branches add three entries, which keeps
                                // the page at ten.
                                if (PathRegularityConfig.HasTalkbackInject(curPathGroupSpecifier.Regularity))
                                {
                                    curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFaderDimPage.AddFunction("MomentaryTalkbackSwitch", null, null, null, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                }
                                else
                                {
                                    curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                }
                                curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                                curPathFunctionGroupFaderDimPage.AddFunction(NoFunctionId);
                            }
                        }

                        // Delay/All Pass Section
                        var curPathSectionAllPassDelayFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.AllPassDelay"));
                        // The delay/all pass section's only attached child is the shared blank
                        // subsection, added by id under "SubSection". The delay and all pass
                        // subsections are built separately, and their pages link to each other
                        // through the SelectFunctionPanelAllPassSubSection and
                        // SelectFunctionPanelDelaySubSection buttons.
                        curPathSectionAllPassDelayFunctionGroup.AddFunctionGroup("StripFPBlankFunctionsSubSection", AssignerRegularity.PerConsole, 0, 0, "SubSection");

                        // Delay
                        var curSubSectionFunctionGroupDelay = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.AllPassDelay.Delay"));
                        // A path with delay gets the full delay page. It has DelayIn in position
                        // 1, a function named by DelayTitle in position 3, and DelayModeTime and
                        // DelayModeDistance in positions 6 and 8. Other paths get the shared
                        // orange title-only page.
                        if (PathRegularityConfig.HasDelay(curPathGroupSpecifier.Regularity))
                        {
                            var curPathFunctionGroupDelay = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.AllPassDelay.Delay.Delay"));
                            curSubSectionFunctionGroupDelay.AddFunctionGroup(curPathFunctionGroupDelay);
                            curPathFunctionGroupDelay.AddFunction(CommonFunctionStore.GetDisplayFunctionId(DelayTitle, LedColourType.Orange));
                            curPathFunctionGroupDelay.AddFunction("DelayIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDelay.AddFunction(NoFunctionId);
                            curPathFunctionGroupDelay.AddFunction(DelayTitle, null, null, null, AssignerFunctionLocation.AudioServer);
                            // Position 4 jumps to the all pass subsection only when the path also
                            // has all pass, which is the case in which that subsection gets full
                            // pages instead of the title-only one.
                            if (PathRegularityConfig.HasAllPass(curPathGroupSpecifier.Regularity))
                            {
                                curPathFunctionGroupDelay.AddFunction("SelectFunctionPanelAllPassSubSection", AssignerRegularity.PerConsole, 0, 0);
                            }
                            else
                            {
                                curPathFunctionGroupDelay.AddFunction(NoFunctionId);
                            }
                            curPathFunctionGroupDelay.AddFunction(NoFunctionId);
                            curPathFunctionGroupDelay.AddFunction("DelayModeTime", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDelay.AddFunction(NoFunctionId);
                            curPathFunctionGroupDelay.AddFunction("DelayModeDistance", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDelay.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            curSubSectionFunctionGroupDelay.AddFunctionGroup(m_delayPageTitleOnlyFunctionGroup);
                        }

                        // All Pass
                        var curSubSectionFunctionGroupAllPass = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.AllPassDelay.AllPass"));
                        if (PathRegularityConfig.HasAllPass(curPathGroupSpecifier.Regularity))
                        {
                            // The Freq page is attached as "Page". The Q page built after it has
                            // the same title, buttons and entries, except that AllPassQ replaces
                            // AllPassFreq in position 3. Both pages pass 1 as that control's last
                            // argument.
                            var curPathFunctionGroupAllPass1 = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.AllPassDelay.AllPass.Freq"));
                            curSubSectionFunctionGroupAllPass.AddFunctionGroup(curPathFunctionGroupAllPass1, "Page");
                            curPathFunctionGroupAllPass1.AddFunction(CommonFunctionStore.GetDisplayFunctionId(AllPassTitle, LedColourType.Pink));
                            curPathFunctionGroupAllPass1.AddFunction("AllPassIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupAllPass1.AddFunction(NoFunctionId);
                            curPathFunctionGroupAllPass1.AddFunction("AllPassFreq", null, null, 1, AssignerFunctionLocation.AudioServer);
                            // Mirrors the delay page's button: position 4 jumps to the delay
                            // subsection only when the path also has delay.
                            if (PathRegularityConfig.HasDelay(curPathGroupSpecifier.Regularity))
                            {
                                curPathFunctionGroupAllPass1.AddFunction("SelectFunctionPanelDelaySubSection", AssignerRegularity.PerConsole, 0, 0);
                            }
                            else
                            {
                                curPathFunctionGroupAllPass1.AddFunction(NoFunctionId);
                            }
                            curPathFunctionGroupAllPass1.AddFunction(NoFunctionId);
                            curPathFunctionGroupAllPass1.AddFunction("SelectFunctionPanelAllPassFreqPage", AssignerRegularity.PerConsole, 0, 0);
                            curPathFunctionGroupAllPass1.AddFunction(NoFunctionId);
                            curPathFunctionGroupAllPass1.AddFunction("AllPassPolarity", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupAllPass1.AddFunction(NoFunctionId);
                            var curPathFunctionGroupAllPass2 = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.AllPassDelay.AllPass.Q"));
                            curPathFunctionGroupAllPass2.AddFunction(CommonFunctionStore.GetDisplayFunctionId(AllPassTitle, LedColourType.Pink));
                            curPathFunctionGroupAllPass2.AddFunction("AllPassIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupAllPass2.AddFunction(NoFunctionId);
                            curPathFunctionGroupAllPass2.AddFunction("AllPassQ", null, null, 1, AssignerFunctionLocation.AudioServer);
                            if (PathRegularityConfig.HasDelay(curPathGroupSpecifier.Regularity))
                            {
                                curPathFunctionGroupAllPass2.AddFunction("SelectFunctionPanelDelaySubSection", AssignerRegularity.PerConsole, 0, 0);
                            }
                            else
                            {
                                curPathFunctionGroupAllPass2.AddFunction(NoFunctionId);
                            }
                            curPathFunctionGroupAllPass2.AddFunction(NoFunctionId);
                            // The Q page repeats the Freq page's position-6 selector and polarity
                            // button, so the two pages keep identical buttons in identical
                            // positions.
                            curPathFunctionGroupAllPass2.AddFunction("SelectFunctionPanelAllPassFreqPage", AssignerRegularity.PerConsole, 0, 0);
                            curPathFunctionGroupAllPass2.AddFunction(NoFunctionId);
                            curPathFunctionGroupAllPass2.AddFunction("AllPassPolarity", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupAllPass2.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            curSubSectionFunctionGroupAllPass.AddFunctionGroup(m_allPassPageTitleOnlyFunctionGroup);
                        }

                        // EQ
                        var curPathSectionEqFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.EQ"));
                        // The EQ section's attached child is the filters subsection, under
                        // "SubSection". The band subsections built next are reached through the
                        // buttons in position 4, which form the cycle Filters → Band1 → Band2 →
                        // Band3 → Band4 → Filters.
                        var curSubSectionFunctionGroupFilters = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.EQ.Filters"));
                        curPathSectionEqFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupFilters, "SubSection");

                        // Filters
                        {
                            // The title and button ids are created once and shared by the HPF and
                            // LPF pages, so the two pages keep the same buttons in positions 4, 6
                            // and 8.
                            FunctionId filtersEqPageTitle, filtersEqPageBand1Button, filtersEqPageHpfButton, filtersEqPageLpfButton;

                            if (PathRegularityConfig.HasEQ(curPathGroupSpecifier.Regularity))
                            {
                                filtersEqPageTitle = CommonFunctionStore.GetDisplayFunctionId(FiltersTitle, LedColourType.Cyan);
                                filtersEqPageBand1Button = new FunctionId("SelectFunctionPanelEQBand1SubSection", AssignerRegularity.PerConsole, 0, 0);
                                filtersEqPageHpfButton = new FunctionId("SelectFunctionPanelEQFiltersHPFPage", AssignerRegularity.PerConsole, 0, 0);
                                filtersEqPageLpfButton = new FunctionId("SelectFunctionPanelEQFiltersLPFPage", AssignerRegularity.PerConsole, 0, 0);

                                // The HPF page is attached as "Page". The LPF page differs from it
                                // only in FilterFreq's last argument, which is 1 here and 2 there.
                                var curPathFunctionGroupFilters1 = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.EQ.Filters.HPF"));
                                curSubSectionFunctionGroupFilters.AddFunctionGroup(curPathFunctionGroupFilters1, "Page");
                                {
                                    curPathFunctionGroupFilters1.AddFunction(filtersEqPageTitle);
                                    curPathFunctionGroupFilters1.AddFunction("FilterIn", null, null, null, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupFilters1.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFilters1.AddFunction("FilterFreq", null, null, 1, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupFilters1.AddFunction(filtersEqPageBand1Button);
                                    curPathFunctionGroupFilters1.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFilters1.AddFunction(filtersEqPageHpfButton);
                                    curPathFunctionGroupFilters1.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFilters1.AddFunction(filtersEqPageLpfButton);
                                    curPathFunctionGroupFilters1.AddFunction(NoFunctionId);
                                }

                                var curPathFunctionGroupFilters2 = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.EQ.Filters.LPF"));
                                {
                                    curPathFunctionGroupFilters2.AddFunction(filtersEqPageTitle);
                                    curPathFunctionGroupFilters2.AddFunction("FilterIn", null, null, null, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupFilters2.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFilters2.AddFunction("FilterFreq", null, null, 2, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupFilters2.AddFunction(filtersEqPageBand1Button);
                                    curPathFunctionGroupFilters2.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFilters2.AddFunction(filtersEqPageHpfButton);
                                    curPathFunctionGroupFilters2.AddFunction(NoFunctionId);
                                    curPathFunctionGroupFilters2.AddFunction(filtersEqPageLpfButton);
                                    curPathFunctionGroupFilters2.AddFunction(NoFunctionId);
                                }
                            }
                            else
                            {
                                // Without EQ, the filters subsection gets the cyan "Filters"
                                // title-only page, and each band subsection gets the yellow "EQ"
                                // one.
                                curSubSectionFunctionGroupFilters.AddFunctionGroup(m_filtersPageTitleOnlyFunctionGroup);
                            }
                        }

                        // Bands
                        for (int curBandIndex = 1; curBandIndex <= 4; curBandIndex++)
                        {
                            var curSubSectionFunctionGroupBand = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.EQ.Band" + curBandIndex.ToString()));
                            if (PathRegularityConfig.HasEQ(curPathGroupSpecifier.Regularity))
                            {
                                FunctionId curEqPageTitle, curEqPageBandNButton, curEqPageBandFreqButton, curEqPageGainButton;
                                FunctionGroup curBandEqFunctionGroup;

                                // The title includes the band number, so the four bands show "EQ
                                // 1" to "EQ 4" in yellow.
                                curEqPageTitle = CommonFunctionStore.GetDisplayFunctionId("EQ " + curBandIndex.ToString(), LedColourType.Yellow);
                                // The next-band button for bands 1 to 3 is
                                // "SelectFunctionPanelEQBand" plus index + 1 plus "SubSection";
                                // band 2, for example, gives
                                // "SelectFunctionPanelEQBand3SubSection". Band 4 gives
                                // "SelectFunctionPanelEQFiltersSubSection", which closes the cycle
                                // that the filters pages open with their Band1 button.
                                curEqPageBandNButton = new FunctionId((curBandIndex != 4 ? "SelectFunctionPanelEQBand" + (curBandIndex + 1).ToString() : "SelectFunctionPanelEQFilters") + "SubSection", AssignerRegularity.PerConsole, 0, 0);
                                curEqPageBandFreqButton = new FunctionId("SelectFunctionPanelEQBandFreqPage", AssignerRegularity.PerConsole, 0, 0);
                                curEqPageGainButton = new FunctionId("SelectFunctionPanelEQBandGainPage", AssignerRegularity.PerConsole, 0, 0);

                                curBandEqFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.EQ.Band" + curBandIndex.ToString() + ".Gain"));
                                curSubSectionFunctionGroupBand.AddFunctionGroup(curBandEqFunctionGroup, "Page");
                                {
                                    curBandEqFunctionGroup.AddFunction(curEqPageTitle);
                                    curBandEqFunctionGroup.AddFunction("EQIn", null, null, null, AssignerFunctionLocation.AudioServer);
                                    curBandEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandEqFunctionGroup.AddFunction("EQGain", null, null, curBandIndex, AssignerFunctionLocation.AudioServer);
                                    curBandEqFunctionGroup.AddFunction(curEqPageBandNButton);
                                    curBandEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandEqFunctionGroup.AddFunction(curEqPageBandFreqButton);
                                    curBandEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandEqFunctionGroup.AddFunction(curEqPageGainButton);
                                    curBandEqFunctionGroup.AddFunction(NoFunctionId);
                                }

                                var curBandFreqEqFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.EQ.Band" + curBandIndex.ToString() + ".Freq"));
                                {
                                    curBandFreqEqFunctionGroup.AddFunction(curEqPageTitle);
                                    curBandFreqEqFunctionGroup.AddFunction("EQIn", null, null, null, AssignerFunctionLocation.AudioServer);
                                    curBandFreqEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandFreqEqFunctionGroup.AddFunction("EQFreq", null, null, curBandIndex, AssignerFunctionLocation.AudioServer);
                                    curBandFreqEqFunctionGroup.AddFunction(curEqPageBandNButton);
                                    curBandFreqEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandFreqEqFunctionGroup.AddFunction(curEqPageBandFreqButton);
                                    curBandFreqEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandFreqEqFunctionGroup.AddFunction(curEqPageGainButton);
                                    curBandFreqEqFunctionGroup.AddFunction(NoFunctionId);
                                }

                                var curBandQEqFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.EQ.Band" + curBandIndex.ToString() + ".Q"));
                                {
                                    curBandQEqFunctionGroup.AddFunction(curEqPageTitle);
                                    curBandQEqFunctionGroup.AddFunction("EQIn", null, null, null, AssignerFunctionLocation.AudioServer);
                                    curBandQEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandQEqFunctionGroup.AddFunction("EQQ", null, null, curBandIndex, AssignerFunctionLocation.AudioServer);
                                    curBandQEqFunctionGroup.AddFunction(curEqPageBandNButton);
                                    curBandQEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandQEqFunctionGroup.AddFunction(curEqPageBandFreqButton);
                                    curBandQEqFunctionGroup.AddFunction(NoFunctionId);
                                    curBandQEqFunctionGroup.AddFunction(curEqPageGainButton);
                                    curBandQEqFunctionGroup.AddFunction(NoFunctionId);
                                }
                            }
                            else
                            {
                                // Without EQ, each of the four band subsections gets the same
                                // shared title-only group.
                                curSubSectionFunctionGroupBand.AddFunctionGroup(m_eqPageTitleOnlyFunctionGroup);
                            }
                        }

                        // Dynamics
                        var curPathSectionDynamicsFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Dynamics"));

                        // Comp
                        var curSubSectionFunctionGroupComp = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Dynamics.Comp"));
                        // The comp subsection is attached to the dynamics section as "SubSection".
                        // The gate subsection built next is linked from the comp pages by the
                        // button in position 4.
                        curPathSectionDynamicsFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupComp, "SubSection");
                        // With dynamics, three comp pages (Threshold, Ratio and MakeUp) share a
                        // title and the buttons in positions 4 (gate subsection), 6 (threshold
                        // page) and 8 (ratio page). They differ only in position 3, and only
                        // Threshold is attached as "Page".
                        if (PathRegularityConfig.HasDynamics(curPathGroupSpecifier.Regularity))
                        {
                            var curDynamicsCompPageTitle = CommonFunctionStore.GetDisplayFunctionId(CompTitle, LedColourType.Green);
                            var curDynamicsGatePageButton = new FunctionId("SelectFunctionPanelDynamicsGateSubSection", AssignerRegularity.PerConsole, 0, 0);
                            var curCompThresholdButton = new FunctionId("SelectFunctionPanelDynamicsCompThresholdPage", AssignerRegularity.PerConsole, 0, 0);
                            var curCompRatioButton = new FunctionId("SelectFunctionPanelDynamicsCompRatioPage", AssignerRegularity.PerConsole, 0, 0);

                            var curPathFunctionGroupDynamics1 = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Dynamics.Comp.Threshold"));
                            curSubSectionFunctionGroupComp.AddFunctionGroup(curPathFunctionGroupDynamics1, "Page");
                            curPathFunctionGroupDynamics1.AddFunction(curDynamicsCompPageTitle);
                            curPathFunctionGroupDynamics1.AddFunction("CompIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamics1.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics1.AddFunction("CompThreshold", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamics1.AddFunction(curDynamicsGatePageButton);
                            curPathFunctionGroupDynamics1.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics1.AddFunction(curCompThresholdButton);
                            curPathFunctionGroupDynamics1.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics1.AddFunction(curCompRatioButton);
                            curPathFunctionGroupDynamics1.AddFunction(NoFunctionId);

                            var curPathFunctionGroupDynamics2 = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Dynamics.Comp.Ratio"));
                            curPathFunctionGroupDynamics2.AddFunction(curDynamicsCompPageTitle);
                            curPathFunctionGroupDynamics2.AddFunction("CompIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamics2.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics2.AddFunction("CompRatio", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamics2.AddFunction(curDynamicsGatePageButton);
                            curPathFunctionGroupDynamics2.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics2.AddFunction(curCompThresholdButton);
                            curPathFunctionGroupDynamics2.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics2.AddFunction(curCompRatioButton);
                            curPathFunctionGroupDynamics2.AddFunction(NoFunctionId);

                            var curPathFunctionGroupDynamics3 = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Dynamics.Comp.MakeUp"));
                            curPathFunctionGroupDynamics3.AddFunction(curDynamicsCompPageTitle);
                            curPathFunctionGroupDynamics3.AddFunction("CompIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamics3.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics3.AddFunction("CompMakeupGain", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamics3.AddFunction(curDynamicsGatePageButton);
                            curPathFunctionGroupDynamics3.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics3.AddFunction(curCompThresholdButton);
                            curPathFunctionGroupDynamics3.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamics3.AddFunction(curCompRatioButton);
                            curPathFunctionGroupDynamics3.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            curSubSectionFunctionGroupComp.AddFunctionGroup(m_compPageTitleOnlyFunctionGroup);
                        }

                        // Gate
                        var curSubSectionFunctionGroupGate = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Dynamics.Gate"));
                        // Gate mirrors comp with two pages, Threshold attached as "Page" and
                        // Range. Position 4 on both pages jumps back to the comp subsection, and
                        // positions 6 and 8 select the threshold or range page.
                        if (PathRegularityConfig.HasDynamics(curPathGroupSpecifier.Regularity))
                        {
                            FunctionId curDynamicsGatePageTitle, curDynamicsCompPageButton, curGateThresholdButton, curGateRangeButton;
                            FunctionGroup curPathFunctionGroupDynamicsGateThreshold, curPathFunctionGroupDynamicsGateRange;

                            curDynamicsGatePageTitle = CommonFunctionStore.GetDisplayFunctionId(GateTitle, LedColourType.Orange);
                            curDynamicsCompPageButton = new FunctionId("SelectFunctionPanelDynamicsCompSubSection", AssignerRegularity.PerConsole, 0, 0);
                            curGateThresholdButton = new FunctionId("SelectFunctionPanelDynamicsGateThresholdPage", AssignerRegularity.PerConsole, 0, 0);
                            curGateRangeButton = new FunctionId("SelectFunctionPanelDynamicsGateRangePage", AssignerRegularity.PerConsole, 0, 0);

                            curPathFunctionGroupDynamicsGateThreshold = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Dynamics.Gate.Threshold"));
                            curSubSectionFunctionGroupGate.AddFunctionGroup(curPathFunctionGroupDynamicsGateThreshold, "Page");
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(curDynamicsGatePageTitle);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction("GateIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction("GateThreshold", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(curDynamicsCompPageButton);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(curGateThresholdButton);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(curGateRangeButton);
                            curPathFunctionGroupDynamicsGateThreshold.AddFunction(NoFunctionId);

                            curPathFunctionGroupDynamicsGateRange = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Dynamics.Gate.Range"));
                            curPathFunctionGroupDynamicsGateRange.AddFunction(curDynamicsGatePageTitle);
                            curPathFunctionGroupDynamicsGateRange.AddFunction("GateIn", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamicsGateRange.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamicsGateRange.AddFunction("GateRange", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupDynamicsGateRange.AddFunction(curDynamicsCompPageButton);
                            curPathFunctionGroupDynamicsGateRange.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamicsGateRange.AddFunction(curGateThresholdButton);
                            curPathFunctionGroupDynamicsGateRange.AddFunction(NoFunctionId);
                            curPathFunctionGroupDynamicsGateRange.AddFunction(curGateRangeButton);
                            curPathFunctionGroupDynamicsGateRange.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            curSubSectionFunctionGroupGate.AddFunctionGroup(m_gatePageTitleOnlyFunctionGroup);
                        }

                        // Panner Section
                        var curPathSectionPannerFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Panner"));
                        // A path with pan gets two subsections of three pages each. LeftRightDiv
                        // is attached to the panner section as "SubSection". FrontRearLFE is
                        // linked from LeftRightDiv's pages by their position-4 button.
                        if (PathRegularityConfig.HasPan(curPathGroupSpecifier.Regularity))
                        {
                            var curPannerFunctionGroupTitle = CommonFunctionStore.GetDisplayFunctionId(PannerTitle, LedColourType.Blue);

                            var curSubSectionFunctionGroupLeftRightDiv = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Panner.LeftRightDiv"));
                            curPathSectionPannerFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupLeftRightDiv, "SubSection");
                            {
                                // A blank page is added under "Page", so this subsection's named
                                // page is blank rather than one of the three pan pages built next.
                                curSubSectionFunctionGroupLeftRightDiv.AddBlankFunctionGroup("Page");

                                // Each pan page puts its own name's function in position 3, so the
                                // loop variable serves as both the id suffix and the control.
                                // Positions 1, 6 and 8 select the divergence, left-right and width
                                // pages, and position 4 switches to the FrontRearLFE subsection.
                                // These buttons are identical on all three pages.
                                foreach (var curGainGroup in new[] { "PanDivergence", "PanLeftRight", "PanWidth" })
                                {
                                    var curPathFunctionGroupPanner = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Panner.Panner." + curGainGroup));
                                    curPathFunctionGroupPanner.AddFunction(curPannerFunctionGroupTitle);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelPannerDivergencePage", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                    curPathFunctionGroupPanner.AddFunction(curGainGroup, null, null, null, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelFrontRearLFESubSection", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelPannerLeftRightPage", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelPannerWidthPage", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                }
                            }

                            // FrontRearLFE has its own blank "Page" and LFE, front-rear and depth
                            // pages. Position 1 selects the LFE page, 6 the front-rear page, 8 the
                            // depth page, and 4 switches back to LeftRightDiv.
                            var curSubSectionFunctionGroupFrontRearLFE = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Panner.FrontRearLFE"));
                            curSubSectionFunctionGroupFrontRearLFE.AddBlankFunctionGroup("Page");
                            {
                                foreach (var curGainGroup in new[] { "PanLFEGain", "PanFrontRear", "PanDepth" })
                                {
                                    var curPathFunctionGroupPanner = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Panner.Panner." + curGainGroup));
                                    curPathFunctionGroupPanner.AddFunction(curPannerFunctionGroupTitle);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelPannerLfePage", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                    curPathFunctionGroupPanner.AddFunction(curGainGroup, null, null, null, AssignerFunctionLocation.AudioServer);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelLeftRightDivSubSection", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelPannerFrontRearPage", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                    curPathFunctionGroupPanner.AddFunction("SelectFunctionPanelPannerDepthPage", AssignerRegularity.PerConsole, 0, 0);
                                    curPathFunctionGroupPanner.AddFunction(NoFunctionId);
                                }
                            }
                        }
                        else
                        {
                            // Without pan, a single "StripFPSubSection.Panner.Panner" subsection
                            // holds the shared blue title-only page. This id exists only on this
                            // branch.
                            var curSubSectionFunctionGroupFrontPanner = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Panner.Panner"));
                            curPathSectionPannerFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupFrontPanner);
                            curSubSectionFunctionGroupFrontPanner.AddFunctionGroup(m_pannerPageTitleOnlyFunctionGroup);
                        }

                        // Insert A
                        var curPathSectionInsertAFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.InsertA"));
                        var curSubSectionFunctionGroupInsertA = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.InsertA.InsertA"));
                        curPathSectionInsertAFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupInsertA);
                        // HasTwoInserts gates both Insert A and Insert B. The full page has the
                        // title in position 0 and InsertInA in position 1. ScrollRoutes is in
                        // position 3 with a "Scroll" display in position 5. Position 6 holds
                        // SelectInsertRouting with 1 and a "Send" display after it, and position 8
                        // holds SelectInsertRouting with 2 and a "Return" display after it.
                        if (PathRegularityConfig.HasTwoInserts(curPathGroupSpecifier.Regularity))
                        {
                            var curPathFunctionGroupInsert = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.InsertA.InsertA.InsertA"));
                            curSubSectionFunctionGroupInsertA.AddFunctionGroup(curPathFunctionGroupInsert);
                            curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId(InsertATitle, LedColourType.Red));
                            curPathFunctionGroupInsert.AddFunction("InsertInA", null, null, null, AssignerFunctionLocation.AudioServer);
                            curPathFunctionGroupInsert.AddFunction(NoFunctionId);
                            // ScrollRoutes is added without a location argument, unlike the
                            // insert-in function, so its location is whatever AddFunction's
                            // default gives.
                            curPathFunctionGroupInsert.AddFunction("ScrollRoutes", null, null, null);
                            curPathFunctionGroupInsert.AddFunction(NoFunctionId);
                            curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Scroll", LedColourType.White));
                            curPathFunctionGroupInsert.AddFunction("SelectInsertRouting", AssignerRegularity.PerConsole, 0, 1);
                            curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Send", LedColourType.White));
                            curPathFunctionGroupInsert.AddFunction("SelectInsertRouting", AssignerRegularity.PerConsole, 0, 2);
                            curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Return", LedColourType.White));
                        }
                        else
                        {
                            curSubSectionFunctionGroupInsertA.AddFunctionGroup(m_insertAPageTitleOnlyFunctionGroup);
                        }

                        // Insert B
                        var curPathSectionInsertBFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.InsertB"));
                        {
                            var curSubSectionFunctionGroupInsertB = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.InsertB.InsertB"));
                            curPathSectionInsertBFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupInsertB);
                            // Insert B mirrors Insert A with InsertInB and its own light green
                            // title. The SelectInsertRouting arguments 1 and 2 are the same on
                            // both pages.
                            if (PathRegularityConfig.HasTwoInserts(curPathGroupSpecifier.Regularity))
                            {
                                var curPathFunctionGroupInsert = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.InsertB.InsertB.InsertB"));
                                curSubSectionFunctionGroupInsertB.AddFunctionGroup(curPathFunctionGroupInsert);
                                curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId(InsertBTitle, LedColourType.LightGreen));
                                curPathFunctionGroupInsert.AddFunction("InsertInB", null, null, null, AssignerFunctionLocation.AudioServer);
                                curPathFunctionGroupInsert.AddFunction(NoFunctionId);
                                curPathFunctionGroupInsert.AddFunction("ScrollRoutes", null, null, null);
                                curPathFunctionGroupInsert.AddFunction(NoFunctionId);
                                curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Scroll", LedColourType.White));
                                curPathFunctionGroupInsert.AddFunction("SelectInsertRouting", AssignerRegularity.PerConsole, 0, 1);
                                curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Send", LedColourType.White));
                                curPathFunctionGroupInsert.AddFunction("SelectInsertRouting", AssignerRegularity.PerConsole, 0, 2);
                                curPathFunctionGroupInsert.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Return", LedColourType.White));
                            }
                            else
                            {
                                curSubSectionFunctionGroupInsertB.AddFunctionGroup(m_insertBPageTitleOnlyFunctionGroup);
                            }
                        }

                        // Inputs
                        FunctionGroup curSubSectionFunctionGroupInput, curPathSectionInputFunctionGroup;
                        {
                            // Each flag is read once per path. Some are combined: pathCanMonitor
                            // is single trim, dual input or polarity invert; pathHasGain is
                            // standard input or dual input; pathHasRouting is routable A/B inputs
                            // or a routable output. For example, a path with only a standard input
                            // gets pathHasGain true and pathCanMonitor false.
                            bool pathHasTrimSingle = PathRegularityConfig.HasSingleTrim(curPathGroupSpecifier.Regularity);
                            bool pathHasTrimMulti = PathRegularityConfig.HasStandardInput(curPathGroupSpecifier.Regularity);
                            bool pathHasTrimDual = PathRegularityConfig.HasDoubleInput(curPathGroupSpecifier.Regularity);
                            bool pathHasPolarityInvert = PathRegularityConfig.HasPolarityInvert(curPathGroupSpecifier.Regularity);
                            bool pathHasRoutableInputAB = PathRegularityConfig.HasRoutableABInputs(curPathGroupSpecifier.Regularity);
                            bool pathHasRoutableOutput = PathRegularityConfig.HasRoutableOutput(curPathGroupSpecifier.Regularity);
                            bool pathHasStandardSolo = PathRegularityConfig.HasSolo(curPathGroupSpecifier.Regularity);
                            bool pathCanMonitor = pathHasTrimSingle || pathHasTrimDual || pathHasPolarityInvert;
                            bool pathHasGain = pathHasTrimMulti || pathHasTrimDual;
                            bool pathHasRouting = pathHasRoutableInputAB || pathHasRoutableOutput;

                            curPathSectionInputFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Input"));
                            curSubSectionFunctionGroupInput = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Input.Input"));
                            curPathSectionInputFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupInput);
                            {
                                // Both trim indices are built even for single-input paths. Each
                                // path therefore gets Trim1, Trim2, Line1, Line2, Routes1 and
                                // Routes2 pages, and only Trim1 is attached as "Page".
                                for (int curTrimIndex = 1; curTrimIndex <= 2; curTrimIndex++)
                                {
                                    var curPathFunctionGroupInputN = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Input.Input.Trim" + curTrimIndex));
                                    if (curTrimIndex == 1)
                                    {
                                        curSubSectionFunctionGroupInput.AddFunctionGroup(curPathFunctionGroupInputN, "Page");
                                    }
                                    // For a dual-input path, the title is "Input A" on index 1 and
                                    // "Input B" on index 2. Every other path shows "Input" on both
                                    // indices.
                                    curPathFunctionGroupInputN.AddFunction(CommonFunctionStore.GetDisplayFunctionId(pathHasTrimDual ? (curTrimIndex == 1 ? InputATitle : InputBTitle) : InputTitle, LedColourType.Blue));
                                    curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    // Position 3 prefers the single trim, which takes no index. A
                                    // dual-input path instead gets MultiInputTrim with the trim
                                    // index. Any other path gets an empty slot.
                                    if (pathHasTrimSingle)
                                    {
                                        curPathFunctionGroupInputN.AddFunction("Trim", null, null, null, AssignerFunctionLocation.AudioServer);
                                    }
                                    else if (pathHasTrimDual)
                                    {
                                        curPathFunctionGroupInputN.AddFunction("MultiInputTrim", null, null, curTrimIndex, AssignerFunctionLocation.AudioServer);
                                    }
                                    else
                                    {
                                        curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    }
                                    // Position 4 on a path with gain jumps to
                                    // "SelectStripInputAGain" on index 1 or
                                    // "SelectStripInputBGain" on index 2. Failing that, a routable
                                    // path jumps to "SelectFunctionPanelInputRoutesPage1" or
                                    // "SelectFunctionPanelInputRoutesPage2". Otherwise the slot is
                                    // empty.
                                    if (pathHasGain)
                                    {
                                        curPathFunctionGroupInputN.AddFunction("SelectStripInput" + (curTrimIndex == 1 ? "A" : "B") + "Gain", AssignerRegularity.PerConsole, 0, 0);
                                    }
                                    else if (pathHasRouting)
                                    {
                                        curPathFunctionGroupInputN.AddFunction("SelectFunctionPanelInputRoutesPage" + curTrimIndex, AssignerRegularity.PerConsole, 0, 0);
                                    }
                                    else
                                    {
                                        curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    }
                                    curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    // Position 6 holds a momentary pre-trim solo only when the
                                    // path has standard solo and either a single trim (no index)
                                    // or dual input (trim index passed).
                                    if (pathHasStandardSolo && pathHasTrimSingle)
                                    {
                                        curPathFunctionGroupInputN.AddFunction("MomentaryPreTrimSolo", null, null, null, AssignerFunctionLocation.AudioServer);
                                    }
                                    else if (pathHasStandardSolo && pathHasTrimDual)
                                    {
                                        curPathFunctionGroupInputN.AddFunction("MomentaryPreTrimSolo", null, null, curTrimIndex, AssignerFunctionLocation.AudioServer);
                                    }
                                    else
                                    {
                                        curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    }
                                    curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    // Position 8 holds input polarity. It gets the trim index on a
                                    // dual-input path and no index otherwise.
                                    if (pathHasPolarityInvert)
                                    {
                                        if (pathHasTrimDual)
                                        {
                                            curPathFunctionGroupInputN.AddFunction("InputPolarity", null, null, curTrimIndex, AssignerFunctionLocation.AudioServer);
                                        }
                                        else
                                        {
                                            curPathFunctionGroupInputN.AddFunction("InputPolarity", null, null, null, AssignerFunctionLocation.AudioServer);
                                        }
                                    }
                                    else
                                    {
                                        curPathFunctionGroupInputN.AddFunction(NoFunctionId);
                                    }
                                    curPathFunctionGroupInputN.AddFunction(NoFunctionId);

                                    // The line page for this trim index uses the same title text
                                    // as the trim page, in InputIoSourceControlColour.
                                    var curSlectionPageFunctionGroupInput = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Input.Input.Line" + curTrimIndex));
                                    curSlectionPageFunctionGroupInput.AddFunction(CommonFunctionStore.GetDisplayFunctionId(pathHasTrimDual ? (curTrimIndex == 1 ? InputATitle : InputBTitle) : InputTitle, InputIoSourceControlColour));
                                    // Positions 1, 3, 6 and 8 hold PhantomPower, ActiveGain, HpfIn
                                    // and ActivePad. Each test checks standard input before dual
                                    // input, so a path that reports both uses the unindexed form.
                                    if (pathHasTrimMulti)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("PhantomPower", null, null, null, AssignerFunctionLocation.AudioServer);
                                    }
                                    else if (pathHasTrimDual)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("PhantomPower", null, null, curTrimIndex, AssignerFunctionLocation.AudioServer);
                                    }
                                    else
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    }
                                    curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    if (pathHasTrimMulti)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("ActiveGain", null, null, null, AssignerFunctionLocation.AudioServer);
                                    }
                                    else if (pathHasTrimDual)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("ActiveGain", null, null, curTrimIndex, AssignerFunctionLocation.AudioServer);
                                    }
                                    else
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    }
                                    // Position 4 on a routable path jumps to this index's routes
                                    // page. Failing that, a path that can monitor jumps to the
                                    // other input's trim page: index 1 gives
                                    // "SelectStripInputBTrim" and index 2 gives
                                    // "SelectStripInputATrim".
                                    if (pathHasRouting)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("SelectFunctionPanelInputRoutesPage" + curTrimIndex, AssignerRegularity.PerConsole, 0, 0);
                                    }
                                    else if (pathCanMonitor)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("SelectStripInput" + (curTrimIndex == 1 ? "B" : "A") + "Trim", AssignerRegularity.PerConsole, 0, 0);
                                    }
                                    else
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    }
                                    curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    if (pathHasTrimMulti)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("HpfIn", null, null, null, AssignerFunctionLocation.AudioServer);
                                    }
                                    else if (pathHasTrimDual)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("HpfIn", null, null, curTrimIndex, AssignerFunctionLocation.AudioServer);
                                    }
                                    else
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    }
                                    curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    if (pathHasTrimMulti)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("ActivePad", null, null, null, AssignerFunctionLocation.AudioServer);
                                    }
                                    else if (pathHasTrimDual)
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction("ActivePad", null, null, curTrimIndex, AssignerFunctionLocation.AudioServer);
                                    }
                                    else
                                    {
                                        curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);
                                    }
                                    curSlectionPageFunctionGroupInput.AddFunction(NoFunctionId);

                                    // The routes page shows its routing entries only on a routable
                                    // path. SelectRouting with 3 and an "Output" label go in
                                    // positions 1 and 2, ScrollRoutes in position 3 and "Scroll"
                                    // in position 5. Paths with A/B inputs also get SelectRouting
                                    // 1 "Ip A" in positions 6 and 7 and SelectRouting 2 "Ip B" in
                                    // positions 8 and 9.
                                    var curPathFunctionGroupInputRouting = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Input.Input.Routes" + curTrimIndex));
                                    {
                                        curPathFunctionGroupInputRouting.AddFunction(CommonFunctionStore.GetDisplayFunctionId(RoutesTitle, LedColourType.Yellow));
                                        if (pathHasRoutableInputAB || pathHasRoutableOutput)
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction("SelectRouting", AssignerRegularity.PerConsole, 0, 3);
                                            curPathFunctionGroupInputRouting.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Output", LedColourType.White));
                                        }
                                        else
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                        }
                                        if (pathHasRoutableInputAB || pathHasRoutableOutput)
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction("ScrollRoutes", null, null, null);
                                        }
                                        else
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                        }
                                        // Position 4 prefers the other input's trim page and then
                                        // the other input's gain page. For example, index 2 on a
                                        // path with gain that cannot monitor gives
                                        // "SelectStripInputAGain".
                                        if (pathCanMonitor)
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction("SelectStripInput" + (curTrimIndex == 1 ? "B" : "A") + "Trim", AssignerRegularity.PerConsole, 0, 0);
                                        }
                                        else if (pathHasGain)
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction("SelectStripInput" + (curTrimIndex == 1 ? "B" : "A") + "Gain", AssignerRegularity.PerConsole, 0, 0);
                                        }
                                        else
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                        }
                                        if (pathHasRoutableInputAB || pathHasRoutableOutput)
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Scroll", LedColourType.White));
                                        }
                                        else
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                        }
                                        if (pathHasRoutableInputAB)
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction("SelectRouting", AssignerRegularity.PerConsole, 0, 1);
                                            curPathFunctionGroupInputRouting.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Ip A", LedColourType.White));
                                        }
                                        else
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                        }
                                        if (pathHasRoutableInputAB)
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction("SelectRouting", AssignerRegularity.PerConsole, 0, 2);
                                            curPathFunctionGroupInputRouting.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Ip B", LedColourType.White));
                                        }
                                        else
                                        {
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                            curPathFunctionGroupInputRouting.AddFunction(NoFunctionId);
                                        }
                                    }
                                }
                            }
                        }

                        // VCA
                        var curPathSectionVcaFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.VCA"));
                        {
                            // One VCA subsection per path with a single page. The page is a
                            // BusPageFunctionGroup paged by the shared VcaSinglePagingFunction
                            // whether or not the path is controlled by VCAs.
                            var curSubSectionFunctionGroupVca = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.VCA.VCA"));
                            curPathSectionVcaFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupVca);
                            {
                                // The id ends in "VCA" when the path is controlled by VCAs and in
                                // "TitleOnly" otherwise. ControlledByVcas is checked again for
                                // position 1, so FaderGrouping appears exactly on the "VCA"
                                // variant.
                                var curPathFunctionGroupVca = new BusPageFunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.VCA.VCA." + (PathRegularityConfig.ControlledByVcas(curPathGroupSpecifier.Regularity) ? "VCA" : "TitleOnly")), GroupSharedFunctions.VcaSinglePagingFunction);
                                curSubSectionFunctionGroupVca.AddFunctionGroup(curPathFunctionGroupVca);

                                curPathFunctionGroupVca.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, null, AssignerFunctionLocation.AudioServer);
                                if (PathRegularityConfig.ControlledByVcas(curPathGroupSpecifier.Regularity))
                                {
                                    curPathFunctionGroupVca.AddFunction("FaderGrouping", null, null, -1, AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    curPathFunctionGroupVca.AddFunction(NoFunctionId);
                                }
                                curPathFunctionGroupVca.AddFunction(NoFunctionId);
                                // Position 3 holds a yellow colour function rather than a control,
                                // followed by six empty slots, for a total of ten entries.
                                curPathFunctionGroupVca.AddFunction(GetColourFunctionId(LedColourType.Yellow));
                                curPathFunctionGroupVca.AddFunction(NoFunctionId);
                                curPathFunctionGroupVca.AddFunction(NoFunctionId);
                                curPathFunctionGroupVca.AddFunction(NoFunctionId);
                                curPathFunctionGroupVca.AddFunction(NoFunctionId);
                                curPathFunctionGroupVca.AddFunction(NoFunctionId);
                                curPathFunctionGroupVca.AddFunction(NoFunctionId);
                            }
                        }

                        // MG
                        var curPathSectionMgFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.MG"));
                        {
                            var curSubSectionFunctionGroupMg = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.MG.MG"));
                            curPathSectionMgFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupMg);
                            {
                                // The mute group page is paged by the shared
                                // MuteGroupSinglePagingFunction and attached as "Page". Position 0
                                // holds MuteGroupIndexFormat, position 1 holds MuteGrouping when
                                // the path is controlled by mute groups, and position 6 holds
                                // FaderSafe when the path has mute safe.
                                var curPathFunctionGroupMg = new BusPageFunctionGroup(
                                    curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.MG.MG.MG"),
                                    GroupSharedFunctions.MuteGroupSinglePagingFunction
                                );
                                curSubSectionFunctionGroupMg.AddFunctionGroup(curPathFunctionGroupMg, "Page");

                                curPathFunctionGroupMg.AddFunction("MuteGroupIndexFormat", AssignerRegularity.PerConsole, 0, -1);
                                if (PathRegularityConfig.ControlledByMuteGroups(curPathGroupSpecifier.Regularity))
                                {
                                    curPathFunctionGroupMg.AddFunction("MuteGrouping", null, null, -1, AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                }
                                curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                if (PathRegularityConfig.HasMuteSafe(curPathGroupSpecifier.Regularity))
                                {
                                    curPathFunctionGroupMg.AddFunction("FaderSafe", null, null, null, AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                }
                                curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                curPathFunctionGroupMg.AddFunction(NoFunctionId);
                                curPathFunctionGroupMg.AddFunction(NoFunctionId);

                                // The "Mute Safe" page repeats the HasMuteSafe test, so FaderSafe
                                // sits in position 6 on this page and on the mute group page for
                                // the same paths.
                                var curPathFunctionGroupMgSafePage = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.MG.MG.Safe"));
                                curPathFunctionGroupMgSafePage.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Mute Safe", LedColourType.LightGreen));
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                if (PathRegularityConfig.HasMuteSafe(curPathGroupSpecifier.Regularity))
                                {
                                    curPathFunctionGroupMgSafePage.AddFunction("FaderSafe", null, null, null, AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                }
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                                curPathFunctionGroupMgSafePage.AddFunction(NoFunctionId);
                            }
                        }

                        // Config
                        var curPathSectionConfigFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.Config"));
                        {
                            // The config page has a cyan "Config" title and, for a path with
                            // snapshot protect, PressHold.PathSnapshotProtect in position 1. The
                            // other eight slots are empty.
                            var curSubSectionFunctionGroupConfig = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.Config.Config"));
                            {
                                var curPageFunctionGroupConfig = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.Config.Config.Config"));
                                curPathSectionConfigFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupConfig);
                                curPageFunctionGroupConfig.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Config", LedColourType.Cyan));
                                if (PathRegularityConfig.HasSnapshotProtect(curPathGroupSpecifier.Regularity))
                                {
                                    curPageFunctionGroupConfig.AddFunction("PressHold.PathSnapshotProtect", null, null, null, AssignerFunctionLocation.AudioServer);
                                }
                                else
                                {
                                    curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                }
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curPageFunctionGroupConfig.AddFunction(NoFunctionId);
                                curSubSectionFunctionGroupConfig.AddFunctionGroup(curPageFunctionGroupConfig);
                            }
                        }

                        // External Control
                        var curPathSectionExternalControlFunctionGroup = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection.ExternalControl"));
                        {
                            // The external control page holds only a cyan title and nine empty
                            // slots for every non-static path.
                            var curSubSectionFunctionGroupExternalControl = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection.ExternalControl.ExternalControl"));
                            {
                                var curPageFunctionGroupExternalControl = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage.ExternalControl.ExternalControl.ExternalControl"));
                                curPathSectionExternalControlFunctionGroup.AddFunctionGroup(curSubSectionFunctionGroupExternalControl);
                                curPageFunctionGroupExternalControl.AddFunction(CommonFunctionStore.GetDisplayFunctionId("ExternalControl", LedColourType.Cyan));
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curPageFunctionGroupExternalControl.AddFunction(NoFunctionId);
                                curSubSectionFunctionGroupExternalControl.AddFunctionGroup(curPageFunctionGroupExternalControl);
                            }
                        }

                        // One bus section per non-dry bus regularity, in the order of
                        // s_fullBusRegularities, each named from the regularity's ToString.
                        foreach (var routeDestinationAssignerReg in s_fullBusRegularities)
                        {
                            var routeDestinationAssignerReqString = routeDestinationAssignerReg.ToString();
                            // Three per-bus flags drive the pages. Crosspoint control chooses
                            // between a title-only page and full pages, routing decides RouteIn
                            // and the pan controls, and crosspoint gain control decides RouteGain.
                            bool routeDestinationAssignerRegHasCrosspointControl = PathRegularityConfig.HasCrosspointControlToBusRegularity(curPathGroupSpecifier.Regularity, routeDestinationAssignerReg);
                            bool pathRoutesToBusRegularity = PathRegularityConfig.RoutesToBusRegularity(curPathGroupSpecifier.Regularity, routeDestinationAssignerReg);
                            bool routeDestinationAssignerRegHasCrosspointGainControl = PathRegularityConfig.HasCrosspointGainControlToBusRegularity(curPathGroupSpecifier.Regularity, routeDestinationAssignerReg);
                            // The pager is looked up under AssignerRegularityHelper.FromDry of the
                            // bus regularity. The Dictionary indexer throws KeyNotFoundException
                            // if BuildBusPagingFunctions stored nothing under that key.
                            var routeDestinationAssignerRegPagingFunction = m_pagingFunctions[AssignerRegularityHelper.FromDry(routeDestinationAssignerReg)];
                            // The bus colour fills position 3 on the title-only page, and on full
                            // pages when neither a gain nor a pan control applies.
                            var routeColourId = GetColourFunctionId(GetRegularityColour(routeDestinationAssignerReg));

                            // Each bus down the middle.
                            var curPathSectionBusRegularity = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSection." + routeDestinationAssignerReqString));
                            // Without crosspoint control, the bus section holds a single
                            // title-only page with PathLabel in position 0 and the bus colour in
                            // position 3, paged by the bus's paging function.
                            if (!routeDestinationAssignerRegHasCrosspointControl)
                            {
                                var curPathSubSectionTitleBusRegularity = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection." + routeDestinationAssignerReqString + ".TitleOnly"));
                                curPathSectionBusRegularity.AddFunctionGroup(curPathSubSectionTitleBusRegularity);

                                var curPathPageTitleBusRegularity = new BusPageFunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPPage." + routeDestinationAssignerReqString + ".TitleOnly", 0), routeDestinationAssignerRegPagingFunction);
                                curPathSubSectionTitleBusRegularity.AddFunctionGroup(curPathPageTitleBusRegularity);
                                curPathPageTitleBusRegularity.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, null, AssignerFunctionLocation.AudioServer);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                                curPathPageTitleBusRegularity.AddFunction(routeColourId);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                                curPathPageTitleBusRegularity.AddFunction(NoFunctionId);
                            }
                            else
                            {
                                var curPathSubSectionBusRegularity = new FunctionGroup(curPathGroupSpecifier.ToFunctionGroupId("StripFPSubSection." + routeDestinationAssignerReqString + "." + routeDestinationAssignerReqString));
                                curPathSectionBusRegularity.AddFunctionGroup(curPathSubSectionBusRegularity);

                                // Buses with per-bus pan get six pan names; every other bus gets
                                // one empty name. In that case the loop runs once, and its page id
                                // ends in ".Gain".
                                string[] perBusPagerNames = PathRegularityConfig.HasPerBusPanAsBusRoutingDest(routeDestinationAssignerReg)
                                    ? new[] { "PanLeftRight", "PanWidth", "PanDivergence", "PanFrontRear", "PanDepth", "PanLFEGain" }
                                    : new[] { string.Empty };
                                // Only the first page actually built for this bus is attached to
                                // the subsection, under "Page".
                                var isFirstBusPath = true;
                                for (int curPerBusPagerIndex = 0; curPerBusPagerIndex < perBusPagerNames.Length; curPerBusPagerIndex++)
                                {
                                    // Dual purposed - Data Control knob - Pan/Level
                                    var curGainGroup = perBusPagerNames[curPerBusPagerIndex];
                                    // The name for the button in position 4 wraps with a modulo.
                                    // PanLeftRight (index 0) points to PanWidth, and PanLFEGain
                                    // (index 5) gives (5 + 1) % 6 = 0, back to PanLeftRight.
                                    var panelButtonFunctionName = perBusPagerNames[(curPerBusPagerIndex + 1) % perBusPagerNames.Length];

                                    foreach (var showOnLeftEncoderScreen in new[] { true, false })
                                    {
                                        // Decides which of a name's two pages are built. A bus
                                        // with both per-bus pan and per-bus level gets both pages,
                                        // 12 in all. A bus with pan but no level gets only the
                                        // plain page, 6 in all. A bus without pan gets only the
                                        // gain page, so with its single empty name it has exactly
                                        // one page.
                                        if (showOnLeftEncoderScreen && (PathRegularityConfig.HasPerBusLevelAsBusRoutingDest(routeDestinationAssignerReg) || !PathRegularityConfig.HasPerBusPanAsBusRoutingDest(routeDestinationAssignerReg))
                                        || !showOnLeftEncoderScreen && PathRegularityConfig.HasPerBusPanAsBusRoutingDest(routeDestinationAssignerReg))
                                        {
                                            // The gain page's id adds "Gain" to the name.
                                            // PanWidth, for example, gives a page ending
                                            // "PanWidthGain" and a plain page ending "PanWidth",
                                            // and the empty name gives a page ending ".Gain".
                                            var curQueryGainGroup = curGainGroup + (showOnLeftEncoderScreen ? "Gain" : string.Empty);
                                            var curPathPageBusRegularityPanGain = new BusPageFunctionGroup(
                                                curPathGroupSpecifier.ToFunctionGroupId("StripFPPage." + routeDestinationAssignerReqString + "." + routeDestinationAssignerReqString + "." + curQueryGainGroup, 0),
                                                routeDestinationAssignerRegPagingFunction
                                            );

                                            if (isFirstBusPath)
                                            {
                                                isFirstBusPath = false;
                                                curPathSubSectionBusRegularity.AddFunctionGroup(curPathPageBusRegularityPanGain, "Page");
                                            }

                                            curPathPageBusRegularityPanGain.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, null, AssignerFunctionLocation.AudioServer);
                                            // Position 1 holds RouteIn only when the path routes
                                            // to this bus regularity; otherwise it is empty.
                                            if (pathRoutesToBusRegularity)
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction("RouteIn", null, null, -2, AssignerFunctionLocation.AudioServer);
                                            }
                                            else
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                            }
                                            curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);

                                            // Position 3 follows a fixed order. The gain page of a
                                            // bus with crosspoint gain control gets RouteGain. The
                                            // plain page of a pan bus that the path routes to gets
                                            // the pan function. Every other page gets the bus
                                            // colour.
                                            if (showOnLeftEncoderScreen && routeDestinationAssignerRegHasCrosspointGainControl)
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction("RouteGain", null, null, -2, AssignerFunctionLocation.AudioServer);
                                            }
                                            else if (!showOnLeftEncoderScreen && PathRegularityConfig.HasPerBusPanAsBusRoutingDest(routeDestinationAssignerReg) && pathRoutesToBusRegularity)
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction(curGainGroup, null, null, -2, AssignerFunctionLocation.AudioServer);
                                            }
                                            else
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction(routeColourId);
                                            }

                                            // Position 4 is filled only when there is more than
                                            // one name, and then it names the next pan page. On
                                            // the PanLeftRight pages, for example, it is
                                            // "SelectFunctionPanel" plus the bus name plus
                                            // "PanWidthPage".
                                            if (perBusPagerNames.Length > 1)
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction("SelectFunctionPanel" + routeDestinationAssignerReqString + panelButtonFunctionName + "Page", AssignerRegularity.PerConsole, 0, 0);
                                            }
                                            else
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                            }

                                            curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                            // On a bus with both pan and level, position 6 selects
                                            // the gain page of the current name and position 8 its
                                            // plain page, switching between the two pages built
                                            // for that name. Other buses get four empty slots.
                                            if (PathRegularityConfig.HasPerBusPanAsBusRoutingDest(routeDestinationAssignerReg) && PathRegularityConfig.HasPerBusLevelAsBusRoutingDest(routeDestinationAssignerReg))
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction("SelectFunctionPanel" + routeDestinationAssignerReqString + curGainGroup + "GainPage", AssignerRegularity.PerConsole, 0, 0);
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                                curPathPageBusRegularityPanGain.AddFunction("SelectFunctionPanel" + routeDestinationAssignerReqString + curGainGroup + "Page", AssignerRegularity.PerConsole, 0, 0);
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                            }
                                            else
                                            {
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
                                                curPathPageBusRegularityPanGain.AddFunction(NoFunctionId);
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

        /// <summary>
        /// Builds one chain of functions, section, subsection and page for each PerMatrix specifier
        /// that GetFunctionGroupSpecifiers returns for these arguments. Each page has a white "IN"
        /// title, CrosspointIn in position 1 and CrosspointGain in position 3.
        /// </summary>
        private void BuildMatrixCrosspointFunctionPanelStripFunctionGroups()
        {
            foreach (var curInCrosspointGroupSpecifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerMatrix, null, null, 1, 32))
            {
                var curInCrosspointFunctionGroup = new FunctionGroup(curInCrosspointGroupSpecifier.ToFunctionGroupId("StripFPMatrixFunctions"));
                var curInCrosspointFunctionGroupSection = new FunctionGroup(curInCrosspointGroupSpecifier.ToFunctionGroupId("StripFPMatrixFunctionsSection"));
                curInCrosspointFunctionGroup.AddFunctionGroup(curInCrosspointFunctionGroupSection);

                var curInCrosspointFunctionGroupSubSection = new FunctionGroup(curInCrosspointGroupSpecifier.ToFunctionGroupId("StripFPMatrixFunctionsSubSection"));
                curInCrosspointFunctionGroupSection.AddFunctionGroup(curInCrosspointFunctionGroupSubSection);
                {
                    var curInCrosspointPageFunctionGroup = new FunctionGroup(curInCrosspointGroupSpecifier.ToFunctionGroupId("StripFPMatrixFunctionsPage"));
                    curInCrosspointFunctionGroupSubSection.AddFunctionGroup(curInCrosspointPageFunctionGroup);
                    // The title pads the specifier's Index to two digits, so Index 7 gives "IN 07"
                    // and Index 12 gives "IN 12".
                    curInCrosspointPageFunctionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId(string.Format("IN {0:00}", curInCrosspointGroupSpecifier.Index), LedColourType.White));
                    curInCrosspointPageFunctionGroup.AddFunction("CrosspointIn", null, null, null, AssignerFunctionLocation.AudioServer);
                    curInCrosspointPageFunctionGroup.AddFunction(NoFunctionId);
                    curInCrosspointPageFunctionGroup.AddFunction("CrosspointGain", null, null, null, AssignerFunctionLocation.AudioServer);
                    curInCrosspointPageFunctionGroup.AddFunction(NoFunctionId);
                    curInCrosspointPageFunctionGroup.AddFunction(NoFunctionId);
                    curInCrosspointPageFunctionGroup.AddFunction(NoFunctionId);
                    curInCrosspointPageFunctionGroup.AddFunction(NoFunctionId);
                    curInCrosspointPageFunctionGroup.AddFunction(NoFunctionId);
                    curInCrosspointPageFunctionGroup.AddFunction(NoFunctionId);
                }
            }
        }

        /// <summary>
        /// For each non-dry bus regularity, creates a PagingFunction, registers it with the
        /// matching bus select function and stores it in m_pagingFunctions. The path build reads
        /// those stored entries.
        /// </summary>
        private void BuildBusPagingFunctions()
        {
            foreach (AssignerRegularity curBusRegularity in s_fullBusRegularities)
            {
                string busPath;
                BusSelectFunction busSelectFunction;

                // Checks aux, then stem, then master. The first match sets both the bus path text
                // and the shared select function that the pager is registered with.
                if (PathRegularityConfig.IsAux(curBusRegularity))
                {
                    busPath = "Aux";
                    busSelectFunction = GroupSharedFunctions.AuxBusSelectFunction;
                }
                else if (PathRegularityConfig.IsStem(curBusRegularity))
                {
                    busPath = "Stem";
                    busSelectFunction = GroupSharedFunctions.StemBusSelectFunction;
                }
                else if (PathRegularityConfig.IsMaster(curBusRegularity))
                {
                    busPath = "Master";
                    busSelectFunction = GroupSharedFunctions.MasterBusSelectFunction;
                }
                else
                {
                    // Any other regularity raises the assert and is skipped with continue, so
                    // m_pagingFunctions gets no entry for it. A later lookup of that same key by
                    // the route loop would throw.
                    PriroraAssert.Assert(false, "BayGroups BuildBusPagingFunctions() needs support for another regularity");
                    continue;
                }

                // The pager's id and range id both come from the regularity name; a regularity
                // whose ToString is R gives "StripFunctionPanelPaging.R" and
                // "StripFunctionPanelPaging.R.Range". It is created for the console as a whole,
                // with a white colour.
                var strip_bus_pager = new PagingFunction("StripFunctionPanelPaging." + curBusRegularity.ToString(),
                                                    AssignerRegularity.PerConsole, 0, 0,
                                                    busPath,
                                                    curBusRegularity, "StripFunctionPanelPaging." + curBusRegularity.ToString() + ".Range",
                                                    LedColourType.White, 1, false);

                // The pager is registered with the bus select function before it is stored. The
                // bus page groups built later are handed this same object through
                // m_pagingFunctions.
                busSelectFunction.RegisterPagingFunction(strip_bus_pager);

                // Assigning through the indexer does not throw on a repeated key; it replaces the
                // earlier pager, so each regularity keeps the last one stored.
                m_pagingFunctions[curBusRegularity] = strip_bus_pager;
            }
        }
    }
}
