using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using Xunit;

namespace PRIRORA.Tests.TempestDante.IODevice.OfflineSetup.ViewModels
{
    public class OfflineDeviceViewModelTests
    {
        [Fact]
        public void AnOfflineDeviceTakesTheLinkStateOfItsOwnUidOnlyAndTheCapabilitiesOfAny()
        {
            var host = new Host(new HostID(0x41), "Stagebox");
            var classification = new Classification("Stagebox");
            var device = new OfflineDeviceViewModel(new OfflineDevice(7, classification, new Capabilities(false, 8, 8), host.Address.HostID, false, true), host);
            var otherCapabilities = new Capabilities(false, 16, 8);

            device.UpdateFromOfflineDevice(new OfflineDevice(8, classification, otherCapabilities, host.Address.HostID, true, true), host);
            var linkedAfterOther = device.IsLinked;
            var capabilitiesAfterOther = device.Capabilities;
            device.UpdateFromOfflineDevice(new OfflineDevice(7, classification, new Capabilities(false, 8, 8), host.Address.HostID, true, true), host);

            Assert.False(linkedAfterOther);
            Assert.True(device.IsLinked);
            Assert.True(device.HasEverLinked);
            Assert.Same(otherCapabilities, capabilitiesAfterOther);
        }
    }
}
