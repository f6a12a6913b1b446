using AssignerService;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AssignerServiceTests
{
    /// <summary>
    /// The fixed named-pipe addresses and ports of the assigner per component type and server location.
    /// </summary>
    public class PipeAddressTests
    {
        [Fact]
        public void ComponentTypeGivesItsAssignerPipeAddress()
        {
            Assert.Equal("net.pipe://localhost/Assigner/pipecs", ComponentType.ControlSurface.LoadMenuItem());
        }

        [Fact]
        public void ComponentTypeNotListedHasNoPipeAddress()
        {
            Assert.Null(ComponentType.MetersDisplay.LoadMenuItem());
        }

        [Fact]
        public void OnlyTheAudioServersHaveAPort()
        {
            Assert.Equal(8002, ComponentType.AudioServerPreview.RebuildNode());
            Assert.Equal(0, ComponentType.FrontPanel.RebuildNode());
        }

        [Fact]
        public void ServerLocationGivesTheSamePipeAsItsComponentType()
        {
            Assert.Equal(ComponentType.SmallScreen.LoadMenuItem(), ServerLocation.SmallScreen.LoadMenuItem());
            Assert.Null(ServerLocation.MetersDisplay.LoadMenuItem());
        }
    }
}
