/*
 * A shared MEF part exported as IProvidesStaticStreams. It matches MethodQueue except that it
 * passes the Blacklight II Bridge driver's DeviceClassification. It builds ConditionDictionary
 * instances from the shared PathFactory and the dual-domain devices provider.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class OptionsSerializer : StaticStreamsProvider
    {
        [ImportingConstructor]
        private OptionsSerializer(
            PathFactory streamsBuilderInstance,
            IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider)
            : base(DeviceClassification.Instance, streamsBuilderInstance, dualDomainDevicesProvider)
        {}

        /// <summary>
        /// Every call builds a new ConditionDictionary, and this class caches none of them.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new ConditionDictionary(
                danteDeviceDriver,
                dualDomainDeviceConfiguration);
        }
    }
}
