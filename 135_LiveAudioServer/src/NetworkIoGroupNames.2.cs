/*
 * Exposes a fixed list of three group names through DetachBookmark: the local host's grouping, the
 * device manager's default grouping and the literal "Configured Network IO".
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.ConsoleRouting;

namespace LiveAudioServer
{
	[Export(typeof(DomainListRegistryTree))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class NetworkIoGroupNames : DomainListRegistryTree
	{
		private readonly string[] _entryGroups;

		[ImportingConstructor]
		private NetworkIoGroupNames(IProvidesLocalHost hostProvider)
		{
			// The names are read once at construction in this order, and a duplicate is kept if
			// the host grouping matches the default one.
			_entryGroups = new[]
			{
				hostProvider.HostGroupingId.GroupName,
				DeviceManager.DefaultGroupingId.GroupName,
				"Configured Network IO"
			};
		}

		IEnumerable<string> DomainListRegistryTree.DetachBookmark
		{
			get { return _entryGroups; }
		}
	}
}
