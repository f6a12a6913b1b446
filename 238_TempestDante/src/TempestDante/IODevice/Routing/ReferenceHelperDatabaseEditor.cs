/*
 * After the base builder handles each integrated device, associates the one shared
 * DanteAudioSignalStreamer with that device's host. The association is keyed by the HostID of the
 * host address, so it is made per host rather than per terminal.
 */
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ReferenceHelperDatabaseEditor : DeviceComponentBuilder
    {
        private readonly SignalTypeStreamerRegistry streamerRegistry;
        private readonly DanteAudioSignalStreamer audioSignalStreamer;

        [ImportingConstructor]
        private ReferenceHelperDatabaseEditor(
            [Import] SignalTypeStreamerRegistry streamerRegistry,
            [Import] DanteAudioSignalStreamer audioSignalStreamer)
        {
            this.streamerRegistry = streamerRegistry;
            this.audioSignalStreamer = audioSignalStreamer;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            // The base handling runs before the association for every integrated device.
            AssociateAudioStreamer(danteDeviceDriver);
        }

        /// <summary>
        /// Associate the device's audio signal streamer to the device host.
        /// </summary>
        /// <param name="driver">Device driver.</param>
        private void AssociateAudioStreamer(DanteDeviceDriver driver)
        {
            var hostID = driver.NetHost.Address.HostID;
            // Each integration of a device on the same HostID calls the registry again with the
            // same streamer. What a repeated association does depends on
            // SignalTypeStreamerRegistry.
            streamerRegistry.AssociateStreamerWithHost(hostID, audioSignalStreamer);
        }
    }
}
