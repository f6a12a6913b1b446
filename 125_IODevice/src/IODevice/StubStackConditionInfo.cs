/*
 * Once MEF satisfies imports, gathers the types from every imported SnapshottableTypesProvider,
 * drops nulls and repeats, and registers them with Snapshot as known types.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.IODevice 
{
	[Export(typeof(IServerBootstrapComponent))]
	sealed class StubStackConditionInfo : InitComponentImporter<SnapshottableTypesProvider>, IServerBootstrapComponent 
	{
		protected override void HandleImportsSatisfied() 
		{
			Snapshot.AddKnownTypes(
				this.Components
					.SelectMany(x => x.Types)
					.WhereNotNull()
					.Distinct()
					.ToArray()
			);
		}
	}
}
