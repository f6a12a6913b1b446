/*
 * Supplies, as a shared MEF export of ISpecifiesGroupNames, three group names: the local host's
 * grouping name, the device manager's default grouping name and a fixed literal.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.SolraLor;
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesGroupNames))]
    [PartCreationPolicy(CreationPolicy.Shared)]
	internal class GroupNamesProvider :
		ISpecifiesGroupNames
	{
		private readonly string[] groupNames;

		private GroupNamesProvider()
		{
			// The names are read once at construction, and every GroupNames read returns this same
			// array.
			groupNames =
				new string[] { Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName,
                    DeviceManager.DefaultGroupingId.GroupName,
					"Configured Network IO" };
		}

		#region ISpecifiesGroupNames Members

		IEnumerable<string> ISpecifiesGroupNames.GroupNames
		{
			get { return groupNames; }
		}

		#endregion
	}
}
