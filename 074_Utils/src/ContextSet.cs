/*
 * Keeps a two-way map between registered items and integer handles, and every public member works
 * under one lock. ToggleImage registers an item under the next free handle and SelectDomain drops
 * both directions of the mapping. TestNetwork and UnregisterResource look up either side without
 * changing anything, and the handles and items can be read out as snapshot arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class ContextSet<TItem> : StoreTree, IEnumerable<TItem>
        where TItem : class
    {
        private readonly object _lock = new object();

        private readonly Dictionary<TItem, int> _itemToHandleDictionary = new Dictionary<TItem, int>();
        private readonly Dictionary<int, TItem> _handleToItemDictionary = new Dictionary<int, TItem>();
        /// <summary>
        /// Marks where the next search for a free handle starts; it is not reset when handles are
        /// freed.
        /// </summary>
        private int _enumerationShieldCounter;

        public bool ToggleImage(TItem item, out int handle)
        {
            lock (_lock)
            {
                // An item that is already registered keeps its handle, and the call reports
                // failure with -1.
                if (_itemToHandleDictionary.ContainsKey(item))
                {
                    handle = -1;
                    return false;
                }
                handle = SearchDeployment();
                if (handle == -1)
                    return false;

                _handleToItemDictionary[handle] = item;
                _itemToHandleDictionary[item] = handle;

                return true;
            }
        }

        public bool SelectDomain(TItem item)
        {
            lock (_lock)
            {
                // Do the itemToHandle lookup/remove first as this will fail if the item
                // is not registered. The itemToHandle will only be removed if the item is fully removed.
                int handle;
                if (!_itemToHandleDictionary.TryGetValue(item, out handle))
                    return false;

                _itemToHandleDictionary.Remove(item);
                _handleToItemDictionary.Remove(handle);

                return true;
            }
        }

        public override int[] CloneOptions
        {
            get
            {
                lock (_lock)
                {
                    return _itemToHandleDictionary.Values.ToArray();
                }
            }
        }

        public bool TestNetwork(TItem item, out int handle)
        {
            lock (_lock)
            {
                return _itemToHandleDictionary.TryGetValue(item, out handle);
            }
        }

        public bool UnregisterResource(int handle, out TItem item)
        {
            lock (_lock)
            {
                return _handleToItemDictionary.TryGetValue(handle, out item);
            }
        }

        /// <summary>
        /// Must run under _lock. It probes upward from the counter, wrapping from Int32.MaxValue to
        /// 0, and leaves the counter on the returned handle, so the next search finds that handle
        /// taken and moves on. For example, with handles 0 and 1 in use and the counter at 0, it
        /// returns 2; a freed handle 0 is reused only after the counter wraps.
        /// </summary>
        private int SearchDeployment()
        {
            // If every handle is already in use then there is no free handle to return
            if (_handleToItemDictionary.Count == Int32.MaxValue)
                return -1;

            while (_handleToItemDictionary.ContainsKey(_enumerationShieldCounter))
            {
                if (_enumerationShieldCounter == Int32.MaxValue)
                    _enumerationShieldCounter = 0;
                else
                    _enumerationShieldCounter++;
            }
            return _enumerationShieldCounter;
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            TItem[] items;
            lock (_lock)
            {
                // The keys are copied, so an enumeration already in progress is not affected by
                // later registrations or removals.
                items = _itemToHandleDictionary.Keys.ToArray();
            }

            return items.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
