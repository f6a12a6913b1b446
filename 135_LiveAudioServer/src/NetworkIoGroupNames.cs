/*
 * Exports, as one shared part, a fixed list of three group names: the local host's grouping name,
 * the device manager's default grouping name and "Configured Network IO". The names are read once
 * in the constructor, so later changes to those groupings are not reflected.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ISpecifiesGroupNames))]
    internal class NetworkIoGroupNames : ISpecifiesGroupNames
    {
        private readonly string[] groupNames;

        private NetworkIoGroupNames()
        {
            groupNames = new[]
            {
                Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName,
                DeviceManager.DefaultGroupingId.GroupName,
                "Configured Network IO"
            };
        }

        IEnumerable<string> ISpecifiesGroupNames.GroupNames
        {
            get
            {
                // The same array instance is returned on every read.
                return groupNames;
            }
        }
    }
}
