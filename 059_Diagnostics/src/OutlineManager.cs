/*
 * Base for classes that keep tracked items in a collection they own; Reset empties it, and
 * subclasses supply Free.
 */
using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
    abstract class OutlineManager<T, TrackInfo> : Utils.StoreInvoker where T : ICollection<TrackInfo>, new()
    {
        protected readonly T tracks = new T();

        public abstract void Free();

        public void Reset()
        {
            tracks.Clear();
        }
    }
}
