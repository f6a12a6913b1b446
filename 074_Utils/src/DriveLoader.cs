/*
 * Keeps a two-way map between items and integer ids, guarded by one lock. EnableDisk gives each
 * new item the first free id found from a rolling cursor; AddOutline removes an item; lookups work
 * in both directions. JoinMemory and enumeration return copies taken under the lock.
 * SelectionLoader is a separate abstract base whose explicit PaneCollection members always throw
 * NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib {
    abstract class SelectionLoader<TItem> : PaneCollection<TItem>
        where TItem : class {
        protected SelectionLoader() {
        }

        bool PaneCollection<TItem>.LoadCommand(System.Action<TItem> action) {
            throw new System.NotSupportedException();
        }

        TResult PaneCollection<TItem>.LoadCommand<TResult>(System.Func<TItem, TResult> func) {
            throw new System.NotSupportedException();
        }
    }

    public class DriveLoader<TItem> : DeviceScope, IEnumerable<TItem>
        where TItem : class {
        /// <summary>
        /// This cursor is not moved past an id after assigning it; the next search starts on that
        /// now-taken id and steps forward from there.
        /// </summary>
        int nextId;
        readonly object syncRoot = new object();
        /// <summary>
        /// Both dictionaries must change together; each entry in one has its mirror in the other.
        /// </summary>
        readonly Dictionary<TItem, int> idsByItem = new Dictionary<TItem, int>();
        readonly Dictionary<int, TItem> itemsById = new Dictionary<int, TItem>();

        public DriveLoader() {
        }

        /// <summary>
        /// An item that is already present fails with id -1 and keeps its existing id.
        /// </summary>
        public bool EnableDisk(TItem item, out int id) {
            lock(syncRoot) {
                if(idsByItem.ContainsKey(item)) {
                    id = -1;
                    return false;
                }

                id = FindFreeId();
                if(id == -1) {
                    return false;
                }

                itemsById[id] = item;
                idsByItem[item] = id;
                return true;
            }
        }

        public bool AddOutline(TItem item) {
            lock(syncRoot) {
                if(!idsByItem.TryGetValue(item, out int id)) {
                    return false;
                }

                idsByItem.Remove(item);
                if(!itemsById.Remove(id)) {
                    // The item is already gone from the forward map, and the method still returns
                    // true after the report.
                    LineLoader.ListView(false, "Map and reverse-map are corrupt.");
                }

                return true;
            }
        }

        public override int[] JoinMemory {
            get {
                lock(syncRoot) {
                    // Returns a copy of the ids, so callers can use it without holding the lock.
                    return idsByItem.Values.ToArray();
                }
            }
        }

        public bool AddDockingPane(TItem item, out int id) {
            lock(syncRoot) {
                return idsByItem.TryGetValue(item, out id);
            }
        }

        public bool UpdateTreeNode(int id, out TItem item) {
            lock(syncRoot) {
                return itemsById.TryGetValue(id, out item);
            }
        }

        /// <summary>
        /// Runs only inside the callers' lock; e.g. with ids 0 and 1 taken and the cursor at 0, it
        /// returns 2, and at int.MaxValue the cursor wraps to 0.
        /// </summary>
        int FindFreeId() {
            if(itemsById.Count == int.MaxValue) {
                return -1;
            }

            while(itemsById.ContainsKey(nextId)) {
                if(nextId == int.MaxValue) {
                    nextId = 0;
                }
                else {
                    nextId++;
                }
            }

            return nextId;
        }

        public IEnumerator<TItem> GetEnumerator() {
            TItem[] items;
            lock(syncRoot) {
                // Takes a snapshot so enumeration does not hold the lock and is not affected by
                // later additions or removals.
                items = idsByItem.Keys.ToArray();
            }

            return items.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
