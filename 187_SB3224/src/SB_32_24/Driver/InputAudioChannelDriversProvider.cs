using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace SB_32_24.Driver
{
    /// <summary>
    /// The stage box's input audio channel drivers: the analogue inputs, then the RENSAVIA inputs.
    /// Routing maps them onto the device's transmit channels, so only as many as it has are mapped.
    /// </summary>
    internal sealed class InputAudioChannelDriversProvider : IProvidesAudioChannelDrivers
    {
        private readonly DanteDeviceIO[] channels;
        private readonly DanteDeviceIO[] routingMappedChannels;

        internal InputAudioChannelDriversProvider(DanteDeviceDriver driver)
        {
            channels = new[] { SubHostId.Audio, SubHostId.Rensavia }
                .Select(driver.GetDeviceIOCollection)
                .Where(collection => collection != null)
                .SelectMany(collection => collection.Inputs.OfType<DanteDeviceIO>())
                .ToArray();

            var routingDevice = driver.DanteRoutingDeviceHost?.RoutingDevice;
            routingMappedChannels = routingDevice == null
                ? channels
                : channels.Take(routingDevice.DeviceTxChannels.AllChannels.Count()).ToArray();
        }

        public IEnumerable<DanteDeviceIO> AllChannels => channels;

        public IEnumerable<DanteDeviceIO> RoutingMappedChannels => routingMappedChannels;

        public void Dispose()
        {
        }
    }
}
