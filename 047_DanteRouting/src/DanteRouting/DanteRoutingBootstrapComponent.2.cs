/*
 * Registers Dante routing as a shared MEF export of IServerBootstrapComponent, built on
 * InitComponentImporter over IDanteRoutingInitComponent parts, and traces its own construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class DanteRoutingBootstrapComponent : InitComponentImporter<IDanteRoutingInitComponent>,
        IServerBootstrapComponent
    {
        [ImportingConstructor]
        private DanteRoutingBootstrapComponent()
        {
            // The private constructor still works for MEF because of ImportingConstructor, so this
            // trace runs when the container creates the single shared instance.
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            ((IServerBootstrapComponent) this).TraceConstructionExtension();
        }
    }
}
