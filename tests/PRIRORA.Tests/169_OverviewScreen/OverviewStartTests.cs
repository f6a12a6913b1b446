using System;
using System.Collections.Generic;
using System.Linq;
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
    /// step makes the layer metadata function that the data root's helper reads.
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
    }
}
