/*
 * Supplies the fixed grouping names used by routing queries, as a shared MEF part. The array is
 * built once at construction, and the same instance is returned on every read.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesGroupNames))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RoutingGroupNames : ISpecifiesGroupNames
    {
        private readonly string[] groupNames;

        [ImportingConstructor]
        private RoutingGroupNames(IProvidesLocalHost localHostProvider)
        {
            groupNames = new string[]
            {
                localHostProvider.HostGroupingId.GroupName,
                DeviceManager.DefaultGroupingId.GroupName,
                "Configured Network IO"
            };
        }

        IEnumerable<string> ISpecifiesGroupNames.GroupNames
        {
            get
            {
                return groupNames;
            }
        }
    }
}
