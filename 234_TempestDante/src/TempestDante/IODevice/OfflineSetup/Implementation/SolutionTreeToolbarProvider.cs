/*
 * Exports a shared server bootstrap part built on an importer base typed on the offline-setup init
 * component interface, which PartitionSetToolbarProvider and SolutionDictionaryToolbarProvider
 * export. Construction only records a trace.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;

    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.UtilsLib.Platform.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SolutionTreeToolbarProvider : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private SolutionTreeToolbarProvider()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
