using System.Collections;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>Represents a queue of stuff.
    /// The idea of the queue is to put near the front events that you are most interested in, and near the back events you are least
    /// interested in, because it you exceed your queue size you will get the least interesting events at the front entries removed.
    /// Insertion always adds the most interesting events at the end of the queueSet so that they are not immediately removed.
    /// </summary>
    internal abstract class QueueSet<TCollection, TItem>:ProjectTable
        where TCollection:ICollection<TItem>, new()
    {
        /// <summary>Free up unused Queue entries</summary>
        public abstract void Free();

        /// <summary>
        /// Created once per instance by the new() constraint; Reset clears it in place rather than
        /// replacing it.
        /// </summary>
        protected readonly TCollection wrapperList = new TCollection();

        /// <summary>Removes all entries from the queue.</summary>
        public void Reset()
        {
            TCollection tmp = this.wrapperList;
            tmp.Clear ();
        }
    }
}
