/*
 * Builds the assigner's function groups and bus-page function objects from fixed name tables and
 * from fields of this partial class such as firstHandler, categoryList and lockCount.
 * SavePartition produces per-control bus-detail groups split into pages. DeleteEmulator,
 * FreeProcess and DisableFile each fill one group type with tile-select, favourite or
 * mute-grouping functions. UnregisterConfig constructs index display functions for every Monitor
 * and Auition index. ConnectPage stores the bus-page and network function ids in fields.
 * SavePartition and ConnectPage both read firstHandler, so bus-detail groups and the BusPages
 * functions work from the same count.
 */
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace SmallScreen
{
    /// <summary>
    /// Contains functions controlling the groups of functions in the Assigner system,
    /// which can be used to assign controls.
    /// </summary>
    internal partial class EditorDictionaryActivityQueue : GroupBuilder
    {
        /// <summary>
        /// Creates one bus-details group per control, each holding firstHandler page groups of six
        /// functions in a fixed order. A slot whose control is not available for this path and bus
        /// pairing is filled with NoFunctionId, which keeps every page the same length.
        /// </summary>
        private void SavePartition(FunctionGroupSpecifier queryHeader, AssignerRegularity currentKeywords, PagingFunction firstUserData)
        {
            // The three checks depend on both the path's regularity and the bus regularity being
            // built. They decide which slots get real functions and which are blanked.
            AssignerRegularity pathRegularity = queryHeader.Regularity;
            bool hasGainControl = PathRegularityConfig.HasCrosspointGainControlToBusRegularity(pathRegularity, currentKeywords);
            bool hasPanControl = PathRegularityConfig.HasCrosspointPanControlToBusRegularity(pathRegularity, currentKeywords);
            bool routesToBus = PathRegularityConfig.RoutesToBusRegularity(pathRegularity, currentKeywords);

            // These four arrays run in parallel: entry i of each describes the same control. For
            // example, index 3 pairs control "Divergence" with function "PanDivergence", label
            // ":Diverg." and the pan flag. Any new control must be added at the same index in all
            // four.
            string[] controlNames = { "Gain", "Pan", "Width", "Divergence", "FrontRearPan", "Depth", "LFEGain" };
            string[] functionNames = { "RouteGain", "PanLeftRight", "PanWidth", "PanDivergence", "PanFrontRear",
                     "PanDepth", "PanLFEGain" };
            string[] displayNames = { ":Gain", ":Pan", ":Width", ":Diverg.", ":F/R", ":Depth", ":LFE" };
            // Only Gain follows the gain check. The six pan-style controls all follow the single
            // pan check, so they are enabled or blanked together.
            bool[] enabledFlags = { hasGainControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl };
            // The loop bound is functionNames.Length, so the other arrays must be at least that
            // long. Today all four hold seven entries.
            for (int index = 0; index < functionNames.Length; ++index)
            {
                string controlName = controlNames[index];
                string functionName = functionNames[index];
                bool enabled = enabledFlags[index];
                // The parent id uses the prefix "BusDetailsFunctions" and the pages use
                // "BDFunctions" plus the page index, so the parent and page ids differ even for
                // page 0.
                FunctionGroup busDetailsGroup = new FunctionGroup(queryHeader.ToFunctionGroupId("BusDetailsFunctions." + currentKeywords + "." + controlName));
                // If firstHandler is zero or negative, the parent group is still created but holds
                // no pages.
                for (int page = 0; page < firstHandler; ++page)
                {
                    BusPageFunctionGroup pageGroup = new BusPageFunctionGroup(queryHeader.ToFunctionGroupId($"BDFunctions.{currentKeywords}.{controlName}", page), firstUserData);
                    busDetailsGroup.AddFunctionGroup(pageGroup);
                    // Slot 1 is always PathInUse, whatever the control or routing.
                    GroupBuilderNetworkLocationHelpers.AddFunction(pageGroup, "PathInUse", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.Neutral);
                    // Slot 2 holds RouteIn only when the path routes to this bus. Otherwise
                    // NoFunctionId keeps the later slots in the same place.
                    if (routesToBus)
                        GroupBuilderNetworkLocationHelpers.AddFunction(pageGroup, "RouteIn", null, null, -2, AssignerFunctionLocation.Neutral);
                    else
                        pageGroup.AddFunction(NoFunctionId);
                    // Slots 3 and 4 are filled as a pair: both get the control's function, or both
                    // get NoFunctionId.
                    if (enabled)
                    {
                        GroupBuilderNetworkLocationHelpers.AddFunction(pageGroup, functionName, null, null, -2, AssignerFunctionLocation.Neutral);
                        GroupBuilderNetworkLocationHelpers.AddFunction(pageGroup, functionName, null, null, -2, AssignerFunctionLocation.Neutral);
                    }
                    else
                    {
                        pageGroup.AddFunction(NoFunctionId);
                        pageGroup.AddFunction(NoFunctionId);
                    }

                    // Slots 5 and 6 are always present: the path label, then the fixed display
                    // text taken from displayNames for this control.
                    GroupBuilderNetworkLocationHelpers.AddFunction(pageGroup, "PathLabel", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.Neutral);
                    pageGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId(displayNames[index]));
                }
            }
        }

        /// <summary>
        /// Builds a "PageVisibleFunctions" group for every path regularity. Each group has two
        /// input-dependent entries followed by the same eighteen tile-select entries, twenty in
        /// all.
        /// </summary>
        private void DeleteEmulator()
        {
            foreach (AssignerRegularity pathRegularity in PathRegularityConfig.AllPathRegularities)
            {
                FunctionGroup queryHeader = new FunctionGroup("PageVisibleFunctions", pathRegularity);
                // The checks run in order, so a regularity with external and default inputs takes
                // the first branch even if it also has a double input. In that branch the input
                // tile select goes second; in the double-input branch it goes first. In the
                // remaining branch both entries are LedOff.
                if (PathRegularityConfig.HasExtAndDefaultInputs(pathRegularity))
                {
                    queryHeader.AddFunction(LedOffId);
                    queryHeader.AddFunction("SelectControlTileInput", AssignerRegularity.AssistantPanel);
                }
                else if (PathRegularityConfig.HasDoubleInput(pathRegularity))
                {
                    queryHeader.AddFunction("SelectControlTileInput", AssignerRegularity.AssistantPanel);
                    queryHeader.AddFunction(LedOffId);
                }
                else
                {
                    queryHeader.AddFunction(LedOffId);
                    queryHeader.AddFunction(LedOffId);
                }

                // The tile list is the same for every regularity. SelectControlTileInput appears
                // here again, separately from the two input-dependent entries above.
                queryHeader.AddFunction("SelectControlTileMuteGroupMasters", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileUserButtons", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileMenuButtons", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileAutomation", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileHome", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileEQ", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileDynamics", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileTime", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTilePan", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileInput", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileVCA_MG", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileFaderTB", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileConfig", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileAux", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileStem", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileMaster", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileInsertA", AssignerRegularity.AssistantPanel);
                queryHeader.AddFunction("SelectControlTileInsertB", AssignerRegularity.AssistantPanel);
            }
        }

        /// <summary>
        /// Builds the AssistantPanel favourites group in this order: the EQ tile select, a
        /// goto-favourite-view function, then five set-favourite functions.
        /// </summary>
        private void FreeProcess()
        {
            FunctionGroup queryHeader = new FunctionGroup("FavouritesFunctions", AssignerRegularity.AssistantPanel);
            queryHeader.AddFunction("SelectControlTileEQ", AssignerRegularity.AssistantPanel);
            queryHeader.AddFunction(new GotoSSFavouriteViewFunction("GotoSSFavouriteView", AssignerRegularity.AssistantPanel, 0, 0).Id);
            // Each set-favourite function is named "SetSSFavourite." followed by the tile function
            // it records, and that tile name is also passed as the last argument. The two must be
            // changed together.
            FunctionId id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileEQ", AssignerRegularity.AssistantPanel, 0, 0, "SelectControlTileEQ").Id;
            queryHeader.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileMenuButtons", AssignerRegularity.AssistantPanel, 0, 0, "SelectControlTileMenuButtons").Id;
            queryHeader.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileUserButtons", AssignerRegularity.AssistantPanel, 0, 0, "SelectControlTileUserButtons").Id;
            queryHeader.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileMuteGroupMasters", AssignerRegularity.AssistantPanel, 0, 0, "SelectControlTileMuteGroupMasters").Id;
            queryHeader.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileAutomation", AssignerRegularity.AssistantPanel, 0, 0, "SelectControlTileAutomation").Id;
            queryHeader.AddFunction(id);
        }

        private void DisableFile()
        {
            FunctionGroup queryHeader = new FunctionGroup("MGViewFunctions", AssignerRegularity.GangPane);
            // The indices run from 1 up to and including categoryList, so a categoryList of 4 adds
            // switches for indices 1, 2, 3 and 4. A value below 1 leaves the group empty.
            for (int currentKeywords = 1; currentKeywords <= categoryList; ++currentKeywords)
            {
                GroupBuilderNetworkLocationHelpers.AddFunction(queryHeader, "MuteGroupingMasterSwitch", AssignerRegularity.GangPane, 0, currentKeywords, AssignerFunctionLocation.Neutral);
            }
        }

        private void UnregisterConfig()
        {
            foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Monitor))
            {
                // The constructed display objects are not kept here, so any effect comes from
                // their construction. Each one formats its index with "{0}" and pairs the Fabric
                // regularity with the Monitor index.
                new IndexFormatDisplayFunction(query, AssignerRegularity.Fabric, 0, index, "{0}", AssignerRegularity.Monitor, LedColourType.None);
            }

            foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Auition))
            {
                // Does the same for every Auition index, using childNames where the Monitor loop
                // uses query.
                new IndexFormatDisplayFunction(childNames, AssignerRegularity.Fabric, 0, index, "{0}", AssignerRegularity.Auition, LedColourType.None);
            }
        }

        /// <summary>
        /// Fills the bus-page and network-id fields from fixed names. The Aux, Stem, Master and
        /// their Dry variants all take firstHandler as their count.
        /// </summary>
        private void ConnectPage()
        {
            childUri = new BusPagesFunction("BusPages.Aux", AssignerRegularity.Fabric, 0, 0, AssignerRegularity.Matching, firstHandler, LedColourType.None);
            previousQuery = new BusPagesFunction("BusPages.Stem", AssignerRegularity.Fabric, 0, 0, AssignerRegularity.ControlTileFour, firstHandler, LedColourType.None);
            queryMap = new BusPagesFunction("BusPages.Master", AssignerRegularity.Fabric, 0, 0, AssignerRegularity.ControlTileSix, firstHandler, LedColourType.None);

            wrapperInstance = new BusPagesFunction("BusPages.DryAux", AssignerRegularity.Fabric, 0, 0, AssignerRegularity.Group, firstHandler, LedColourType.None);
            parentOptions = new BusPagesFunction("BusPages.DryStem", AssignerRegularity.Fabric, 0, 0, AssignerRegularity.Dictionary, firstHandler, LedColourType.None);
            containerID = new BusPagesFunction("BusPages.DryMaster", AssignerRegularity.Fabric, 0, 0, AssignerRegularity.GraphicsIdSelector, firstHandler, LedColourType.None);
            // The Vca bus-page function takes its count from lockCount instead of firstHandler. It
            // shares the GraphicsIdSelector regularity with DryMaster but has a different name.
            namesInstance = new BusPagesFunction("BusPages.Vca", AssignerRegularity.Fabric, 0, 0, AssignerRegularity.GraphicsIdSelector, lockCount, LedColourType.None);

            // Each bus kind and its Dry variant gets a max-slaves id on GangPane. The Vca bus gets
            // a max-paths id instead.
            sessionInitialized = new NetworkFunctionId("PerAuxMaxSlaves", AssignerRegularity.GangPane, 0, 0, AssignerFunctionLocation.Neutral);
            activeHandler = new NetworkFunctionId("PerDryAuxMaxSlaves", AssignerRegularity.GangPane, 0, 0, AssignerFunctionLocation.Neutral);

            lineID = new NetworkFunctionId("PerStemMaxSlaves", AssignerRegularity.GangPane, 0, 0, AssignerFunctionLocation.Neutral);
            reasonCount = new NetworkFunctionId("PerDryStemMaxSlaves", AssignerRegularity.GangPane, 0, 0, AssignerFunctionLocation.Neutral);

            category = new NetworkFunctionId("PerMasterMaxSlaves", AssignerRegularity.GangPane, 0, 0, AssignerFunctionLocation.Neutral);
            idInstance = new NetworkFunctionId("PerDryMasterMaxSlaves", AssignerRegularity.GangPane, 0, 0, AssignerFunctionLocation.Neutral);

            querySet = new NetworkFunctionId("PerVcaMaxPaths", AssignerRegularity.GangPane, 0, 0, AssignerFunctionLocation.Neutral);
        }
    }
}
