/*
 * Base class that holds one boolean flag and raises a parameterless event when the flag really
 * changes, with a dispose pattern that drops that event's subscribers. The ToggleNetwork setter
 * compares and stores under a lock. It then calls the overridable HandleIsFittedChanged outside
 * the lock, which by default raises namesCollection through DeleteDevice.
 */
using System;

namespace PRIRORA.IODevice
{
    public abstract class ActivatorQueue : IDisposable
    {
        readonly object filterID = new object();

        bool variable;

        protected ActivatorQueue()
        {
        }

        public bool ToggleNetwork
        {
            get { return variable; }
            set
            {
                lock (filterID)
                {
                    if (variable == value) return;
                    variable = value;
                }
                // Called outside the lock so that subscribers can use this object without filterID
                // held. Setting the same value again returns early and raises nothing.
                HandleIsFittedChanged();
            }
        }

        protected virtual void HandleIsFittedChanged()
        {
            DeleteDevice();
        }

        public event EventHandler namesCollection;

        void DeleteDevice()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // snapshot, even if a subscriber detaches between them.
            EventHandler handler = namesCollection;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        bool activeFilter;
        protected bool Disposed
        {
            get { return activeFilter; }
            private set { activeFilter = value; }
        }

        ~ActivatorQueue()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Free managed objects.    
                    namesCollection = null;
                }
            }
            finally
            {
                // Set in finally so that the object is marked disposed even if the code above
                // throws. The finalizer path (disposing false) also lands here but leaves the
                // event alone.
                Disposed = true;
            }
        }
    }
}
