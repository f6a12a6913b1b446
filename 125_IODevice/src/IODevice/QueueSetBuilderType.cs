/*
 * Startup component that, once its SnapshottableTypesProvider imports are satisfied, registers
 * with Snapshot every type those providers list as a known type.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice.Snapshotting;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class QueueSetBuilderType : InitComponentImporter<SnapshottableTypesProvider>, IServerBootstrapComponent
    {
        public QueueSetBuilderType()
        {
        }

        protected override void HandleImportsSatisfied()
        {
            IEnumerable<SnapshottableTypesProvider> providers = base.Components;
            // Null types are dropped and duplicates removed first, so a type listed by several
            // providers is passed only once.
            Snapshot.AddKnownTypes(providers.SelectMany(provider => provider.Types).WhereNotNull().Distinct().ToArray());
        }
    }
}
