/*
 * For every integrated Dante device, reads the host ID from the device's address and passes it,
 * with the shared DanteAudioSignalStreamer, to the connector's DisconnectDialog. Both
 * collaborators come in through the importing constructor, and the class is a single shared export
 * among the device component builders.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class AudioSignalStreamerBuilder : DeviceComponentBuilder
    {
        private readonly RoutingEngine.AssistantLoaderRegistryTree routableConnector;
        private readonly DanteAudioSignalStreamer audioSignalStreamer;

        [ImportingConstructor]
        private AudioSignalStreamerBuilder(
            [Import] RoutingEngine.AssistantLoaderRegistryTree routableConnector,
            [Import] DanteAudioSignalStreamer audioSignalStreamer)
        {
            this.routableConnector = routableConnector;
            this.audioSignalStreamer = audioSignalStreamer;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handling runs first, before the streamer call for this device.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            this.AttachAudioSignalStreamer(danteDeviceDriver);
        }

        private void AttachAudioSignalStreamer(DanteDeviceDriver danteDeviceDriver)
        {
            // The driver must be a ContextLayoutRegistryTree, or the cast throws
            // InvalidCastException.
            var hostId = ((global::IODevice.ContextLayoutRegistryTree)danteDeviceDriver).TestComponentAndTestStream.Address.HostID;
            this.routableConnector.DisconnectDialog(hostId, this.audioSignalStreamer);
        }
    }
}
