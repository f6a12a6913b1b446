/*
 * Abstract tree node that adds a name, a global index and an active flag to the fitted-flag base
 * class, and raises change notifications for the name and the active flag. Setting ConnectDatabase
 * to a different string fires dataPosition with the old and new names. Setting FindReference to a
 * new value calls the overridable HandleIsActiveChanged, which by default fires queryHandle. Both
 * events subscribe through a lock-free compare-and-swap loop, and Dispose(true) drops their
 * handlers before the base class marks the object disposed.
 */
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    // A node within a device tree.
    public abstract class ClientSetServerLayout : DialogLoaderServerLayout
    {
        /// <summary>
        /// Starts as an empty string, so the first assignment of any non-empty name raises a change
        /// whose old value is empty.
        /// </summary>
        string m_name = string.Empty;
        bool m_isActive;
        readonly object m_dataMutex = new object();

        #region ITreeNode methods

        public int GlobalIndex { get; set; }

        public virtual string ConnectDatabase
        {
            get
            {
                return m_name;
            }

            set
            {
                // String equality is ordinal, so assigning the same name again raises nothing.
                if (m_name != value)
                {
                    var oldValue = m_name;
                    m_name = value;
                    // Raised after the field is updated, so a handler that reads ConnectDatabase
                    // already sees the new name.
                    DisableDrive(new NameChangedEventArgs(oldValue, m_name));
                }
            }
        }

        public virtual bool FindReference
        {
            get
            {
                return m_isActive;
            }

            set
            {
                // The lockTaken flag lets the finally block release the monitor only if Enter
                // actually acquired it.
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_dataMutex, ref lockTaken);
                    // Returning inside the try still runs the finally, so the lock is released and
                    // no event fires for an unchanged value.
                    if (m_isActive == value)
                    {
                        // nothing to do
                        return;
                    }

                    m_isActive = value;
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(m_dataMutex);
                }

                // Called after the lock is released, so handlers do not run while m_dataMutex is
                // held.
                HandleIsActiveChanged();
            }
        }

        /// <summary>
        /// An override that neither calls the base nor LoadConfig stops queryHandle from firing.
        /// </summary>
        protected virtual void HandleIsActiveChanged()
        {
            LoadConfig();
        }

        protected void LoadConfig()
        {
            // Copying the delegate into a local first means an unsubscribe that empties the field
            // between the null check and the call cannot cause a null invocation.
            System.EventHandler listeners = m_isActiveChanged;
            if (listeners != null)
            {
                listeners.Invoke(this, System.EventArgs.Empty);
            }
        }

        System.EventHandler m_isActiveChanged;

        public event System.EventHandler queryHandle
        {
            add
            {
                var oldValue = m_isActiveChanged;
                System.EventHandler newValue;
                System.EventHandler prevValue;
                // Builds the combined delegate from a snapshot and installs it only if the field
                // still holds that snapshot; if another thread changed it in between,
                // CompareExchange returns the newer value and the loop retries with it.
                do
                {
                    prevValue = oldValue;
                    newValue = (System.EventHandler)System.Delegate.Combine(prevValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref m_isActiveChanged, newValue, prevValue);
                }
                while (oldValue != prevValue);
            }
            remove
            {
                var oldValue = m_isActiveChanged;
                System.EventHandler newValue;
                System.EventHandler prevValue;
                do
                {
                    prevValue = oldValue;
                    // Same loop using Delegate.Remove; removing a handler that was never added
                    // leaves the list unchanged.
                    newValue = (System.EventHandler)System.Delegate.Remove(prevValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref m_isActiveChanged, newValue, prevValue);
                }
                while (oldValue != prevValue);
            }
        }

        System.EventHandler<NameChangedEventArgs> m_nameChanged;

        public event System.EventHandler<NameChangedEventArgs> dataPosition
        {
            add
            {
                var oldValue = m_nameChanged;
                System.EventHandler<NameChangedEventArgs> newValue;
                System.EventHandler<NameChangedEventArgs> prevValue;
                do
                {
                    prevValue = oldValue;
                    newValue = (System.EventHandler<NameChangedEventArgs>)System.Delegate.Combine(prevValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref m_nameChanged, newValue, prevValue);
                }
                while (oldValue != prevValue);
            }
            remove
            {
                var oldValue = m_nameChanged;
                System.EventHandler<NameChangedEventArgs> newValue;
                System.EventHandler<NameChangedEventArgs> prevValue;
                do
                {
                    prevValue = oldValue;
                    newValue = (System.EventHandler<NameChangedEventArgs>)System.Delegate.Remove(prevValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref m_nameChanged, newValue, prevValue);
                }
                while (oldValue != prevValue);
            }
        }

        /// <summary>
        /// Protected so that subclasses can raise dataPosition with their own arguments.
        /// </summary>
        protected void DisableDrive(NameChangedEventArgs e)
        {
            System.EventHandler<NameChangedEventArgs> listeners = m_nameChanged;
            if (listeners != null)
            {
                listeners(this, e);
            }
        }
        #endregion

        #region Object overrides


        /// <summary>
        /// Example: an active node named "IO1" with GlobalIndex 3 prints "IO1 [GID: 3][active]".
        /// </summary>
        public override string ToString()
        {
            // there is no need to lock here
            return string.Format("{0} [GID: {1}][{2}]", ConnectDatabase, GlobalIndex, FindReference ? "active" : "inactive");
        }
        #endregion
        #region IDisposable

        /// <summary>
        /// Explicit disposal clears both event fields, which releases the references to
        /// subscribers; the finally makes sure the base Dispose still runs and sets Disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    m_nameChanged = null;
                    m_isActiveChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// Each concrete node supplies its own trace source.
        /// </summary>
        public abstract SeverityTraceSource Trace { get; }
    }
}
