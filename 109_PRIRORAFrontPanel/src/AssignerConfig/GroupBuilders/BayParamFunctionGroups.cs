/*
 * Builds the bay-parameter function-group tree for every path regularity, and the front-panel
 * selection functions that switch between its pages and sub-pages. For each path specifier,
 * BuildBayParamPathFunctionGroups creates a top-level group and one section group per feature:
 * fader, all-pass/delay, EQ, dynamics, panner, input, each bus type and external control. It fills
 * each section with pages and sub-pages through CreateBayParamPages and CreateBayParamSubPages, or
 * with a shared blank page when the path lacks the feature. Each sub-page holds one function id,
 * and any coordinate it leaves unset is inherited from its parent group, which takes it from the
 * path specifier. The selection builders then register radio groups and AND switches by the same
 * page and sub-page name strings, limited to the specifiers whose regularity passes the matching
 * PathRegularityConfig test, so those strings must stay identical on both sides.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Fills the three build hooks of GroupBuilder. The specifier arrays, descriptor classes, blank
    /// groups and name strings are static, so they are computed once per type and shared by every
    /// instance. Only the overridden Build methods do per-instance work.
    /// </summary>
    class BayParamFunctionGroups : GroupBuilder
    {
        #region RegularityGroupSpecifierArrays

        // all path regularities
        private static readonly FunctionGroupSpecifier[] s_allPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();

        // all regularities that have all pass and delay params
        private static readonly FunctionGroupSpecifier[] s_allPassAndDelayPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => PathRegularityConfig.HasAllPass(r) && PathRegularityConfig.HasDelay(r)).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();

        // all regularities that have all pass params
        private static readonly FunctionGroupSpecifier[] s_allPassPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => PathRegularityConfig.HasAllPass(r)).
                SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity)).ToArray();
        // all regularities that have eq
        private static readonly FunctionGroupSpecifier[] s_eqPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasEQ(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that have dyn
        private static readonly FunctionGroupSpecifier[] s_dynamicsPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasDynamics(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that support a pan pot in bayparam
        private static readonly FunctionGroupSpecifier[] s_pannerPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasPan(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that have gain params on double input
        private static readonly FunctionGroupSpecifier[] s_doubleInputPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasDoubleInput(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that have trim
        private static readonly FunctionGroupSpecifier[] s_singleInputPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasSingleTrim(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that can route to aux
        private static readonly FunctionGroupSpecifier[] s_routesToAuxesPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.RoutesToAuxes(r, true))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that can route to stem
        private static readonly FunctionGroupSpecifier[] s_routesToStemsPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.RoutesToStems(r, true))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that can route to masters
        private static readonly FunctionGroupSpecifier[] s_routesToMastersPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.RoutesToMasters(r, true))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        // all regularities that can sends osc
        private static readonly FunctionGroupSpecifier[] s_lisaOscControlsPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasDedicatedLisaOscControls(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        /// <summary>
        /// Paths reporting dedicated Spacemap OSC controls. They get the Spacemap sub-page radio
        /// group, while the Spacemap page is built for any path with an OSC processing block.
        /// </summary>
        private static readonly FunctionGroupSpecifier[] s_spacemapOscControlsPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasDedicatedSpacemapOscControls(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        /// <summary>
        /// Paths reporting dedicated DbSoundscape OSC controls. Only these get the radio group for
        /// the four DbSoundscape sub-pages.
        /// </summary>
        private static readonly FunctionGroupSpecifier[] s_dbSoundscapeOscControlsPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasDedicatedDbSoundscapeOscControls(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();
        /// <summary>
        /// Paths passing HasDedictatedGenericOscControls. Only these get the radio group for the
        /// eight generic OSC fader sub-pages.
        /// </summary>
        private static readonly FunctionGroupSpecifier[] s_genericOscControlsPathGroupSpecifiers =
            PathRegularityConfig.AllPathRegularities.
                Where(r => (PathRegularityConfig.HasDedictatedGenericOscControls(r))).
                SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();

        #endregion // RegularityGroupSpecifierArrays

        /// <summary>
        /// Describes one page before it is built: its group name, its sub-pages in order, and an
        /// optional specifier whose regularity, regular and index replace the section's. When
        /// PageSpecifier is null, CreateBayParamPages copies the section id's coordinates. Every
        /// construction in this class passes only a name and sub-pages, so every page inherits its
        /// path's coordinates.
        /// </summary>
        private class BayParamPageId
        {
            public BayParamPageId(string pageName, BayParamSubPageId[] subPageIds, FunctionGroupSpecifier pageSpecifier = null)
            {
                this.PageName = pageName;
                this.SubPageIds = subPageIds;
                this.PageSpecifier = pageSpecifier;
            }
            public string PageName { get; private set; }
            /// <summary>
            /// The order matters. CreateBayParamSubPages attaches a sub-page group only while the
            /// page has no child groups yet, which for a fresh page is the first entry.
            /// </summary>
            public BayParamSubPageId[] SubPageIds { get; private set; }
            public FunctionGroupSpecifier PageSpecifier { get; private set; }
        }

        /// <summary>
        /// Describes one sub-page and the single function it hosts. Null function coordinates mean
        /// "take this from the sub-page group's id", and a non-null PagingFunction changes which
        /// group type gets built.
        /// </summary>
        private class BayParamSubPageId
        {
            /// <summary>
            /// The subPageSpecifier works like PageSpecifier one level down, and no call here sets
            /// it. FunctionLocation defaults to AudioServer, so entries that need FrontPanel have
            /// to pass it, as the input section's placeholder entries do.
            /// </summary>
            public BayParamSubPageId(string subPageName, string functionName, FunctionGroupSpecifier subPageSpecifier = null, AssignerRegularity? functionRegularity = null, int? functionRegular = null, int? functionIndex = null, AssignerFunctionLocation functionLocation = AssignerFunctionLocation.AudioServer, PagingFunction pagingFunction = null)
            {
                this.SubPageName = subPageName;
                this.SubPageSpecifier = subPageSpecifier;
                this.FunctionName = functionName;
                this.FunctionRegularity = functionRegularity;
                this.FunctionRegular = functionRegular;
                this.FunctionIndex = functionIndex;
                this.FunctionLocation = functionLocation;
                this.PagingFunction = pagingFunction;
            }

            /// <summary>
            /// Unpacks an existing function id into the main constructor, so regularity, regular,
            /// index and location are all set and nothing is inherited from the sub-page group when
            /// the function id is built.
            /// </summary>
            public BayParamSubPageId(string subPageName, NetworkFunctionId functionId, FunctionGroupSpecifier subPageSpecifier = null, PagingFunction pagingFunction = null)
                : this(subPageName, functionId.Name, subPageSpecifier, functionId.Regularity, functionId.Regular, functionId.Index, functionId.Location, pagingFunction) { }

            public string SubPageName { get; private set; }
            public FunctionGroupSpecifier SubPageSpecifier { get; private set; }
            public string FunctionName { get; private set; }
            public AssignerRegularity? FunctionRegularity { get; private set; }
            public int? FunctionRegular { get; private set; }
            public int? FunctionIndex { get; private set; }
            public AssignerFunctionLocation FunctionLocation { get; private set; }
            public PagingFunction PagingFunction { get; private set; }
        }

        /// <summary>
        /// Turns each sub-page descriptor into a group holding one function. Coordinates resolve
        /// top-down: page id, then sub-page group id, then function id, and each level falls back
        /// to the level above for any value its descriptor leaves unset. The page argument must
        /// already have its id, because the fallbacks read page.Id.
        /// </summary>
        private static void CreateBayParamSubPages(FunctionGroup page, BayParamSubPageId[] subPageIds)
        {
            foreach (var subPage in subPageIds)
            {
                // With no sub-page specifier, the group takes the page's regularity, regular and
                // index. For example, "BayParamSubPage.EQ.Band2.Gain" under a path's EQ page gets
                // that page's coordinates, which came from the path specifier through
                // CreateBayParamPages.
                var subPageGroupId = new FunctionGroupId(
                    subPage.SubPageName,
                    subPage.SubPageSpecifier == null ? page.Id.Regularity : subPage.SubPageSpecifier.Regularity,
                    subPage.SubPageSpecifier == null ? page.Id.Regular : subPage.SubPageSpecifier.Regular,
                    subPage.SubPageSpecifier == null ? page.Id.Index : subPage.SubPageSpecifier.Index);

                // Bus sub-pages carry a paging function and become BusPageFunctionGroup. Every
                // other descriptor here leaves PagingFunction null and becomes a plain
                // FunctionGroup.
                var subPageGroup = (subPage.PagingFunction == null) ?
                    new FunctionGroup(subPageGroupId) :
                    new BusPageFunctionGroup(subPageGroupId, subPage.PagingFunction);

                // Each coordinate uses the descriptor's value when present, otherwise the sub-page
                // group's. For example, EQGain with functionIndex 2 keeps the path's regularity
                // and regular from the group id, uses index 2 and the default AudioServer
                // location. A descriptor built from a full function id overrides all three
                // coordinates.
                var functionId = new NetworkFunctionId(
                    subPage.FunctionName,
                    subPage.FunctionRegularity.HasValue ? subPage.FunctionRegularity.Value : subPageGroup.Id.Regularity,
                    subPage.FunctionRegular.HasValue ? subPage.FunctionRegular.Value : subPageGroup.Id.Regular,
                    subPage.FunctionIndex.HasValue ? subPage.FunctionIndex.Value : subPageGroup.Id.Index,
                    subPage.FunctionLocation);

                subPageGroup.AddFunction(functionId);

                // A sub-page group is attached only while the page reports zero child groups.
                // Every descriptor still gets its group created and its function added, but
                // attachment happens only inside this guard.
                if (page.NumFunctionGroups == 0)
                {
                    // The "SubPage" label is used only when the page has several sub-pages. It is
                    // the same label the sub-page RadioGroupSelectionFunctions calls pass together
                    // with the page name. A page with one sub-page is attached without a label.
                    if (subPageIds.Length > 1)
                        page.AddFunctionGroup(subPageGroup, "SubPage");
                    else
                        page.AddFunctionGroup(subPageGroup);
                }
            }
        }

        /// <summary>
        /// Creates one page group per descriptor under a section, then builds that page's
        /// sub-pages. Each page takes the section id's coordinates unless it carries its own
        /// specifier. The section's id must therefore be set before this is called.
        /// </summary>
        private static void CreateBayParamPages(FunctionGroup section, BayParamPageId[] pagedIds)
        {
            foreach (var page in pagedIds)
            {
                // Page groups are built from a name and three coordinates rather than a
                // FunctionGroupId. With no specifier, all three come from section.Id, so every
                // page of a path shares the path specifier's regularity, regular and index.
                var pageGroup = new FunctionGroup(
                    page.PageName,
                    page.PageSpecifier == null ? section.Id.Regularity : page.PageSpecifier.Regularity,
                    page.PageSpecifier == null ? section.Id.Regular : page.PageSpecifier.Regular,
                    page.PageSpecifier == null ? section.Id.Index : page.PageSpecifier.Index);

                // A page is attached only while the section has no child groups. The same guard as
                // for sub-pages applies, so only a page built before anything else was added to
                // the section is linked here.
                if (section.NumFunctionGroups == 0)
                {
                    // The "Page" label is used only for sections with more than one page. This is
                    // why the all-pass/delay page radio group is limited to paths that have both
                    // pages.
                    if (pagedIds.Length > 1)
                        section.AddFunctionGroup(pageGroup, "Page");
                    else
                        section.AddFunctionGroup(pageGroup);
                }

                // Runs for every page, attached or not, so each page's sub-page groups and
                // functions are always created.
                CreateBayParamSubPages(pageGroup, page.SubPageIds);
            }
        }

        /// <summary>
        /// Drives the band loop in BuildBayParamSubPageSelectionFunctions, which builds names
        /// "BayParamPage.EQ.Band1" through "Band4". The builder writes out four band pages by hand,
        /// and the SelectAll switches list bands 1 to 4 explicitly. Changing this value alone does
        /// not change either of those.
        /// </summary>
        private const int NumStandardEqBands = 4;

        // Functiongroup to be assigned to a section which is empty. The section will only
        // contain a page with a subpage with the No Function function, so at least the first encoder
        // can be touched safely, allowing the user to move out of that empty section
        private static readonly FunctionGroup s_bayParamBlankSectionFunctionGroup;
        /// <summary>
        /// One shared instance serves as the blank page of every section that lacks its feature,
        /// across all paths. It is added to many parent groups and also sits inside the blank
        /// section.
        /// </summary>
        private static readonly FunctionGroup s_bayParamBlankPageFunctionGroup;

        /// <summary>
        /// One shared legends array passed to every radio group and AND switch in this class.
        /// </summary>
        private static readonly string[] s_emptyLegends = new string[] { "" };
        
        // bypass is not actually assignable to a bay param section, but it is used as part of blank functiongroups
        public static FunctionGroupSpecifier BlankGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);

        /// <summary>
        /// Name of each path's root group. Every path's root gets this same name and differs from
        /// the others only in the path specifier's coordinates.
        /// </summary>
        public static string TopLevelGroupName = "BayParamFunctions";
        /// <summary>
        /// Joined with a bus regularity's enum name in the bus loop. PerAux gives
        /// "BayParamSection.PerAux", the same text as PerAuxSectionGroupName, and the two stay
        /// equal only while the enum name and these literals agree.
        /// </summary>
        private const string SectionGroupNameStub = "BayParamSection.";
        /// <summary>
        /// The three blank names are used only for the groups built once in the static constructor,
        /// all at BlankGroupSpecifier's coordinates rather than any path's.
        /// </summary>
        public static string BlankSectionGroupName = "BayParamSection.Blank";
        public static string BlankPageGroupName = "BayParamPage.Blank";
        public static string BlankSubPageGroupName = "BayParamSubPage.Blank";
        /// <summary>
        /// Each section name is passed to pathSpecifier.ToFunctionGroupId, so a section's id pairs
        /// one of these names with the path's coordinates. AllPassDelaySectionGroupName is also
        /// read by the page selection builder, so renaming it through this field keeps both sides
        /// matched.
        /// </summary>
        public static string FaderSectionGroupName = "BayParamSection.Fader";
        public static string EqSectionGroupName = "BayParamSection.EQ";
        public static string AllPassDelaySectionGroupName = "BayParamSection.AllPassDelay";
        public static string DynamicsSectionGroupName = "BayParamSection.Dynamics";
        public static string InputSectionGroupName = "BayParamSection.Input";
        public static string PannerSectionGroupName = "BayParamSection.Panner";
        public static string PerAuxSectionGroupName = "BayParamSection.PerAux";
        public static string PerStemSectionGroupName = "BayParamSection.PerStem";
        public static string PerMasterSectionGroupName = "BayParamSection.PerMaster";
        public static string PerExternalControlSectionGroupName = "BayParamSection.ExternalControl";

        /// <summary>
        /// Static field initializers, including BlankGroupSpecifier and the blank names, run in
        /// text order before this body. That is why they can be used here. The body links blank
        /// section, then blank page, then blank sub-page, and places NoFunctionId in the sub-page,
        /// so the chain ends in a single function.
        /// </summary>
        static BayParamFunctionGroups()
        {
            s_bayParamBlankSectionFunctionGroup = new FunctionGroup(BlankGroupSpecifier.ToFunctionGroupId(BlankSectionGroupName));
            s_bayParamBlankPageFunctionGroup = new FunctionGroup(BlankGroupSpecifier.ToFunctionGroupId(BlankPageGroupName));

            var blankSubPageGroup = new FunctionGroup(BlankGroupSpecifier.ToFunctionGroupId(BlankSubPageGroupName));
            // The page is added to the section here, and the same page object is also what the
            // builder adds to featureless sections. Changing its children therefore changes every
            // blank section and page at once.
            s_bayParamBlankSectionFunctionGroup.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
            s_bayParamBlankPageFunctionGroup.AddFunctionGroup(blankSubPageGroup);
            blankSubPageGroup.AddFunction(NoFunctionId);
        }

        public BayParamFunctionGroups()
            : base()
        {

        }

        /// <summary>
        /// Intentionally empty: this builder adds function groups and selection functions but no
        /// control groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            
        }

        protected override void BuildFunctionGroups()
        {
            BuildBayParamPathFunctionGroups();
        }

        /// <summary>
        /// Page selections are registered before sub-page selections. Both refer to groups only
        /// through name strings and specifier arrays, never through the objects created in
        /// BuildFunctionGroups.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            BuildBayParamPageSelectionFunctions();
            BuildBayParamSubPageSelectionFunctions();
        }

        #region BayParamPathFunctionGroups

        /// <summary>
        /// For every path specifier, builds a root group and the feature section groups, each keyed
        /// by a section name plus the path's coordinates. Sections whose feature the regularity
        /// lacks receive the shared blank page. Some sections keep a fixed set of sub-page names
        /// and fill absent functions with placeholders, so the names used by the selection builders
        /// exist wherever their radio groups apply.
        /// </summary>
        private void BuildBayParamPathFunctionGroups()
        {
            foreach (var pathSpecifier in s_allPathGroupSpecifiers)
            {
                // Every PathRegularityConfig test in this iteration uses this regularity, so one
                // path specifier's whole tree follows one set of capability flags.
                var regularity = pathSpecifier.Regularity;

                // The root holds only the shared blank section under the "Section" label. The
                // feature sections below are built with their own ids and are not added to this
                // root within this method.
                var sectionGroup = new FunctionGroup(pathSpecifier.ToFunctionGroupId(TopLevelGroupName));
                sectionGroup.AddFunctionGroup(s_bayParamBlankSectionFunctionGroup, "Section");

                // The fader section is built for every path with no capability test. Only the
                // contents of two of its sub-pages depend on the regularity.
                var fader = new FunctionGroup(pathSpecifier.ToFunctionGroupId(FaderSectionGroupName));
                // Always three sub-pages with fixed names. When talkback inject or fader dim is
                // missing, that slot hosts NoFunctionId instead of being dropped. This keeps the
                // names valid for the fader radio group, which is registered for all path
                // specifiers.
                var faderPages = new BayParamPageId[]
                    {
                        new BayParamPageId("BayParamPage.Fader.Fader", 
                            new BayParamSubPageId[]
                            {
                                new BayParamSubPageId(
                                    "BayParamSubPage.Fader.Fader.Gain", 
                                    "FaderGain"),
                                PathRegularityConfig.HasTalkbackInject(regularity) ? 
                                    new BayParamSubPageId(
                                        "BayParamSubPage.Fader.Fader.TBInjectDim",
                                        "TalkbackInjectDim") :
                                    new BayParamSubPageId(
                                        "BayParamSubPage.Fader.Fader.TBInjectDim",
                                        NoFunctionId),
                                PathRegularityConfig.HasFaderDim(regularity) ? 
                                    new BayParamSubPageId(
                                        "BayParamSubPage.Fader.Fader.FaderDimLevel",
                                        "FaderDimLevel") :
                                    new BayParamSubPageId(
                                        "BayParamSubPage.Fader.Fader.FaderDimLevel",
                                        NoFunctionId)
                            }
                        ),
                    };
                // A single page, so it is attached to the section without the "Page" label, and
                // its three sub-pages are attached under "SubPage".
                CreateBayParamPages(fader, faderPages);

                var allPassDelay = new FunctionGroup(pathSpecifier.ToFunctionGroupId(AllPassDelaySectionGroupName));
                // A list rather than an array because zero, one or two pages may be added
                // depending on the all-pass and delay flags.
                var allPassDelayPageGroup = new List<BayParamPageId>();
                if (PathRegularityConfig.HasAllPass(regularity))
                {
                    // AllPassFreq and AllPassQ both use function index 1. Their regularity and
                    // regular still come from the path through the sub-page group.
                    allPassDelayPageGroup.Add(new BayParamPageId("BayParamPage.AllPassDelay.AllPass", new BayParamSubPageId[]
                    {
                        new BayParamSubPageId(
                            "BayParamSubPage.AllPassDelay.AllPass.Freq", 
                            "AllPassFreq", 
                            functionIndex: 1),
                        new BayParamSubPageId(
                            "BayParamSubPage.AllPassDelay.AllPass.Q", 
                            "AllPassQ", 
                            functionIndex: 1),
                    }));
                }
                // Delay uses no explicit index, so it inherits the path specifier's index through
                // the page and sub-page groups.
                if (PathRegularityConfig.HasDelay(regularity))
                {
                    allPassDelayPageGroup.Add(new BayParamPageId("BayParamPage.AllPassDelay.Delay", new BayParamSubPageId[]
                    {
                        new BayParamSubPageId(
                            "BayParamSubPage.AllPassDelay.Delay.Delay", 
                            "Delay"),
                    }));
                }
                // With both flags there are two pages and the "Page" label. With one flag there is
                // one unlabeled page. With neither, the section gets the blank page.
                if (allPassDelayPageGroup.Any())
                {
                    CreateBayParamPages(allPassDelay, allPassDelayPageGroup.ToArray());
                }
                else
                {
                    allPassDelay.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
                }


                // The EQ section gets seven pages when HasEQ holds: HPF, LPF, four bands and FFT.
                // Otherwise it gets the blank page.
                var eq = new FunctionGroup(pathSpecifier.ToFunctionGroupId(EqSectionGroupName));
                if (PathRegularityConfig.HasEQ(regularity))
                {
                    var bay_params = eq;
                    // The band pages' names and their functionIndex values 1 to 4 match the loop
                    // counter in the sub-page selection builder. For example, band 3 hosts EQFreq,
                    // EQGain and EQQ at index 3 under "BayParamPage.EQ.Band3". HPF and LPF share
                    // FilterFreq and differ only by index.
                    var eqPages = new BayParamPageId[]
                    {
                        // HighPass    
                        new BayParamPageId("BayParamPage.EQ.HPF", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.HPF.Freq", 
                                "FilterFreq", 
                                functionIndex: 1),
                        }),
                        // LowPass    
                        new BayParamPageId("BayParamPage.EQ.LPF", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.LPF.Freq", 
                                "FilterFreq", 
                                functionIndex: 2), // high pass is 1, low pass is 2
                        }),
                        // Bands    
                        new BayParamPageId("BayParamPage.EQ.Band1", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band1.Freq", 
                                "EQFreq", 
                                functionIndex: 1),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band1.Gain", 
                                "EQGain", 
                                functionIndex: 1),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band1.Q", 
                                "EQQ", 
                                functionIndex: 1),
                        }),
                        new BayParamPageId("BayParamPage.EQ.Band2", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band2.Freq", 
                                "EQFreq", 
                                functionIndex: 2),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band2.Gain", 
                                "EQGain", 
                                functionIndex: 2),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band2.Q", 
                                "EQQ", 
                                functionIndex: 2),
                        }),
                        new BayParamPageId("BayParamPage.EQ.Band3", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band3.Freq", 
                                "EQFreq", 
                                functionIndex: 3),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band3.Gain", 
                                "EQGain", 
                                functionIndex: 3),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band3.Q", 
                                "EQQ", 
                                functionIndex: 3),
                        }),
                        new BayParamPageId("BayParamPage.EQ.Band4", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band4.Freq", 
                                "EQFreq", 
                                functionIndex: 4),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band4.Gain", 
                                "EQGain", 
                                functionIndex: 4),
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.Band4.Q", 
                                "EQQ", 
                                functionIndex: 4),
                        }),
                        // FFT Offset
                        new BayParamPageId("BayParamPage.EQ.FFT", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.EQ.FFT.FftOfst", 
                                "FFTOverlayOffset"),
                        }),
                    };
                    // Seven pages means the first is attached under the "Page" label, and each
                    // band page's three sub-pages are attached under "SubPage".
                    CreateBayParamPages(bay_params, eqPages);
                }
                else
                {
                    eq.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
                }
                
                // Dynamics gets two pages, Comp with nine sub-pages and Gate with eight, both
                // gated by the single HasDynamics test.
                var dynamics = new FunctionGroup(pathSpecifier.ToFunctionGroupId(DynamicsSectionGroupName));
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    var dynParams = dynamics;
                    // Gate has Range where Comp has Ratio and MakeUpGain. The sub-page names here
                    // must match the Comp and Gate radio group entries exactly, for example
                    // "BayParamSubPage.Dynamics.Gate.Range".
                    var dynPages = new BayParamPageId[]
                    { 
                        // Comp
                        new BayParamPageId("BayParamPage.Dynamics.Comp", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.Threshold", 
                                "CompThreshold"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.Knee", 
                                "CompKnee"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.Ratio", 
                                "CompRatio"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.MakeUpGain", 
                                "CompMakeupGain"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.Attack", 
                                "CompAttackTime"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.Release", 
                                "CompReleaseTime"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.Hold", 
                                "CompHoldoffTime"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.HPFFreq", 
                                "CompHPFFrequency"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Comp.LPFFreq", 
                                "CompLPFFrequency"),
                        }),
                        // Gate
                        new BayParamPageId("BayParamPage.Dynamics.Gate", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.Threshold", 
                                "GateThreshold"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.Knee", 
                                "GateKnee"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.Range", 
                                "GateRange"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.Attack", 
                                "GateAttackTime"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.Release", 
                                "GateReleaseTime"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.Hold", 
                                "GateHoldoffTime"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.HPFFreq", 
                                "GateHPFFrequency"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Dynamics.Gate.LPFFreq", 
                                "GateLPFFrequency"),
                        }),
                    };
                    CreateBayParamPages(dynParams, dynPages);
                }
                else
                {
                    dynamics.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
                }

                // The panner section gets one page with six sub-pages when HasPan holds, otherwise
                // the blank page.
                var panner = new FunctionGroup(pathSpecifier.ToFunctionGroupId(PannerSectionGroupName));
                if (PathRegularityConfig.HasPan(regularity))
                {
                    var panParams = panner;
                    // These six function names (PanLeftRight, PanWidth, PanDivergence,
                    // PanFrontRear, PanDepth, PanLFEGain) reappear in the bus section, where they
                    // are paired with a paging function and index -2 instead of the path's own
                    // index.
                    var panPages = new BayParamPageId[]
                    {
                        new BayParamPageId("BayParamPage.Panner.Panner", new BayParamSubPageId[]
                        {
                            new BayParamSubPageId(
                                "BayParamSubPage.Panner.Panner.LeftRight",
                                "PanLeftRight"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Panner.Panner.Width",
                                "PanWidth"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Panner.Panner.Divergence",
                                "PanDivergence"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Panner.Panner.FrontRear",
                                "PanFrontRear"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Panner.Panner.Depth",
                                "PanDepth"),
                            new BayParamSubPageId(
                                "BayParamSubPage.Panner.Panner.LFE",
                                "PanLFEGain"),
                        }),
                    };
                    CreateBayParamPages(panParams, panPages);
                }
                else
                {
                    panner.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
                }

                // The input page's sub-page list is assembled in three steps: trim, gain, balance.
                // The double-input layout gives Trim1, Trim2, Gain1, Gain2 and no Balance. Every
                // other path gets exactly Trim, Gain and Balance, with placeholders where a
                // function is missing.
                var input = new FunctionGroup(pathSpecifier.ToFunctionGroupId(InputSectionGroupName));
                List<BayParamSubPageId> inputPageGroupSubPageIds = new List<BayParamSubPageId>();
                // Double input hosts MultiInputTrim twice, at indices 1 and 2, under distinct
                // sub-page names. These are the names listed by the double-input radio group.
                if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Trim1",
                            "MultiInputTrim",
                            functionIndex: 1));
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Trim2",
                            "MultiInputTrim",
                            functionIndex: 2));
                }
                else if (PathRegularityConfig.HasSingleTrim(regularity))
                {
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Trim",
                            "Trim"));                    
                }
                else
                {
                    // The placeholder names the function "No Function" and spells out PerConsole,
                    // 0, 0 and FrontPanel. All four coordinates are set, so nothing is inherited
                    // from the path. For example, a path with single trim and standard input but
                    // no stereo functions gets Trim, Gain and this placeholder for Balance.
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Trim",
                            "No Function",
                            functionRegularity: AssignerRegularity.PerConsole,
                            functionRegular: 0,
                            functionIndex: 0,
                            functionLocation: AssignerFunctionLocation.FrontPanel));
                }
                // The gain step repeats the double-input test, so a double-input path always
                // follows Trim1 and Trim2 with Gain1 and Gain2 at ActiveGain indices 1 and 2.
                if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Gain1",
                            "ActiveGain",
                            functionIndex: 1));
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Gain2",
                            "ActiveGain",
                            functionIndex: 2));
                }
                else if (PathRegularityConfig.HasStandardInput(regularity))
                {
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Gain",
                            "ActiveGain"));
                }
                else
                {
                    inputPageGroupSubPageIds.Add(
                        new BayParamSubPageId(
                            "BayParamSubPage.Input.Input.Gain",
                            "No Function",
                            functionRegularity: AssignerRegularity.PerConsole,
                            functionRegular: 0,
                            functionIndex: 0,
                            functionLocation: AssignerFunctionLocation.FrontPanel));
                }
                // Balance exists only outside the double-input layout, so a double-input page has
                // four sub-pages and every other input page has three.
                if (!PathRegularityConfig.HasDoubleInput(regularity))
                {
                    if (PathRegularityConfig.HasStereoInputFunctions(regularity))
                    {
                        inputPageGroupSubPageIds.Add(
                            new BayParamSubPageId(
                                "BayParamSubPage.Input.Input.Balance",
                                "Balance"));
                    }
                    else
                    {
                        inputPageGroupSubPageIds.Add(
                            new BayParamSubPageId(
                                "BayParamSubPage.Input.Input.Balance",
                                "No Function",
                                functionRegularity: AssignerRegularity.PerConsole,
                                functionRegular: 0,
                                functionIndex: 0,
                                functionLocation: AssignerFunctionLocation.FrontPanel));
                    }
                }

                // Every branch above adds at least two entries, so this always takes the first
                // path. It passes one page, which is therefore attached without the "Page" label.
                if (inputPageGroupSubPageIds.Any())
                {
                    CreateBayParamPages(input, new BayParamPageId[] { new BayParamPageId("BayParamPage.Input.Input", inputPageGroupSubPageIds.ToArray())});
                }
                else
                {
                    input.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
                }

                // bus section
                var busSections = new[] { AssignerRegularity.PerAux, AssignerRegularity.PerStem, AssignerRegularity.PerMaster };
                // Each bus type gets its own section group named from the enum value. For example,
                // PerStem gives section "BayParamSection.PerStem", page
                // "BayParamPage.PerStem.PerStem" and sub-pages prefixed
                // "BayParamSubPage.PerStem.PerStem".
                foreach (var busRegularity in busSections)
                {
                    var busGroup = new FunctionGroup(pathSpecifier.ToFunctionGroupId(SectionGroupNameStub + busRegularity.ToString()));
                    var busSubPageIdsForPage = new List<BayParamSubPageId>();

                    var busRegularityName = busRegularity.ToString();
                    var functionSubPageName = "BayParamSubPage." + busRegularityName + "." + busRegularityName;
                    // The page is built only when the path has crosspoint control to this bus type
                    // and the bus type uses per-bus pan as its routing destination. Otherwise the
                    // list stays empty and the section gets the blank page.
                    if (PathRegularityConfig.HasCrosspointControlToBusRegularity(regularity, busRegularity) && PathRegularityConfig.HasPerBusPanAsBusRoutingDest(busRegularity))
                    {
                        // The paging function is chosen by bus type, and with it
                        // CreateBayParamSubPages builds BusPageFunctionGroup for every real
                        // sub-page of this page.
                        var pagingFunction = PathRegularityConfig.IsAux(busRegularity) ? GroupSharedFunctions.AuxSinglePagingFunction :
                                PathRegularityConfig.IsStem(busRegularity) ? GroupSharedFunctions.StemSinglePagingFunction :
                                PathRegularityConfig.IsMaster(busRegularity) ? GroupSharedFunctions.MasterSinglePagingFunction :
                                null;

                        // With no paging function, the assertion fires and continue moves to the
                        // next bus type. That also skips the blank-page fallback below, so this
                        // bus group receives no child.
                        if(pagingFunction == null)
                        {
                            PriroraAssert.Assert(false, "BayParam needs support for a new type of Bus Section");
                            continue;
                        }

                        // Gain and pan are tested separately. A path may control a bus's level but
                        // not its pan, or the reverse, and each missing part becomes a
                        // NoFunctionId slot instead of a missing sub-page.
                        var canControlBusGain = PathRegularityConfig.HasCrosspointGainControlToBusRegularity(regularity, busRegularity);
                        var canControlBusPan = PathRegularityConfig.HasCrosspointPanControlToBusRegularity(regularity, busRegularity);
                       
                        // Every built bus page has seven sub-pages in this order: Gain, then the
                        // six pan parameters. Real entries carry functionIndex -2 and the paging
                        // function. Placeholder entries carry neither, so they become plain
                        // groups.
                        busSubPageIdsForPage.Add(canControlBusGain ?
                            new BayParamSubPageId(functionSubPageName + ".Gain",
                                "RouteGain",
                                functionIndex: -2,
                                pagingFunction: pagingFunction) :
                            new BayParamSubPageId(functionSubPageName + ".Gain", NoFunctionId));

                        // The five pan sub-pages below repeat this pattern, each testing
                        // canControlBusPan and keeping its fixed suffix name whether real or
                        // placeholder.
                        busSubPageIdsForPage.Add(canControlBusPan ?
                            new BayParamSubPageId(functionSubPageName + ".PanLeftRight",
                                "PanLeftRight",
                                functionIndex: -2,
                                pagingFunction: pagingFunction) :
                            new BayParamSubPageId(functionSubPageName + ".PanLeftRight", NoFunctionId));

                        busSubPageIdsForPage.Add(canControlBusPan ?
                            new BayParamSubPageId(functionSubPageName + ".PanWidth",
                                "PanWidth",
                                functionIndex: -2,
                                pagingFunction: pagingFunction) :
                            new BayParamSubPageId(functionSubPageName + ".PanWidth", NoFunctionId));

                        busSubPageIdsForPage.Add(canControlBusPan ?
                            new BayParamSubPageId(functionSubPageName + ".PanDivergence",
                                "PanDivergence",
                                functionIndex: -2,
                                pagingFunction: pagingFunction) :
                            new BayParamSubPageId(functionSubPageName + ".PanDivergence", NoFunctionId));

                        busSubPageIdsForPage.Add(canControlBusPan ?
                            new BayParamSubPageId(functionSubPageName + ".PanFrontRear",
                                "PanFrontRear",
                                functionIndex: -2,
                                pagingFunction: pagingFunction) :
                            new BayParamSubPageId(functionSubPageName + ".PanFrontRear", NoFunctionId));

                        busSubPageIdsForPage.Add(canControlBusPan ?
                            new BayParamSubPageId(functionSubPageName + ".PanDepth",
                                "PanDepth",
                                functionIndex: -2,
                                pagingFunction: pagingFunction) :
                            new BayParamSubPageId(functionSubPageName + ".PanDepth", NoFunctionId));

                        busSubPageIdsForPage.Add(canControlBusPan ?
                            new BayParamSubPageId(functionSubPageName + ".PanLFE",
                                "PanLFEGain",
                                functionIndex: -2,
                                pagingFunction: pagingFunction) :
                            new BayParamSubPageId(functionSubPageName + ".PanLFE", NoFunctionId));
                    }

                    if (busSubPageIdsForPage.Count > 0)
                    {
                        // One page, attached without the "Page" label. Its name repeats the enum
                        // name twice to match the page name given to the bus radio group in the
                        // selection builder.
                        CreateBayParamPages(busGroup, new BayParamPageId[] { new BayParamPageId("BayParamPage." + busRegularity.ToString() + "." + busRegularity.ToString(), busSubPageIdsForPage.ToArray()) });
                    }
                    else
                    {
                        busGroup.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
                    }
                }

                // When the path has an OSC processing block, the external-control section gets
                // four pages: Lisa, Spacemap, DbSoundscape and GenericOsc. Otherwise it gets the
                // blank page. The per-protocol dedicated-control flags affect only the Lisa pan
                // functions here and which radio groups are registered later.
                var externalControl = new FunctionGroup(pathSpecifier.ToFunctionGroupId(PerExternalControlSectionGroupName));
                if (PathRegularityConfig.HasOscProcessingBlock(regularity))
                {
                    // Only Lisa's two pan sub-pages change with HasDedicatedLisaOscControls. They
                    // switch between the range converter and RealOscFunction, while the other Lisa
                    // entries always use RealOscFunction.
                    var leftFunction = PathRegularityConfig.HasDedicatedLisaOscControls(regularity) ?
                        "LeftLisaPanRangeConverter" :
                        "RealOscFunction";
                    var rightFunction = PathRegularityConfig.HasDedicatedLisaOscControls(regularity) ?
                        "RightLisaPanRangeConverter" :
                        "RealOscFunction";

                    var oscParams = externalControl;
                    // Lisa uses function indices 0 to 9, with the right side at 5 to 9, Spacemap
                    // uses 0 to 4, and GenericOsc uses 0 to 7. DbSoundscape X and Y both use index
                    // 0 but different function names, and its Spread and EnspaceSend use 8 and 9.
                    var oscPages = new BayParamPageId[]
                    {
                        new BayParamPageId("BayParamPage.ExternalControl.Lisa", new BayParamSubPageId[] {
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.Pan",
                                leftFunction,
                                functionIndex: 0),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.Width",
                                "RealOscFunction",
                                functionIndex: 1),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.Distance",
                                "RealOscFunction",
                                functionIndex: 2),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.Elevation",
                                "RealOscFunction",
                                functionIndex: 3),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.AuxSend",
                                "RealOscFunction",
                                functionIndex: 4),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.RightPan",
                                rightFunction,
                                functionIndex: 5),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.RightWidth",
                                "RealOscFunction",
                                functionIndex: 6),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.RightDistance",
                                "RealOscFunction",
                                functionIndex: 7),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.RightElevation",
                                "RealOscFunction",
                                functionIndex: 8),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Lisa.RightAuxSend",
                                "RealOscFunction",
                                functionIndex: 9),
                        }),
                        new BayParamPageId("BayParamPage.ExternalControl.Spacemap", new BayParamSubPageId[] {
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Spacemap.XPosition",
                                "RealOscFunction",
                                functionIndex: 0),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Spacemap.YPosition",
                                "RealOscFunction",
                                functionIndex: 1),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Spacemap.Crossfade",
                                "RealOscFunction",
                                functionIndex: 2),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Spacemap.Spread",
                                "SpacemapSpreadConverter",
                                functionIndex: 3),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.Spacemap.Rate",
                                "SpacemapRateConverter",
                                functionIndex: 4),
                        }),
                        new BayParamPageId("BayParamPage.ExternalControl.DbSoundscape", new BayParamSubPageId[] {
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.DbSoundscape.XPosition",
                                "DbSoundscapeObjectXPositionRouter",
                                functionIndex: 0),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.DbSoundscape.YPosition",
                                "DbSoundscapeObjectYPositionRouter",
                                functionIndex: 0),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.DbSoundscape.Spread",
                                "DbSoundscapeObjectSpreadRangeConverter",
                                functionIndex: 8),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.DbSoundscape.EnspaceSend",
                                "DbSoundscapeObjectEnspaceSendRangeConverter",
                                functionIndex: 9),
                        }),
                        new BayParamPageId("BayParamPage.ExternalControl.GenericOsc", new BayParamSubPageId[] {
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader1",
                                "RealOscFunction",
                                functionIndex: 0),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader2",
                                "RealOscFunction",
                                functionIndex: 1),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader3",
                                "RealOscFunction",
                                functionIndex: 2),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader4",
                                "RealOscFunction",
                                functionIndex: 3),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader5",
                                "RealOscFunction",
                                functionIndex: 4),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader6",
                                "RealOscFunction",
                                functionIndex: 5),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader7",
                                "RealOscFunction",
                                functionIndex: 6),
                            new BayParamSubPageId(
                                "BayParamSubPage.ExternalControl.GenericOsc.Fader8",
                                "RealOscFunction",
                                functionIndex: 7),
                        }),
                    };
                    // Four pages, so the first is attached under the "Page" label. All four are
                    // built and given sub-pages whether or not the path has each protocol's
                    // dedicated controls.
                    CreateBayParamPages(oscParams, oscPages);
                }
                else
                {
                    externalControl.AddFunctionGroup(s_bayParamBlankPageFunctionGroup);
                }
            }
        }
       
        #endregion //BayParamPathFunctionGroups

        #region BayParamPageSelectionFunctions
        /// <summary>
        /// Registers page-level selection for the all-pass/delay section, plus two AND switches
        /// that join each page selection with a matching knobs-page selection. All use PerBay, 0,
        /// 0, and the target names must equal the page names built in
        /// BuildBayParamPathFunctionGroups.
        /// </summary>
        private void BuildBayParamPageSelectionFunctions()
        {
            // The section name and the "Page" label are the ones CreateBayParamPages used, and
            // each detail pairs a selection function name with one of the two page names. The
            // result of new is discarded, so any effect happens inside the constructor.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                AllPassDelaySectionGroupName,
                "Page",
                s_allPassAndDelayPathGroupSpecifiers,
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamAllPassPage", 
                        s_emptyLegends, 
                        "BayParamPage.AllPassDelay.AllPass"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDelayPage", 
                        s_emptyLegends, 
                        "BayParamPage.AllPassDelay.Delay"),
                });

            // The name joins its two inputs. The first input repeats the name and PerBay, 0, 0
            // given to the radio group above. The second is a knobs-page selection that is not
            // created in this class.
            new AndSwitchFunction(
                "SelectBayParamAllPassPage.BayKnobsAllPassPage",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                        new NetworkFunctionId("SelectBayParamAllPassPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                        new NetworkFunctionId("SelectBayKnobsAllPassPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                });

            new AndSwitchFunction(
                "SelectBayParamDelayPage.BayKnobsDelayPage",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                        new NetworkFunctionId("SelectBayParamDelayPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                        new NetworkFunctionId("SelectBayKnobsDelayPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                });
        }

        #endregion // BayParamPageSelectionFunctions

        #region BayParamSubPageSelectionFunctions
        /// <summary>
        /// Registers sub-page radio groups for each page with several sub-pages, each limited to
        /// the path specifiers whose regularity builds that page. It also adds AND switches that
        /// combine a function-panel page selection and, for most dynamics entries, a knobs sub-page
        /// selection with a bay-param sub-page selection.
        /// </summary>
        private void BuildBayParamSubPageSelectionFunctions()
        {
            // Subpage functions of all 'path' functiongroups
            var allPathGroupSpecifiers =
                PathRegularityConfig.AllPathRegularities.SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();

            // Uses every path specifier because every path builds the fader page with the same
            // three sub-page names, some of which host NoFunctionId.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.Fader.Fader",
                "SubPage",
                allPathGroupSpecifiers,
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamFaderGainSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Fader.Fader.Gain"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamFaderTBInjectDimSubPage", 
                        s_emptyLegends,
                        "BayParamSubPage.Fader.Fader.TBInjectDim"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamFaderFaderDimLevelSubPage", 
                        s_emptyLegends,
                        "BayParamSubPage.Fader.Fader.FaderDimLevel"),
                });


            // Limited to all-pass paths, which are exactly those that build the AllPass page with
            // its Freq and Q sub-pages.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.AllPassDelay.AllPass",
                "SubPage",
                s_allPassPathGroupSpecifiers,
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamAllPassFreqSubPage", 
                        s_emptyLegends,
                        "BayParamSubPage.AllPassDelay.AllPass.Freq"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamAllPassQSubPage", 
                        s_emptyLegends,
                        "BayParamSubPage.AllPassDelay.AllPass.Q"),
                });


            // For each band i from 1 to NumStandardEqBands, builds one radio group and three AND
            // switches. For example, i = 2 gives "SelectBayParamEqBand2GainSubPage" and
            // "SelectBayFunctionPanelEQBand2Page.GainParam".
            for (int i = 1; i <= NumStandardEqBands; ++i)
            {
                new RadioGroupSelectionFunctions(
                    AssignerRegularity.PerBay,
                    0,
                    0,
                    "BayParamPage.EQ.Band" + i.ToString(),
                    "SubPage",
                    s_eqPathGroupSpecifiers,
                    new RadioGroupSelectionFunctions.FunctionDetails[]
                    {
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamEqBand" + i.ToString() + "FreqSubPage", 
                            s_emptyLegends, 
                            "BayParamSubPage.EQ.Band" + i.ToString() + ".Freq"),
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamEqBand" + i.ToString() + "GainSubPage", 
                            s_emptyLegends, 
                            "BayParamSubPage.EQ.Band" + i.ToString() + ".Gain"),
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamEqBand" + i.ToString() + "QSubPage", 
                            s_emptyLegends, 
                            "BayParamSubPage.EQ.Band" + i.ToString() + ".Q"),
                    });

                // The function-panel page selection shared as the first input of this band's three
                // AND switches. It is referenced by name and is not created in this class.
                var knobsPagePageFunctionId = new NetworkFunctionId("SelectBayFunctionPanelEQBand" + i.ToString() + "Page", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel);
                new AndSwitchFunction("SelectBayFunctionPanelEQBand" + i.ToString() + "Page.FreqParam",
                   AssignerRegularity.PerBay,
                   0,
                   0,
                   s_emptyLegends,
                   new FunctionId[] {
                            knobsPagePageFunctionId,
                            new NetworkFunctionId("SelectBayParamEqBand" + i.ToString() + "FreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                   });

                new AndSwitchFunction("SelectBayFunctionPanelEQBand" + i.ToString() + "Page.GainParam",
                    AssignerRegularity.PerBay,
                    0,
                    0,
                    s_emptyLegends,
                    new FunctionId[] {
                            knobsPagePageFunctionId,
                            new NetworkFunctionId("SelectBayParamEqBand" + i.ToString() + "GainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    });

                new AndSwitchFunction("SelectBayFunctionPanelEQBand" + i.ToString() + "Page.QParam",
                    AssignerRegularity.PerBay,
                    0,
                    0,
                    s_emptyLegends,
                    new FunctionId[] {
                            knobsPagePageFunctionId,
                            new NetworkFunctionId("SelectBayParamEqBand" + i.ToString() + "QSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    });

            }

            // These three switches each join the same sub-page selection across the four bands.
            // The band numbers are written out rather than taken from NumStandardEqBands.
            new AndSwitchFunction("SelectAllBayParamEqFreqSubPages",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    new NetworkFunctionId("SelectBayParamEqBand1FreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand2FreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand3FreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand4FreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                });

            new AndSwitchFunction("SelectAllBayParamEqGainSubPages",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    new NetworkFunctionId("SelectBayParamEqBand1GainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand2GainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand3GainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand4GainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                });

            new AndSwitchFunction("SelectAllBayParamEqQSubPages",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    new NetworkFunctionId("SelectBayParamEqBand1QSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand2QSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand3QSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamEqBand4QSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                });

            // Nine entries, one per Comp sub-page in build order, each mapping a selection name to
            // the exact sub-page name built above.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.Dynamics.Comp",
                "SubPage",
                s_dynamicsPathGroupSpecifiers,
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompThreshSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.Threshold"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompKneeSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.Knee"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompRatioSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.Ratio"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompMakeUpGainSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.MakeUpGain"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompAttackSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.Attack"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompReleaseSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.Release"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompHoldSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.Hold"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompHpfFreqSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.HPFFreq"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynCompLpfFreqSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Comp.LPFFreq"),
                });

            // Shared first input for every Comp AND switch below. Most switches also require a
            // knobs sub-page selection (Main, Timing or Filters) before the bay-param sub-page
            // selection.
            var dynCompPageFunctionId = new NetworkFunctionId("SelectBayFunctionPanelDynCompPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel);

            new AndSwitchFunction("SelectBayFunctionPanelDynCompPage.MainKnobs.ThreshParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynCompPageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynCompMainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynCompThreshSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynCompPage.MainKnobs.RatioParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynCompPageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynCompMainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynCompRatioSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            // The MakeUp switch has only two inputs: the page selection and the bay-param sub-page
            // selection, with no knobs sub-page between them.
            new AndSwitchFunction("SelectBayFunctionPanelDynCompPage.MakeUpParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynCompPageFunctionId,
                    new NetworkFunctionId("SelectBayParamDynCompMakeUpGainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynCompPage.TimingKnobs.AttackParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynCompPageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynCompTimingSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynCompAttackSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynCompPage.TimingKnobs.ReleaseParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynCompPageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynCompTimingSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynCompReleaseSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynCompPage.FiltersKnobs.HpfFreqParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynCompPageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynCompFiltersSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynCompHpfFreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynCompPage.FiltersKnobs.LpfFreqParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynCompPageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynCompFiltersSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynCompLpfFreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            // Eight entries matching the Gate page's sub-pages. It reuses the dynamics specifiers
            // because the builder adds Gate under the same HasDynamics test as Comp.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.Dynamics.Gate",
                "SubPage",
                s_dynamicsPathGroupSpecifiers, // There is no 'hasgate' function
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateThreshSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.Threshold"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateKneeSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.Knee"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateRangeSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.Range"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateAttackSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.Attack"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateReleaseSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.Release"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateHoldSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.Hold"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateHpfFreqSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.HPFFreq"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDynGateLpfFreqSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Dynamics.Gate.LPFFreq"),
                });

            // Shared first input for the Gate AND switches. Threshold and Range use the Main knobs
            // sub-page, Attack and Release use Timing, and the two filter frequencies use Filters.
            var dynGatePageFunctionId = new NetworkFunctionId("SelectBayFunctionPanelDynGatePage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel);

            new AndSwitchFunction("SelectBayFunctionPanelDynGatePage.MainKnobs.ThreshParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynGatePageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynGateMainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynGateThreshSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynGatePage.MainKnobs.RangeParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynGatePageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynGateMainSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynGateRangeSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynGatePage.TimingKnobs.AttackParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynGatePageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynGateTimingSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynGateAttackSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynGatePage.TimingKnobs.ReleaseParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynGatePageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynGateTimingSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynGateReleaseSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynGatePage.FiltersKnobs.HpfFreqParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynGatePageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynGateFiltersSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynGateHpfFreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            new AndSwitchFunction("SelectBayFunctionPanelDynGatePage.FiltersKnobs.LpfFreqParam",
                AssignerRegularity.PerBay,
                0,
                0,
                s_emptyLegends,
                new FunctionId[] {
                    dynGatePageFunctionId,
                    new NetworkFunctionId("SelectBayKnobsDynGateFiltersSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel),
                    new NetworkFunctionId("SelectBayParamDynGateLpfFreqSubPage", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.FrontPanel)
                });

            // Six entries matching the panner page's sub-pages, limited to paths that passed
            // HasPan when the section was built.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.Panner.Panner",
                "SubPage",
                s_pannerPathGroupSpecifiers,
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamPannerLeftRightSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Panner.Panner.LeftRight"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamPannerWidthSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Panner.Panner.Width"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamPannerDivergenceSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Panner.Panner.Divergence"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamPannerFrontRearSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Panner.Panner.FrontRear"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamPannerDepthSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Panner.Panner.Depth"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamPannerLFESubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Panner.Panner.LFE"),
                });

            
            // Both input radio groups target "BayParamPage.Input.Input" but list different
            // sub-page names and path specifiers. Each path is meant to receive the list that
            // matches the sub-pages its input page was built with.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.Input.Input",
                "SubPage",
                s_singleInputPathGroupSpecifiers,
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamInputTrimSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Input.Input.Trim"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamInputGainSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Input.Input.Gain"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamInputBalanceSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Input.Input.Balance"),
                });

            // Four entries for the double-input layout, in the same Trim1, Trim2, Gain1, Gain2
            // order the builder adds them.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.Input.Input",
                "SubPage",
                s_doubleInputPathGroupSpecifiers,
                new RadioGroupSelectionFunctions.FunctionDetails[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamInputTrim1SubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Input.Input.Trim1"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamInputTrim2SubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Input.Input.Trim2"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamInputGain1SubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Input.Input.Gain1"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamInputGain2SubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.Input.Input.Gain2"),
                });

            // Subpage functions of all 'routing' functiongroups
            // First those per bus to which the path can route
            foreach (var busRegularity in new[] { AssignerRegularity.PerAux, AssignerRegularity.PerStem, AssignerRegularity.PerMaster })
            {
                // Chooses the routing specifier list for this bus type. A bus type matching none
                // of the three tests triggers the assertion and is skipped.
                FunctionGroupSpecifier[] groupsSpecifiers;
                if (PathRegularityConfig.IsAux(busRegularity))
                {
                    groupsSpecifiers = s_routesToAuxesPathGroupSpecifiers;
                }
                else if (PathRegularityConfig.IsStem(busRegularity))
                {
                    groupsSpecifiers = s_routesToStemsPathGroupSpecifiers;
                }
                else if (PathRegularityConfig.IsMaster(busRegularity))
                {
                    groupsSpecifiers = s_routesToMastersPathGroupSpecifiers;
                }
                else
                {
                    PriroraAssert.Assert(false, "BayParam needs support for a new type of Bus Section");
                    continue;
                }
                
                // Uses the same per-bus pan test that gates bus page construction, so no radio
                // group is registered for a bus type whose page is never built.
                if (PathRegularityConfig.HasPerBusPanAsBusRoutingDest(busRegularity))
                {
                    var pageName = "BayParamSubPage." + busRegularity.ToString() + "." + busRegularity.ToString();

                    var subPageDetails = new List<RadioGroupSelectionFunctions.FunctionDetails>();
                    // The Gain entry is listed only when the bus type uses per-bus level as its
                    // routing destination. The builder always creates the Gain sub-page, either
                    // real or NoFunctionId, so the list here has six or seven entries.
                    if (PathRegularityConfig.HasPerBusLevelAsBusRoutingDest(busRegularity))
                    {
                        subPageDetails.Add(
                            new RadioGroupSelectionFunctions.FunctionDetails(
                                "SelectBayParam" + busRegularity.ToString() + "GainSubPage",
                                s_emptyLegends,
                                pageName + ".Gain"));
                    }
                    subPageDetails.Add(
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParam" + busRegularity.ToString() + "PanLeftRightSubPage",
                            s_emptyLegends,
                            pageName + ".PanLeftRight"));
                    subPageDetails.Add(
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParam" + busRegularity.ToString() + "PanWidthSubPage",
                            s_emptyLegends,
                            pageName + ".PanWidth"));
                    subPageDetails.Add(
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParam" + busRegularity.ToString() + "PanDivergenceSubPage",
                            s_emptyLegends,
                            pageName + ".PanDivergence"));
                    subPageDetails.Add(
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParam" + busRegularity.ToString() + "PanFrontRearSubPage",
                            s_emptyLegends,
                            pageName + ".PanFrontRear"));
                    subPageDetails.Add(
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParam" + busRegularity.ToString() + "PanDepthSubPage",
                            s_emptyLegends,
                            pageName + ".PanDepth"));
                    subPageDetails.Add(
                        new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParam" + busRegularity.ToString() + "PanLFESubPage",
                            s_emptyLegends,
                            pageName + ".PanLFE"));

                    // The page name repeats the enum name twice, for example
                    // "BayParamPage.PerMaster.PerMaster", matching the page built in the bus loop
                    // of BuildBayParamPathFunctionGroups.
                    new RadioGroupSelectionFunctions(
                        AssignerRegularity.PerBay,
                        0,
                        0,
                        "BayParamPage." + busRegularity.ToString() + "." + busRegularity.ToString(),
                        "SubPage",
                        groupsSpecifiers,
                        subPageDetails.ToArray());
                }
            }

            // Ten entries in the Lisa page's build order. They are registered only for paths with
            // dedicated Lisa OSC controls, though the page exists for every path with an OSC
            // processing block.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.ExternalControl.Lisa",
                "SubPage",
                s_lisaOscControlsPathGroupSpecifiers,
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamLisaPanSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.ExternalControl.Lisa.Pan"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaWidthSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Lisa.Width"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaDistanceSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Lisa.Distance"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaElevationSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Lisa.Elevation"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaAuxSendSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Lisa.AuxSend"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamLisaRightPanSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.ExternalControl.Lisa.RightPan"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaRightWidthSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Lisa.RightWidth"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaRightDistanceSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Lisa.RightDistance"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaRightElevationSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Lisa.RightElevation"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamLisaRightAuxSendSubPage", 
                            s_emptyLegends,
                            "BayParamSubPage.ExternalControl.Lisa.RightAuxSend"),
                });

            // Five entries matching the Spacemap page's sub-pages, limited to paths with dedicated
            // Spacemap OSC controls.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.ExternalControl.Spacemap",
                "SubPage",
                s_spacemapOscControlsPathGroupSpecifiers,
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamSpacemapXPositionSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.ExternalControl.Spacemap.XPosition"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamSpacemapYPositionSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Spacemap.YPosition"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamSpacemapCrossfadeSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Spacemap.Crossfade"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamSpacemapSpreadSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Spacemap.Spread"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamSpacemapRateSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.Spacemap.Rate"),
                });

            // Four entries matching the DbSoundscape page's sub-pages, limited to paths with
            // dedicated DbSoundscape OSC controls.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.ExternalControl.DbSoundscape",
                "SubPage",
                s_dbSoundscapeOscControlsPathGroupSpecifiers,
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamDbSoundscapeXPositionSubPage", 
                        s_emptyLegends, 
                        "BayParamSubPage.ExternalControl.DbSoundscape.XPosition"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamDbSoundscapeYPositionSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.DbSoundscape.YPosition"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamDbSoundscapeSpreadSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.DbSoundscape.Spread"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamDbSoundscapeEnspaceSendSubPage",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.DbSoundscape.EnspaceSend"),
                });

            // Eight entries matching the GenericOsc faders. The selection names put the number
            // after "SubPage", while the target sub-page names put it after "Fader".
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerBay,
                0,
                0,
                "BayParamPage.ExternalControl.GenericOsc",
                "SubPage",
                s_genericOscControlsPathGroupSpecifiers,
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamGenericOscFaderSubPage1", 
                        s_emptyLegends, 
                        "BayParamSubPage.ExternalControl.GenericOsc.Fader1"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamGenericOscFaderSubPage2",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.GenericOsc.Fader2"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamGenericOscFaderSubPage3",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.GenericOsc.Fader3"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamGenericOscFaderSubPage4",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.GenericOsc.Fader4"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamGenericOscFaderSubPage5",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.GenericOsc.Fader5"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectBayParamGenericOscFaderSubPage6", 
                        s_emptyLegends, 
                        "BayParamSubPage.ExternalControl.GenericOsc.Fader6"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamGenericOscFaderSubPage7",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.GenericOsc.Fader7"),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectBayParamGenericOscFaderSubPage8",
                            s_emptyLegends, 
                            "BayParamSubPage.ExternalControl.GenericOsc.Fader8"),
                });
        }

        #endregion // BayParamSubPageSelectionFunctions
    }
}
