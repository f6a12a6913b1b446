/*
 * At bootstrap, once the imported SnapshottableTypesProvider components are satisfied, registers
 * all the types they provide with Snapshot in one call, with nulls and duplicates removed.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.IODevice
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class SnapshottableTypesRegistration : InitComponentImporter<SnapshottableTypesProvider>, IServerBootstrapComponent
	{
		protected override void HandleImportsSatisfied()
		{
			Snapshot.AddKnownTypes(base.Components.SelectMany((SnapshottableTypesProvider provider) => provider.Types).WhereNotNull().Distinct().ToArray());
		}
	}
}
