using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Template class base holding an internal collection of managed objects.
    /// </summary>
    /// <typeparam name="TCollection">The Data Type of the collection.</typeparam>
    /// <typeparam name="TManagedObject">The Data Type of the objects held in the collection.</typeparam>
    internal abstract class PaneManager<TCollection, TManagedObject> : Utils.DockingPaneFactoryPaneSite
        where TCollection : ICollection<TManagedObject>, new()
    {
        /// <summary>
        /// This collection is where the managed objects should be added.
        /// </summary>
        protected readonly TCollection syncObjectCount;

        /// <summary>
        /// Call this method to early-cleanup your internal collection list.
        /// </summary>
        public abstract void Free();

        /// <summary>
        /// Removes all entries from the collection while keeping the same collection instance,
        /// because the field is readonly.
        /// </summary>
        public void Reset()
        {
            var l = syncObjectCount;
            l.Clear();
        }

        protected PaneManager()
        {
            // Builds the collection through the new() constraint, so every subclass starts with an
            // empty instance.
            syncObjectCount = new TCollection();
        }
    }
}
