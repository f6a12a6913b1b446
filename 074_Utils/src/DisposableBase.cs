#region usings

using System;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Base type for disposable components.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Dispose() does not suppress finalization, so the finalizer still runs later with
        /// disposing false.
        /// </summary>
        protected DisposableBase()
        {
        }

        ~DisposableBase()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// May be called more than once; subclasses must tolerate repeated calls.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Virtuals

        /// <summary>
        ///     Called from <see cref="IDisposable.Dispose()" /> and from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
