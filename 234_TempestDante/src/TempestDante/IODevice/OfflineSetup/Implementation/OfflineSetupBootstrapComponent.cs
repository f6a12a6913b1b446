/*
 * Shared server bootstrap export whose InitComponentImporter base is typed over
 * IOfflineSetupInitComponent, the contract that the group assigner and routes transferrer export
 * under; it records a construction trace as soon as it is built.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineSetupBootstrapComponent : InitComponentImporter<PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private OfflineSetupBootstrapComponent()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            // Hands this instance to the shared extension helper that does the tracing.
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }

    }
}
