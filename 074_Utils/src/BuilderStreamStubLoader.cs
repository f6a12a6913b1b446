/*
 * Keeps a two-way map between items and int ids, with every read and write under one lock so the
 * two dictionaries stay in step. QuoteOptions gives a new item a free id, NavigateSolution drops
 * both entries, and SplitStore and DisconnectDialog look up either direction. The id array and
 * enumeration are copies taken under the lock, so callers can iterate while other threads change
 * the map.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class BuilderStreamStubLoader<T> : BookmarkInfoStubLoader, IEnumerable<T> where T : class
    {
        /// <summary>
        /// Where the next free-id scan starts; it stays on the last id handed out, so the following
        /// scan steps past it.
        /// </summary>
        int currentId;

        readonly object syncRoot = new object();
        readonly Dictionary<T, int> idsByItem = new Dictionary<T, int>();
        readonly Dictionary<int, T> itemsById = new Dictionary<int, T>();

        public BuilderStreamStubLoader() { }

        public bool QuoteOptions(T item, out int id)
        {
            lock (syncRoot)
            {
                // A duplicate item is refused; a null item makes the dictionary throw
                // ArgumentNullException.
                if (idsByItem.ContainsKey(item))
                {
                    id = -1;
                    return false;
                }
                id = NextId();
                if (id == -1)
                {
                    return false;
                }
                itemsById[id] = item;
                idsByItem[item] = id;
                return true;
            }
        }

        public bool NavigateSolution(T item)
        {
            lock (syncRoot)
            {
                int value;
                if (!idsByItem.TryGetValue(item, out value))
                {
                    return false;
                }
                idsByItem.Remove(item);
                itemsById.Remove(value);
                return true;
            }
        }

        public override int[] InsertPane
        {
            get
            {
                lock (syncRoot)
                {
                    return idsByItem.Values.ToArray();
                }
            }
        }

        public bool SplitStore(T item, out int id)
        {
            lock (syncRoot)
            {
                return idsByItem.TryGetValue(item, out id);
            }
        }

        public bool DisconnectDialog(int id, out T item)
        {
            lock (syncRoot)
            {
                return itemsById.TryGetValue(id, out item);
            }
        }

        /// <summary>
        /// Scans upward from currentId, wrapping from int.MaxValue to 0, until an unused id
        /// appears, so removed ids get reused and ids are never negative. Example: with ids 0 and 1
        /// taken and currentId 0, the result is 2.
        /// </summary>
        int NextId()
        {
            if (itemsById.Count == int.MaxValue)
            {
                return -1;
            }
            while (itemsById.ContainsKey(currentId))
            {
                if (currentId == int.MaxValue)
                {
                    currentId = 0;
                }
                else
                {
                    currentId++;
                }
            }

            return currentId;
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] items;
            lock (syncRoot)
            {
                items = idsByItem.Keys.ToArray();
            }
            return items.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
