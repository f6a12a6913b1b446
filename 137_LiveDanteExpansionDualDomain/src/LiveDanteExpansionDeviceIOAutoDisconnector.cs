/*
 * Exports the base DualDomainDeviceIOAutoDisconnector as an LDE init component, driven by the
 * shared LiveDanteExpansionDeviceDetector. All behaviour lives in the base class.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( ILiveDanteExpansionInitComponent ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class LiveDanteExpansionDeviceIOAutoDisconnector : DualDomainDeviceIOAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        #region Construction

        [ImportingConstructor]
        LiveDanteExpansionDeviceIOAutoDisconnector( LiveDanteExpansionDeviceDetector deviceDetector ) : base( deviceDetector ) { }
        #endregion
    }
}
