/*
 * Hands out one shared route behaviour for every source and destination pair. The explicit
 * TestStream implementation ignores both addresses and returns the same static instance each time.
 */
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A class that provides default behaviour for routing servers.
    /// </summary>
    internal sealed class DefaultRouteBehaviourProvider : PageTypeRegistryTree, DatabaseDictionaryRegistryTree
    {
        public DefaultRouteBehaviourProvider()
        {
        }

        /// <summary>
        /// Built once with the cancelInitialized collection and a false flag; every lookup returns
        /// this one object.
        /// </summary>
        private static readonly RouteBehaviour behaviour = new RouteBehaviour(VectorCollectionRegistryTree.cancelInitialized, false);

        RouteBehaviour DatabaseDictionaryRegistryTree.TestStream(Address source, Address destination)
        {
            return DefaultRouteBehaviourProvider.behaviour;
        }
    }
}
