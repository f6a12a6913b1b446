using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.OverviewScreen
{
    /// <summary>
    /// The overview screen's start (OverviewScreenApp) where it runs without WPF: its layer manager
    /// step makes the layer metadata function that the data root's helper reads, and its group
    /// builder step builds each bank's strip groups where the bank's assigners ask them.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class OverviewStartTests
    {
        static OverviewStartTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void TheLayerManagerStepMakesTheMetadataFunctionTheDataRootReads()
        {
            // The path number map viewer, as the start's RalneRen step makes it.
            using (new PathNumMapFixture(AssignerRegularity.PerDawChan))
            {
                var tiles = new[] { new TileConfig(TileType.LiveChannel, "0171", 0, 2, AssignerRegularity.PerBay, 0, "Fader Tile 1") };
                ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 2) }, 0x0171);
                ConsoleHardwareConfigStore.LoadHardwareConfigFile();

                // The start's "LayerManager" step.
                LayerManager.Flags = LayerManagerFlags.CreateInputLayer
                    | LayerManagerFlags.CreateOutputLayers
                    | LayerManagerFlags.CreateTileLayers
                    | LayerManagerFlags.CreateOverviewLayerNoPadding
                    | LayerManagerFlags.CreateLayerMetadataFunction;
                Singleton<LayerManager>.Instance.SetupTileLayers();

                // The data root's helper (ContextTableDriveConverter.MakeInitialAssignments).
                var shown = new List<ValueEventArgs>();
                var helper = new AutoEventAssignerControl("OverviewStartTests.LayerMetadata_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
                helper.DisplayChanged += (sender, e) => shown.Add(e);
                Assigner.TheAssigner.AssignByName(helper, "LayerManager.Metadata", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

                var metadata = Assert.IsType<LayerMetadataValueEventArgs>(shown.Last());
                Assert.Contains(metadata.Metdata, layer => layer.TileId == 0x0171 && layer.LayerType == LayerType.User);
            }
        }

        [Fact]
        public void TheGroupBuilderStepBuildsEachBanksStripGroupsWhereTheBankAssignersAskThem()
        {
            // A fresh assigner, put back after.
            using (new PathNumMapFixture())
            {
                // The start's "Function and Control Groups" step.
                var type = typeof(global::OverviewScreen.ContextTableDriveConverter).Assembly.GetType("OverviewScreen.IconLoaderDriveConverter", true);
                ((GroupBuilder)Activator.CreateInstance(type, true)).BuildGroups();

                // Strips 1 to 12, as OverviewBankGroupAssigner and the bank's initial assignments
                // (MemoryLayoutDriveConverter) ask them; the strip's controls stand at its own regular.
                for (var strip = 1; strip <= 12; strip++)
                {
                    var group = GroupManager.Instance.FindControlGroup(new ControlGroupId("OverviewBank53", AssignerRegularity.PerStrip, strip, 0));
                    Assert.NotNull(group);
                    var controls = group.GetControlIds();
                    Assert.Equal(21, controls.Count);
                    Assert.Equal("OverviewBank53.OverviewDualLeds", controls[0].Name);
                    Assert.Equal(AssignerRegularity.PerStrip, controls[0].Regularity);
                    Assert.Equal(strip, controls[0].Regular);
                    Assert.NotNull(GroupManager.Instance.FindControlGroup(new ControlGroupId("OverviewBank53.GlobalStripControls", AssignerRegularity.PerStrip, strip, 0)));
                    Assert.NotNull(GroupManager.Instance.FindFunctionGroup(new FunctionGroupId("OverviewBank53.GlobalStripFunctions", AssignerRegularity.PerStrip, strip, 0)));
                }
            }
        }
    }
}
