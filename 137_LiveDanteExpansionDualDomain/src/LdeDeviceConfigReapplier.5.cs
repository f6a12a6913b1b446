/*
 * Adapts the generic device configuration reapplier to LDE and shares one instance through MEF.
 * The dual-domain configuration handler calls it to push each newly stored configuration to the
 * device.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    /// <summary>
    /// <see cref="DeviceConfigReapplier"/> for LDE.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class LdeDeviceConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// MEF supplies the stream node builder. The driver lookup passed alongside it is the
        /// shared singleton.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder)
            : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
            // Nothing to do.
        }
    }
}
