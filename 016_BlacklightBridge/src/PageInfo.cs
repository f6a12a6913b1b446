/*
 * Shares a single config reapplier built from the configuration manager, node builder and driver
 * lookup. It is exported under its own type rather than as a bridge init component, so other parts
 * must import PageInfo by type to use it.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class PageInfo : DeviceConfigReapplier
    {
        [ImportingConstructor]
        public PageInfo(BlacklightBridgeConfigurationManager configMgr, StreamingNodeBuilder nodeBuilder,
            DeviceDriverLookup driverLookup)
            : base(configMgr, nodeBuilder, driverLookup)
        {
        }
    }
}
