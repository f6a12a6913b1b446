using System;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Base for an object that owns at most one action built from settings and releases it on
    /// dispose.
    /// </summary>
    public abstract class ActionHost<TAction, TActionSettings> : IDisposable
    {
        // ------ ACTION ------
        public abstract TAction Action { get; }

        /// <summary>
        /// Gets or sets a value indicating whether routing is possible for a specified action
        /// (Depends on the IsOperational state as well as other actions specific events.)
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is routable; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsRoutable { get; }

        /// <summary>
        /// Implementations return true when an action was built or edited, false when nothing was
        /// done.
        /// </summary>
        public abstract bool BuildOrEditAction(TActionSettings actionSettings);
        public abstract bool ProcessesSettings(TActionSettings actionSettings);
        public abstract bool DestroyAction();

        protected ActionHost()
        {
        }

        /// <summary>
        /// Calls Dispose(true) directly; there is no finalizer, so the false path is never reached
        /// from here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
