using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The bridge's start (LiveTabletBridgeApp) where it runs without WPF: its "Layer Manager" step, with the flags it
    /// sets (read from the assembly file: Mono loads no WPF-holding type), makes the layers its root view model and
    /// layer menu read.
    /// </summary>
    public class LiveTabletBridgeStartTests
    {
        static LiveTabletBridgeStartTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void TheLayerManagerStepMakesTheLayersTheRootViewModelAndLayerMenuRead()
        {
            var startFlags = (LayerManagerFlags)CompiledCode.ConstantBefore("PRIRORA.LiveTabletBridge.exe",
                "PRIRORA.LiveTabletBridge.LiveTabletBridgeApp+<>c", null, "set_Flags");
            var oldFlags = LayerManager.Flags;
            using (new PathNumMapFixture())
            {
                LayerManager layerManager;
                try
                {
                    LayerManager.Flags = startFlags;
                    layerManager = new LayerManager();
                }
                finally
                {
                    LayerManager.Flags = oldFlags;
                }

                // TabletSelectedPath (the path processing page, built by the root view model), the page's selected path
                // assigners and the layer menu's overview (one named layer).
                Assert.IsType<OverviewLayer>(layerManager.GetLayer("Overview"));
                // The root view model's bus selectors (TabletRegularityButtonVmCollection.Load).
                foreach (var bus in new[] { AssignerRegularity.PerAux, AssignerRegularity.PerStem, AssignerRegularity.PerMaster })
                    Assert.NotNull(layerManager.GetFormattedLayer(bus));
            }
        }
    }
}
