using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base class providing the standard dispose pattern.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public abstract class MemoryHelper : IDisposable
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        protected MemoryHelper()
        {
        }

        /// <summary>
        /// Destructs the object.
        /// Only needed if the calling object does not call Dispose.
        /// </summary>
        ~MemoryHelper()
        {
            // Finalizer path: derived classes must not touch other managed objects when disposing
            // is false.
            DetachMenuItem(false);
        }

        /// <summary>
        /// Dispose: clean up the object and all references.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize after cleanup keeps the finalizer from running it a second time.
            DetachMenuItem(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c>
        /// to release only unmanaged resources.
        /// </param>
        protected virtual void DetachMenuItem(bool disposing)
        {
        }
    }
}
