/*
 * Abstract base for behaviour providers; its explicit TestStream implementation throws
 * NotSupportedException for every source and destination pair.
 */
using System;

using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    internal abstract class RouteBehaviourProviderBase : DatabaseDictionaryRegistryTree
    {
        protected RouteBehaviourProviderBase()
        {
        }
        RouteBehaviour DatabaseDictionaryRegistryTree.TestStream(Address source, Address destination)
        {
            throw new NotSupportedException();
        }
    }
}
