/*
 * Derives a device's Capabilities value from its driver: whether dynamic grouping is allowed, and
 * how many realtime receive and transmit IOs are connected. CountIo does the counting for both
 * directions.
 */
using PRIRORA.TempestDante.IODevice;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    public static class DeviceCapabilitiesExtensions
    {
        public static PRIRORA.NetworkTypes.IODevice.Capabilities GetCapabilities(this DanteDeviceDriver device)
        {
            var isDynamic = device.DanteDeviceClassification.IsGeneric;
            // Dynamic grouping is on for every non-generic device; a generic device gets it only
            // when FreeGroupAndTestStream is set.
            var dynamicGrouping = !isDynamic || device.FreeGroupAndTestStream;
            var realtimeRxChannels = 0;
            var realtimeTxChannels = 0;

            // These only apply to audio (realtime) devices.
            var realtimeIO = device.GetDeviceIOCollection(PRIRORA.TempestDante.IODevice.SubHostId.Audio);

            // Without an Audio IO collection, both channel counts stay 0.
            if (realtimeIO != null)
            {
                realtimeRxChannels = realtimeIO.ProcessNetwork.CountIo();
                realtimeTxChannels = realtimeIO.QuoteDisk.CountIo();
            }

            return new PRIRORA.NetworkTypes.IODevice.Capabilities(dynamicGrouping, realtimeRxChannels, realtimeTxChannels);
        }

        public static int CountIo (this System.Collections.Generic.IEnumerable<global::IODevice.PaneContextRegistryTree> deviceIos)
        {
            // Only IOs whose DeleteProcessAndTestStream reports IsConnected are counted, so an
            // empty sequence gives 0.
            return deviceIos.Count(deviceIo => deviceIo.DeleteProcessAndTestStream.IsConnected);
        }
    }
}
