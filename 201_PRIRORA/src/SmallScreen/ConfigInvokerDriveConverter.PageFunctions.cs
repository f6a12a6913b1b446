/*
 * Builds the function groups for a small screen: per-page bus detail groups for a source and bus
 * regularity, tile selection functions for every path regularity, favourites, mute group master
 * switches, index displays, and the bus paging functions with their per-bus limit ids.
 * EditDockingPane and ConnectToolbox both size their paging by the urlEnabled field, so the number
 * of bus pages per group and the page count of the six bus paging functions for aux, stem and
 * master types come from the same value. ConnectToolbox only stores its results in fields of the
 * class, while the other methods build groups and functions locally.
 */
namespace SmallScreen
{
    using PRIRORA;
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GraphicsAssignerLib.Functions;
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
            // The three flags below are read once from the specifier's regularity paired with the
            // target bus regularity, then reused for every parameter and every page.
            var specifierRegularity = specifier.Regularity;
            bool hasGainControl = PathRegularityConfig.HasCrosspointGainControlToBusRegularity(specifierRegularity, regularity);
            bool hasPanControl = PathRegularityConfig.HasCrosspointPanControlToBusRegularity(specifierRegularity, regularity);
            bool routesToBus = PathRegularityConfig.RoutesToBusRegularity(specifierRegularity, regularity);

            // Get a list of names that we will use for both the group and bus pages group.
            var names = new[] { "Gain", "Pan", "Width", "Divergence", "FrontRearPan", "Depth", "LFEGain" };
            // Arrays in this block are parallel and indexed by the same num, so they must stay the
            // same length and in the same order; the loop is bounded by parameterNames.Length, so
            // a shorter names, nameEndings or control array throws an index out of range.
            var parameterNames = new[] { "RouteGain", "PanLeftRight", "PanWidth", "PanDivergence", "PanFrontRear", "PanDepth", "PanLFEGain" };
            var nameEndings = new[] { ":Gain", ":Pan", ":Width", ":Diverg.", ":F/R", ":Depth", ":LFE" };
            // Only the first entry, Gain, depends on gain control; the remaining six pan-style
            // parameters all follow hasPanControl.
            var hasCrosspointParameterControl = new[] { hasGainControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl, hasPanControl };

            // For example num 2 gives name "Width", parameter "PanWidth", display ending ":Width"
            // and the pan control flag, producing a group id ending
            // "BusDetailsFunctions.{regularity}.Width".
            for (var num = 0; num < parameterNames.Length; num++)
            {
                var name = names[num];
                var paramName = parameterNames[num];
                bool hasControlItem = hasCrosspointParameterControl[num];

                // One parent group per parameter holds all of that parameter's page groups.
                var bus = new FunctionGroup(specifier.ToFunctionGroupId($"BusDetailsFunctions.{regularity}.{name}"));

                // Create one of each per bus page.
                for (int m = 0; m < urlEnabled; m++)
                {
                    // Passing m into the id makes each page group distinct within the same
                    // parameter; when urlEnabled is zero or less the loop adds no page groups.
                    var busPage = new BusPageFunctionGroup(specifier.ToFunctionGroupId($"BDFunctions.{regularity}.{name}", m), pagingFunction);
                    bus.AddFunctionGroup(busPage);
                    // Every page slot list keeps the same length whatever the flags: PathInUse,
                    // one route slot, two control slots, PathLabel and the display, six entries in
                    // all.
                    GroupBuilderNetworkLocationHelpers.AddFunction(busPage, "PathInUse", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.AudioServer);

                    if (routesToBus)
                    {
                        // When the path does not route to this bus the slot is filled with
                        // NoFunctionId below instead of being dropped, so later entries keep their
                        // positions.
                        busPage.AddFunction("RouteIn", index: -2, location: AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        busPage.AddFunction(NoFunctionId);
                    }

                    if (hasControlItem)
                    {
                        // Both control slots are filled from the same parameter name, keeping the
                        // pair aligned with the two NoFunctionId entries used when there is no
                        // control.
                        busPage.AddFunction(paramName, index: -2, location: AssignerFunctionLocation.AudioServer);
                        busPage.AddFunction(paramName, index: -2, location: AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        busPage.AddFunction(NoFunctionId);
                        busPage.AddFunction(NoFunctionId);
                    }

                    GroupBuilderNetworkLocationHelpers.AddFunction(busPage, "PathLabel", default(AssignerRegularity), -1, 0, AssignerFunctionLocation.AudioServer);
                    // The short label from nameEndings, for example ":Diverg." for divergence, is
                    // turned into a display function id by the common store.
                    busPage.AddFunction(CommonFunctionStore.GetDisplayFunctionId(nameEndings[num]));
                }
            }
        }

        /// <summary>
        /// Adds the page visible functions for every path regularity.
        /// </summary>
        private void CheckDatabase()
        {
            foreach (var regularity in PathRegularityConfig.AllPathRegularities)
            {
                // A separate group is built for each path regularity, and each group holds 20
                // entries: two leading slots chosen by the input type, then the 18 fixed tile
                // selections.
                var selectable = new FunctionGroup("PageVisibleFunctions", regularity, 0, 0);
                // The order of the two leading slots differs by case: paths with external and
                // default inputs put the LED-off entry first and the input tile second,
                // double-input paths put the input tile first, and all other paths get two LED-off
                // entries.
                if (PathRegularityConfig.HasExtAndDefaultInputs(regularity))
                {
                    selectable.AddFunction(LedOffId);
                    selectable.AddFunction("SelectControlTileInput", AssignerRegularity.PerConsole);
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    selectable.AddFunction("SelectControlTileInput", AssignerRegularity.PerConsole);
                    selectable.AddFunction(LedOffId);
                }
                else
                {
                    selectable.AddFunction(LedOffId);
                    selectable.AddFunction(LedOffId);
                }

                // The fixed tile selections below are added in the same order for every
                // regularity, so their positions after the two leading slots never change.
                selectable.AddFunction("SelectControlTileMuteGroupMasters", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileUserButtons", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileMenuButtons", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileAutomation", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileHome", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileEQ", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileDynamics", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileTime", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTilePan", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileInput", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileVCA_MG", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileFaderTB", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileConfig", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileAux", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileStem", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileMaster", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileInsertA", AssignerRegularity.PerConsole);
                selectable.AddFunction("SelectControlTileInsertB", AssignerRegularity.PerConsole);
            }
        }

        /// <summary>
        /// Adds the favourites functions.
        /// </summary>
        private void IncreaseEmulator()
        {
            // The group starts with the EQ tile selection and the goto-favourite-view function,
            // followed by one set-favourite function per tile.
            var favourites = new FunctionGroup("FavouritesFunctions", AssignerRegularity.PerConsole, 0, 0);
            favourites.AddFunction("SelectControlTileEQ", AssignerRegularity.PerConsole);
            favourites.AddFunction(new GotoSSFavouriteViewFunction("GotoSSFavouriteView", AssignerRegularity.PerConsole, 0, 0).Id);

            // Each set-favourite id is "SetSSFavourite." followed by the tile name that is also
            // passed as the last argument; the two must be changed together when a tile is added
            // or renamed.
            var id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileEQ", AssignerRegularity.PerConsole, 0, 0, "SelectControlTileEQ").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileMenuButtons", AssignerRegularity.PerConsole, 0, 0, "SelectControlTileMenuButtons").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileUserButtons", AssignerRegularity.PerConsole, 0, 0, "SelectControlTileUserButtons").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileMuteGroupMasters", AssignerRegularity.PerConsole, 0, 0, "SelectControlTileMuteGroupMasters").Id;
            favourites.AddFunction(id);
            id = new SetSSFavouriteViewFunction("SetSSFavourite.SelectControlTileAutomation", AssignerRegularity.PerConsole, 0, 0, "SelectControlTileAutomation").Id;
            favourites.AddFunction(id);
        }

        /// <summary>
        /// Adds the mute group view functions.
        /// </summary>
        private void ListAssistant()
        {
            // Each master switch is added to the group through the network location helper with
            // the AudioServer location.
            var mgview = new FunctionGroup("MGViewFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Index starts at 1.
            for (int i = 1; i <= outputCollection; i++)
            {
                GroupBuilderNetworkLocationHelpers.AddFunction(mgview, "MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, i, AssignerFunctionLocation.AudioServer);
            }
        }

        /// <summary>
        /// Creates the index display functions.
        /// </summary>
        private void UnregisterClient()
        {
            // One "{0}" index display is created for each mute group regular index and, in the
            // next loop, for each VCA regular index, with syncObject and containerCache passed as
            // the first argument for the two kinds respectively.
            foreach (var i in AssignerRegularity.PerMuteGroup.AllRegulars())
            {
                new IndexFormatDisplayFunction(syncObject, AssignerRegularity.PerConsole, 0, i, "{0}", AssignerRegularity.PerMuteGroup);
            }

            foreach (var i in AssignerRegularity.PerVca.AllRegulars())
            {
                new IndexFormatDisplayFunction(containerCache, AssignerRegularity.PerConsole, 0, i, "{0}", AssignerRegularity.PerVca);
            }
        }

        /// <summary>
        /// Creates the bus pages functions and the per bus limit function ids.
        /// </summary>
        private void ConnectToolbox()
        {
            // The six aux, stem and master bus paging functions, dry and non-dry, take their page
            // count from urlEnabled, the same value EditDockingPane uses for its page loop.
            this.previousOutput = new BusPagesFunction("BusPages.Aux", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerAux, urlEnabled);
            this.optionsInitialized = new BusPagesFunction("BusPages.Stem", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerStem, urlEnabled);
            this.generatorHandle = new BusPagesFunction("BusPages.Master", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerMaster, urlEnabled);
            this.categoryHeader = new BusPagesFunction("BusPages.DryAux", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryAux, urlEnabled);
            this.optionsSet = new BusPagesFunction("BusPages.DryStem", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryStem, urlEnabled);
            this.uriPosition = new BusPagesFunction("BusPages.DryMaster", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryMaster, urlEnabled);
            // The VCA paging function takes its page count from addressPosition rather than
            // urlEnabled.
            this.lastValues = new BusPagesFunction("BusPages.Vca", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryMaster, addressPosition);
            // The seven limit ids below are per-console network function ids located on the
            // AudioServer, one per bus type plus one for VCA paths.
            this.parentAddress = new NetworkFunctionId("PerAuxMaxSlaves", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            this.currentData = new NetworkFunctionId("PerDryAuxMaxSlaves", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            this.parentGenerator = new NetworkFunctionId("PerStemMaxSlaves", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            this.uriHandle = new NetworkFunctionId("PerDryStemMaxSlaves", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            this.generatorDisposed = new NetworkFunctionId("PerMasterMaxSlaves", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            this.filterPosition = new NetworkFunctionId("PerDryMasterMaxSlaves", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            this.captionLength = new NetworkFunctionId("PerVcaMaxPaths", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }
    }
}
