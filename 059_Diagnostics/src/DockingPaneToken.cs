/*
 * Base for pooled collections. It builds one collection per instance, which subclasses use as
 * their shared state, and Reset empties it.
 */
using System.Collections;
using System.Collections.Generic;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics {
    /// <summary>
    /// Base for memory-pooled StackEntries.
    /// </summary>
    abstract class DockingPaneToken<ICollectionImplementer, T> : IMemoryPoolable
        where ICollectionImplementer : ICollection<T>, new() {
        protected readonly ICollectionImplementer nextLine;

        protected DockingPaneToken() {
            // Reference-type collections have a null default, so they get a new instance. For
            // example, a Dictionary goes down the new() branch.
            nextLine = default(ICollectionImplementer) != null ? (ICollectionImplementer) ((object) default(ICollectionImplementer)) : new ICollectionImplementer();
        }

        public void Reset() {
            nextLine.Clear();
        }

        public abstract void Free();
    }
}
