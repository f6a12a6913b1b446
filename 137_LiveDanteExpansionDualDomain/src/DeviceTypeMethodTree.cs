/*
 * A shared part that reuses DeviceConfigReapplier unchanged, passing it the imported streaming
 * node builder and the DeviceDriverLookup singleton. FileEditorMethodTree imports it to reapply
 * configuration after each change.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export]
    class DeviceTypeMethodTree : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        DeviceTypeMethodTree( StreamingNodeBuilder nodeBuilder )
            : base( nodeBuilder, DeviceDriverLookup.Instance )
        {
        }
    }
}
