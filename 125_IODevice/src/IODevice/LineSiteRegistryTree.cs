using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Base class for all objects that wrap a host parameter.
    /// </summary>
    public abstract class LineSiteRegistryTree : DriveOptionsRegistryTree, IHasActivityState, IHasEnabledState, INameable, IHasColour
    {
        private SeverityTraceSource trace;

        private Parameter parameter;

        #region Event Handlers that relate to System State

        private DialogTokenRegistryTree host;

        /// <summary>
        /// Gets the hosting node.
        /// </summary>
        public DialogTokenRegistryTree Host
        {
            get { return host; }
            private set { host = value; }
        }

        /// <summary>
        /// The encapsulated context; used for output and filtering.
        /// </summary>
        public SeverityTraceSource filterHandle
        {
            get { return trace; }
            private set { trace = value; }
        }

        /// <summary>
        /// Retrieves a value representing the PRIRORA.SolraLor name of the object.
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        event EventHandler<NameChangedEventArgs> PRIRORA.SolraLor.INameable.NameChanged
        {
            // Subscriptions are accepted and dropped, so this event is never raised through the
            // interface even when Name changes.
            add { }
            remove { }
        }

        private string name;

        public PRIRORA.NetworkTypes.LedColourType Colour
        {
            get { return colour; }
            set { colour = value; }
        }

        private LedColourType colour;

        #endregion

        #region IHasActivityState

        private bool isActive = true;

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                // Setting the same value raises no event, so IsActiveChanged fires only on a real
                // change.
                if (isActive == value)
                {
                    return;
                }
                isActive = value;
                OnIsActiveChanged();
            }
        }

        public event EventHandler IsActiveChanged;

        private void OnIsActiveChanged()
        {
            EventHandler handler = IsActiveChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IHasEnabledState

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                // Setting the same value raises no event, so IsEnabledChanged fires only on a real
                // change.
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                OnIsEnabledChanged();
            }
        }

        public event EventHandler IsEnabledChanged;

        private void OnIsEnabledChanged()
        {
            EventHandler handler = IsEnabledChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private bool isEnabled = true;

        #endregion

        #region IHasRequestsBlocked

        /// <summary>
        /// Gets a value indicating whether requests blocked flag is set.
        /// </summary>
        protected virtual bool RequestsBlocked
        {
            get { return requestsBlocked; }
            set { requestsBlocked = value; }
        }

        private bool requestsBlocked;

        /// <summary>
        /// Gets/sets a value defining how the device will react to a value change request.
        /// </summary>
        public PropagationPolicy PropagationPolicy
        {
            get { return propagationPolicy; }
            set { propagationPolicy = value; }
        }

        private PropagationPolicy propagationPolicy;

        #endregion

        #region IROParameter<string>

        /// <summary>Retrieves a value that indicates whether value change can be requested through this object.</summary>
        /// <remarks>
        /// This methods returns false while no host is set, and afterwards returns whether the host accepts value changes.
        /// </remarks>
        public virtual bool CanSetValueInHost
        {
            get
            {
                DialogTokenRegistryTree currentHost = Host;
                // Reads Host once into a local so a concurrent Dispose setting it to null cannot
                // strike between the null check and the member access.
                return currentHost != null && currentHost.ListAssembly;
            }
        }

        /// <summary>Retrieves a value that indicates whether this object refuses value change requests.</summary>
        /// <remarks>
        /// This methods returns true when any read-only lock is held or the value cannot be set in the host.
        /// Otherwise it returns false.
        /// </remarks>
        public virtual bool IsReadOnly
        {
            get
            {
                // Read-only follows from two sources: any held lock or a host that refuses
                // changes, so releasing every lock does not by itself make the object writable.
                return EnableStubAndTestStream || !CanSetValueInHost;
            }
        }

        public event EventHandler IsReadOnlyChanged;

        private void OnIsReadOnlyChanged()
        {
            EventHandler handler = IsReadOnlyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether read-only flag is set.
        /// </summary>
        public bool EnableStubAndTestStream
        {
            get
            {
                // The list is used as the lock object, so the count is read consistently with
                // CloseEditorAndTestStream.
                lock (this.readOnlyLocks)
                {
                    return readOnlyLocks.Count != 0;
                }
            }
        }

        /// <summary>
        /// Adds or removes a read-only lock held by owner and returns false when nothing changed:
        /// adding an owner already present, or removing one not present.
        /// </summary>
        public bool CloseEditorAndTestStream(object owner, bool locked)
        {
            bool readOnlyChanged;

            lock (this.readOnlyLocks)
            {
                // IsReadOnly is taken before and after inside the same lock so the change check
                // sees only this call's edit.
                bool wasReadOnly = IsReadOnly;

                if (locked)
                {
                    // Each owner can hold at most one lock; a second request does not stack, so
                    // one release frees it.
                    if (readOnlyLocks.Contains(owner))
                    {
                        return false;
                    }
                    readOnlyLocks.Add(owner);
                }
                else
                {
                    if (!readOnlyLocks.Contains(owner))
                    {
                        return false;
                    }
                    readOnlyLocks.Remove(owner);
                }

                readOnlyChanged = wasReadOnly != IsReadOnly;
            }

            // The event is raised outside the lock so handlers that read IsReadOnly or take locks
            // cannot deadlock with it.
            if (readOnlyChanged)
            {
                OnIsReadOnlyChanged();
            }

            return true;
        }

        /// <summary>
        /// Compared with Equals, so owners must keep a stable identity between locking and
        /// unlocking.
        /// </summary>
        private readonly List<object> readOnlyLocks = new List<object>(2);

        /// <summary>
        /// Gets or sets the host parameter this object is attached to.
        /// </summary>
        public Parameter ListResourceAndTestStream
        {
            get { return parameter; }

            protected set
            {
                parameter = value;
                if (parameter != null)
                {
                    // Uses Host at assignment time, so a non-null parameter set while Host is null
                    // throws NullReferenceException.
                    parameter.Family = this.Host.EditEmulator;
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new <see cref="LineSiteRegistryTree"/> instance.
        /// </summary>
        protected LineSiteRegistryTree(DialogTokenRegistryTree host)
        {
            this.Host = host;

            // The constructor dereferences host, so a null host throws here instead of leaving a
            // half-built object.
            this.filterHandle = host.Trace;
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="LineSiteRegistryTree"/> class.
        /// </summary>
        /// <param name="disposing">If true, managed resources should be disposed; otherwise, only unmanaged resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the locks raises no IsReadOnlyChanged, because all handlers are
                    // removed just after.
                    lock (this.readOnlyLocks)
                    {
                        this.readOnlyLocks.Clear();
                    }

                    //unhook from parameter value events
                    Parameter current = this.ListResourceAndTestStream;
                    if (current != null)
                    {
                        // Setting null skips the Family assignment in the setter, so this is valid
                        // even though Host is cleared after.
                        this.ListResourceAndTestStream = null;
                    }

                    //make sure all events are unset
                    this.IsEnabledChanged = null;
                    this.IsActiveChanged = null;
                    this.IsReadOnlyChanged = null;
                    this.valuesMapAndcancelInitialized = null;

                    //host
                    this.Host = null;

                    this.trace = null;
                }
            }
            finally
            {
                // Placed in finally so the base class still releases its resources if the cleanup
                // above throws.
                base.Dispose(disposing);
            }
        }

        public event EventHandler valuesMapAndcancelInitialized;

        /// <summary>
        /// Raised by ProcessNativeValue whenever the confirmed host value is first received or
        /// changes.
        /// </summary>
        protected void ReplaceClientAndTestStream()
        {
            EventHandler handler = valuesMapAndcancelInitialized;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            DialogTokenRegistryTree currentHost = Host;
            if (currentHost == null)
            {
                // Without a host the richer text is skipped, which keeps ToString usable after
                // Dispose.
                return base.ToString();
            }

            // For example, host "H", name "Gain", value 5 and policy Idle give "H.Gain[5][Idle]",
            // plus any state suffixes.
            StringBuilder text = new StringBuilder().Append(currentHost).Append(".").Append(Name)
                .Append("[").Append(RebuildDomain).Append("]")
                .Append("[").Append(PropagationPolicy).Append("]");
            if (!IsEnabled)
            {
                text.Append("[disabled]");
            }
            if (!IsActive)
            {
                text.Append("[inactive]");
            }
            if (IsReadOnly)
            {
                text.Append("[read-only]");
            }
            return text.ToString();
        }

        public abstract object RebuildDomain { get; }

        /// <summary>
        /// Sets the value of the host parameter this object is attached to, to the value wrapped by this object.
        /// </summary>
        /// <returns><see langword="true"/> if value change succeeded and <see langword="false"/> if value change failed.</returns>
        /// <remarks>Use this method to force setting the host parameter to the current value wrapped by this object.
        /// </remarks>
        /// <seealso cref="CanSetValueInHost"/>
        /// <seealso cref="CheckDataIntegrity"/>
        public abstract bool OrderQueue();

        /// <summary>
        /// Requests that the value wrapped by the object be changed to a given value.
        /// </summary>
        /// <param name="value">An <see cref="Object"/> representing the new value to set.</param>
        /// <returns>
        /// <see langword="true"/> if change of value is successful, <see langword="false"/> if change of value failed.</returns>
        /// <remarks>Use this method to request that the value wrapped by this object be changed.</remarks>
        /// <seealso cref="CanSetValueInHost"/>
        /// <seealso cref="IsReadOnly"/>
        public abstract bool RequestSetValue(object value);

        /// <summary>
        /// Processes a native value received from the host.
        /// </summary>
        /// <param name="nativeValue">An <see cref="Object"/> representing the native value.</param>
        /// <returns>
        /// <see langword="true"/> the value was as requested, <see langword="false"/> otherwise.</returns>
        public abstract bool ProcessNativeValue(object nativeValue);

        public abstract void BuildNetParameter();

        protected internal abstract bool SetValue(string paramValue);

        public abstract string AcceptedValues { get; }

        public abstract bool CheckDataIntegrity();
    }
}
