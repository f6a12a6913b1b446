/*
 * Provides a shared MEF part, exported as IServerBootstrapComponent, whose base importer is
 * parameterized with IDanteRoutingInitComponent. Its construction is traced when the container
 * creates it.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DanteRoutingInitComponentsImporter : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private DanteRoutingInitComponentsImporter() => TraceConstruction();

        public void TraceConstruction() => (this as IServerBootstrapComponent).TraceConstructionExtension();
    }
}
