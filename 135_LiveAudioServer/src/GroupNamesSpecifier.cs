/*
 * Exports, as one shared MEF part, three group names fixed at construction: the local host's
 * grouping name, the device manager's default grouping name, and "Configured Network IO". The last
 * matches the ID NetworkIoGroupingIdsProvider gives local and remote devices.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesGroupNames))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class GroupNamesSpecifier : ISpecifiesGroupNames
    {
        private readonly string[] groupNames;

        private GroupNamesSpecifier()
        {
            groupNames = new[] { Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.GroupingID.GroupName, DeviceManager.DefaultGroupingId.GroupName, "Configured Network IO" };
        }

        IEnumerable<string> ISpecifiesGroupNames.GroupNames => groupNames;
    }
}
