using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace SB_32_24.Driver
{
    /// <summary>
    /// The stage box's output audio channel drivers: the analogue outputs, then the RENSAVIA outputs.
    /// Routing maps them onto the device's receive channels, so only as many as it has are mapped.
    /// </summary>
    internal sealed class OutputAudioChannelDriversProvider : IProvidesAudioChannelDrivers
    {
        private readonly DanteDeviceIO[] channels;
        private readonly DanteDeviceIO[] routingMappedChannels;

        internal OutputAudioChannelDriversProvider(DanteDeviceDriver driver)
        {
            channels = new[] { SubHostId.Audio, SubHostId.Rensavia }
                .Select(driver.GetDeviceIOCollection)
                .Where(collection => collection != null)
                .SelectMany(collection => collection.Outputs.OfType<DanteDeviceIO>())
                .ToArray();

            var routingDevice = driver.DanteRoutingDeviceHost?.RoutingDevice;
            routingMappedChannels = routingDevice == null
                ? channels
                : channels.Take(routingDevice.DeviceRxChannels.AllChannels.Count()).ToArray();
        }

        public IEnumerable<DanteDeviceIO> AllChannels => channels;

        public IEnumerable<DanteDeviceIO> RoutingMappedChannels => routingMappedChannels;

        public void Dispose()
        {
        }
    }
}
