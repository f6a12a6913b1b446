/*
 * Supplies static streams by reusing StaticStreamsProvider with LdeStreamsBuilder, and provides
 * its own DeviceTerminalStreamsBuilder through the overridden factory method.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exported only as IProvidesStaticStreams, so every importer of that contract within a
    /// container gets this single shared instance.
    /// </summary>
    [Export(typeof(IProvidesStaticStreams)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        private LdeStaticStreamsProvider(LiveDanteExpansionDeviceClassification deviceClassification, LdeStreamsBuilder streamsBuilder, 
            VectorEditorConditionInfo dualDomainDevices)
            :base(deviceClassification, streamsBuilder, dualDomainDevices)
        {
        }

        /// <summary>
        /// Each call creates a new ProcessTableConditionInfo from the given driver and channel
        /// configuration; nothing is cached, so repeated calls return separate builders.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder
            (DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration)
        {
            return new ProcessTableConditionInfo(danteDeviceDriver, dualDomainChannelsConfiguration);
        }
    }
}
