using System.Net;
using System.Net.Sockets;
using PRIRORA.TalbeVik.Networking;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    [Collection("HostNetwork")]
    public class HostNetworkInfoTests
    {
        [Fact]
        public void MainAddressesBelongToThisHost()
        {
            var info = new HostNetworkInfo();

            var ip = IPAddress.Parse(info.GetMainIpAddress());
            string mac = info.GetMainMacAddress();

            Assert.Equal(AddressFamily.InterNetwork, ip.AddressFamily);
            Assert.True(mac == info.GetFallbackMacAddress() || info.MacAddressIsLocal(mac), mac);
        }

        [Fact]
        public void UnknownMacAddressIsNotLocal()
        {
            Assert.False(new HostNetworkInfo().MacAddressIsLocal("0200DEADBEEF"));
        }
    }
}
