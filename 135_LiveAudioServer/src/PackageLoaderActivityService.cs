/*
 * Exports, as one shared part, a list of three group names fixed at construction: the local host's
 * grouping name, the device manager's default grouping name and a literal network IO name, in that
 * order.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ISpecifiesGroupNames))]
    internal class PackageLoaderActivityService : ISpecifiesGroupNames
    {
        private readonly string[] groupNames;

        [ImportingConstructor]
        private PackageLoaderActivityService(IProvidesLocalHost localHostProvider)
        {
            this.groupNames = new[] { localHostProvider.HostGroupingId.GroupName, DeviceManager.DefaultGroupingId.GroupName, @"Configured Network IO" };
        }

        IEnumerable<string> ISpecifiesGroupNames.GroupNames
        {
            get { return groupNames; }
        }
    }
}
