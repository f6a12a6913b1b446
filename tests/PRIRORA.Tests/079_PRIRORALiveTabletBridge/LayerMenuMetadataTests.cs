using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The layer menu's metadata helper (LayerMenu.ConfigureLayerMetaData, read from the assembly file: Mono loads no
    /// WPF-holding type) asks "LayerManager.Metadata" where a program the bridge's assigner reaches makes it: the front
    /// panel, whose "Layer Manager" step (its flags read the same way) sets up the tile layers and the metadata function.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class LayerMenuMetadataTests
    {
        static LayerMenuMetadataTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void TheLayerMenuAsksTheLayerMetadataTheFrontPanelsStartMakes()
        {
            var asked = (AssignerFunctionLocation)CompiledCode.ConstantBefore("PRIRORA.LiveTabletBridge.exe",
                "PRIRORA.LiveTabletBridge.MVVM.LayerMenu", "ConfigureLayerMetaData", "AssignByName");
            Assert.Equal(AssignerFunctionLocation.FrontPanel, asked);

            var frontPanelFlags = (LayerManagerFlags)CompiledCode.ConstantBefore("PRIRORA.FrontPanel.exe",
                "PRIRORA.FrontPanel.FrontPanelApp+<>c", null, "set_Flags");
            var oldFlags = LayerManager.Flags;
            using (new PathNumMapFixture(AssignerRegularity.PerDawChan))
            {
                try
                {
                    var tiles = new[] { new TileConfig(TileType.LiveChannel, "0171", 0, 2, AssignerRegularity.PerBay, 0, "Fader Tile 1") };
                    ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 2) }, 0x0171);
                    ConsoleHardwareConfigStore.LoadHardwareConfigFile();
                    LayerManager.Flags = frontPanelFlags;
                    new LayerManager().SetupTileLayers();
                }
                finally
                {
                    LayerManager.Flags = oldFlags;
                }

                // In the front panel's own process the function stands Here, at the id the layer menu asks.
                var shown = new List<ValueEventArgs>();
                var helper = new AutoEventAssignerControl("LayerMenuMetadataTests.LayerMetadata_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
                helper.DisplayChanged += (sender, e) => shown.Add(e);
                Assigner.TheAssigner.AssignByName(helper, "LayerManager.Metadata", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

                var metadata = Assert.IsType<LayerMetadataValueEventArgs>(shown.Last());
                Assert.Contains(metadata.Metdata, layer => layer.TileId == 0x0171 && layer.LayerType == LayerType.User);
            }
        }
    }
}
