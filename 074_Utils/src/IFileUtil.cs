/*
 * MemoryContext is a two-way registry that gives each distinct item an int id and finds either
 * side from the other. Two dictionaries are kept in step under one lock, which every public member
 * takes. New ids come from scanning forward from nextId and wrapping to 0 after int.MaxValue, so
 * ids are never negative. The value -1 (colorEnabled) marks an id that could not be assigned.
 * Enumeration and the id list both work on arrays copied under the lock.
 */
using System;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public abstract class ReferenceInfo
    {
        /// <summary>
        /// Returned as the id when an item is already present or no id can be assigned.
        /// </summary>
        public const int colorEnabled = -1;

        public abstract int[] AttachNetwork { get; }
    }

    public class MemoryContext<T> :
        ReferenceInfo,
        System.Collections.Generic.IEnumerable<T>
        where T : class
    {
        private readonly object syncRoot = new object();

        private readonly System.Collections.Generic.Dictionary<T, int> idsByItem =
            new System.Collections.Generic.Dictionary<T, int>();

        private readonly System.Collections.Generic.Dictionary<int, T> itemsById =
            new System.Collections.Generic.Dictionary<int, T>();

        private int nextId;

        public MemoryContext()
        {
        }

        /// <summary>
        /// Adds an item only if it is not already present, using the dictionary's equality for T. A
        /// duplicate returns false with id -1 and changes nothing.
        /// </summary>
        public bool ResolveActivator(T item, out int id)
        {
            lock (syncRoot)
            {
                if (idsByItem.ContainsKey(item))
                {
                    id = ReferenceInfo.colorEnabled;
                    return false;
                }

                id = CloneDirectory();
                if (id == ReferenceInfo.colorEnabled)
                    return false;

                // Both maps are written together, so each id maps to exactly one item and back.
                itemsById[id] = item;
                idsByItem[item] = id;

                return true;
            }
        }

        /// <summary>
        /// Removes the item from both maps. Its id is not handed out again until the scan wraps,
        /// because nextId only moves forward.
        /// </summary>
        public bool ListNetwork(T item)
        {
            lock (syncRoot)
            {
                int sequenceNumber;
                if (!idsByItem.TryGetValue(
                    item,
                    out sequenceNumber))
                    return false;

                idsByItem.Remove(item);
                itemsById.Remove(sequenceNumber);

                return true;
            }
        }

        public override int[] AttachNetwork
        {
            get
            {
                int[] el;
                // Copies the ids under the lock so the caller gets a snapshot that later adds or
                // removes do not change.
                lock (syncRoot)
                    el = idsByItem.Values.ToArray();

                return el;
            }
        }

        public bool ExitProject(T item, out int id)
        {
            lock (syncRoot)
                return idsByItem.TryGetValue(item, out id);
        }

        public bool ChangeFile(int id, out T item)
        {
            lock (syncRoot)
                return itemsById.TryGetValue(id, out item);
        }

        /// <summary>
        /// Returns nextId without advancing it; the next call finds it taken and moves on. Example:
        /// adding A, B, C gives 0, 1, 2; after removing B, adding D gives 3, not 1.
        /// </summary>
        private int CloneDirectory()
        {
            // When the map holds int.MaxValue entries the scan is skipped and -1 is returned.
            if (itemsById.Count == int.MaxValue)
                return ReferenceInfo.colorEnabled;

            while (itemsById.ContainsKey(nextId))
            {
                if (nextId == int.MaxValue)
                    nextId = 0;
                else
                    ++nextId;
            }

            return nextId;
        }

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            T[] el;
            // The keys are copied under the lock, so enumerating never sees concurrent changes and
            // needs no lock.
            lock (syncRoot)
                el = idsByItem.Keys.ToArray();

            return el.AsEnumerable().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal abstract class MenuLayout<T> :
        BookmarkType<T>
        where T : class
    {
        protected MenuLayout()
        {
        }

        bool BookmarkType<T>.BatchBuildMenu(Action<T> function)
        {
            throw new NotSupportedException();
        }

        T0 BookmarkType<T>.BatchBuildMenu<T0>(Func<T, T0> function)
        {
            throw new NotSupportedException();
        }
    }
}
