/*
 * Gives each distinct item a non-negative integer id and keeps two dictionaries, item to id and id
 * to item, matched so lookups work both ways. Every public member takes the same lock. Enumeration
 * and DisconnectAspect hand out array copies. A cursor picks new ids: it skips ids in use and
 * wraps from int.MaxValue to 0, so an id freed by Remove can be given out again.
 */
namespace PRIRORA.UtilsLib
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class IdRegistry<T> : RegistrySerializerServerLayout, IEnumerable<T> where T : class
    {
        /// <summary>
        /// Stays on the last id given out, and the next search steps past it.
        /// </summary>
        private int nextId;
        private readonly object syncRoot = new object();
        private readonly Dictionary<T, int> idsByItem = new Dictionary<T, int>();
        private readonly Dictionary<int, T> itemsById = new Dictionary<int, T>();

        public bool TryAdd(T item, out int id)
        {
            lock (syncRoot)
            {
                if (idsByItem.ContainsKey(item))
                {
                    // An item that is already registered keeps its id, and TryGetId returns that
                    // id.
                    id = -1;
                    return false;
                }

                id = NextFreeId();
                // -1 means every id is taken.
                if (id == -1)
                {
                    return false;
                }

                // Both maps are written under one lock, so neither can hold an entry the other
                // lacks.
                itemsById[id] = item;
                idsByItem[item] = id;
                return true;
            }
        }

        public bool Remove(T item)
        {
            int value;
            lock (syncRoot)
            {
                if (!idsByItem.TryGetValue(item, out value))
                {
                    return false;
                }

                idsByItem.Remove(item);
                itemsById.Remove(value);
                return true;
            }
        }

        /// <summary>
        /// Ids in use, in no fixed order.
        /// </summary>
        public override int[] DisconnectAspect
        {
            get
            {
                lock (syncRoot)
                {
                    return idsByItem.Values.ToArray();
                }
            }
        }

        public bool TryGetId(T item, out int id)
        {
            lock (syncRoot)
            {
                return idsByItem.TryGetValue(item, out id);
            }
        }

        public bool TryGetItem(int id, out T item)
        {
            lock (syncRoot)
            {
                return itemsById.TryGetValue(id, out item);
            }
        }

        private int NextFreeId()
        {
            // When the registry is full, the scan below could never end.
            if (itemsById.Count == int.MaxValue)
            {
                return -1;
            }

            // For example, with ids 0, 1 and 2 taken and the cursor at 1, the scan tests 1 and
            // then 2 and returns 3.
            while (itemsById.ContainsKey(nextId))
            {
                if (nextId == int.MaxValue)
                {
                    nextId = 0;
                }
                else
                {
                    nextId++;
                }
            }

            return nextId;
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] array;
            lock (syncRoot)
            {
                // Copying under the lock lets callers iterate without the lock while other threads
                // change the registry.
                array = idsByItem.Keys.ToArray();
            }

            return array.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
