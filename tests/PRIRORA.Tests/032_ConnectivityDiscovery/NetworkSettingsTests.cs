using System.Linq;
using System.Net;
using PRIRORA.ConnectivityDiscoveryLib;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    public class NetworkSettingsTests
    {
        [Fact]
        public void ResolvesHostAddressesOfTheRequestedFamily()
        {
            var addresses = NetworkSettings.GetHostIPAddresses("localhost");
            Assert.Contains(IPAddress.Loopback, addresses);
            Assert.All(addresses, a => Assert.Equal(System.Net.Sockets.AddressFamily.InterNetwork, a.AddressFamily));
        }

        [Theory]
        [InlineData("192.168.0.255", true)]
        [InlineData("0.0.0.0", true)]
        [InlineData("192.168.0.256", false)]
        [InlineData("192.168.0", false)]
        [InlineData("192.168.0.x", false)]
        [InlineData(" ", false)]
        public void ValidatesDottedIPv4Addresses(string address, bool valid)
        {
            Assert.Equal(valid, NetworkSettings.IsValidIPv4Address(address));
        }
    }
}
