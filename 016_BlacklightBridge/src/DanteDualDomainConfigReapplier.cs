/*
 * Shared MEF part that gives the device config reapplier base a StreamingNodeBuilder and the
 * DeviceDriverLookup singleton; the dual-domain configuration handler calls it to reapply Dante
 * routing.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    /// <summary>
    ///     Re-applies dual domain configuration to an attached Dante card.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DanteDualDomainConfigReapplier : DeviceConfigReapplier
    {
        [ImportingConstructor]
        public DanteDualDomainConfigReapplier(StreamingNodeBuilder streamingNodeBuilder) : 
            base(streamingNodeBuilder,  DeviceDriverLookup.Instance)
        {
        }
    }
}
