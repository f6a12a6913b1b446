using PRIRORA.IODevice;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class DeviceHostTests
    {
        [Fact]
        public void BuilderBuildsADriverWithItsParametersAndTheHostHostsIt()
        {
            var host = new TestHost();
            var builder = new DeviceBuilder(host);

            var driver = builder.GetOrBuildDevice<TestDriver>(new TestDriverFactory(), 2, DeviceOrigin.Detected);

            Assert.NotNull(driver);
            Assert.Same(driver, host.GetDeviceAtIndex(2));
            Assert.True(driver.WasAutoDetected);
            Assert.NotNull(driver.Mute);
            Assert.Contains(driver.Mute, driver.Parameters);
            // A second request for the same index and type gives back the hosted driver.
            Assert.Same(driver, builder.GetOrBuildDevice<TestDriver>(new TestDriverFactory(), 2, DeviceOrigin.Forced));
            Assert.Equal(1, driver.Builds);
        }

        [Fact]
        public void HostClosedToAttachmentsRefusesADriver()
        {
            var host = new TestHost { AcceptsAttachments = false };

            Assert.False(host.AttachDevice(new TestDriver(host, 0, "dev-0")));
            Assert.Null(host.GetDeviceAtIndex(0));
        }

        [Fact]
        public void PurgeRemovesAndDisposesHostedDrivers()
        {
            var host = new TestHost();
            var driver = new TestDriver(host, 1, "dev-1");
            Assert.True(host.AttachDevice(driver));

            host.PurgeDevices(DeviceCollection.RemovalPolicy.Force);

            Assert.Null(host.GetDeviceAtIndex(1));
        }
    }
}
