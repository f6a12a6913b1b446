/*
 * Exports one shared part that gets all of its behaviour from DeviceConfigReapplier. It gives that
 * base the imported StreamingNodeBuilder and the DeviceDriverLookup singleton, and it also serves
 * as an LDE init component.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ClientScopeDriveConverter : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// MEF calls this private constructor and supplies the shared StreamingNodeBuilder.
        /// </summary>
        [ImportingConstructor]
        private ClientScopeDriveConverter(StreamingNodeBuilder streamingNodeBuilder)
            : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
