using PRIRORA.SolraLor;
using PRIRORA.SolraLor.AllowedDevices;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class AllowedDevicesTests
    {
        private sealed class NamingHost : IAllowedDevicesHost
        {
            public int Asked { get; private set; }

            public string GetDeviceName(HostID hostId)
            {
                Asked++;
                return "Stage";
            }
        }

        [Fact]
        public void WhileTheLicensedFeatureIsNotValidEveryDeviceIsAllowed()
        {
            AllowedDevicesDatabase database = NetManager.Instance.AllowedDevicesDatabase;
            var host = new NamingHost();
            database.RegisterAllowedDevicesHost(host);

            Assert.True(database.IsDeviceAllowed("Stage"));
            Assert.False(database.IsAddressRestricted(new Address(new HostID(3), 1)));
            Assert.Equal(0, host.Asked);
        }
    }
}
