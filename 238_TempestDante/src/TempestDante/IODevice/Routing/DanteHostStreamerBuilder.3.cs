/*
 * When a Dante device is integrated, links the device's host ID to the Dante audio streamer in the
 * signal-type streamer registry. Both collaborators come in through MEF constructor injection, and
 * the builder is exported as a shared DeviceComponentBuilder, so one instance handles every
 * integrated device.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{

 [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteHostStreamerBuilder : DeviceComponentBuilder
    {	
        private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;		
        private readonly DanteAudioSignalStreamer danteAudioStreamer;

        [ImportingConstructor]
        private DanteHostStreamerBuilder(
                [Import] SignalTypeStreamerRegistry signalTypeStreamerRegistry,
                [Import] DanteAudioSignalStreamer danteAudioStreamer)
        {
            this.signalTypeStreamerRegistry = signalTypeStreamerRegistry;
            this.danteAudioStreamer = danteAudioStreamer;
        }

        /// <summary>
        /// The base handling runs first, so the host association is made after whatever the base
        /// class does for the device.
        /// </summary>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            AssociateStreamerWithHost(danteDeviceDriver);
        }


        #region Associate Streamer With Host

        private void AssociateStreamerWithHost(DanteDeviceDriver dante)
        {
            // The host is keyed by the HostID from the driver's network host address, and every
            // host is associated with the same injected streamer instance.
            HostID hostID = dante.NetHost.Address.HostID;

            signalTypeStreamerRegistry.AssociateStreamerWithHost(hostID, danteAudioStreamer);
        }

        #endregion
    }
}
