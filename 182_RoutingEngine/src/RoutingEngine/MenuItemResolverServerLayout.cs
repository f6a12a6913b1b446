/*
 * Provides the checked address lists that CheckedAddressPair pairs up. The base class runs a
 * checker's AddForm over the raw addresses once, at construction, and keeps the result twice: as
 * the original groups and as a single flattened array holding only component addresses. The two
 * sealed subclasses differ only in the checker they use, one for destinations and one for sources.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    internal abstract class CheckedAddressList
    {
        private CheckedAddress[][] addresses;
        private CheckedAddress[] flattenedAddresses;
        protected CheckedAddressList(IEnumerable<CheckedAddress[]> groups)
        {
            Addresses = groups.ToArray();

            // The flattened list keeps group order but drops every non-component address, so its
            // indices do not line up with positions in Addresses.
            FlattenedAddresses = Addresses
                .SelectMany(Flatten)
                .Where(IsComponent)
                .ToArray();
        }

        /// <summary>
        /// Both arrays are computed once and never rebuilt, so a later change to an address's state
        /// is not reflected in the filtering.
        /// </summary>
        public CheckedAddress[][] Addresses
        {
            get { return addresses; }
            private set { addresses = value; }
        }

        public CheckedAddress[] FlattenedAddresses
        {
            get { return flattenedAddresses; }
            private set { flattenedAddresses = value; }
        }

        private static IEnumerable<CheckedAddress> Flatten(CheckedAddress[] group)
        {
            return group;
        }

        private static bool IsComponent(CheckedAddress address)
        {
            return address.Address.IsComponent;
        }
    }

    internal sealed class CheckedDestinations : CheckedAddressList
    {
        /// <summary>
        /// AddForm runs before the base constructor body, and its groups are materialized there by
        /// ToArray.
        /// </summary>
        public CheckedDestinations(BuilderAttributeServerLayout checker, IEnumerable<Address> addresses)
            : base(checker.AddForm(addresses))
        {
        }
    }

    internal sealed class CheckedSources : CheckedAddressList
    {
        public CheckedSources(SourceChecker checker, IEnumerable<Address> addresses)
            : base(checker.AddForm(addresses))
        {
        }
    }
}
