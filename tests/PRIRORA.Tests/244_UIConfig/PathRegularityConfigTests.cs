using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.UIConfig
{
    /// <summary>PathRegularityConfig answers from its settings file (PathRegularityConfig.cfg, the copy beside UIConfig.dll here).</summary>
    public class PathRegularityConfigTests
    {
        static PathRegularityConfigTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void TheSetsAreReadFromTheSettingsFile()
        {
            Assert.Contains(AssignerRegularity.PerChan, PathRegularityConfig.AllLayerablePathRegularities);
            Assert.True(AssignerRegularity.PerChan.HasDoubleInput());
            Assert.False(AssignerRegularity.PerVca.IsAudioPath());
            Assert.True(AssignerRegularity.PerChan.HasMovableProcessingElement(ProcessingOrderElement.Delay));
            Assert.False(AssignerRegularity.PerVca.HasMovableProcessingElement(ProcessingOrderElement.Delay));
        }

        [Fact]
        public void ASourceRoutesToABusOnlyWhereTheBusIsARoutingDestinationOfItsCategory()
        {
            Assert.True(AssignerRegularity.PerChan.RoutesToBusRegularity(AssignerRegularity.PerAux));
            Assert.True(AssignerRegularity.PerAux.RoutesToBusRegularity(AssignerRegularity.PerMaster));
            Assert.False(AssignerRegularity.PerMaster.RoutesToBusRegularity(AssignerRegularity.PerAux));
            // a channel is no routing destination
            Assert.False(AssignerRegularity.PerAux.RoutesToBusRegularity(AssignerRegularity.PerChan));
            // pan follows the routing and the destination's per-bus pan
            Assert.True(AssignerRegularity.PerChan.HasCrosspointPanControlToBusRegularity(AssignerRegularity.PerAux));
            Assert.False(AssignerRegularity.PerChan.HasCrosspointPanControlToBusRegularity(AssignerRegularity.PerTrackBus));
        }
    }
}
