using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel
{
    /// <summary>
    /// The front panel's start: its layer manager makes a formatted layer of the OSC control paths where
    /// SupportsOscControl is on, and each formatted layer follows its regularity's path number map, which the viewer
    /// holds only for the regularities PathDisplayNumMapConstants maps.
    /// </summary>
    public class FormattedLayerMapsTests
    {
        static FormattedLayerMapsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void TheOscControlPathsFormattedLayerFollowsItsPathNumberMap()
        {
            Assert.True(global::Options.Options.SupportsOscControl);
            using (new PathNumMapFixture(AssignerRegularity.PerOscControlPath))
            {
                var layer = new FormattedRegularityLayer(AssignerRegularity.PerOscControlPath);

                Assert.True(layer.GetRegular(0, out int regular, out AssignerRegularity regularity));
                Assert.Equal(new RegularAndRegularity(AssignerRegularity.PerOscControlPath, 1), new RegularAndRegularity(regularity, regular));
            }
        }
    }
}
