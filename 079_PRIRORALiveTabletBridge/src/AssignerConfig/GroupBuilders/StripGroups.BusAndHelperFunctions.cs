/*
 * Builds the assigner functions and function groups that tablet strips use for buses: paging
 * functions for aux, stem, master, dry master, VCA and mute-group views, bus select functions,
 * per-bus crosspoint gain and pan groups, radio-group selectors over those groups, per-index
 * display formatters and a tablet lock toggle. The static tables set how many bus controls a page
 * holds and are shared by every instance, while the built functions are kept in instance fields
 * and properties. BuildBusPagingFunctions registers paging functions on the select functions, so
 * BuildBusSelectionFunctions must run before it. The selectors built in
 * BuildBusRoutingPanSelectionFunctions point at the "BusDetailsFunctions" group ids that
 * MakeBusGainAndPanGroups creates, so the two sets of names must stay in step.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.DisplayUtils;

#endregion


namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    internal partial class StripGroups : GroupBuilder
    {
        private static readonly object s_functionsBuildingLock = new object();

        /// <summary>
        /// Number of crosspoint page groups MakeBusGainAndPanGroups builds for each parameter. Only
        /// PerAux and PerStem are keys, so passing any other bus regularity to that method throws
        /// KeyNotFoundException from the indexer.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, int> s_numBusControls =
            new Dictionary<AssignerRegularity, int>
            {
                {AssignerRegularity.PerAux, BusPageSize},
                {AssignerRegularity.PerStem, BusPageSize}
            };

        /// <summary>
        /// Master page sizes come from NumRegulars(), so a single page shows every master or dry
        /// master. BuildBusPagingFunctions reads these values as the page sizes of the two master
        /// paging functions.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, int> s_numMasterControls =
            new Dictionary<AssignerRegularity, int>
            {
                {AssignerRegularity.PerMaster, AssignerRegularity.PerMaster.NumRegulars()},
                {AssignerRegularity.PerDryMaster, AssignerRegularity.PerDryMaster.NumRegulars()}
            };

        /// <summary>
        /// Maps each of the four bus regularities to a plain type name.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, string> s_busTypeNames =
            new Dictionary<AssignerRegularity, string>
            {
                {AssignerRegularity.PerAux, "Aux"},
                {AssignerRegularity.PerStem, "Stem"},
                {AssignerRegularity.PerMaster, "Master"},
                {AssignerRegularity.PerDryMaster, "DryMaster"}
            };


        /// <summary>
        /// For every specifier of every layerable path regularity, creates one group named from the
        /// instance prefix and fills it with the decrement and increment selected-path functions.
        /// Both functions use PerConsole with indices 0, 0, so every group gets the same
        /// console-wide pair rather than a per-path copy.
        /// </summary>
        private void BuildInstancedFunctions()
        {
            foreach (FunctionGroupSpecifier groupSpecifier in
                PathRegularityConfig.AllLayerablePathRegularities.SelectMany(
                    curRegularity => GetFunctionGroupSpecifiers(curRegularity)))
            {
                // The instance prefix goes into the group id, which keeps the ids of different
                // instances apart for the same specifier.
                FunctionGroup instancedGroup = new FunctionGroup(groupSpecifier.ToFunctionGroupId(
                    this.m_instancePrefix + PathProcessingInstancedFunctionGroupName));

                instancedGroup.AddFunction(this.m_instancePrefix + "TabletPathProcessingControls.DecrementSelectedPath",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

                instancedGroup.AddFunction(this.m_instancePrefix + "TabletPathProcessingControls.IncrementSelectedPath",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            }
        }

        /// <summary>
        /// For one source specifier and one bus regularity, builds seven shared groups, one per
        /// crosspoint parameter. Each shared group holds s_numBusControls[busRegularity] paged
        /// groups driven by pagingFunction, so a PerAux bus with page size N yields 7 × N paged
        /// groups. Each paged group always gets six slots in a fixed order: PathInUse, RouteIn or a
        /// blank, the control twice or two blanks, PathLabel, then a display label. Blanks keep the
        /// slot count constant, so a given position always means the same thing whether or not the
        /// control exists.
        /// </summary>
        private void MakeBusGainAndPanGroups(FunctionGroupSpecifier groupSpecifier,
            AssignerRegularity busRegularity, PagingFunction pagingFunction)
        {
            AssignerRegularity sourceRegularity = groupSpecifier.Regularity;

            // These three answers depend on the pair of source and bus regularity, so they are
            // computed once before the loops.
            bool hasGainControl =
                PathRegularityConfig.HasCrosspointGainControlToBusRegularity(sourceRegularity, busRegularity);
            bool hasPanControl =
                PathRegularityConfig.HasCrosspointPanControlToBusRegularity(sourceRegularity, busRegularity);
            bool routesToBus = PathRegularityConfig.RoutesToBusRegularity(sourceRegularity, busRegularity);

            // These four arrays are parallel and indexed by the same i. They must keep the same
            // length and order, because the loop is bounded by groupMembersControlNames.Length and
            // a shorter array would throw IndexOutOfRangeException.
            string[] panFunctionNames = {
                "Gain",
                "Pan",
                "Width",
                "Divergence",
                "FrontRearPan",
                "Depth",
                "LFEGain"

            };

            // Function names placed in the two control slots of each paged group.
            string[] groupMembersControlNames = {
                "RouteGain",
                "PanLeftRight",
                "PanWidth",
                "PanDivergence",
                "PanFrontRear",
                "PanDepth",
                "PanLFEGain"
            };

            // Labels for the white display function in the last slot.
            string[] displayFunctionNames = {
                ":Gain",
                ":Pan",
                ":Width",
                ":Diverg.",
                ":F/R",
                ":Depth",
                ":LFE"
            };

            // Only the first entry depends on gain control. The six pan-family parameters all
            // exist or are all blank together, based on hasPanControl.
            bool[] controlExists = {
                hasGainControl,
                hasPanControl,
                hasPanControl,
                hasPanControl,
                hasPanControl,
                hasPanControl,
                hasPanControl
            };

            for (int i = 0; i < groupMembersControlNames.Length; i++)
            {
                string functionName = panFunctionNames[i];
                string groupMemberName = groupMembersControlNames[i];
                bool exists = controlExists[i];

                FunctionGroup sharedGroup =
                    new FunctionGroup(
                        groupSpecifier.ToFunctionGroupId("BusDetailsFunctions."+busRegularity+"."+functionName));

                //This many bus GainPan functions are needed
                for (int i2 = 0; i2 < s_numBusControls[busRegularity]; i2++)
                {
                    // Passing i2 gives each paged group its own id within the parameter, and
                    // pagingFunction decides which bus each page position shows.
                    BusPageFunctionGroup busCrosspointGroup =
                        new BusPageFunctionGroup(
                            groupSpecifier.ToFunctionGroupId("BDFunctions."+busRegularity+"."+functionName, i2),
                            pagingFunction);
                    sharedGroup.AddFunctionGroup(busCrosspointGroup);

                    busCrosspointGroup.AddFunction("PathInUse", AssignerRegularity.PerChan, -1, 0,
                        AssignerFunctionLocation.AudioServer);

                    // RouteIn appears only when the source routes to this bus type. Otherwise
                    // NoFunctionId holds its slot so that the later slots do not shift.
                    if (routesToBus)
                    {
                        busCrosspointGroup.AddFunction("RouteIn", null, null, -2,
                            AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        busCrosspointGroup.AddFunction(NoFunctionId);
                    }

                    if (exists) //gain or pan
                    {
                        // The same control fills two consecutive slots, and the else branch adds
                        // two blanks to match that width.
                        busCrosspointGroup.AddFunction(groupMemberName, null, null, -2,
                            AssignerFunctionLocation.AudioServer);
                        busCrosspointGroup.AddFunction(groupMemberName, null, null, -2,
                            AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        busCrosspointGroup.AddFunction(NoFunctionId);
                        busCrosspointGroup.AddFunction(NoFunctionId);
                    }

                    busCrosspointGroup.AddFunction("PathLabel", AssignerRegularity.PerChan, -1, 0,
                        AssignerFunctionLocation.AudioServer);


                    // The display function shows this parameter's label from displayFunctionNames
                    // in white.
                    busCrosspointGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId(displayFunctionNames[i],
                        LedColourType.White));
                }
            }
        }

        /// <summary>
        /// Creates the paging functions and sets how many buses each page shows: aux uses
        /// BusPageSize, stem 16, master and dry master their full counts, VCA
        /// NumVcasInVcaMgDisplay, mute group 16 and the single-master view 1. Stem, master, dry
        /// master, mute-group and single-master paging are registered on select functions, which
        /// must already exist. Aux paging is not registered with any select function here.
        /// </summary>
        private void BuildBusPagingFunctions()
        {
            this.AuxPagingFunction = new PagingFunction("TabletAuxPaging", AssignerRegularity.PerConsole,
                0, 0, "Aux", AssignerRegularity.PerAux,
                "TabletAuxPaging.Range", ColourConstants.AuxColour, BusPageSize);
            this.StemPagingFunction = new PagingFunction("TabletStemPaging", AssignerRegularity.PerConsole,
                0, 0, "Stem", AssignerRegularity.PerStem,
                "TabletStemPaging.Range", ColourConstants.StemColour, 16);
            StemSelectFunction.RegisterPagingFunction(this.StemPagingFunction);
            this.MasterPagingFunction = new PagingFunction("TabletMasterPaging", AssignerRegularity.PerConsole,
                0, 0, "Master", AssignerRegularity.PerMaster,
                "TabletMasterPaging.Range", ColourConstants.MasterColour, s_numMasterControls[AssignerRegularity.PerMaster]);
            MasterSelectFunction.RegisterPagingFunction(this.MasterPagingFunction);
            // Keyed by regularity so later code can look up the master or dry master paging
            // function from a bus regularity.
            this.m_masterPagingFunctions[AssignerRegularity.PerMaster] = this.MasterPagingFunction;
            this.DryMasterPagingFunction = new PagingFunction("TabletDryMasterPaging", AssignerRegularity.PerConsole,
                0, 0, "DryMaster", AssignerRegularity.PerDryMaster,
                "TabletDryMasterPaging.Range", ColourConstants.MasterColour, s_numMasterControls[AssignerRegularity.PerDryMaster]);
            DryMasterSelectFunction.RegisterPagingFunction(this.DryMasterPagingFunction);
            this.m_masterPagingFunctions[AssignerRegularity.PerDryMaster] = this.DryMasterPagingFunction;

            //  Raw Paging Functions
            VcaPagingFunction = new PagingFunction("VcaDetailViewPaging", AssignerRegularity.PerConsole,
                0, 0, "VCA", AssignerRegularity.PerVca,
                "VcaDetailViewPaging.Range", LedColourType.White, NumVcasInVcaMgDisplay);
            MuteGroupDetailViewPagingFunction = new PagingFunction("MuteGroupDetailViewPaging", AssignerRegularity.PerConsole,
                0, 0, "MG", AssignerRegularity.PerMuteGroup,
                "MuteGroupDetailViewPaging.Range", LedColourType.White, 16);
            MuteGroupBusSelectFunction.RegisterPagingFunction(MuteGroupDetailViewPagingFunction);
            MasterSinglePagingFunction = new PagingFunction("SingleMasterPaging", AssignerRegularity.PerConsole,
                0, 0, "Master", AssignerRegularity.PerMaster,
                "SingleMasterPaging.Range", LedColourType.White, 1);
            // MasterSelectFunction now has two paging functions registered, the full master page
            // and this one-master page.
            MasterSelectFunction.RegisterPagingFunction(MasterSinglePagingFunction);
        }
        /// <summary>
        /// Creates the select functions that BuildBusPagingFunctions registers paging on. The
        /// master selector covers both PerMaster and PerDryMaster, while the dry master selector
        /// covers PerDryMaster only. No aux selector is created here.
        /// </summary>
        private void BuildBusSelectionFunctions()
        {
            StemSelectFunction = new BusSelectFunction("SelectedStem", AssignerRegularity.PerConsole, 0, 0,
                new[] {"Stem"}, new[] {AssignerRegularity.PerStem}, "StemSelect");
            MasterSelectFunction = new BusSelectFunction("SelectedMaster", AssignerRegularity.PerConsole, 0, 0,
                new[] {"Mstr", "Master"}, new[] {AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster}, "MasterSelect");
            DryMasterSelectFunction = new BusSelectFunction("SelectedDryMaster", AssignerRegularity.PerConsole, 0, 0,
                new[] {"DMsr", "DryMaster"}, new[] { AssignerRegularity.PerDryMaster}, "DryMasterSelect");
            MuteGroupBusSelectFunction = new BusSelectFunction("SelectedMuteGroup", AssignerRegularity.PerConsole, 0, 0,
                new[] {"MG", "Mute Group"}, new[] {AssignerRegularity.PerMuteGroup}, "MuteGroupSelect");
            
        }

        /// <summary>
        /// Collects the specifiers of every path regularity that routes to auxes, then to stems,
        /// and builds a radio selector over each set. Each selector has seven options whose targets
        /// are the shared parameter groups from MakeBusGainAndPanGroups. The constructed selector
        /// objects are not stored in this method.
        /// </summary>
        private void BuildBusRoutingPanSelectionFunctions()
        {
            //Aux
            FunctionGroupSpecifier[] auxGroupSpecifiers = PathRegularityConfig.AllPathRegularities
                .Where(curRegularity =>
                    PathRegularityConfig.RoutesToAuxes(curRegularity, true))
                .SelectMany(curRegularity => GetFunctionGroupSpecifiers(
                    curRegularity)
                ).ToArray();

            // Each FunctionDetails gives a function name, its labels as short then long form where
            // two are given, and the target group id. The seven entries follow the order of
            // panFunctionNames.
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                new[] {PathProcessingFunctionGroupName},
                new[] {"AuxDetailsPerAux"}, auxGroupSpecifiers,
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectAuxGain", new[] {"Gain"},
                        new[] {"BusDetailsFunctions.PerAux.Gain"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectAuxPan", new[] {"Pan"},
                        new[] {"BusDetailsFunctions.PerAux.Pan"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectAuxWidth", new[] {"Width"},
                        new[] {"BusDetailsFunctions.PerAux.Width"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectAuxDivergence", new[] {"Div", "Divergence"},
                        new[] {"BusDetailsFunctions.PerAux.Divergence"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectAuxFrontRearPan", new[] {"F/R", "Front/Rear"},
                        new[] {"BusDetailsFunctions.PerAux.FrontRearPan"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectAuxDepth", new[] {"Depth"},
                        new[] {"BusDetailsFunctions.PerAux.Depth"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectAuxLFEGain", new[] {"LFE", "LFE Gain"},
                        new[] {"BusDetailsFunctions.PerAux.LFEGain"})
                },
                ColourConstants.AuxColour);

            //Stem
            FunctionGroupSpecifier[] stemGroupSpecifiers = PathRegularityConfig.AllPathRegularities
                .Where(curRegularity =>
                    PathRegularityConfig.RoutesToStems(
                        curRegularity, true))
                .SelectMany(curRegularity => GetFunctionGroupSpecifiers(
                    curRegularity)
                ).ToArray();

            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                new[] { PathProcessingFunctionGroupName },
                new[] { "StemDetailsPerStem" },
                stemGroupSpecifiers,
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectStemGain", new[] {"Gain"},
                        new[] {"BusDetailsFunctions.PerStem.Gain"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectStemPan", new[] {"Pan"},
                        new[] {"BusDetailsFunctions.PerStem.Pan"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectStemWidth", new[] {"Width"},
                        new[] {"BusDetailsFunctions.PerStem.Width"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectStemDivergence", new[] {"Div", "Divergence"},
                        new[] {"BusDetailsFunctions.PerStem.Divergence"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectStemFrontRearPan", new[] {"F/R", "Front/Rear"},
                        new[] {"BusDetailsFunctions.PerStem.FrontRearPan"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectStemDepth", new[] {"Depth"},
                        new[] {"BusDetailsFunctions.PerStem.Depth"}),
                    new RadioGroupSelectionFunctions.FunctionDetails("SelectStemLFEGain", new[] {"LFE", "LFE Gain"},
                        new[] {"BusDetailsFunctions.PerStem.LFEGain"})
                },
                ColourConstants.StemColour
            );
        }

        /// <summary>
        /// Creates the page-count helpers for each bus type and keeps them in fields. All use
        /// BusPageSize except the VCA one, which uses NumVcasInVcaMgDisplay to match
        /// VcaPagingFunction.
        /// </summary>
        private void BuildPerAssignerHelpers()
        {
            this.m_auxBusPagesFunction = new BusPagesFunction("BusPages.Aux", AssignerRegularity.PerConsole, 0, 0,
                AssignerRegularity.PerAux, BusPageSize);
            this.m_stemBusPagesFunction = new BusPagesFunction("BusPages.Stem", AssignerRegularity.PerConsole, 0, 0,
                AssignerRegularity.PerStem, BusPageSize);
            this.m_dryAuxBusPagesFunction = new BusPagesFunction("BusPages.DryAux", AssignerRegularity.PerConsole, 0, 0,
                AssignerRegularity.PerDryAux, BusPageSize);
            this.m_dryStemBusPagesFunction = new BusPagesFunction("BusPages.DryStem", AssignerRegularity.PerConsole, 0, 0,
                AssignerRegularity.PerDryStem, BusPageSize);
            this.m_masterBusPagesFunction = new BusPagesFunction("BusPages.Master", AssignerRegularity.PerConsole, 0, 0,
                AssignerRegularity.PerMaster, BusPageSize);
            this.m_dryMasterBusPagesFunction = new BusPagesFunction("BusPages.DryMaster", AssignerRegularity.PerConsole, 0, 0,
                AssignerRegularity.PerDryMaster, BusPageSize);
            this.m_vcaBusPagesFunction = new BusPagesFunction("BusPages.Vca", AssignerRegularity.PerConsole, 0, 0,
                AssignerRegularity.PerDryMaster, NumVcasInVcaMgDisplay);

            // Only the id is built here, naming a console-wide function located on the audio
            // server.
            this.m_perVcaNumRegularsFunctionId = new NetworkFunctionId("PerVcaMaxPaths", AssignerRegularity.PerConsole,
                0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Creates one index display function per regular of mute groups, VCAs, masters and dry
        /// masters. Each index is passed as the second index under PerConsole, so every index gets
        /// its own formatter. Within each kind all formatters share one function name, and the
        /// index tells them apart.
        /// </summary>
        private void BuildTabletBusPageGroupHelpers()
        {
            foreach (int regular in AssignerRegularity.PerMuteGroup.AllRegulars())
            {
                new IndexFormatDisplayFunction(MgIndexFormatFuncName, AssignerRegularity.PerConsole, 0, regular,
                    "{0}", AssignerRegularity.PerMuteGroup);
            }

            foreach (int regular in AssignerRegularity.PerVca.AllRegulars())
            {
                new IndexFormatDisplayFunction(VcaIndexFormatFuncName, AssignerRegularity.PerConsole, 0, regular,
                    "{0}", AssignerRegularity.PerVca);
            }
            foreach (int regular in AssignerRegularity.PerMaster.AllRegulars())
            {
                new IndexFormatDisplayFunction(MasterIndexFormatFuncName, AssignerRegularity.PerConsole, 0, regular,
                    "{0}", AssignerRegularity.PerMaster);
            }

            foreach (int regular in AssignerRegularity.PerDryMaster.AllRegulars())
            {
                // The dry master format differs from the master one only by the leading asterisk,
                // so a dry master number is shown with a "*" in front while a master number is
                // shown bare.
                new IndexFormatDisplayFunction(DryMasterIndexFormatFuncName, AssignerRegularity.PerConsole, 0, regular,
                    "*{0}", AssignerRegularity.PerDryMaster);
            }
        }

        /// <summary>
        /// Only the id of the lock toggle is kept. Its labels are given as a short form and a long
        /// form.
        /// </summary>
        private void BuildMiscHelperFunctions()
        {
            this.m_tabletLockFunctionId = new AssignerLib.ToggleSwitchFunction("TabletLock", AssignerRegularity.PerConsole,
                0, 0, new[] {"Lock", "Tablet Lock"}).Id;
        }
    }
}
