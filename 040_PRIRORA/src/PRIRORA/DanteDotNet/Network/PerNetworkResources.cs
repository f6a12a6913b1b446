using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Network
{
    /// <summary>
    /// One resource per Dante network (primary, then secondary), read as network id and resource
    /// pairs. Built from resources given in network order; there is none for a network beyond the
    /// ones given. Two sets are equal when they hold equal resources for the same networks.
    /// </summary>
    public sealed class PerNetworkResources<T> : IEnumerable<KeyValuePair<NetworkId, T>>
    {
        private readonly KeyValuePair<NetworkId, T>[] resources;

        private PerNetworkResources(IEnumerable<KeyValuePair<NetworkId, T>> resources)
        {
            this.resources = resources.ToArray();
        }

        /// <summary>
        /// The network ids, in network order.
        /// </summary>
        public static IEnumerable<NetworkId> NetworkIds => (NetworkId[])Enum.GetValues(typeof(NetworkId));

        /// <summary>
        /// The first resource for the primary network, the second for the secondary; any further
        /// ones are left out.
        /// </summary>
        public static PerNetworkResources<T> BuildFrom(IEnumerable<T> resources)
        {
            return new PerNetworkResources<T>(NetworkIds.Zip(resources, (networkId, resource) => new KeyValuePair<NetworkId, T>(networkId, resource)));
        }

        /// <summary>
        /// The selected part of each network's resource, for the same networks.
        /// </summary>
        public static PerNetworkResources<T> BuildFrom<TSource>(IEnumerable<KeyValuePair<NetworkId, TSource>> source, Func<TSource, T> selector)
        {
            return new PerNetworkResources<T>(source.Select(pair => new KeyValuePair<NetworkId, T>(pair.Key, selector(pair.Value))));
        }

        /// <summary>
        /// Updates each resource from the other set's resource for the same network; the result
        /// holds the resources the update reports as changed.
        /// </summary>
        public PerNetworkResources<T> UpdateFrom<TOther>(PerNetworkResources<TOther> others, Func<T, TOther, bool> update)
        {
            var changed = new List<KeyValuePair<NetworkId, T>>();
            foreach (KeyValuePair<NetworkId, T> pair in resources)
            {
                foreach (KeyValuePair<NetworkId, TOther> other in others)
                {
                    if (other.Key == pair.Key && update(pair.Value, other.Value))
                    {
                        changed.Add(pair);
                    }
                }
            }

            return new PerNetworkResources<T>(changed);
        }

        /// <summary>
        /// The resources, in network order.
        /// </summary>
        public T[] ToArray()
        {
            return resources.Select(pair => pair.Value).ToArray();
        }

        public IEnumerator<KeyValuePair<NetworkId, T>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<NetworkId, T>>)resources).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            return obj is PerNetworkResources<T> other
                && other.resources.Length == resources.Length
                && resources.Zip(other.resources, (mine, theirs) => mine.Key == theirs.Key && EqualityComparer<T>.Default.Equals(mine.Value, theirs.Value)).All(same => same);
        }

        public override int GetHashCode()
        {
            return resources.Aggregate(17, (hash, pair) => hash * 31 + pair.Key.GetHashCode() * 7 + EqualityComparer<T>.Default.GetHashCode(pair.Value));
        }

        public override string ToString()
        {
            return string.Join(", ", resources.Select(pair => $"{pair.Key}: {pair.Value}"));
        }
    }
}
