using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class IntegrationTests
    {
        [Fact]
        public void IntegratingRegistersANetHostCarryingTheDriversParameters()
        {
            var host = new TestHost();
            var driver = new PRIRORA.IODevice.DeviceBuilder(host)
                .GetOrBuildDevice<TestDriver>(new TestDriverFactory(), 4, PRIRORA.IODevice.DeviceOrigin.Forced);
            var environment = new TestEnvironment();

            Assert.True(driver.IntegrateIntoEnvironment(environment));

            Host netHost = driver.NetHost;
            Assert.Same(netHost, NetManager.Instance.Domains.GetDomain(netHost.Address));
            Assert.Equal(new DeviceID("dev-4"), netHost.DeviceId);
            Assert.Same(driver.Mute.NetParameter, netHost.Parameters.Single());
            Assert.Throws<InvalidOperationException>(() => driver.IntegrateIntoEnvironment(environment));

            driver.Dispose();
            Assert.Null(NetManager.Instance.Domains.GetDomain(netHost.Address));
        }

        [Fact]
        public void ADriverWithAKnownDeviceIdFindsItsEarlierNetHost()
        {
            var environment = new TestEnvironment();
            var first = new TestDriver(new TestHost(), 0, "dev-again");
            first.IntegrateIntoEnvironment(environment);

            var second = new TestDriver(new TestHost(), 0, "dev-again");
            second.IntegrateIntoEnvironment(environment);

            Assert.Same(first.NetHost, second.NetHost);
            first.Dispose();
        }
    }
}
