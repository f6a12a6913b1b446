/*
 * When a Dante device is integrated, links the device's host ID to the one
 * DanteAudioSignalStreamer this builder imported, in the imported SignalTypeStreamerRegistry;
 * because the builder is a shared part, every integrated host is linked to that same streamer
 * instance.
 */
using System.ComponentModel.Composition;

using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class DeploymentContextBuilderType : DeviceComponentBuilder
    {
        private readonly SignalTypeStreamerRegistry containerInstance;
        private readonly DanteAudioSignalStreamer managerInitialized;

        [ImportingConstructor]
        private DeploymentContextBuilderType([Import] SignalTypeStreamerRegistry parentName,
            [Import] DanteAudioSignalStreamer lastSyncObject)
        {
            this.containerInstance = parentName;
            this.managerInitialized = lastSyncObject;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // Base handling runs first; the association is made only if it returns without
            // throwing.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            ExitContext(danteDeviceDriver);
        }

        private void ExitContext(DanteDeviceDriver parentName)
        {
            // The registry key is the host ID taken from the device's network host address, not
            // the driver itself.
            var hostIDVariable = parentName.NetHost.Address.HostID;
            containerInstance.AssociateStreamerWithHost(hostIDVariable, managerInitialized);
        }
    }
}
