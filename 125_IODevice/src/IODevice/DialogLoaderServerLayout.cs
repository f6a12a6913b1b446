/*
 * Disposable base class holding a fitted flag whose changes raise activeKeywords. The CheckMenu
 * setter updates the flag under a private lock and, only when the value actually changes, calls
 * the overridable HandleIsFittedChanged after releasing the lock. By default that method raises
 * the event. Subscription uses a lock-free compare-and-swap loop, and the dispose pattern clears
 * subscribers on explicit disposal and sets Disposed on both paths.
 */
using System;
using System.Threading;

namespace PRIRORA.IODevice
{
    public abstract class DialogLoaderServerLayout : IDisposable
    {
        bool m_isFitted;
        /// <summary>
        /// Private to this class; ClientSetServerLayout declares its own separate mutex, so the
        /// fitted and active flags are guarded independently.
        /// </summary>
        readonly object m_dataMutex = new object();

        protected DialogLoaderServerLayout()
        {
        }

        public bool CheckMenu
        {
            get
            {
                return m_isFitted;
            }

            set
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_dataMutex, ref lockTaken);
                    // An unchanged value returns early; the finally still releases the lock, and
                    // no event fires.
                    if (m_isFitted == value)
                    {
                        // nothing to do
                        return;
                    }

                    m_isFitted = value;
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(m_dataMutex);
                }

                // Invoked outside the lock, so handlers do not run while m_dataMutex is held.
                HandleIsFittedChanged();
            }
        }

        /// <summary>
        /// An override must call the base to keep activeKeywords firing.
        /// </summary>
        protected virtual void HandleIsFittedChanged()
        {
            RaiseIsFittedChanged();
        }

        #region ITreeNode methods
        System.EventHandler m_isFittedChanged;

        public event System.EventHandler activeKeywords
        {
            add
            {
                var oldValue = m_isFittedChanged;
                System.EventHandler newValue;
                System.EventHandler prevValue;
                do
                {
                    prevValue = oldValue;
                    newValue = (System.EventHandler)System.Delegate.Combine(prevValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref m_isFittedChanged, newValue, prevValue);
                }
                while (oldValue != prevValue);
            }
            remove
            {
                var oldValue = m_isFittedChanged;
                System.EventHandler newValue;
                System.EventHandler prevValue;
                do
                {
                    prevValue = oldValue;
                    newValue = (System.EventHandler)System.Delegate.Remove(prevValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref m_isFittedChanged, newValue, prevValue);
                }
                while (oldValue != prevValue);
            }
        }

        /// <summary>
        /// The local copy guards against the field becoming null between the check and the call.
        /// </summary>
        void RaiseIsFittedChanged()
        {
            System.EventHandler listeners = m_isFittedChanged;
            if (listeners != null)
            {
                listeners(this, System.EventArgs.Empty);
            }
        }
        #endregion
        #region IDisposable

        protected bool Disposed { get; private set; }

        /// <summary>
        /// The finalizer passes false, so the event field is left alone and only Disposed is set.
        /// </summary>
        ~DialogLoaderServerLayout()
        {
            Dispose(false);
        }

        /// <summary>
        /// A second call repeats the same steps.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose(false) after an
            // explicit disposal.
            System.GC.SuppressFinalize(this);
        }

        /// <param name="disposing"><c>true</c> if explicitly disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    m_isFittedChanged = null;
                }
            }
            finally
            {
                // Set in the finally so that both the explicit and the finalizer paths mark the
                // object disposed.
                Disposed = true;
            }
        }
        #endregion
    }
}
