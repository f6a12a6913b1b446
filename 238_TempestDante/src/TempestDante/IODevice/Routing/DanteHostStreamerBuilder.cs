/*
 * Registers the shared Dante audio signal streamer against a Dante device's network host whenever
 * that device is integrated. The streamer registry and the streamer both come from the composition
 * container. The shared creation policy means a single builder instance handles every integrated
 * device.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class DanteHostStreamerBuilder : DeviceComponentBuilder
    {
        private readonly SignalTypeStreamerRegistry _signalTypeStreamerRegistry;
        private readonly DanteAudioSignalStreamer _danteAudioSignalStreamer;

        [ImportingConstructor]
        private DanteHostStreamerBuilder([Import] SignalTypeStreamerRegistry signalTypeStreamerRegistry,
            [Import] DanteAudioSignalStreamer danteAudioSignalStreamer)
        {
            _signalTypeStreamerRegistry = signalTypeStreamerRegistry;
            _danteAudioSignalStreamer = danteAudioSignalStreamer;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handling runs first, and the host association is added after it.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            AssociateHostWithAudioStreamer(danteDeviceDriver);
        }

        private void AssociateHostWithAudioStreamer(DanteDeviceDriver danteDeviceDriver)
        {
            // The registry key is the host ID taken from the address of the driver's network host.
            HostID hostId = danteDeviceDriver.NetHost.Address.HostID;
            _signalTypeStreamerRegistry.AssociateStreamerWithHost(hostId, _danteAudioSignalStreamer);
        }
    }
}
