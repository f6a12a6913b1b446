/*
 * Holds the destination entries that the router's SortDomainAndClearCommand yields for the given
 * addresses, which the base class keeps in jagged form and as a flattened list of component
 * addresses.
 */
using System.Collections.Generic;
using System.Timers;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Sorted destinations.
    /// </summary>
    internal sealed class DriveManagerBuilderType : MenuItemQueueBuilderType
    {
        public DriveManagerBuilderType(DomainSettingsBuilderType router, IEnumerable<Address> destinations)
            : base(router.SortDomainAndClearCommand(destinations))
        {
        }
    }
}
