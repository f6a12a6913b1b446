/*
 * Fills in a GroupBuilder subclass by overriding its three build hooks for control groups,
 * function groups and helper functions, each of which runs fixed private steps in the order
 * written. The class also holds static numeric and format-name settings, plus instance fields of
 * bus-page and network-function types. GenerateDomain turns a name token into a per-console
 * control group id.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace SmallScreen
{
    partial class ConfigInvokerDriveConverter : GroupBuilder
    {
        private static readonly int urlEnabled = 12;

        private static readonly int addressPosition = 36;

        private static readonly int outputCollection = 10;

        private static readonly string syncObject = "MGIndexFormat";

        private static readonly string containerCache = "VCAIndexFormat";

        BusPagesFunction previousOutput;
        BusPagesFunction optionsInitialized;
        BusPagesFunction generatorHandle;
        BusPagesFunction categoryHeader;
        BusPagesFunction optionsSet;
        BusPagesFunction uriPosition;
        BusPagesFunction lastValues;

        NetworkFunctionId parentAddress;
        NetworkFunctionId currentData;
        NetworkFunctionId parentGenerator;
        NetworkFunctionId uriHandle;
        NetworkFunctionId generatorDisposed;
        NetworkFunctionId filterPosition;
        NetworkFunctionId captionLength;

        /// <summary>
        /// The docking pane step runs before the three group steps.
        /// </summary>
        protected override void BuildControlGroups()
        {
            PublishDockingPane();
            BuildPageVisibilityGroup();
            BuildFavouritesGroup();
            BuildMuteGroupViewGroup();
        }

        protected override void BuildFunctionGroups()
        {
            OpenProject();
            CheckDatabase();
            IncreaseEmulator();
            ListAssistant();
        }

        protected override void BuildHelperFunctions()
        {
            UnregisterClient();
            ConnectToolbox();
        }

        /// <summary>
        /// Every id gets per-console regularity and 1 as its third argument, and reasonCount is
        /// passed through, so GenerateDomain("X") yields ("X", PerConsole, 1, 0).
        /// </summary>
        private ControlGroupId GenerateDomain(string nameToken, int reasonCount = 0)
        {
            return new ControlGroupId(nameToken, AssignerRegularity.PerConsole, 1, reasonCount);
        }
    }
}
