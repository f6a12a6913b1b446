using PRIRORA.NetworkTypes;
using PRIRORA.RecallableRouting;
using Xunit;

namespace PRIRORA.Tests.RecallableRouting
{
    public class PatchChannelNameRegistryTests
    {
        [Fact]
        public void NamesAreKeptPerChannelForTheTwoPatchRegularitiesOnly()
        {
            var registry = PatchChannelNameRegistry.Instance;
            registry.AddOrUpdateDisplayNameForChannel(7, AssignerRegularity.PerChan, "Vox");
            registry.AddOrUpdateDisplayNameForChannel(7, AssignerRegularity.PerDryChan, "Vox dry");
            registry.AddOrUpdateDisplayNameForChannel(7, AssignerRegularity.PerAux, "Aux");

            Assert.Equal("Vox", registry.GetDisplayNameForChannel(7, AssignerRegularity.PerChan));
            Assert.Equal("Vox dry", registry.GetDisplayNameForChannel(7, AssignerRegularity.PerDryChan));
            Assert.False(registry.IsValidPatchRegularity(AssignerRegularity.PerAux));
            Assert.Null(registry.GetDisplayNameForChannel(7, AssignerRegularity.PerAux));
            Assert.Null(registry.GetDisplayNameForChannel(8, AssignerRegularity.PerChan));
        }
    }
}
