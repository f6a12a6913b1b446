/*
 * Generic contract for handlers that hold one current action built from settings, using the
 * standard dispose pattern: the finalizer calls Dispose(false), while Dispose() calls
 * Dispose(true) and suppresses finalization so the cleanup runs once.
 */
using System;

namespace IOActionManagement
{
    public abstract class IOActionHandler<TAction, TSettings> : IDisposable
    {
        public abstract TAction CurrentAction { get; }

        public abstract bool UsesDevice { get; }

        public abstract bool Configure(TSettings settings);

        public abstract bool CanProcess(TSettings settings);

        public abstract bool Remove();

        protected IOActionHandler()
        {
        }

        ~IOActionHandler()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
