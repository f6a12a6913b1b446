namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices.Routing;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;

    /// <summary>
    /// Extensions related to the emulator routing.
    /// </summary>
    internal static class ViewResolverActivityQueue
    {
        /// <summary>
        /// Publishes the active addresses.
        /// </summary>
        /// <param name="querySubjects">The domains.</param>
        /// <returns>Currently published addresses.</returns>
        internal static IEnumerable<Address> PublishDeployment(this QuerySubjects querySubjects)
        {
            // Each address is yielded at most once, even when it is routed within several domains;
            // the first occurrence keeps its position.
            HashSet<Address> seenAddresses = new HashSet<Address>();
            foreach (Address domainAddress in querySubjects.AddressesForRouting)
            {
                // The sequence is lazy, so the route database is read while the caller enumerates,
                // not when this method is called.
                foreach (Address routedAddress in RouteDatabase.Instance.GetRoutedAddressesWithinDomain(domainAddress))
                {
                    if (!seenAddresses.Contains(routedAddress))
                    {
                        seenAddresses.Add(routedAddress);
                        yield return routedAddress;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the number of signals assigned to the subject.
        /// </summary>
        /// <param name="domainsManager">The domain manager.</param>
        /// <param name="subjectDomainMap">The signal group.</param>
        /// <returns>The number of signals assigned.</returns>
        public static ushort FindStore(this DomainsManager domainsManager, SubjectDomainMap subjectDomainMap)
        {
            // A missing map counts as zero signals rather than failing.
            if (subjectDomainMap == null)
            {
                return 0;
            }

            ushort signalCount = 0;

            foreach (Domain domain in subjectDomainMap.Domains)
            {
                Domain[] subDomains = domainsManager.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.None, Signals.None);

                // A domain without sub-domains still counts as one signal. For example, domains
                // with 4, 0 and 2 sub-domains give 4 + 1 + 2 = 7. The cast and sum are unchecked,
                // so a total past 65535 wraps.
                signalCount += (ushort)(subDomains.Length != 0 ? subDomains.Length : 1);
            }

            return signalCount;
        }
    }
}
