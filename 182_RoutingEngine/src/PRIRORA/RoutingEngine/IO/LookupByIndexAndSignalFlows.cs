/*
 * Stores items in a two-level map, keyed first by an integer index and then by a SignalFlows
 * value, so each index and flow pair holds one item. Add creates the inner map for an index the
 * first time that index is used, and asserts that the pair is new. TryGetItem returns null when
 * either level is missing.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.IO
{
    public sealed class LookupByIndexAndSignalFlows<T>
        where T : class
    {
        private readonly Dictionary<int, Dictionary<SignalFlows, T>> _itemLookupByChannelAndFlow;

        public LookupByIndexAndSignalFlows()
        {
            _itemLookupByChannelAndFlow = new Dictionary<int, Dictionary<SignalFlows, T>>();
        }

        public bool Add(T item, int index, SignalFlows signalFlows)
        {
            if (!_itemLookupByChannelAndFlow.ContainsKey(index))
            {
                _itemLookupByChannelAndFlow[index] = new Dictionary<SignalFlows, T>();
            }

            PriroraAssert.Assert(!_itemLookupByChannelAndFlow[index].ContainsKey(signalFlows),
                $"Collection already contains key {signalFlows}");

            _itemLookupByChannelAndFlow[index][signalFlows] = item;
            return true;
        }

        public T TryGetItem(int index, SignalFlows signalFlows)
        {
            // A missing index and a missing flow both give null, so a caller cannot tell which
            // level was absent.
            if (!_itemLookupByChannelAndFlow.TryGetValue(index, out Dictionary<SignalFlows, T> channelPackageLookup))
            {
                return null;
            }

            if (!channelPackageLookup.TryGetValue(signalFlows, out T item))
            {
                return null;
            }

            return item;
        }
    }
}
