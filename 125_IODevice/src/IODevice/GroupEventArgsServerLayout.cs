/*
 * Base for a named, coloured parameter owned by a host. It tracks whether the parameter is active,
 * enabled and read-only and raises an event when each of these changes. Read-only is derived, not
 * stored: it holds while any requester object has asked for it through CleanMethod, or while the
 * host reports CloseClient as false. Value handling is left to abstract members, which ToString
 * and derived classes read back. Event subscriptions use lock-free compare-and-swap loops, while
 * the requester list is guarded by locking on the list itself. Dispose drops requesters, handlers,
 * the host and the trace source.
 */
namespace PRIRORA.IODevice {
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;

    public abstract class GroupEventArgsServerLayout : DialogLoaderServerLayout, IHasActivityState, IHasEnabledState, INameable, IHasColour {
        private SeverityTraceSource trace;
        private EventHandler isActiveChanged;
        private EventHandler isEnabledChanged;
        private EventHandler isReadOnlyChanged;
        private EventHandler confirmedValueChanged;
        private ReferenceSerializerServerLayout host;
        private string name;
        private LedColourType colour;
        /// <summary>
        /// Backing field for RequestsBlocked. Derived classes check that property to refuse set
        /// requests before any read-only test.
        /// </summary>
        private bool requestsBlocked;
        private PropagationPolicy propagationPolicy;
        private Parameter netParameter;

        /// <summary>
        /// Current value as an object. ToString prints it in the first bracket pair after the name.
        /// </summary>
        public abstract object SortXmlFile {
            get;
        }

        public abstract bool ListView(object value);

        public abstract bool FormatMenuItem(object nativeValue);

        public abstract void UpdateCondition();

        protected internal abstract bool FreeTreeNode(string value);

        public abstract string ProcessIcon {
            get;
        }

        public abstract bool NavigateDomain();

        /// <summary>
        /// Both flags start true, so setting IsActive or IsEnabled to true on a new instance raises
        /// no event.
        /// </summary>
        private bool isActive = true;
        private bool isEnabled = true;
        /// <summary>
        /// Objects that currently ask for read-only access. The list is also the lock object for
        /// every read or change of itself, and the capacity of two is only its starting size.
        /// </summary>
        private readonly List<object> readOnlyRequesters = new List<object>(2);

        /// <summary>
        /// Reads host.Trace at once, so a null host fails here with a NullReferenceException rather
        /// than later.
        /// </summary>
        protected GroupEventArgsServerLayout(ReferenceSerializerServerLayout host) {
            Host = host;
            syncObjectList = host.Trace;
        }

        public ReferenceSerializerServerLayout Host {
            get {
                return host;
            }
            private set {
                host = value;
            }
        }

        /// <summary>
        /// Trace source copied from the host at construction. Derived classes cast it to
        /// TraceSource to log, and it is null after Dispose.
        /// </summary>
        public SeverityTraceSource syncObjectList {
            get {
                return trace;
            }
            private set {
                trace = value;
            }
        }

        public virtual string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        /// <summary>
        /// Both accessors are empty, so handlers added through INameable are dropped and no name
        /// change is ever reported, even when Name is set.
        /// </summary>
        event EventHandler<NameChangedEventArgs> INameable.NameChanged {
            add {
            }

            remove {
            }
        }

        public LedColourType Colour {
            get {
                return colour;
            }
            set {
                colour = value;
            }
        }

        /// <summary>
        /// The setter raises IsActiveChanged only when the value really changes, synchronously on
        /// the caller's thread.
        /// </summary>
        public bool IsActive {
            get {
                return isActive;
            }
            set {
                if (isActive == value)
                    return;
                isActive = value;
                OnIsActiveChanged();
            }
        }

        /// <summary>
        /// Adds or removes a handler without a lock. The combined delegate is stored only if the
        /// field still holds the value that was read; otherwise the loop retries with the newer
        /// value, so concurrent subscribers are not lost.
        /// </summary>
        public event EventHandler IsActiveChanged {
            add {
                EventHandler current = isActiveChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref isActiveChanged, combined, previous);
                } while (current != previous);
            }
            remove {
                EventHandler current = isActiveChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref isActiveChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Copies the field first, so a handler removed on another thread between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void OnIsActiveChanged() {
            EventHandler handler = isActiveChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public bool IsEnabled {
            get {
                return isEnabled;
            }
            set {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                OnIsEnabledChanged();
            }
        }

        public event EventHandler IsEnabledChanged {
            add {
                EventHandler current = isEnabledChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref isEnabledChanged, combined, previous);
                } while (current != previous);
            }
            remove {
                EventHandler current = isEnabledChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref isEnabledChanged, combined, previous);
                } while (current != previous);
            }
        }

        private void OnIsEnabledChanged() {
            EventHandler handler = isEnabledChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual bool RequestsBlocked {
            get {
                return requestsBlocked;
            }
            set {
                requestsBlocked = value;
            }
        }

        public PropagationPolicy PropagationPolicy {
            get {
                return propagationPolicy;
            }
            set {
                propagationPolicy = value;
            }
        }

        /// <summary>
        /// False whenever there is no host, which is also the state after Dispose.
        /// </summary>
        public virtual bool LoadClient {
            get {
                ReferenceSerializerServerLayout currentHost = Host;
                return currentHost != null && currentHost.CloseClient;
            }
        }

        /// <summary>
        /// Example: with the host's CloseClient true and no requesters, this is false. One
        /// requester, or a false CloseClient, makes it true.
        /// </summary>
        public virtual bool IsReadOnly {
            get {
                return AttachTeltanex || !LoadClient;
            }
        }

        public event EventHandler IsReadOnlyChanged {
            add {
                EventHandler current = isReadOnlyChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref isReadOnlyChanged, combined, previous);
                } while (current != previous);
            }
            remove {
                EventHandler current = isReadOnlyChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref isReadOnlyChanged, combined, previous);
                } while (current != previous);
            }
        }

        private void OnIsReadOnlyChanged() {
            EventHandler handler = isReadOnlyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Locks the requester list so the check does not race with CleanMethod. Monitor is
        /// reentrant, so IsReadOnly can reach here from inside CleanMethod's lock on the same
        /// thread.
        /// </summary>
        public bool AttachTeltanex {
            get {
                bool lockTaken = false;
                bool any;
                try {
                    Monitor.Enter(readOnlyRequesters, ref lockTaken);
                    any = readOnlyRequesters.Any();
                } finally {
                    if (lockTaken)
                        Monitor.Exit(readOnlyRequesters);
                }
                return any;
            }
        }

        /// <summary>
        /// Adds requester when readOnly is true and removes it when false. It returns false without
        /// change for a duplicate add or for removing an absent requester. IsReadOnly is compared
        /// before and after under the lock, and IsReadOnlyChanged is raised only when the result
        /// flipped. Example: host allows writes and the list is empty. Adding A flips false to true
        /// and raises the event; adding B returns true but raises nothing; removing A still leaves
        /// B, so again no event.
        /// </summary>
        public bool CleanMethod(object requester, bool readOnly) {
            bool changed, wasReadOnly;
            bool lockTaken = false;
            try {
                Monitor.Enter(readOnlyRequesters, ref lockTaken);
                wasReadOnly = IsReadOnly;
                if (readOnly) {
                    if (readOnlyRequesters.Contains(requester))
                        return false;
                    readOnlyRequesters.Add(requester);
                } else {
                    if (!readOnlyRequesters.Contains(requester))
                        return false;
                    readOnlyRequesters.Remove(requester);
                }
                changed = !(wasReadOnly == IsReadOnly);
            } finally {
                if (lockTaken)
                    Monitor.Exit(readOnlyRequesters);
            }
            // Raised after the lock is released, so handlers run without holding the list lock.
            if (changed) {
                OnIsReadOnlyChanged();
            }
            return true;
        }

        public Parameter NetParameter {
            get {
                return netParameter;
            }
            protected set {
                netParameter = value;
            }
        }

        /// <summary>
        /// Clears state only when disposing is true, and base.Dispose runs in the finally block
        /// even if clearing throws. With Host null afterwards, LoadClient is false and IsReadOnly
        /// reports true.
        /// </summary>
        protected override void Dispose(bool disposing) {
            Parameter parameter;
            bool lockTaken;
            try {
                if (disposing) {
                    lockTaken = false;
                    try {
                        Monitor.Enter(readOnlyRequesters, ref lockTaken);
                        readOnlyRequesters.Clear();
                    } finally {
                        if (lockTaken)
                            Monitor.Exit(readOnlyRequesters);
                    }
                    parameter = NetParameter;
                    if (parameter != null) {
                        NetParameter = null;
                    }
                    isEnabledChanged = null;
                    isActiveChanged = null;
                    isReadOnlyChanged = null;
                    confirmedValueChanged = null;
                    Host = null;
                    trace = null;
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Backs confirmedValueChanged, which only ShowPath raises.
        /// </summary>
        public event EventHandler handlerHeader {
            add {
                EventHandler current = confirmedValueChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref confirmedValueChanged, combined, previous);
                } while (current != previous);
            }
            remove {
                EventHandler current = confirmedValueChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref confirmedValueChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Raises handlerHeader. Derived classes call it when the confirmed value changes.
        /// </summary>
        protected void ShowPath() {
            EventHandler handler = confirmedValueChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Without a host this falls back to the base text. Otherwise, for host H, name Speed,
        /// value 5 and policy AcceptNative, a disabled instance gives
        /// H.Speed[5][AcceptNative][disabled]. Inactive and read-only tags follow in that order
        /// when they apply.
        /// </summary>
        public override string ToString() {
            ReferenceSerializerServerLayout currentHost = Host;
            if (currentHost == null)
                return base.ToString();
            StringBuilder builder = new StringBuilder().Append(currentHost).Append(".").Append(Name).Append("[").Append(SortXmlFile).Append("]")
                .Append("[")
                .Append(PropagationPolicy)
                .Append("]");
            if (!IsEnabled)
                builder.Append("[disabled]");
            if (!IsActive)
                builder.Append("[inactive]");
            if (IsReadOnly)
                builder.Append("[read-only]");
            return builder.ToString();
        }
    }
}
