/*
 * Exposes a shared MEF part that passes the configuration manager, node builder and driver lookup
 * to the DeviceConfigReapplier base without adding any logic.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    /// <summary>
    /// With no contract type, the export is keyed on OptionsDesigner itself, so importers must ask
    /// for this class.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class OptionsDesigner : DeviceConfigReapplier
    {
        [ImportingConstructor]
        public OptionsDesigner(
            BlacklightBridgeConfigurationManager configManager,
            StreamingNodeBuilder sourceNode,
            DeviceDriverLookup destinationNode)
            : base(configManager, sourceNode, destinationNode)
        {
        }
    }
}
