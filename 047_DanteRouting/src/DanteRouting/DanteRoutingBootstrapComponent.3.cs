/*
 * This shared MEF part is exported as IServerBootstrapComponent and inherits InitComponentImporter
 * for IDanteRoutingInitComponent, the contract exported by init components such as
 * RoutingDevicesChannelsInvalidationHandler. It traces its own construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DanteRoutingBootstrapComponent : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private DanteRoutingBootstrapComponent()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            ((IServerBootstrapComponent)this).TraceConstructionExtension();
        }
    }
}
