/*
 * Supplies, through a shared export, three routing group names: the local host's grouping name,
 * the device manager's default grouping name and the fixed name "Configured Network IO".
 */
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISpecifiesGroupNames))]
    internal class RoutingGroupNames : ISpecifiesGroupNames
    {
        private readonly string[] groupNames;

        private RoutingGroupNames()
        {
            // The names are read once at construction and kept as strings, so later changes to
            // either grouping id are not reflected.
            groupNames = new[]
            {
                Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName,
                DeviceManager.DefaultGroupingId.GroupName,
                "Configured Network IO"
            };
        }

        IEnumerable<string> ISpecifiesGroupNames.GroupNames => groupNames;
    }
}
