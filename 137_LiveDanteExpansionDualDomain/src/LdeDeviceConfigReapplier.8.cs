/*
 * Registers a shared MEF part that adds nothing to DeviceConfigReapplier; the container supplies
 * the three constructor dependencies, which go straight to the base class.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exported under ILiveDanteExpansionInitComponent and under its own type; Shared makes both
    /// exports resolve to one instance per container.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent)), Export,PartCreationPolicy(CreationPolicy.Shared)]
    internal class LdeDeviceConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeDeviceConfigReapplier(VectorEditorConditionInfo dualDomainDevices
            , StreamingNodeBuilder streamingNodeBuilder, DeviceDriverLookup deviceDriverLookup)
            : base(dualDomainDevices, streamingNodeBuilder, deviceDriverLookup)
        {
            
        }
    }
}
