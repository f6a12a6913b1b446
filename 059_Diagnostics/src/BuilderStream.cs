/*
 * Abstract base that owns a collection of items, created empty with each instance; Reset empties
 * it and each subclass must supply Free.
 */
namespace PRIRORA.Diagnostics
{
    using PRIRORA.UtilsLib;

    internal abstract class BuilderStream<TCollection, TItem> : ActionList where TCollection : System.Collections.Generic.ICollection<TItem>, new()
    {
        protected readonly TCollection previousCategory = new TCollection();

        protected BuilderStream()
        {
        }

        public void Reset()
        {
            this.previousCategory.Clear();
        }

        public abstract void Free();
    }
}
