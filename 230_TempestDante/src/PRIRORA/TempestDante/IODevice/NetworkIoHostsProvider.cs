namespace PRIRORA.TempestDante.IODevice
{
    using SolteRen;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provider of Hosts to allow Related Domains to be found.
    /// </summary>
    public static class NetworkIoHostsProvider
    {
        /// <summary>
        /// The Default Grouping Identifier.
        /// </summary>
        private static readonly string defaultGroupName = DefaultDeviceGroupingIdsProvider.DefaultGroupingId.GroupName;

        /// <summary>
        /// Gets the network Host objects of the default group.
        /// </summary>
        /// <value>
        /// The network IO hosts.
        /// </value>
        public static IEnumerable<Host> NetworkIoHosts
        {
            get
            {
                // A missing default group gives null instead of throwing, so the getter can fall
                // back to an empty sequence.
                Dictionary<Index, Domain> domainsByIndex = DictionaryHelperFunctions.TryGetValueOrDefault(NetManager.Instance.Domains.AllGroups, defaultGroupName, null);
                if (domainsByIndex == null)
                {
                    return Enumerable.Empty<Host>();
                }

                // Only domains that are Host objects are returned; other domain types in the group
                // are filtered out.
                return domainsByIndex.Select(pair => pair.Value).OfType<Host>();
            }
        }
    }
}
