/*
 * Extends ActivatorQueue with a name, a global index and an active flag, and raises events when
 * the name or the flag changes. FindStream raises namesID with the old and new values, but only
 * when the value differs. JoinComponent compares and stores under a lock, then calls the
 * overridable HandleIsActiveChanged outside it, which raises lastWindow by default. QuoteDrive
 * derives a NetworkStatus from the active flag when running on a console. Disposal removes the
 * name-change subscribers before the base class clears its own event.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public abstract class DeviceInvoker : ActivatorQueue
    {
        public abstract SeverityTraceSource Trace { get; }

        /// <summary>
        /// This lock is a separate object from the base class's private lock, so updates to the
        /// active flag and to the base flag do not block each other.
        /// </summary>
        readonly object filterID = new object();
        string filterPosition = String.Empty;
        bool activeHandler;
        int activeUserData;

        protected DeviceInvoker() { }

        public int GlobalIndex
        {
            get { return activeUserData; }
            set { activeUserData = value; }
        }

        public virtual string FindStream
        {
            get { return filterPosition; }
            set
            {
                // String inequality compares contents, so assigning an equal string raises
                // nothing. Null counts as different from the empty initial value.
                if (filterPosition != value)
                {
                    string oldValue = filterPosition;
                    filterPosition = value;
                    DisconnectRegistry(new NameChangedEventArgs(oldValue, filterPosition));
                }
            }
        }

        public virtual bool JoinComponent
        {
            get { return activeHandler; }
            set
            {
                lock (filterID)
                {
                    if (activeHandler == value) return;
                    activeHandler = value;
                }
                HandleIsActiveChanged();
            }
        }

        public NetworkStatus QuoteDrive
        {
            get
            {
                // Example: on a console, or when pretending to be on one, an active object reports
                // e and an inactive one EnglishStream. Off a console the result is e whatever the
                // flag is.
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                    return JoinComponent ? NetworkStatus.e : NetworkStatus.EnglishStream;

                return NetworkStatus.e;
            }
        }

        protected virtual void HandleIsActiveChanged()
        {
            CheckComponent();
        }

        public event EventHandler<NameChangedEventArgs> namesID;

        protected void DisconnectRegistry(NameChangedEventArgs queryID)
        {
            EventHandler<NameChangedEventArgs> handler = namesID;
            if (handler != null) handler(this, queryID);
        }

        public event EventHandler lastWindow;

        protected void CheckComponent()
        {
            EventHandler handler = lastWindow;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public override String ToString()
        {
            // No culture is given, so GlobalIndex is formatted with the current culture.
            return String.Format("{0} [GID: {1}][{2}]",
                                 FindStream,
                                 GlobalIndex,
                                 JoinComponent ? "active" : "inactive");
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Free managed objects.
                    namesID = null; // do not raise NameChanged due to disposal...
                }
            }
            finally
            {
                // Runs in finally so that the base class still clears its event and marks the
                // object disposed if anything above throws.
                base.Dispose(disposing);
            }
        }
    }
}
