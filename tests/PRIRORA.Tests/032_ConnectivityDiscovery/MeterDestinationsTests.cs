using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    public class MeterDestinationsTests
    {
        /// <summary>
        /// Each component's meter data goes to the UDP port its meter data receiver listens on
        /// (15852 to 15867, 15863 left free); a component with no receiver has none.
        /// </summary>
        [Theory]
        [InlineData(ComponentType.FrontPanel, 15852)]
        [InlineData(ComponentType.TabletBridge, 15858)]
        [InlineData(ComponentType.MeterDataManager, 15867)]
        public void AComponentsMeterDataGoesToItsReceiversPort(ComponentType component, int port)
        {
            Assert.Equal(port, MeterDestinations.GetMeterDestUdpPort(component));
        }

        [Fact]
        public void AComponentWithoutAMeterReceiverHasNoMeterPort()
        {
            Assert.Null(MeterDestinations.GetMeterDestUdpPort(ComponentType.AudioServer));
        }
    }
}
