/*
 * Runs as a server bootstrap component. Once its provider imports are satisfied, it gathers the
 * types from every provider, drops nulls and duplicates, and registers the rest with Snapshot as
 * known types.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.IODevice
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class SnapshottableTypesRegistrar :
		InitComponentImporter<SnapshottableTypesProvider>,
		IServerBootstrapComponent
	{
		public SnapshottableTypesRegistrar()
		{
			TraceConstruction();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}

		protected override void HandleImportsSatisfied()
		{
			Snapshot.AddKnownTypes(Components.SelectMany(provider => provider.Types).WhereNotNull().Distinct().ToArray());
		}
	}
}
