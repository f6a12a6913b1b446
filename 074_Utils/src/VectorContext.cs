using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///Handles the coordianting you need to keep track of which
    ///ids have been remotedd 
    ///This is the server backing store.
    ///</summary>
    public class VectorContext<T> : WindowType, IEnumerable<T>
        where T : class
    {
        /// <summary>
        /// Ids are handed out from here upward and wrap to zero after int.MaxValue, so ids stay
        /// non-negative and -1 is free to mean failure.
        /// </summary>
        private int nextId;
        private readonly object syncRoot = new object();
        /// <summary>
        /// The two maps are always changed together under syncRoot, so each item has exactly one id
        /// and each id exactly one item.
        /// </summary>
        private readonly Dictionary<T, int> idsByItem = new Dictionary<T, int>();
        private readonly Dictionary<int, T> itemsById = new Dictionary<int, T>();

        /// <summary>
        ///attempts to remote an item and verifies that it isn't already 
        ///remoted.
        /// </summary>
        /// <param name="item">the item to remote</param>
        /// <param name="id">the id of the newly remoted item, -1 if item is already
        /// remoted or no id is available.</param>
        /// <returns>true if item is newly remoted, false otherwise</returns>
        public bool DetachPane(T item, out int id)
        {
            lock (syncRoot)
            {
                // An item already tracked keeps its old id; it is never given a second one.
                if (idsByItem.ContainsKey(item))
                {
                    id = -1;
                    return false;
                }

                // ToggleDevice reads and moves nextId, so it relies on the lock taken above.
                id = ToggleDevice();
                if (id == -1)
                    return false;

                // Both entries are written only after a free id is found, so a failed call leaves
                // the maps unchanged.
                itemsById[id] = item;
                idsByItem[item] = id;
                return true;
            }
        }

        /// <summary>
        ///unremoting an item.
        /// </summary>
        /// <param name="item">the item to unremote</param>
        /// <returns>returns true if the objects was actually remoted, false if it wasn't.</returns>
        public bool ShowXmlFile(T item)
        {
            lock (syncRoot)
            {
                // Unknown items return false with no change, so calling this twice for one item is
                // harmless.
                if (!idsByItem.TryGetValue(item, out var i))
                    return false;
                idsByItem.Remove(item);
                // The freed id can be handed out again once the search in ToggleDevice wraps back
                // to it.
                itemsById.Remove(i);
                return true;
            }
        }

        /// <summary>
        ///attempts to get the id of an item
        /// </summary>
        /// <param name="item">the instance in question</param>
        /// <param name="id">the id of item</param>
        /// <returns>true if the object is remoted, false if not.</returns>
        public bool ProcessTeltanex(T item, out int id)
        {
            lock (syncRoot)
            {
                return idsByItem.TryGetValue(item, out id);
            }
        }

        /// <summary>
        ///gets a remoted object by id.
        /// </summary>
        /// <param name="id">the id in question</param>
        /// <param name="item">the remoted objectt,  null if none is availible.</param>
        /// <returns>true if object is remoted, false if it's not</returns>
        public bool RegisterMenu(int id, out T item)
        {
            lock (syncRoot)
            {
                return itemsById.TryGetValue(id, out item);
            }
        }

        /// <summary>
        ///gets the next availible id that isn't in use
        /// </summary>
        /// <returns>the next availible id -1 if there isn't one.  You shouldn't
        /// ever actually get a -1.</returns>
        private int ToggleDevice()
        {
            //If we have all id taken we return -1
            if (itemsById.Count == int.MaxValue)
                return -1;

            // Skips ids still in use; nextId is not moved past the returned id, so the next call
            // checks it again and moves on if it was taken. With ids 0 and 1 in use and nextId at
            // 0, this returns 2.
            while (itemsById.ContainsKey(nextId))
            {
                // Wrapping before the increment avoids overflow into negative ids.
                if (nextId == int.MaxValue)
                    nextId = 0;
                else
                    nextId++;
            }

            //should never be negative
            return nextId;
        }

        /// <summary>
        ///returns the ids of the remoted items that we are currently tracking.
        ///this fluxuates as remoted items go in and out of existance.
        /// </summary>
        public override int[] SearchMenuItem
        {
            get
            {
                int[] ids;
                lock (syncRoot)
                {
                    // The ids are copied to an array inside the lock, so callers get a snapshot
                    // that later changes to the maps do not affect.
                    ids = idsByItem.Values.ToArray();
                }
                return ids;
            }
        }

        #region "IEnumerable<T> Members"

        public IEnumerator<T> GetEnumerator()
        {
            T[] retVals;
            lock (syncRoot)
            {
                // Enumeration walks a copy taken under the lock, so callers can add or remove
                // items while looping without invalidating the enumerator.
                retVals = idsByItem.Keys.ToArray();
            }
            return retVals.AsEnumerable().GetEnumerator();
        }

        #endregion

        #region "IEnumerable Members"

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
