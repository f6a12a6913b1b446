namespace SmallScreen
{
    using PRIRORA;
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;

    /// <summary>
    /// Builds the small screen function groups.
    /// </summary>
    internal partial class ConfigInvokerDriveConverter : GroupBuilder
    {
        /// <summary>
        /// Adds the bus details function groups, with one bus page group for each bus page.
        /// </summary>
        /// <param name="specifier">The function group specifier.</param>
        /// <param name="regularity">The bus regularity.</param>
        /// <param name="pagingFunction"> The paging function. </param>
        private void EditDockingPane(FunctionGroupSpecifier specifier, AssignerRegularity regularity, PagingFunction pagingFunction)
        {
            var specifierRegularity = specifier.Regularity;
            bool hasGainControl = PathRegularityConfig.HasCrosspointGainControlToBusRegularity(specifierRegularity, regularity);
            bool hasPanControl = PathRegularityConfig.HasCrosspointPanControlToBusRegularity(specifierRegularity, regularity);
            bool routesToBus = PathRegularityConfig.RoutesToBusRegularity(specifierRegularity, regularity);

            // Get a list of names that we will use for both the group and bus pages group.
            var names = new[] { "Gain", "Pan", "Width", "Divergence", "FrontRearPan", "Depth", "LFEGain" };
            // The four arrays are indexed in parallel by the loop counter, so an entry added to or
            // removed from one must be matched at the same position in the other three.
            var parameterNames = new[] { "RouteGain", "PanLeftRight", "PanWidth", "PanDivergence", "PanFrontRear", "PanDepth", "PanLFEGain" };
            var nameEndings = new[] { ":Gain", ":Pan", ":Width", ":Diverg.", ":F/R", ":Depth", ":LFE" };
            // Gain control governs only the first entry; every pan-family entry shares the pan
            // flag, so all six appear or drop out together for a given pair of regularities.
            var hasCrosspointParameterControl = new[] { hasGainControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl };

            // One bus group per crosspoint parameter, each holding urlEnabled page groups, gives
            // seven times urlEnabled page groups for each call.
            for (var num = 0; num < parameterNames.Length; num++)
            {
                var name = names[num];
                var paramName = parameterNames[num];
                bool hasControlItem = hasCrosspointParameterControl[num];

                var bus = new FunctionGroup(specifier.ToFunctionGroupId($"BusDetailsFunctions.{regularity}.{name}"));

                // Create one of each per bus page.
                for (int m = 0; m < urlEnabled; m++)
                {
                    // The page index m is passed into the id, so each page of the same parameter
                    // gets a distinct id under the shorter "BDFunctions" prefix.
                    var busPage = new BusPageFunctionGroup(specifier.ToFunctionGroupId($"BDFunctions.{regularity}.{name}", m), pagingFunction);
                    bus.AddFunctionGroup(busPage);
                    GroupBuilderNetworkLocationHelpers.AddFunction(busPage, "PathInUse", default(AssignerRegularity), -1, 0);

                    // A placeholder takes the route slot when the path cannot route to this bus,
                    // so every page keeps the same function positions.
                    if (routesToBus)
                    {
                        busPage.AddFunction("RouteIn", Oe: -2);
                    }
                    else
                    {
                        busPage.AddFunction(NoFunctionId);
                    }

                    // The parameter is added twice, filling two consecutive positions; when there
                    // is no control both are filled by placeholders so the layout does not shift.
                    if (hasControlItem)
                    {
                        busPage.AddFunction(paramName, Oe: -2);
                        busPage.AddFunction(paramName, Oe: -2);
                    }
                    else
                    {
                        busPage.AddFunction(NoFunctionId);
                        busPage.AddFunction(NoFunctionId);
                    }

                    GroupBuilderNetworkLocationHelpers.AddFunction(busPage, "PathLabel", default(AssignerRegularity), -1, 0);
                    // The display ending is the last function on every page, after the path label.
                    busPage.AddFunction(CommonFunctionStore.GetDisplayFunctionId(nameEndings[num]));
                }
            }
        }

        /// <summary>
        /// Adds the page visible functions for every path regularity.
        /// </summary>
        private void CheckDatabase()
        {
            // One group is built per path regularity, each with two leading input slots followed
            // by the same fixed list of tile selections.
            foreach (var regularity in PathRegularityConfig.AllPathRegularities)
            {
                var selectable = new FunctionGroup("PageVisibleFunctions", regularity);
                // The two leading slots hold one input selection and one LED-off entry, in
                // opposite order for ext-and-default inputs and for double inputs; other
                // regularities get two LED-off entries so the later functions keep their
                // positions.
                if (PathRegularityConfig.HasExtAndDefaultInputs(regularity))
                {
                    selectable.AddFunction(LedOffId);
                    // Input selection is also added again later in the fixed list, so it can occur
                    // twice in one group.
                    selectable.AddFunction("SelectControlTileInput", AssignerRegularity.AllSurface);
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    selectable.AddFunction("SelectControlTileInput", AssignerRegularity.AllSurface);
                    selectable.AddFunction(LedOffId);
                }
                else
                {
                    selectable.AddFunction(LedOffId);
                    selectable.AddFunction(LedOffId);
                }

                selectable.AddFunction("SelectControlTileMuteGroupMasters", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileUserButtons", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileMenuButtons", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileAutomation", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileHome", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileEQ", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileDynamics", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileTime", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTilePan", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileInput", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileVCA_MG", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileFaderTB", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileConfig", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileAux", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileStem", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileMaster", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileInsertA", AssignerRegularity.AllSurface);
                selectable.AddFunction("SelectControlTileInsertB", AssignerRegularity.AllSurface);
            }
        }

        /// <summary>
        /// Adds the favourites functions.
        /// </summary>
        private void IncreaseEmulator()
        {
            var favourites = new FunctionGroup("FavouritesFunctions", AssignerRegularity.AllSurface);
            favourites.AddFunction("SelectControlTileEQ", AssignerRegularity.AllSurface);
            favourites.AddFunction(new GotoSSFavouriteViewFunction("GotoSSFavouriteView", AssignerRegularity.AllSurface).Id);

            // Each setter pairs a "SetSSFavourite." id with the tile name it stores; the tile
            // string must match the tile selection function id used elsewhere.
            var id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileEQ", AssignerRegularity.AllSurface, 0, 0, "SelectControlTileEQ").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileMenuButtons", AssignerRegularity.AllSurface, 0, 0, "SelectControlTileMenuButtons").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileUserButtons", AssignerRegularity.AllSurface, 0, 0, "SelectControlTileUserButtons").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileMuteGroupMasters", AssignerRegularity.AllSurface, 0, 0, "SelectControlTileMuteGroupMasters").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileAutomation", AssignerRegularity.AllSurface, 0, 0, "SelectControlTileAutomation").Id;
            favourites.AddFunction(id);
        }

        /// <summary>
        /// Adds the mute group view functions.
        /// </summary>
        private void ListAssistant()
        {
            var mgview = new FunctionGroup("MGViewFunctions", AssignerRegularity.Mastering);

            // Index starts at 1.
            for (int i = 1; i <= outputCollection; i++)
            {
                GroupBuilderNetworkLocationHelpers.AddFunction(mgview, "MuteGroupingMasterSwitch", AssignerRegularity.Mastering, 0, i);
            }
        }

        /// <summary>
        /// Creates the index display functions.
        /// </summary>
        private void UnregisterClient()
        {
            // A display function is created for every regular of the small screen and of the small
            // screen slot; the objects are created without being stored here.
            foreach (var i in AssignerRegularity.SmallScreen.AllRegulars())
            {
                new IndexFormatDisplayFunction(syncObject, AssignerRegularity.PerSSSlot, 0, i, "{0}", AssignerRegularity.SmallScreen);
            }

            foreach (var i in AssignerRegularity.SmallScreenSlot.AllRegulars())
            {
                new IndexFormatDisplayFunction(containerCache, AssignerRegularity.PerSSSlot, 0, i, "{0}", AssignerRegularity.SmallScreenSlot);
            }
        }

        /// <summary>
        /// Creates the bus pages functions and the per bus limit function ids.
        /// </summary>
        private void ConnectToolbox()
        {
            // The Aux, Stem, Master and dry bus page functions all take urlEnabled as their page
            // count, the same count used to build bus detail pages.
            this.previousOutput = new BusPagesFunction("BusPages.Aux", AssignerRegularity.PerSSSlot, 0, 0, AssignerRegularity.StemToReturnMixOrB, urlEnabled);
            this.optionsInitialized = new BusPagesFunction("BusPages.Stem", AssignerRegularity.PerSSSlot, 0, 0, AssignerRegularity.StereoStemToMaster, urlEnabled);
            this.generatorHandle = new BusPagesFunction("BusPages.Master", AssignerRegularity.PerSSSlot, 0, 0, AssignerRegularity.Master, urlEnabled);
            this.categoryHeader = new BusPagesFunction("BusPages.DryAux", AssignerRegularity.PerSSSlot, 0, 0, AssignerRegularity.DirectOutToReturnMixOrB, urlEnabled);
            this.optionsSet = new BusPagesFunction("BusPages.DryStem", AssignerRegularity.PerSSSlot, 0, 0, AssignerRegularity.CreatorToFront, urlEnabled);
            this.uriPosition = new BusPagesFunction("BusPages.DryMaster", AssignerRegularity.PerSSSlot, 0, 0, AssignerRegularity.FrangToDryMaster, urlEnabled);
            // The VCA pages take addressPosition as their count rather than urlEnabled.
            this.lastValues = new BusPagesFunction("BusPages.Vca", AssignerRegularity.PerSSSlot, 0, 0, AssignerRegularity.FrangToDryMaster, addressPosition);
            // Per-bus limits are ids on the mastering regularity: one slave limit per bus type and
            // a path limit for VCAs.
            this.parentAddress = new NetworkFunctionId("PerAuxMaxSlaves", AssignerRegularity.Mastering);
            this.currentData = new NetworkFunctionId("PerDryAuxMaxSlaves", AssignerRegularity.Mastering);
            this.parentGenerator = new NetworkFunctionId("PerStemMaxSlaves", AssignerRegularity.Mastering);
            this.uriHandle = new NetworkFunctionId("PerDryStemMaxSlaves", AssignerRegularity.Mastering);
            this.generatorDisposed = new NetworkFunctionId("PerMasterMaxSlaves", AssignerRegularity.Mastering);
            this.filterPosition = new NetworkFunctionId("PerDryMasterMaxSlaves", AssignerRegularity.Mastering);
            this.captionLength = new NetworkFunctionId("PerVcaMaxPaths", AssignerRegularity.Mastering);
        }
    }
}
