/*
 * Finds the sub-domains that carry input routes on this node, starting from two fixed local
 * addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
    internal class InputDomainHelper
    {
        public const int IoIndex = 1;

        public InputDomainHelper() {}

        public static readonly Address FirstInputAddress = new Address(NetManager.Instance.LocalId, 3);
        public static readonly Address SecondInputAddress = new Address(NetManager.Instance.LocalId, 4);

        public static string DescribeAddress(Address address) { return null; }

        /// <summary>
        /// The query is deferred, so it reads the domain tree each time it is enumerated. For each
        /// sub-domain of the two addresses, it takes the slot's first destination sub-domain and
        /// keeps it only if its zero-based Io index is 1. It then yields that Io's non-null
        /// sub-domains. Casting to Slot or Io throws InvalidCastException for any other type.
        /// </summary>
        public static IEnumerable<Domain> GetInputDomains() {
            return
                NetManager.Instance.Domains.GetSubDomains(FirstInputAddress)
                            .Concat(NetManager.Instance.Domains.GetSubDomains(SecondInputAddress))
                            .Select(domain => ((Slot)domain).SubDomains.FirstOrDefault(subDomain => subDomain.Address.IsDestination))
                            .WhereNotNull()
                            .Where(domain => ((Io)domain).Address.IoIndexZeroBased.Equals((ushort)1))
                            .SelectMany(domain => ((Io)domain)?.SubDomains)
                            .WhereNotNull();
        }

        /// <summary>
        /// True only for the sub-host of one of the two input addresses.
        /// </summary>
        public static bool IsLocalInputSubHost( SubHostID subHost ) {
            return subHost.Equals( FirstInputAddress.SubHost ) || subHost.Equals( SecondInputAddress.SubHost );
        }
    }
}
