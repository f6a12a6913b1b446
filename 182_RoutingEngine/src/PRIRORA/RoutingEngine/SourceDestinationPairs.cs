using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Stores source-destination pairs indexed by source for quick online access to the relevant
    /// source entries when degrading all routes matching a given destination.
    ///
    /// This is a dictionary of the form [S1 -&gt; {D1, D2, ...}, S2 -&gt; {D3, D4, ...}, S3 -&gt; {D5}, ...],
    /// with no order.
    ///
    /// The above is targeted like so: given the above contents and a destination D4, we only need to
    /// degrade S2-&gt;D4.
    /// </summary>
    /// <remarks>
    /// Note the following management implementation notes:
    /// - The collection is unordered.
    /// - The collection is not meant to be threadsafe. Thread protection is meant to be implemented
    ///   by anyone using the class.
    /// </remarks>
    internal sealed class SourceDestinationPairs
    {
        #region Private & Internal

        private readonly Dictionary<Address, HashSet<Address>> destinationsBySource =
            new Dictionary<Address, HashSet<Address>>();

        #endregion

        #region Instance

        public Address[] GetDestinations(Address source)
        {
            // ConnectWindow is given null as the value to return for a missing source, so callers
            // see null, never an empty set, when a source is unknown.
            var bookmarkList = AssemblyResolverStubLoader.ConnectWindow(this.destinationsBySource, source, null);

            // Returns null, not an empty array, for a source with no entry.
            return bookmarkList?.ToArray();
        }

        public bool HasDestinations(Address source)
        {
            var bookmarkList = AssemblyResolverStubLoader.ConnectWindow(this.destinationsBySource, source, null);

            return bookmarkList != null && bookmarkList.Count != 0;
        }

        public uint CountDestinations(Address source)
        {
            var bookmarkList = AssemblyResolverStubLoader.ConnectWindow(this.destinationsBySource, source, null);

            if (bookmarkList == null)
            {
                return 0;
            }

            return (uint)bookmarkList.Count;
        }

        /// <summary>
        /// Each route is indexed in both directions, so an address finds its partner whether it was
        /// the route's source or its destination. A route A-&gt;B adds A-&gt;{B} and B-&gt;{A}.
        /// </summary>
        public void Add(Route route)
        {
            this.Add(route.Source.Address, route.Destination.Address);
            this.Add(route.Destination.Address, route.Source.Address);
        }

        /// <summary>
        /// Removes both directions. If two routes share the same pair of endpoints, removing one
        /// also drops the pair that the other still relies on, because the sets do not count
        /// duplicates.
        /// </summary>
        public void Remove(Route route)
        {
            this.Remove(route.Source.Address, route.Destination.Address);
            this.Remove(route.Destination.Address, route.Source.Address);
        }

        private void Add(Address source, Address destination)
        {
            if (!this.destinationsBySource.TryGetValue(source, out var resultsList))
            {
                this.destinationsBySource[source] =
                    new HashSet<Address> { destination };
            }
            else
            {
                // HashSet ignores a repeat, so adding the same pair twice leaves one entry.
                resultsList.Add(destination);
            }
        }

        private void Remove(Address source, Address destination)
        {
            if (!this.destinationsBySource.TryGetValue(source, out var resultsList))
            {
                return;
            }

            resultsList.Remove(destination);

            // Emptied sets are dropped so that a missing key stays the only way a source with no
            // destinations is represented.
            if (resultsList.Count == 0)
            {
                this.destinationsBySource.Remove(source);
            }
        }

        #endregion
    }
}
