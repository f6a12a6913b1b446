/*
 * Works with the two local network addresses at sub-hosts 3 and 4. CopyBuilder walks the domain
 * tree beneath them to collect endpoint domains, and RegisterTreeNode tells whether a sub-host is
 * one of the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class EditorListOutlineAttribute
    {
        public const int ActiveIoIndex = 1;

        /// <summary>
        /// Built on first use of the class, so NetManager.Instance must already know the local id
        /// by then.
        /// </summary>
        public static readonly Address lastLog = new Address(NetManager.Instance.LocalId, (ushort)3);
        public static readonly Address userDataMap = new Address(NetManager.Instance.LocalId, (ushort)4);

        public static String AttachWindow(Address addressMap)
        {
            return null;
        }

        public static IEnumerable<Domain> CopyBuilder()
        {
            // Deferred query: each sub-domain of either address is cast to Slot and its first
            // destination sub-domain is taken. That domain is kept only when its zero-based io
            // index is 1, and then its sub-domains are flattened. A domain of another type makes a
            // cast throw during enumeration.
            return NetManager.Instance.Domains.GetSubDomains(lastLog, IoStyle.None, Signals.None)
                .Concat<Domain>(NetManager.Instance.Domains.GetSubDomains(userDataMap, IoStyle.None, Signals.None))
                .Select<Domain, Domain>(domain => ((Slot)domain).SubDomains.FirstOrDefault(subDomain => subDomain.Address.IsDestination))
                .WhereNotNull()
                .Where(domain =>
                {
                    Domain io = (Io)domain;
                    return io.Address.IoIndexZeroBased.Equals((ushort)1);
                })
                .SelectMany<Domain, Domain>(domain => ((Io)domain)?.SubDomains)
                .WhereNotNull();
        }

        public static Boolean RegisterTreeNode(SubHostID addressMap)
        {
            if (addressMap.Equals(lastLog.SubHost))
            {
                return true;
            }
            return addressMap.Equals(userDataMap.SubHost);
        }
    }
}
