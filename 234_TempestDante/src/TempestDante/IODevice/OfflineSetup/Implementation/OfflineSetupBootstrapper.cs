/*
 * Shared MEF export registered as an IServerBootstrapComponent. Its base importer is typed on
 * IOfflineSetupInitComponent, the contract the offline group assigner and the route transfer
 * handler export. Construction only records a trace through TraceConstructionExtension.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineSetupBootstrapper
        : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private OfflineSetupBootstrapper()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
