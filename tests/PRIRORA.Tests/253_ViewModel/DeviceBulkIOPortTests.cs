using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.ViewModel.IO.Device;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's devices of a device bulk I/O port. The port and its devices view model hold real-valued
    /// gain controls (WPF) and are not run here; two daisy-chained devices of a port, shown as a
    /// stack, are.
    /// </summary>
    public class DeviceBulkIOPortTests
    {
        [Fact]
        public void AStackShowsItsDevicesAndSendsEachDevicesRequestsWithItsIndex()
        {
            var first = new GenericMadiDeviceViewModel(null, new GenericMadiDeviceSettings { Index = 0, Name = "Recorder A" });
            var second = new GenericMadiDeviceViewModel(null, new GenericMadiDeviceSettings { Index = 1, Name = "Recorder B" });
            var stack = new DeviceStackViewModel(first, second);
            var requests = new List<DeviceIOSettingsValueEventArgs>();
            stack.RequestChangeSettings = requests.Add;

            second.Name.RequestSetValue("Stage left");

            Assert.True(stack.IsStack);
            Assert.Same(first, stack.First);
            Assert.Equal("Recorder B", second.Name.Value);
            Assert.Same(second.Name, second.Recorder.Name);
            var request = requests.Single();
            Assert.Equal(1, request.DeviceIndex);
            Assert.Equal("Stage left", Assert.IsType<DeviceSettings>(request.Settings).Name);
        }
    }
}
