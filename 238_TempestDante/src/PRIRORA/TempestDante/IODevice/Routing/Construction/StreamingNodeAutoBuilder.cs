/*
 * A device component builder exported through MEF. Once a device is integrated, it hands that
 * device's driver to the shared StreamingNodeBuilder, which registers a streaming node for it.
 */
using System.ComponentModel.Composition;

using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing.Construction
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    public sealed class StreamingNodeAutoBuilder : DeviceComponentBuilder
    {
        readonly StreamingNodeBuilder streamingNodeBuilder;

        [ImportingConstructor]
        StreamingNodeAutoBuilder(StreamingNodeBuilder streamingNodeBuilder)
        {
            this.streamingNodeBuilder = streamingNodeBuilder;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver deviceDriver)
        {
            // The base handling runs first, before the streaming node is registered.
            base.HandleDeviceIntegrated(deviceDriver);
            this.streamingNodeBuilder.RegisterStreamingNodeAgainstDevice(deviceDriver);
        }
    }
}
