using System.Collections.Generic;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Builds the Dante device I/O domains for a generic model device.
    /// </summary>
    /// <remarks>
    /// The Dante device cannot be queried for its I/O configuration until its routing device is ready.
    /// </remarks>
    public sealed class DeferredGenericAudioDeviceIOBuilder :
        AudioDeviceIOBuilder<GenericDanteDeviceAudioInputChannel, GenericDanteDeviceAudioOutputChannel>
    {
        private readonly RoutingDevice routingDevice;

        public DeferredGenericAudioDeviceIOBuilder(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);
            this.routingDevice = routingDevice;
        }

        /// <summary>
        /// Channel counts are read from the routing device, so this must only run after it is ready
        /// for audio routing.
        /// </summary>
        protected override IEnumerable<GenericDanteDeviceAudioInputChannel> BuildInputChannels(Slot slot)
        {
            return GenericDanteDeviceAudioInputChannel.BuildRange(slot, routingDevice.DeviceTxChannels);
        }

        protected override IEnumerable<GenericDanteDeviceAudioOutputChannel> BuildOutputChannels(Slot slot)
        {
            return GenericDanteDeviceAudioOutputChannel.BuildRange(slot, routingDevice.DeviceRxChannels);
        }
    }
}
