/*
 * Shared MEF part exported as IDanteRoutingInitComponent with no behaviour of its own; its
 * constructor passes the Dante IO registry and routing context to the RoutesReinitialiser base.
 */
namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.AutoAdjustment;

    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class MenuService : RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>, IDanteRoutingInitComponent
    {
        [ImportingConstructor]
        MenuService(DanteIORegistry ioRegistry, IRoutingContext routingContext)
            : base(ioRegistry, routingContext)
        {
        }
    }
} // namespace DanteRouting
