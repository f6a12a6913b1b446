/*
 * Registers the assigner functions that several front-panel groups share: section radio selectors
 * for the channel view, bay and upper panel, AND, OR and two-to-one switches joining them under
 * follow-channel and protect modes, bus select and paging functions, screen menu switches, tap
 * tempo, per-path solo and query following, and two selection tracking pass-throughs. The
 * GroupBuilder base drives it through BuildSelectionFunctions and BuildHelperFunctions. Most
 * objects are created without keeping a reference and are linked only by the names, regularities
 * and locations in their ids, so a renamed function must be renamed wherever it is referenced.
 * Static properties publish what other code needs and stay null until their step runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.FrontPanel.ScreenPage;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.TempoTapTimer;

using LiveGroupBuilders   = PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using ToggleSwitchFunction = PRIRORA.AssignerLib.ToggleSwitchFunction;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Derives from GroupBuilder but gives the control group and function group steps empty bodies,
    /// so it adds only selection and helper functions. Every field and property here is static, so
    /// whatever one build run publishes is seen by all other code, and a second run overwrites the
    /// published values.
    /// </summary>
    internal class GroupSharedFunctions : GroupBuilder
    {
        /// <summary>
        /// Bus select functions, one per bus kind, set in BuildBusSelectFunctions and null before
        /// it runs. The paging builders call RegisterPagingFunction on these properties, so they
        /// must be assigned first or paging setup dereferences null.
        /// </summary>
        public static BusSelectFunction AuxBusSelectFunction { get; private set; }
        public static BusSelectFunction StemBusSelectFunction { get; private set; }
        public static BusSelectFunction MasterBusSelectFunction { get; private set; }
        public static BusSelectFunction VcaBusSelectFunction { get; private set; }
        public static BusSelectFunction MuteGroupBusSelectFunction { get; private set; }

        /// <summary>
        /// Single-step pagers built with pageSize 1, each registered with the bus select function
        /// of the same bus kind, so every page holds one bus.
        /// </summary>
        public static PagingFunction AuxSinglePagingFunction { get; private set; }
        public static PagingFunction StemSinglePagingFunction { get; private set; }
        public static PagingFunction MasterSinglePagingFunction { get; private set; }
        public static PagingFunction VcaSinglePagingFunction { get; private set; }
        public static PagingFunction MuteGroupSinglePagingFunction { get; private set; }

        /// <summary>
        /// Upper panel pagers: pageSize 8 for aux, stem, master and VCA, and 10 for mute groups.
        /// Each is registered with the matching bus select function after that kind's single pager.
        /// </summary>
        public static PagingFunction AuxUpperPanelPagingFunction { get; private set; }
        public static PagingFunction StemUpperPanelPagingFunction { get; private set; }
        public static PagingFunction MasterUpperPanelPagingFunction { get; private set; }
        public static PagingFunction VcaUpperPanelPagingFunction { get; private set; }
        public static PagingFunction MuteGroupUpperPanelPagingFunction { get; private set; }
        /// <summary>
        /// A third VCA pager with pageSize 36. VcaBusSelectFunction is the only bus select function
        /// with three pagers registered: single, upper panel and this detail view one.
        /// </summary>
        public static PagingFunction VcaDetailViewPagingFunction { get; private set; }

        /// <summary>
        /// Console toggles built in BuildGlobalHelperFunctions on PerMatrixChan at regular 0 and
        /// index 0, with legends "Lock"/"Matrix Lock" and "Unlock".
        /// </summary>
        public static ToggleSwitchFunction MatrixLockFunction { get; private set; }
        public static ToggleSwitchFunction LockDisabledFunction { get; private set; }

        /// <summary>
        /// Ids of the two pass-through functions built in BuildSelectionTrackingfunctions. Each
        /// pair keeps the function side and the control side so other code can refer to both
        /// without rebuilding the ids; all four are unset until that method runs.
        /// </summary>
        public static FunctionId SelectedPathSourceBInToggleFunctionId { get; private set; }
        public static ControlId SelectedPathSourceBInToggleControlId { get; private set; }
        public static FunctionId SelectedPathSnapshotProtectFunctionId { get; private set; }
        public static ControlId SelectedPathSnapshotProtectControlId { get; private set; }

        /// <summary>
        /// Filled by BuildPathSectionSelectionFunctions with two entries per section name: "CVBay."
        /// plus the name maps to the combined "Select" switch, and "Bay." plus the name maps to the
        /// combined "Bay.Select" switch. For example "CVBay.EQ" gives the id of SelectEQ and
        /// "Bay.EQ" the id of Bay.SelectEQ. Each run replaces it with a new dictionary.
        /// </summary>
        public static Dictionary<string, FunctionId> SelectTwoToOneSwitchFunctionIds { get; private set; }

        /// <summary>
        /// Source path function of the quick-link path list. It falls back to NoFunctionId when
        /// linking was never built because HasFunctionQuickLinks was off, or when the field holds
        /// some other PathListSwitchFunctions type.
        /// </summary>
        public static FunctionId PathListLinkingSourcePathFunctionId
        {
            get
            {
                // The as-cast yields null both when the field is unset and when it holds a
                // different subtype, so this one null check covers both cases.
                var linkingFunctions = s_linkingPathListSwitchFunctions as PathListLinkingAndCopyingFunctions;
                if (linkingFunctions == null)
                {
                    return NoFunctionId;
                }
                return linkingFunctions.SourcePathFunctionId;
            }
        }

        /// <summary>
        /// Created only in BuildPathHelperFunctions and only when
        /// Options.Options.HasFunctionQuickLinks is set. When the option is off it stays null, and
        /// AssignLinkedPathsFunction is never subscribed, so nothing dereferences it.
        /// </summary>
        static private PathListSwitchFunctions s_linkingPathListSwitchFunctions;

        /// <summary>
        /// Trace source for build-time errors, such as GetSelectBusFunctionId meeting a regularity
        /// that is not aux, stem or master.
        /// </summary>
        static private readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("GroupSharedFunctions");

        /// <summary>
        /// One intercancel set shared by every momentary solo and momentary follow-solo switch
        /// built in BuildPathHelperFunctions. It spans all path regularities and regulars, so all
        /// those switches belong to a single set rather than one set per path.
        /// </summary>
        static private MomentaryIntercancelSet s_soloMomentaryIntercancelSet = new MomentaryIntercancelSet();

        /// <summary>
        /// Legends for the per-rack-slot GoToEffectRacksAndSelectSlot functions, short form first,
        /// shared by every slot.
        /// </summary>
        private static readonly string[] s_fxSlotSelectLegends = new string[] { "Sel", "Select FX Slot" };

        protected override void BuildControlGroups()
        {
            // Overridden just to remove GroupBuilder.BuildControlGroups() references.
        }

        protected override void BuildFunctionGroups()
        {
            // Overridden just to remove GroupBuilder.BuildFunctionGroups() references.
        }

        protected override void BuildSelectionFunctions()
        {
            // Order matters here: BuildBusSelectFunctions must run before BuildBusPagingFunctions,
            // because the paging step calls RegisterPagingFunction on the static bus select
            // properties, which are null until then. The section selectors come first and FX slot
            // selection last.
            BuildPathSectionSelectionFunctions();
            BuildBusSelectFunctions();
            BuildBusPagingFunctions();
            BuildFxSlotSelectionFunctions();
        }

        protected override void BuildHelperFunctions()
        {
            // Global helpers come first; among them is the CombinedFollowChannel switch, which the
            // section selectors built in BuildPathSectionSelectionFunctions name as their selector
            // by id only.
            BuildGlobalHelperFunctions();
            BuildPathHelperFunctions();
            BuildSelectionTrackingfunctions();
        }

        /// <summary>
        /// Maps a bus regularity to the per-console select function for that bus kind, testing aux,
        /// then stem, then master through PathRegularityConfig. With baySelectOnly the name gets a
        /// "Bay." prefix, so an aux regularity gives "SelectAux", or "Bay.SelectAux" when
        /// baySelectOnly is true. Any other regularity, such as a VCA or mute group one, logs an
        /// error and still returns an id, with an empty name.
        /// </summary>
        public static NetworkFunctionId GetSelectBusFunctionId(AssignerRegularity busRegularity, bool baySelectOnly = false)
        {
            string functionName;
            var groupNamePrefix = baySelectOnly ? "Bay." : "";
            if (PRIRORA.UIConfig.PathRegularityConfig.IsAux(busRegularity))
            {
                functionName = groupNamePrefix + "SelectAux";
            }
            else if (PRIRORA.UIConfig.PathRegularityConfig.IsStem(busRegularity))
            {
                functionName = groupNamePrefix + "SelectStem";
            }
            else if (PRIRORA.UIConfig.PathRegularityConfig.IsMaster(busRegularity))
            {
                functionName = groupNamePrefix + "SelectMaster";
            }
            else
            {
                // This branch does not apply the prefix, so the name is empty whether or not
                // baySelectOnly was set.
                functionName = String.Empty;
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetSelectBusFunctionId() missing entry for {0}", busRegularity);
            }
            // The passed regularity only picks the name: the returned id is always PerConsole,
            // regular 0, index 0, located Here.
            return new NetworkFunctionId(functionName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        public static NetworkFunctionId GetMaxPathCountFunctionId(AssignerRegularity regularity)
        {
            // Master regularities, as judged by AssignerRegularityHelper.IsMasterRegularity, use
            // the "MaxSlaves" suffix and all others use "MaxPaths".
            var maxFunctionNamePrefix = AssignerRegularityHelper.IsMasterRegularity(regularity) ? "MaxSlaves" : "MaxPaths";
            // String concatenation uses the enum member name, so a regularity named PerAux that is
            // not a master one yields "PerAuxMaxPaths". The id is per console, regular and index
            // 0, on the audio server.
            return new NetworkFunctionId(regularity + maxFunctionNamePrefix, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Builds the section selection chain. Radio groups for channel view, upper panel
        /// navigation, the channel view fed into the bay, and the bay each swap function groups in
        /// when a row is chosen. AND switches combine channel view rows with their bay and upper
        /// panel counterparts into "CV.Select" functions, and OR switches merge MG and VCA. Per
        /// section, two-to-one switches then choose between separate and combined selection under
        /// CombinedFollowChannel, with protect-mode variants per strip. The bay button selector
        /// group comes last.
        /// </summary>
        private static void BuildPathSectionSelectionFunctions()
        {
            // These three specifiers are built with identical PerMatrixChan arguments. The radio
            // rows below put them in swap point slots that take an explicit specifier; a null slot
            // takes none.
            var blankVcaGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerMatrixChan, 0, 0);
            var blankGroupSpecifier    = new FunctionGroupSpecifier(AssignerRegularity.PerMatrixChan, 0, 0);
            var allPathGroupSpecifiers = new FunctionGroupSpecifier(AssignerRegularity.PerMatrixChan, 0, 0);
            // Flattens the function group specifiers of every layerable path regularity into one
            // array. The bay section radio group and the bay button selector group both swap over
            // this same set.
            var swappablePathGroupSpecifiers = PRIRORA.UIConfig.PathRegularityConfig.AllLayerablePathRegularities.SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity)).ToArray();

            // Legend arrays shared by the radio rows and switch loops below;
            // "Delay"/"AllPass/Delay" shows the short form coming first where two forms exist.
            string[] eqLegends = { "EQ" };
            string[] allPassDelayLegends = { "Delay", "AllPass/Delay" };
            string[] pannerLegends = { "Panner" };
            string[] dynamicsLegends = { "Dynamics" };
            string[] inputLegends = { "Input" };
            string[] insertALegends = { "InsertA" };
            string[] insertBLegends = { "InsertB" };
            string[] faderLegends = { "Fader" };
            string[] auxLegends = { "Aux" };
            string[] stemLegends = { "Stem" };
            string[] masterLegends = { "Master" };
            string[] vcaLegends = { "VCA" };
            string[] muteGroupLegends = { "MG" };
            string[] muteGroupVcaLegends = { "MGVCA" };
            string[] configLegends = { "Config" };
            string[] externalControlLegends = { "ExtControl" };

            // Channel view section selector with two swap points: "Section" in
            // StripFPFunctions.Path and "AssignedBusItems" in AssignedGroup.Path. Each row gives a
            // function name, legends, one group name per swap point and one specifier per swap
            // point, in that order. Processing sections pair AssignedGroup.Blank with
            // allPathGroupSpecifiers. Bus sections name a per-bus assigned group and pass new
            // FunctionGroupSpecifier[2], which holds two null entries. The upper panel navigation
            // and CVIntoBay groups that follow use the single-group-name form of FunctionDetails.
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                                             new[] { "StripFPFunctions.Path", "AssignedGroup.Path" },
                                             new[] { "Section", "AssignedBusItems" },
                                             StripFPFunctionsGroups.SwappableStripFpFunctionGroupSpecifiers,
                                             new[] { new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectEQ.Main",          eqLegends,          new[] { "StripFPSection.EQ",             "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectAllPassDelay.Main", allPassDelayLegends, new[] { "StripFPSection.AllPassDelay",   "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectPanner.Main",      pannerLegends,      new[] { "StripFPSection.Panner",         "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectDynamics.Main",    dynamicsLegends,    new[] { "StripFPSection.Dynamics",       "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectInput.Main",       inputLegends,       new[] { "StripFPSection.Input",          "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectInsertA.Main",     insertALegends,     new[] { "StripFPSection.InsertA",        "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectInsertB.Main",     insertBLegends,     new[] { "StripFPSection.InsertB",        "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectFader.Main",       faderLegends,       new[] { "StripFPSection.Fader",          "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectAux.Main",         auxLegends,         new[] { "StripFPSection.PerAux",         "AssignedGroup.PerAux" }, new FunctionGroupSpecifier[2]),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectStem.Main",        stemLegends,        new[] { "StripFPSection.PerStem",        "AssignedGroup.PerStem" }, new FunctionGroupSpecifier[2]),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectMaster.Main",      masterLegends,      new[] { "StripFPSection.PerMaster",      "AssignedGroup.PerMaster" }, new FunctionGroupSpecifier[2]),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectVCA.Main",         vcaLegends,         new[] { "StripFPSection.VCA",            "AssignedGroup.PerVCA" }, new FunctionGroupSpecifier[2]),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectMG.Main",          muteGroupLegends,   new[] { "StripFPSection.MG",             "AssignedGroup.PerMG" }, new FunctionGroupSpecifier[2]),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectConfig.Main",      configLegends,      new[] { "StripFPSection.Config",         "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }),
                                             new RadioGroupSelectionFunctions.FunctionDetails("CV.SelectExternalControl.Main", configLegends, new[] { "StripFPSection.ExternalControl", "AssignedGroup.Blank" }, new[] { null,   allPathGroupSpecifiers }) });

            //busNavigation
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                                             "BusNavigationFunctions",
                                             "NavPanelFunctions",
                                             new[] { new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0) },
                                             new[] { new RadioGroupSelectionFunctions.FunctionDetails("UpperPanel.SelectAux", auxLegends,    "NavPanelFunctions.Aux"),
                                             new RadioGroupSelectionFunctions.FunctionDetails("UpperPanel.SelectStem", stemLegends,  "NavPanelFunctions.Stem"),
                                             new RadioGroupSelectionFunctions.FunctionDetails("UpperPanel.SelectMaster", masterLegends,"NavPanelFunctions.Master"),
                                             new RadioGroupSelectionFunctions.FunctionDetails("UpperPanel.SelectVCA", vcaLegends,      "NavPanelFunctions.Vca"),
                                             new RadioGroupSelectionFunctions.FunctionDetails("UpperPanel.SelectMG", muteGroupLegends,"NavPanelFunctions.MuteGroup"),
                                             new RadioGroupSelectionFunctions.FunctionDetails("UpperPanel.SelectFader", faderLegends,  "NavPanelFunctions.Fader") });

            //ChannelView into Bay
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                                            LiveGroupBuilders.SurfaceGroups.SelectChannelViewSectionIntoBayFnGrpId.Name,
                                            LiveGroupBuilders.SurfaceGroups.SelectSectionIntoBaySwapPoint,
                                            new[] { new FunctionGroupSpecifier(LiveGroupBuilders.SurfaceGroups.SelectChannelViewSectionIntoBayFnGrpId.Regularity, LiveGroupBuilders.SurfaceGroups.SelectChannelViewSectionIntoBayFnGrpId.Regular, LiveGroupBuilders.SurfaceGroups.SelectChannelViewSectionIntoBayFnGrpId.Index) },
                                            new[] { new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectEQ", eqLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "EQ"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectAllPassDelay", allPassDelayLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "AllPassDelay"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectPanner", pannerLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Panner"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectDynamics", dynamicsLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Dynamics"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectInput", inputLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Input"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectInsertA", insertALegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "InsertA"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectInsertB", insertBLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "InsertB"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectFader", faderLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Fader"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectAux", auxLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Aux"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectStem", stemLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Stem"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectMaster", masterLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Master"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectVCA", vcaLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "VCA"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectMG", stemLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "MG"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectConfig", configLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "Config"),
                                            new RadioGroupSelectionFunctions.FunctionDetails("CVIntoBay.SelectExternalControl", configLegends, LiveGroupBuilders.SurfaceGroups.SelectBaySectionStubFnGrpId.Name + "ExternalControl") });
            // And or controllers for the above
            foreach (var selectCVIntoBayFunc in new[]
            {
                new { Name = "EQ", Legends = eqLegends },
                new { Name = "AllPassDelay", Legends = allPassDelayLegends },
                new { Name = "Panner", Legends = pannerLegends },
                new { Name = "Dynamics", Legends = dynamicsLegends },
                new { Name = "Input", Legends = inputLegends },
                new { Name = "InsertA", Legends = insertALegends },
                new { Name = "InsertB", Legends = insertBLegends },
                new { Name = "Config", Legends = configLegends },
                new { Name = "ExternalControl", Legends = externalControlLegends }
            })
            {
                // For each processing section, "CV.Select" plus the name combines two radio rows,
                // the channel view row ending ".Main" and the matching CVIntoBay row, through an
                // AndSwitchFunction. For EQ the inputs are CV.SelectEQ.Main and
                // CVIntoBay.SelectEQ. These sections have no upper panel row, so only two inputs
                // are used.
                new AndSwitchFunction("CV.Select" + selectCVIntoBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, selectCVIntoBayFunc.Legends, new NetworkFunctionId[]
                {
                    new NetworkFunctionId("CV.Select" + selectCVIntoBayFunc.Name + ".Main", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                    new NetworkFunctionId("CVIntoBay.Select" + selectCVIntoBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
                });
            }

            // Fader and bus sections add a third input from the upper panel navigation group.
            // Every name in this list (Fader, Aux, Stem, Master, VCA, MG) has an
            // "UpperPanel.Select" row in that group. A name added here without such a row would
            // point at a function this method never builds.
            foreach (var selectCVIntoBayFunc in new[]
            {
                new { Name = "Fader", Legends = faderLegends },
                new { Name = "Aux", Legends = auxLegends },
                new { Name = "Stem", Legends = stemLegends },
                new { Name = "Master", Legends = masterLegends },
                new { Name = "VCA", Legends = vcaLegends },
                new { Name = "MG", Legends = muteGroupLegends },
            })
            {
                // For VCA the inputs are CV.SelectVCA.Main, CVIntoBay.SelectVCA and
                // UpperPanel.SelectVCA, all per console, regular 0, located Here.
                new AndSwitchFunction("CV.Select" + selectCVIntoBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, selectCVIntoBayFunc.Legends, new NetworkFunctionId[]
                {
                    new NetworkFunctionId("CV.Select" + selectCVIntoBayFunc.Name + ".Main", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                    new NetworkFunctionId("CVIntoBay.Select" + selectCVIntoBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                    new NetworkFunctionId("UpperPanel.Select" + selectCVIntoBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
                });
            }

            // CV.SelectMGVCA combines the CV.SelectMG and CV.SelectVCA functions that the second
            // loop just built, through an OrSwitchFunction with the MGVCA legend. It therefore
            // sits one level above the AND switches, and the combined loop below relies on it
            // existing under this name.
            string muteGroupVcaFunctionName = "CV.SelectMGVCA";
            AssignerRegularity muteGroupVcaAssignerRegularity = AssignerRegularity.PerConsole;
            int muteGroupVcaRegular = 0;
            int muteGroupVcaIndex = 0;
            string[] muteGroupVcaLegends_ = muteGroupVcaLegends;
            FunctionId[] muteGroupVcaFunctionIds =
            {
                new NetworkFunctionId("CV.SelectMG", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                new NetworkFunctionId("CV.SelectVCA", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
            };
            var muteGroupVcaSwitchFunction = new OrSwitchFunction(muteGroupVcaFunctionName, muteGroupVcaAssignerRegularity, muteGroupVcaRegular, muteGroupVcaIndex, muteGroupVcaLegends_, muteGroupVcaFunctionIds);

            //ChannelView into Bay
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                    new[] { "BayFPFunctions.Path", BayParamFunctionGroups.TopLevelGroupName, BayKnobsFunctionGroups.TopLevelGroupName, "BayPopupFunctions", "BayPopupFunctions", "BayPopupFunctions" },
                    new[] { "Section", "Section", "Section", "BusDetails", "InsertMeters", "BayInsertedRackSlotSwapPoint" },
                    swappablePathGroupSpecifiers,
                    new[] { new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectEQ.Main", eqLegends, new[] { "BayFPSection.EQ", BayParamFunctionGroups.EqSectionGroupName, BayKnobsFunctionGroups.EqSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, null, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectAllPassDelay.Main", allPassDelayLegends, new[] { "BayFPSection.AllPassDelay", BayParamFunctionGroups.AllPassDelaySectionGroupName, BayKnobsFunctionGroups.AllPassDelaySectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, null, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectPanner.Main", pannerLegends, new[] { "BayFPSection.Panner", BayParamFunctionGroups.PannerSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectDynamics.Main", dynamicsLegends, new[] { "BayFPSection.Dynamics", BayParamFunctionGroups.DynamicsSectionGroupName, BayKnobsFunctionGroups.DynamicsSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, null, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectInput.Main", inputLegends, new[] { "BayFPSection.Input", BayParamFunctionGroups.InputSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectInsertA.Main", insertALegends, new[] { "BayFPSection.InsertA", BayParamFunctionGroups.BlankSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.InsertA", "InsertRacKSlotAFunc" }, new[] { null, BayParamFunctionGroups.BlankGroupSpecifier, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, null, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectInsertB.Main", insertBLegends, new[] { "BayFPSection.InsertB", BayParamFunctionGroups.BlankSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.InsertB", "InsertRacKSlotBFunc" }, new[] { null, BayParamFunctionGroups.BlankGroupSpecifier, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, null, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectFader.Main", faderLegends, new[] { "BayFPSection.Fader", BayParamFunctionGroups.FaderSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectAux.Main", auxLegends, new[] { "BayFPSection.PerAux", BayParamFunctionGroups.PerAuxSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsPerAux", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, BayKnobsFunctionGroups.BlankGroupSpecifier, null, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectStem.Main", stemLegends, new[] { "BayFPSection.PerStem", BayParamFunctionGroups.PerStemSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsPerStem", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, BayKnobsFunctionGroups.BlankGroupSpecifier, null, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectMaster.Main", masterLegends, new[] { "BayFPSection.PerMaster", BayParamFunctionGroups.PerMasterSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsPerMaster", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, BayKnobsFunctionGroups.BlankGroupSpecifier, null, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectVCA.Main", vcaLegends, new[] { "BayFPSection.MGVCA", BayParamFunctionGroups.BlankSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, BayParamFunctionGroups.BlankGroupSpecifier, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectMG.Main", muteGroupLegends, new[] { "BayFPSection.MGVCA", BayParamFunctionGroups.BlankSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, BayParamFunctionGroups.BlankGroupSpecifier, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectConfig.Main", configLegends, new[] { "BayFPSection.Config", BayParamFunctionGroups.BlankSectionGroupName, BayKnobsFunctionGroups.BlankSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, BayParamFunctionGroups.BlankGroupSpecifier, BayKnobsFunctionGroups.BlankGroupSpecifier, blankVcaGroupSpecifier, blankGroupSpecifier, null }),
                    new RadioGroupSelectionFunctions.FunctionDetails("Bay.SelectExternalControl.Main", externalControlLegends, new[] { "BayFPSection.ExternalControl", BayParamFunctionGroups.PerExternalControlSectionGroupName, BayKnobsFunctionGroups.ExternalControlSectionGroupName, "BusDetailsBlank", "InsertMetersFunctions.None", "InsertRackSlot.Blank" }, new[] { null, null, null, blankVcaGroupSpecifier, blankGroupSpecifier, null }) });

            // The bay radio group above has six swap points, three in BayPopupFunctions. Each row
            // lists six group names and six specifiers in swap point order. The VCA and MG rows
            // both select BayFPSection.MGVCA. Here Bay.SelectMGVCA.Main merges the
            // Bay.SelectMG.Main and Bay.SelectVCA.Main rows through an OrSwitchFunction, matching
            // CV.SelectMGVCA on the channel view side.
            string bayMuteGroupVcaFunctionName = "Bay.SelectMGVCA.Main";
            AssignerRegularity bayMuteGroupVcaAssignerRegularity = AssignerRegularity.PerConsole;
            int bayMuteGroupVcaRegular = 0;
            int bayMuteGroupVcaIndex = 0;
            string[] bayMuteGroupVcaLegends_ = muteGroupVcaLegends;

            FunctionId[] bayMuteGroupVcaFunctionIds =
            {
                new NetworkFunctionId("Bay.SelectMG.Main", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                new NetworkFunctionId("Bay.SelectVCA.Main", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
            };
            var bayMuteGroupVcaSwitchFunction = new OrSwitchFunction(bayMuteGroupVcaFunctionName, bayMuteGroupVcaAssignerRegularity, bayMuteGroupVcaRegular, bayMuteGroupVcaIndex, bayMuteGroupVcaLegends_, bayMuteGroupVcaFunctionIds);

            // Each of the 16 names below has both a "CV.Select" function and a "Bay.Select" name
            // plus ".Main" function. The channel view side comes from the two AND loops or the
            // CV.SelectMGVCA OR, and the bay side from a bay radio row or the Bay.SelectMGVCA.Main
            // OR. The names are distinct, which the two Dictionary.Add calls per pass depend on.
            SelectTwoToOneSwitchFunctionIds = new Dictionary<String, FunctionId>();
            foreach (var selectCVBayFunc in new[]
            {
                new { Name = "EQ", Legends = eqLegends },
                new { Name = "AllPassDelay", Legends = allPassDelayLegends },
                new { Name = "Panner", Legends = pannerLegends },
                new { Name = "Dynamics", Legends = dynamicsLegends },
                new { Name = "Input", Legends = inputLegends },
                new { Name = "InsertA", Legends = insertALegends },
                new { Name = "InsertB", Legends = insertBLegends },
                new { Name = "Fader", Legends = faderLegends },
                new { Name = "Aux", Legends = auxLegends },
                new { Name = "Stem", Legends = stemLegends },
                new { Name = "Master", Legends = masterLegends },
                new { Name = "VCA", Legends = vcaLegends },
                new { Name = "MG", Legends = muteGroupLegends },
                new { Name = "MGVCA", Legends = muteGroupVcaLegends },
                new { Name = "Config", Legends = configLegends },
                new { Name = "ExternalControl", Legends = externalControlLegends }
            })
            {
                // CV+MainBay plus the section name combines the channel view selection with the
                // main bay row. For Fader the inputs are CV.SelectFader and Bay.SelectFader.Main;
                // its id is the shared second input of both two-to-one switches below.
                var switchFucntion = new AndSwitchFunction("CV+MainBay.Select" + selectCVBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, selectCVBayFunc.Legends, new NetworkFunctionId[]
                {
                    new NetworkFunctionId("CV.Select" + selectCVBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                    new NetworkFunctionId("Bay.Select" + selectCVBayFunc.Name + ".Main", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                });

                // "Select" plus the name chooses between the plain channel view selection and the
                // combined one. The selector is CombinedFollowChannel, built in
                // BuildGlobalHelperFunctions and referred to here only through its id. The third
                // argument is the combined output, reached later through CombinedSwitchFunction.
                var selectCombinedBay = new TwoToOneSwitch(new NetworkFunctionId("CV.Select" + selectCVBayFunc.Name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                    new NetworkFunctionId(switchFucntion.Id),
                    new FunctionId("Select" + selectCVBayFunc.Name, AssignerRegularity.PerConsole, 0, 0),
                    new NetworkFunctionId("CombinedFollowChannel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
                );

                // "Bay.Select" plus the name does the same for the bay side. It chooses between
                // Bay.Select plus the name plus ".Main" and the same combined function, under the
                // same CombinedFollowChannel selector.
                var selectSeparateBay = new TwoToOneSwitch(new NetworkFunctionId("Bay.Select" + selectCVBayFunc.Name + ".Main", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                    new NetworkFunctionId(switchFucntion.Id),
                    new FunctionId("Bay.Select" + selectCVBayFunc.Name, AssignerRegularity.PerConsole, 0, 0),
                    new NetworkFunctionId("CombinedFollowChannel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
                );

                // Builds one protect-mode variant per strip, regulars 1 to 12 inclusive, on the
                // Recallable routed regularity. The second input is null and
                // AutomationRecallProtectMode is the selector.
                for (int baySelect = 1; baySelect <= 12; baySelect++)
                {
                    // Each variant is PerStrip at index 0, takes the combined Select switch as its
                    // first input and leaves the second empty. AutomationRecallProtectMode chooses
                    // between the two, so with 16 names this loop builds 192 SelectOrProtect
                    // functions.
                    new TwoToOneSwitch(new NetworkFunctionId(selectCombinedBay.CombinedSwitchFunction.Id),
                        null,
                        new FunctionId("SelectOrProtect" + selectCVBayFunc.Name, AssignerRegularity.PerStrip, baySelect, 0),
                        new NetworkFunctionId("AutomationRecallProtectMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
                    );
                }

                // Keys are "CVBay." or "Bay." plus the section name, for 32 entries in all. A
                // repeated name in the list would make Add throw ArgumentException and stop the
                // build.
                SelectTwoToOneSwitchFunctionIds.Add("CVBay." + selectCVBayFunc.Name, selectCombinedBay.CombinedSwitchFunction.Id);
                SelectTwoToOneSwitchFunctionIds.Add("Bay." + selectCVBayFunc.Name, selectSeparateBay.CombinedSwitchFunction.Id);
            }

            // Single-element legend array shared by both bay button selector rows.
            string[] emptyStringArray = new[] { "" };

            // Radio group over the same path specifiers as the bay section group. Its two rows
            // swap the BayButtonSelectors point in BayPopupFunctions to either the CV+Bay or the
            // IndBay selector group.
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                    "BayPopupFunctions",
                    "BayButtonSelectors",
                    swappablePathGroupSpecifiers,
                    new[] { new RadioGroupSelectionFunctions.FunctionDetails("SelectCVBayButtons", emptyStringArray, "CV+Bay.BayButtonSelectors"),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectIndBayButtons", emptyStringArray, "IndBay.BayButtonSelectors") });
        }

        /// <summary>
        /// Creates the five bus select functions, all on PerMatrixChan at regular 0 and index 0.
        /// Aux, stem and master each cover their bus regularity and its DSP counterpart; aux covers
        /// PerAux and PerDspAux. VCA and mute group cover one regularity each. The last argument is
        /// "BusSelect" for the three bus kinds and its own name for VCA and for mute group.
        /// </summary>
        private static void BuildBusSelectFunctions()
        {
            AuxBusSelectFunction = new BusSelectFunction("SelectedAux", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "Aux" },
                new[] { AssignerRegularity.PerAux, AssignerRegularity.PerDspAux }, "BusSelect");

            StemBusSelectFunction = new BusSelectFunction("SelectedStem", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "Stem" },
                new[] { AssignerRegularity.PerStem, AssignerRegularity.PerDspStem }, "BusSelect");

            MasterBusSelectFunction = new BusSelectFunction("SelectedMaster", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "Mstr", "Master" },
                new[] { AssignerRegularity.PerMaster, AssignerRegularity.PerDspMaster }, "BusSelect");

            VcaBusSelectFunction = new BusSelectFunction("SelectedVCA", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "VCA" },
                new[] { AssignerRegularity.PerVca }, "VCASelect");

            MuteGroupBusSelectFunction = new BusSelectFunction("SelectedMuteGroup", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "MG", "Mute Group" },
                new[] { AssignerRegularity.PerMuteGroup }, "MuteGroupSelect");
        }

        /// <summary>
        /// Both steps register pagers on the bus select properties, so this must run after
        /// BuildBusSelectFunctions. Single pagers are registered before upper panel ones for every
        /// bus kind.
        /// </summary>
        private static void BuildBusPagingFunctions()
        {
            BuildSinglePagingFunctions();
            BuildMultiplePagingFunctions();
        }

        /// <summary>
        /// Each pager names its bus kind, the regularity it pages over and a range function named
        /// as the pager name plus ".Range". With pageSize 1 every page holds exactly one bus,
        /// giving step-by-one navigation.
        /// </summary>
        private static void BuildSinglePagingFunctions()
        {
            AuxSinglePagingFunction = new PagingFunction("SingleAuxPaging", AssignerRegularity.PerMatrixChan, 0, 0, "Aux", AssignerRegularity.PerAux, "SingleAuxPaging.Range", pageSize: 1);
            AuxBusSelectFunction.RegisterPagingFunction(AuxSinglePagingFunction);

            StemSinglePagingFunction = new PagingFunction("SingleStemPaging", AssignerRegularity.PerMatrixChan, 0, 0, "Stem", AssignerRegularity.PerStem, "SingleStemPaging.Range", pageSize: 1);
            StemBusSelectFunction.RegisterPagingFunction(StemSinglePagingFunction);

            MasterSinglePagingFunction = new PagingFunction("SingleMasterPaging", AssignerRegularity.PerMatrixChan, 0, 0, "Master", AssignerRegularity.PerMaster, "SingleMasterPaging.Range", pageSize: 1);
            MasterBusSelectFunction.RegisterPagingFunction(MasterSinglePagingFunction);

            VcaSinglePagingFunction = new PagingFunction("SingleVcaPaging", AssignerRegularity.PerMatrixChan, 0, 0, "VCA", AssignerRegularity.PerVca, "SingleVcaPaging.Range", pageSize: 1);
            VcaBusSelectFunction.RegisterPagingFunction(VcaSinglePagingFunction);

            MuteGroupSinglePagingFunction = new PagingFunction("SingleMuteGroupPaging", AssignerRegularity.PerMatrixChan, 0, 0, "MG", AssignerRegularity.PerMuteGroup, "SingleMuteGroupPaging.Range", pageSize: 1);
            MuteGroupBusSelectFunction.RegisterPagingFunction(MuteGroupSinglePagingFunction);
        }

        /// <summary>
        /// With pageSize 8, a bus kind with 24 regulars spans three pages of 8. The mute group
        /// pager uses 10, so 20 mute groups would fill two pages.
        /// </summary>
        private static void BuildMultiplePagingFunctions()
        {
            AuxUpperPanelPagingFunction = new PagingFunction("AuxUpperPanelPaging", AssignerRegularity.PerMatrixChan, 0, 0, 
                "Aux", AssignerRegularity.PerAux, "AuxUpperPanelPaging.Range", pageSize: 8);
            AuxBusSelectFunction.RegisterPagingFunction(AuxUpperPanelPagingFunction);

            StemUpperPanelPagingFunction = new PagingFunction("StemUpperPanelPaging", AssignerRegularity.PerMatrixChan, 0, 0, 
                "Stem", AssignerRegularity.PerStem, "StemUpperPanelPaging.Range", pageSize: 8);
            StemBusSelectFunction.RegisterPagingFunction(StemUpperPanelPagingFunction);

            MasterUpperPanelPagingFunction = new PagingFunction("MasterUpperPanelPaging", AssignerRegularity.PerMatrixChan, 0, 0, 
                "Master", AssignerRegularity.PerMaster, "MasterUpperPanelPaging.Range", pageSize: 8);
            MasterBusSelectFunction.RegisterPagingFunction(MasterUpperPanelPagingFunction);

            VcaUpperPanelPagingFunction = new PagingFunction("VcaUpperPanelPaging", AssignerRegularity.PerMatrixChan, 0, 0, 
                "VCA", AssignerRegularity.PerVca, "VcaUpperPanelPaging.Range", pageSize: 8);
            VcaBusSelectFunction.RegisterPagingFunction(VcaUpperPanelPagingFunction);

            MuteGroupUpperPanelPagingFunction = new PagingFunction("MuteGroupUpperPanelPaging", AssignerRegularity.PerMatrixChan, 0, 0,
                "MG", AssignerRegularity.PerMuteGroup, "MuteGroupUpperPanelPaging.Range", pageSize: 10);
            MuteGroupBusSelectFunction.RegisterPagingFunction(MuteGroupUpperPanelPagingFunction);

            // The detail view pager holds 36 VCAs per page and is the third pager registered on
            // VcaBusSelectFunction.
            VcaDetailViewPagingFunction = new PagingFunction("VcaDetailViewPaging", AssignerRegularity.PerMatrixChan, 0, 0, "VCA", AssignerRegularity.PerVca, "VcaDetailViewPaging.Range", pageSize: 36);
            VcaBusSelectFunction.RegisterPagingFunction(VcaDetailViewPagingFunction);
        }

        /// <summary>
        /// Unlike its sibling builders this one is an instance method. For every PerRackSlot
        /// regular from Min to Max inclusive, it builds GoToEffectRacksAndSelectSlot on that slot.
        /// The function combines the slot's selected function from FxSlotSelectionBlock with the
        /// front panel Effects root screen item.
        /// </summary>
        private void BuildFxSlotSelectionFunctions()
        {
            for (var rackFxSlots = AssignerRegularityHelper.Min(AssignerRegularity.PerRackSlot); rackFxSlots <= AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot); rackFxSlots++)
            {
                // GetSelectedFunction's result is rewrapped by Id into a NetworkFunctionId located
                // Here, so it can go into the NetworkFunctionId input array below.
                var selectedFunctionId = new NetworkFunctionId(FxSlotSelectionBlock.GetSelectedFunction("FXSlots", AssignerRegularity.PerRackSlot, rackFxSlots, 0, AssignerFunctionLocation.Here).Id);

                // function to goto FX Racks and select the slot
                new AndSwitchFunction("GoToEffectRacksAndSelectSlot",
                                      AssignerRegularity.PerRackSlot,
                                      rackFxSlots, 0, s_fxSlotSelectLegends,
                                      new NetworkFunctionId[]
                                      {
                                          selectedFunctionId,
                                          new NetworkFunctionId("ScreenPageRootItem.Effects", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel)
                                      },
                                      false, true);
            }
        }
          
        /// <summary>
        /// Builds console-wide helpers. CombinedFollowChannel chooses between FollowChannel and
        /// QueryFollowChannel under QueryManager.QueryState, with no combined legends. The method
        /// also adds per-channel solo-in-place clear switches and the screen menu enum switches
        /// with their soft keys. It finishes with the matrix lock toggles and one tap tempo
        /// function per rack. CombinedFollowChannel is the selector that the section selection
        /// switches name.
        /// </summary>
        private static void BuildGlobalHelperFunctions()
        {
            var dummyInstance2 = QueryManager.Instance;

            // Follow Channel Switch.
            var combinedFollowChannel = new TwoToOneSwitch(new NetworkFunctionId("FollowChannel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel),
                                                           new NetworkFunctionId("QueryFollowChannel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel),
                                                           new FunctionId("CombinedFollowChannel", AssignerRegularity.PerConsole, 0, 0),
                                                           new NetworkFunctionId("QueryManager.QueryState", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.FrontPanel),
                                                           combinedFunctionLegends: null
                                                           );


            //Clear for all channels
            var regularity = AssignerRegularity.PerChan;
            // For every PerChan regular, SoloSIPClear chooses between that channel's Clear and the
            // console-wide SoloInPlaceClear. SoloInPlaceClear also serves as the selector, and
            // every input and selector id is on the audio server.
            foreach (var regular in AssignerRegularityHelper.AllRegulars(regularity))
            {
                new TwoToOneSwitch(new NetworkFunctionId("Clear", regularity, regular, 0, AssignerFunctionLocation.AudioServer),
                                   new NetworkFunctionId("SoloInPlaceClear", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer),
                                   new FunctionId("SoloSIPClear", regularity, regular, 0),
                                   new NetworkFunctionId("SoloInPlaceClear", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            }

            // The menu setup object is created before the menu switches and CreateSoftKeyFunctions
            // is called on it after all of them. Each EnumToSwitch ties one enum value to a
            // switch. The first name is the enum function, the fourth is the switch's own name,
            // legends run from short to long form, and the LED dictionary lights On only for that
            // same value. Every row passes allowSwitchOnOff: true.
            var setup = new LiveScreenPageMenuSetup();

            //UI only for software
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.ChannelView", new[] { "Chan", "Channel View" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.ChannelView }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.ChannelView, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            // Root menu rows continue with the same pattern; ScreenQuery is the only root item
            // with three legend forms.
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.Setup", new[] { "Stup", "Setup" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.Setup }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.Setup, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.Automation", new[] { "Auto", "Automation" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.Automation }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.Automation, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.Overview", new[] { "Over", "Overview" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.Overview }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.Overview, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.Effects", new[] { "FX", "Effects" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.Effects }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.Effects, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.Matrix", new[] { "Mtx", "Matrix" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.Matrix }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.Matrix, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.ScreenQuery", new[] { "ScnQ", "Scrn Qry", "Screen Query" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.ScreenQuery }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.ScreenQuery, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuRootItem>("ScreenPageMenuRootItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuRootItem.Tools", new[] { "Tls", "Tools" }, new List<ScreenPageMenuRootItem> { ScreenPageMenuRootItem.Tools }, new Dictionary<ScreenPageMenuRootItem, LedValueEventArgs> { { ScreenPageMenuRootItem.Tools, LedValueEventArgs.On } }, allowSwitchOnOff: true);

            // Setup submenu items follow the same pattern on ScreenPageMenuSetupItem. IO has a
            // single legend, and the others have a short and a long form.
            new EnumToSwitch<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupItem.Options", new[] { "Opts", "Options" }, new List<ScreenPageMenuSetupItem> { ScreenPageMenuSetupItem.Options }, new Dictionary<ScreenPageMenuSetupItem, LedValueEventArgs> { { ScreenPageMenuSetupItem.Options, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupItem.ConsoleConfiguration", new[] { "Cfig", "Console Configuration" }, new List<ScreenPageMenuSetupItem> { ScreenPageMenuSetupItem.ConsoleConfiguration }, new Dictionary<ScreenPageMenuSetupItem, LedValueEventArgs> { { ScreenPageMenuSetupItem.ConsoleConfiguration, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupItem.IO", new[] { "I/O" }, new List<ScreenPageMenuSetupItem> { ScreenPageMenuSetupItem.IO }, new Dictionary<ScreenPageMenuSetupItem, LedValueEventArgs> { { ScreenPageMenuSetupItem.IO, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupItem.MelleNor", new[] { "XyRt", "XY Routing" }, new List<ScreenPageMenuSetupItem> { ScreenPageMenuSetupItem.MelleNor }, new Dictionary<ScreenPageMenuSetupItem, LedValueEventArgs> { { ScreenPageMenuSetupItem.MelleNor, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupItem.FileManager", new[] { "FM", "File Manager" }, new List<ScreenPageMenuSetupItem> { ScreenPageMenuSetupItem.FileManager }, new Dictionary<ScreenPageMenuSetupItem, LedValueEventArgs> { { ScreenPageMenuSetupItem.FileManager, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupItem.LayerManager", new[] { "LM", "Layer Manager" }, new List<ScreenPageMenuSetupItem> { ScreenPageMenuSetupItem.LayerManager }, new Dictionary<ScreenPageMenuSetupItem, LedValueEventArgs> { { ScreenPageMenuSetupItem.LayerManager, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupItem.SystemPower", new[] { "Sys", "System" }, new List<ScreenPageMenuSetupItem> { ScreenPageMenuSetupItem.SystemPower }, new Dictionary<ScreenPageMenuSetupItem, LedValueEventArgs> { { ScreenPageMenuSetupItem.SystemPower, LedValueEventArgs.On } }, allowSwitchOnOff: true);

            // Options submenu under setup; User and Daw carry one legend each, and the others
            // carry a short and a long form.
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.Console", new[] { "Cons", "Console" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.Console }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.Console, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.System", new[] { "Sys", "System" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.System }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.System, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.Surface", new[] { "Sur", "Surface" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.Surface }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.Surface, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.User", new[] { "User" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.User }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.User, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.UserKeys", new[] { "UKey", "User Keys" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.UserKeys }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.UserKeys, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.Remote", new[] { "Rmte", "Remote" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.Remote }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.Remote, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.Network", new[] { "Net", "Network" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.Network }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.Network, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.Daw", new[] { "DAW" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.Daw }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.Daw, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupOptionsItem.ExternalControl", new[] { "Ext", "External Control" }, new List<ScreenPageMenuSetupOptionsItem> { ScreenPageMenuSetupOptionsItem.ExternalControl }, new Dictionary<ScreenPageMenuSetupOptionsItem, LedValueEventArgs> { { ScreenPageMenuSetupOptionsItem.ExternalControl, LedValueEventArgs.On } }, allowSwitchOnOff: true);

            // File manager submenu with three items, each with a short and a long legend.
            new EnumToSwitch<ScreenPageMenuSetupFileManagerItem>("ScreenPageMenuSetupFileManagerItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupFileManagerItem.PatchManager", new[] { "PaMa", "Patch Manager" }, new List<ScreenPageMenuSetupFileManagerItem> { ScreenPageMenuSetupFileManagerItem.PatchManager }, new Dictionary<ScreenPageMenuSetupFileManagerItem, LedValueEventArgs> { { ScreenPageMenuSetupFileManagerItem.PatchManager, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupFileManagerItem>("ScreenPageMenuSetupFileManagerItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupFileManagerItem.Presets", new[] { "Pr", "Presets" }, new List<ScreenPageMenuSetupFileManagerItem> { ScreenPageMenuSetupFileManagerItem.Presets }, new Dictionary<ScreenPageMenuSetupFileManagerItem, LedValueEventArgs> { { ScreenPageMenuSetupFileManagerItem.Presets, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupFileManagerItem>("ScreenPageMenuSetupFileManagerItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupFileManagerItem.Showfiles", new[] { "Show", "Showfiles" }, new List<ScreenPageMenuSetupFileManagerItem> { ScreenPageMenuSetupFileManagerItem.Showfiles }, new Dictionary<ScreenPageMenuSetupFileManagerItem, LedValueEventArgs> { { ScreenPageMenuSetupFileManagerItem.Showfiles, LedValueEventArgs.On } }, allowSwitchOnOff: true);

            // Tools submenu; each item has three legend forms, from four-letter to full name.
            new EnumToSwitch<ScreenPageMenuToolsItem>("ScreenPageMenuToolsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuToolsItem.TalkbackGroups", new[] { "TBGr", "TB Groups", "Talkback Groups" }, new List<ScreenPageMenuToolsItem> { ScreenPageMenuToolsItem.TalkbackGroups }, new Dictionary<ScreenPageMenuToolsItem, LedValueEventArgs> { { ScreenPageMenuToolsItem.TalkbackGroups, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuToolsItem>("ScreenPageMenuToolsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuToolsItem.SignalSwitcher", new[] { "SgSw", "Sgn Sw", "Signal Switcher" }, new List<ScreenPageMenuToolsItem> { ScreenPageMenuToolsItem.SignalSwitcher }, new Dictionary<ScreenPageMenuToolsItem, LedValueEventArgs> { { ScreenPageMenuToolsItem.SignalSwitcher, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuToolsItem>("ScreenPageMenuToolsItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuToolsItem.EventManager", new[] { "EvMn", "EventMan", "Event Manager" }, new List<ScreenPageMenuToolsItem> { ScreenPageMenuToolsItem.EventManager }, new Dictionary<ScreenPageMenuToolsItem, LedValueEventArgs> { { ScreenPageMenuToolsItem.EventManager, LedValueEventArgs.On } }, allowSwitchOnOff: true);

            // System power submenu with two items; its System entry reuses the "Sys"/"System"
            // legends of the setup item of the same name on a different enum.
            new EnumToSwitch<ScreenPageMenuSetupSystemPowerItem>("ScreenPageMenuSetupSystemPowerItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupSystemPowerItem.System", new[] { "Sys", "System" }, new List<ScreenPageMenuSetupSystemPowerItem> { ScreenPageMenuSetupSystemPowerItem.System }, new Dictionary<ScreenPageMenuSetupSystemPowerItem, LedValueEventArgs> { { ScreenPageMenuSetupSystemPowerItem.System, LedValueEventArgs.On } }, allowSwitchOnOff: true);
            new EnumToSwitch<ScreenPageMenuSetupSystemPowerItem>("ScreenPageMenuSetupSystemPowerItem", AssignerRegularity.PerConsole, 0, 0, "ScreenPageMenuSetupSystemPowerItem.Power", new[] { "Pow", "Power" }, new List<ScreenPageMenuSetupSystemPowerItem> { ScreenPageMenuSetupSystemPowerItem.Power }, new Dictionary<ScreenPageMenuSetupSystemPowerItem, LedValueEventArgs> { { ScreenPageMenuSetupSystemPowerItem.Power, LedValueEventArgs.On } }, allowSwitchOnOff: true);


            //Create all the item set setup for items above
            setup.CreateSoftKeyFunctions();

            // Both toggles are per matrix channel at regular and index 0, stored in the static
            // properties so other groups can assign them.
            MatrixLockFunction = new ToggleSwitchFunction("ToggleSwitch.MatrixLock", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "Lock", "Matrix Lock" });
            LockDisabledFunction = new ToggleSwitchFunction("ToggleSwitch.LockDisabled", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "Unlock" });

            // Tempo tap functions for all racks
            var fxRegularity = AssignerRegularity.PerRack;
            // One tap tempo function per rack regular, from Min to Max inclusive, each targeting
            // TempoDelay on the audio server. The long legend embeds the rack number, so rack 3
            // reads "Rack 3 Tap Tempo".
            for (int rack = AssignerRegularityHelper.Min(fxRegularity); rack <= AssignerRegularityHelper.Max(fxRegularity); rack++)
            {
                new TempoTapFunction("TapTempoFunction.TempoDelay", fxRegularity, rack, 0, new string[] { "Tempo", "Rack " + rack + " Tap Tempo" }, "TempoDelay", AssignerFunctionLocation.AudioServer);
            }
        }

        /// <summary>
        /// Handler for NetworkConnectionManager.SurfaceIdChanged, also called once directly when
        /// linking is set up. It binds the link list to "LinkedPaths" and its suspend function to
        /// "LinkSuspend", both using the surface id as the index, so surface 2 gives index 2. With
        /// no surface id both are bound to NoFunctionId. It assumes
        /// s_linkingPathListSwitchFunctions is set, which holds because the handler is subscribed
        /// only after that field is created.
        /// </summary>
        private static void AssignLinkedPathsFunction(object sender, EventArgs e)
        {
            var surfaceId = NetworkConnectionManager.Instance.GetSurfaceId();
            s_linkingPathListSwitchFunctions.AssignToFunction( surfaceId is null ? NoFunctionId : new NetworkFunctionId("LinkedPaths", AssignerRegularity.PerConsole, 0, (Int16)surfaceId, AssignerFunctionLocation.Here) );
            (s_linkingPathListSwitchFunctions as PathListLinkingAndCopyingFunctions)?.AssignToSuspendLinkFunction(surfaceId is null ? NoFunctionId : new NetworkFunctionId("LinkSuspend", AssignerRegularity.PerConsole, 0, (Int16)surfaceId, AssignerFunctionLocation.Here)); 
        }

        /// <summary>
        /// Builds per-path helpers. With quick links enabled, it builds the link list first and
        /// binds it to the current surface. Then, for each layerable path group specifier, it
        /// builds a switch following block over Select and, where supported, Solo and Query, plus
        /// momentary solo switches and solo/solo-in-place selectors. Index display functions for
        /// VCAs and mute groups finish the method.
        /// </summary>
        private static void BuildPathHelperFunctions()
        {
        
            // One SwitchFollowingSetup is shared by every SwitchFollowingBlock built in the loop
            // below.
            var switchFollowingSetup = new SwitchFollowingSetup();

            if (Options.Options.HasFunctionQuickLinks)
            {
                // The link list spans every layerable path regularity and is driven by the
                // LinkedPaths.Control control at regular and index 0.
                s_linkingPathListSwitchFunctions = new PathListLinkingAndCopyingFunctions(null, "PathLink", PRIRORA.UIConfig.PathRegularityConfig.AllLayerablePathRegularities, new ControlId("LinkedPaths.Control", AssignerRegularity.PerConsole, 0, 0));

                // Subscribing before the direct call means later surface id changes rebind the
                // link functions, while the direct call binds them to whatever surface id is
                // current now.
                NetworkConnectionManager.Instance.SurfaceIdChanged += AssignLinkedPathsFunction;
                AssignLinkedPathsFunction(null, EventArgs.Empty);
            }

            // One pass per function group specifier of every layerable path regularity, the same
            // set the bay section radio group swaps over; each specifier supplies the routed
            // regularity and regular used for all ids in the pass.
            foreach (var regularity in PRIRORA.UIConfig.PathRegularityConfig.AllLayerablePathRegularities.SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity)))
            {
                var routedRegularity = regularity.Regularity;
                var regular = regularity.Regular;
                var selectedFunctionDictionary = new Dictionary<FollowingSwitchType, NetworkFunctionId>();
                // Select is always present and follows the IsSelected function of the master
                // selected path block for this regularity and regular.
                selectedFunctionDictionary.Add(FollowingSwitchType.Select, new NetworkFunctionId(MasterSelectedPathBlock.GetBlock().GetIsSelectedFunction(routedRegularity, regular).Id));

                // Solo and Query are added only when the regularity supports them, so a block
                // follows one, two or three switch types.
                if (PRIRORA.UIConfig.PathRegularityConfig.HasSolo(routedRegularity))
                {
                    selectedFunctionDictionary.Add(FollowingSwitchType.Solo, new NetworkFunctionId("Solo", routedRegularity, regular, 0, AssignerFunctionLocation.AudioServer));
                }

                if (PRIRORA.UIConfig.PathRegularityConfig.HasQuery(routedRegularity))
                {
                    // Query and QueryHold are created here, located Here, and the Query entry
                    // points at the function just built.
                    new QueryFunction("Query", routedRegularity, regular, 0);
                    new QueryHoldFunction("QueryHold", routedRegularity, regular, 0);
                    selectedFunctionDictionary.Add(FollowingSwitchType.Query, new NetworkFunctionId("Query", routedRegularity, regular, 0, AssignerFunctionLocation.Here));
                }

                // The custom Query press handler returns true only when a last LED value exists
                // and its status is not FastFlash; a null value returns false. It is installed
                // whether or not a Query entry was added.
                new SwitchFollowingBlock(switchFollowingSetup, selectedFunctionDictionary).SetCustomPressHandler(FollowingSwitchType.Query, lastLedValue => lastLedValue != null && lastLedValue.LedStatus != LedStatus.FastFlash);

                // Both momentary switches join the shared intercancel set. The solo one targets
                // the audio server Solo, and the follow-solo one targets Follow.Solo located Here.
                if (PRIRORA.UIConfig.PathRegularityConfig.HasMomentarySolo(routedRegularity))
                {
                    new LatchToCancellableMomentarySwitch("Solo", routedRegularity, regular, 0, "Momentary.Solo", s_soloMomentaryIntercancelSet, null, AssignerFunctionLocation.AudioServer);
                    new LatchToCancellableMomentarySwitch("Follow.Solo", routedRegularity, regular, 0, "Momentary.Follow.Solo", s_soloMomentaryIntercancelSet, null, AssignerFunctionLocation.Here);
                }

                // This HasSolo overload also reports haveMomentarySolo, which picks whether the
                // solo input reads the momentary function or the latched Solo. CombinedSoloSIP
                // then chooses between that input and PressHold.SIP, with SoloInPlaceEnable as the
                // selector.
                if (PRIRORA.UIConfig.PathRegularityConfig.HasSolo(routedRegularity, out var haveMomentarySolo) && PRIRORA.UIConfig.PathRegularityConfig.HasSoloInPlace(routedRegularity))
                {
                    var soloSwitchBlock = new TwoToOneSwitch(haveMomentarySolo ? new NetworkFunctionId( "Momentary.Solo", routedRegularity, regular, 0, AssignerFunctionLocation.Here ) : new NetworkFunctionId( "Solo", routedRegularity, regular, 0, AssignerFunctionLocation.AudioServer ),
                                                             new      NetworkFunctionId( "PressHold.SIP", routedRegularity, regular, 0, AssignerFunctionLocation.AudioServer ),
                                                             new      FunctionId       ( "CombinedSoloSIP", routedRegularity, regular, 0),
                                                             new      NetworkFunctionId( "SoloInPlaceEnable", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer ));
                    
                    // The follow-side counterpart, CombinedFollowSoloSIP, uses the Follow.Solo ids
                    // located Here in place of the audio server Solo, with the same PressHold.SIP
                    // input and selector.
                    var soloSwitchBlockController = new TwoToOneSwitch(haveMomentarySolo ? new NetworkFunctionId( "Momentary.Follow.Solo", routedRegularity, regular, 0, AssignerFunctionLocation.Here ) : new NetworkFunctionId( "Follow.Solo", routedRegularity, regular, 0, AssignerFunctionLocation.Here ),
                                                                       new NetworkFunctionId( "PressHold.SIP", routedRegularity, regular, 0, AssignerFunctionLocation.AudioServer ),
                                                                       new FunctionId       ( "CombinedFollowSoloSIP", routedRegularity, regular, 0),
                                                                       new NetworkFunctionId( "SoloInPlaceEnable", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer ));
                }
            }

            // Index display functions sit on PerMatrixChan at regular 0, with the VCA regular
            // carried as the index, so VCA 4 gets index 4. They are built one per VCA regular with
            // the "{0}" format.
            foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerVca))
            {
                new IndexFormatDisplayFunction("VCAIndexFormat", AssignerRegularity.PerMatrixChan, 0, regular, "{0}", AssignerRegularity.PerVca);
            }

            foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMuteGroup))
            {
                new IndexFormatDisplayFunction("MGIndexFormat", AssignerRegularity.PerMatrixChan, 0, regular, "{0}", AssignerRegularity.PerMuteGroup);
            }

            // Mute groups get a second display set, MuteGroupIndexFormat, whose format adds an "MG
            // " prefix and whose base colour is cyan, alongside the plain MGIndexFormat set above.
            foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMuteGroup))
            {
                new IndexFormatDisplayFunction("MuteGroupIndexFormat", AssignerRegularity.PerMatrixChan, 0, regular, "MG {0}", AssignerRegularity.PerMuteGroup, baseColour: LedColourType.Cyan);
            }
        }

     
        /// <summary>
        /// Creates two per-console pass-through functions, each pairing a FunctionId with a
        /// ControlId of the same name, both with preserveBlankLegends set. Their ids are stored in
        /// the static properties so other builders can refer to both sides.
        /// </summary>
        private static void BuildSelectionTrackingfunctions()
        {
            var selectedPathSourceBInToggle = new StraightThroughFunction(new FunctionId("SelectedPathSourceBInToggle", AssignerRegularity.PerConsole, 0, 0),
                                                                          new ControlId("SelectedPathSourceBInToggle", AssignerRegularity.PerConsole, 0, 0),
                                                                          preserveBlankLegends: true);
            SelectedPathSourceBInToggleFunctionId = selectedPathSourceBInToggle.FunctionId;
            SelectedPathSourceBInToggleControlId = selectedPathSourceBInToggle.ControlId;

            var selectedPathSnapshotProtectSwitch = new StraightThroughFunction(new FunctionId("SelectedPathSnapshotProtect", AssignerRegularity.PerConsole, 0, 0),
                                                                                new ControlId("SelectedPathSnapshotProtect", AssignerRegularity.PerConsole, 0, 0),
                                                                                preserveBlankLegends: true);
            SelectedPathSnapshotProtectFunctionId = selectedPathSnapshotProtectSwitch.FunctionId;
            SelectedPathSnapshotProtectControlId = selectedPathSnapshotProtectSwitch.ControlId;
        }
    }
}
