using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>Represents a class that supports the <c>Dispose</c> pattern.</summary>
    public abstract class BuilderTable : IDisposable
    {
        /// <summary>Initializes a new instance of the <see cref="BuilderTable" /> class.</summary>
        protected BuilderTable()
        {
        }

        /// <summary>Finalizes the instance.</summary>
        ~BuilderTable()
        {
            // The finalizer passes false, so overrides must not touch other managed objects then,
            // as they may already be finalized.
            SortForm(false);
        }

        /// <summary>Disposes the instance.</summary>
        public void Dispose()
        {
            // Subclasses override SortForm; Dispose itself is not virtual.
            SortForm(true);
            
            // Suppressed only after cleanup returns. If SortForm throws, the finalizer still runs
            // later.
            GC.SuppressFinalize(this);
        }
        
        /// <summary>Disposes the instance.</summary>
        /// <param name="disposing">Whether disposing or not.</param>
        protected virtual void SortForm(bool disposing)
        {
        }
    }
}
