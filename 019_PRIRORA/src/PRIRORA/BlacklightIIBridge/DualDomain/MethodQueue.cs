/*
 * A shared MEF part exported as IProvidesStaticStreams. It supplies static streams for the
 * XLightBridge driver's device classification, using the shared PathFactory and the Blacklight
 * bridge dual-domain devices provider. For each driver and configuration, the override returns a
 * new ConditionDictionary.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class MethodQueue : StaticStreamsProvider
    {
        /// <summary>
        /// The constructor is private, so instances come from MEF composition.
        /// </summary>
        [ImportingConstructor]
        private MethodQueue(
            PathFactory streamsBuilderInstance,
            IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider)
            : base(PRIRORA.XLightBridge.Driver.DeviceClassification.Instance, streamsBuilderInstance, dualDomainDevicesProvider)
        {}


        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new ConditionDictionary(
                danteDeviceDriver,
                dualDomainDeviceConfiguration);
        }
    }
}
