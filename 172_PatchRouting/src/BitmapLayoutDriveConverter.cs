/*
 * Gathers the patch routing endpoints from two fixed sub-hosts of the local network node, and
 * tells whether a given sub-host is one of them. SortVector walks each sub-host's domains down to
 * destination inputs, and DisposeGroup tests sub-host membership against the same two addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using PRIRORA.ConsoleIO;

using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PatchRouting
{
    internal class BitmapLayoutDriveConverter
    {
        public static readonly Address reasonCount = new Address(NetManager.Instance.LocalId, 3);
        public static readonly Address syncObjectLength = new Address(NetManager.Instance.LocalId, 4);

        public const int nameToken                  = 1;

        public static IEnumerable<Domain> SortVector()
        {
            // Each sub-host domain is cast to Slot and its first destination sub-domain to Io, so
            // a domain of another type throws InvalidCastException. Slots with no destination are
            // dropped, only IO 1 is kept, and its sub-domains are flattened into one sequence.
            return NetManager.Instance.Domains.GetSubDomains(reasonCount, RoutingAssignerArgs.IoStyle.Any, Signals.None)
                .Concat(NetManager.Instance.Domains.GetSubDomains(syncObjectLength, RoutingAssignerArgs.IoStyle.Any, Signals.None))
                .Select(domain => ((Slot)domain).SubDomains.FirstOrDefault(subDomain => subDomain.Address.IsDestination))
                .WhereNotNull()
                .Where(domain => ((Io)domain).Address.IO == 1)
                .SelectMany(domain => ((Io)domain)?.SubDomains)
                .WhereNotNull();
        }

        public static string CleanAspect(Address address)
        {
            return null;
        }

        public static bool DisposeGroup(SubHostID subHostId)
        {
            return subHostId.Equals((SubHostID)reasonCount.SubHost) || subHostId.Equals((SubHostID)syncObjectLength.SubHost);
        }
    }
}
