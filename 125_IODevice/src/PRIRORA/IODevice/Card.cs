//---------------------------------------------------------------------------------------
// Base type for physical objects which can register a name with a possibility that it will be changed later by properties
// outside of this unit.
//---------------------------------------------------------------------------------------
namespace PRIRORA.IODevice
{
    using System;
    using System.Threading;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Base type for physical objects which can register a name with a possibility that it will be changed later by properties
    /// outside of this unit.
    /// </summary>
    public abstract class Card : HardwareObject
    {
        /// <summary>
        /// The property backing field.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// The lock object for accessing the <see cref="isActive"/> property.
        /// </summary>
        private readonly object lockLength = new object();

        /// <summary>
        /// The global index of this object.
        /// </summary>
        private int gid;

        /// <summary>
        /// The event that signals the change of the active state of this object.
        /// </summary>
        private EventHandler isActiveChanged;

        /// <summary>
        /// The event that signals the change of name for this object.
        /// </summary>
        private EventHandler<NameChangedEventArgs> nameChanged;

        /// <summary>
        /// The property backing field.
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// Gets <see cref="PRIRORA.Severity.SeverityTraceSource"/> for given object type
        /// </summary>
        public abstract PRIRORA.Severity.SeverityTraceSource Trace { get; }

        /// <summary>
        /// Gets or sets the global index of this hardware item.
        /// </summary>
        public int GlobalIndex
        {
            // Neither accessor locks. The index is a plain int field with no change notification.
            get
            {
                return this.gid;
            }

            set
            {
                this.gid = value;
            }
        }

        /// <summary>
        /// Gets or sets the device's name. This is used as the queue reg/unreg key
        /// </summary>
        public virtual string Name
        {
            get
            {
                return this.name;
            }

            // Null is rejected by assertion. Setting an equal string raises no event, so
            // subscribers only ever see real changes.
            set
            {
                PriroraAssert.Assert(value != null, "value != null");

                if (this.name != value)
                {
                    string oldName = this.name;
                    // The field is updated before the notification, so handlers reading Name see
                    // the new value, while the event args also carry the old one.
                    this.name = value;
                    this.HandleNameChanged(oldName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we are being used.
        /// </summary>
        public virtual bool IsActive
        {
            // The getter reads the field without taking the lock.
            get
            {
                return this.isActive;
            }

            // Only the compare-and-set runs under the lock. The change handler runs after the lock
            // is released, so subscribers never execute while it is held and cannot deadlock
            // against another setter.
            set
            {
                lock (this.lockLength)
                {
                    if (this.isActive == value)
                    {
                        return;
                    }

                    this.isActive = value;
                }

                this.HandleIsActiveChanged();
            }
        }

        /// <summary>
        /// Raised when the name of this object changes.
        /// </summary>
        public event EventHandler<NameChangedEventArgs> NameChanged
        {
            // Lock-free subscription. The combined delegate is published only if the field still
            // holds the delegate it was built from; otherwise the loop retries with the fresher
            // value, so concurrent add and remove calls do not lose handlers.
            add
            {
                EventHandler<NameChangedEventArgs> @event;
                EventHandler<NameChangedEventArgs> comparand = this.nameChanged;
                do
                {
                    @event = comparand;
                    EventHandler<NameChangedEventArgs> newValue = (EventHandler<NameChangedEventArgs>)Delegate.Combine(@event, value);
                    comparand = Interlocked.CompareExchange(ref this.nameChanged, newValue, @event);
                }
                while (comparand != @event);
            }

            // Same compare-exchange retry as add. Removing a handler that was never added leaves
            // the list unchanged.
            remove
            {
                EventHandler<NameChangedEventArgs> @event;
                EventHandler<NameChangedEventArgs> comparand = this.nameChanged;
                do
                {
                    @event = comparand;
                    EventHandler<NameChangedEventArgs> newValue = (EventHandler<NameChangedEventArgs>)Delegate.Remove(@event, value);
                    comparand = Interlocked.CompareExchange(ref this.nameChanged, newValue, @event);
                }
                while (comparand != @event);
            }
        }

        /// <summary>
        /// Raised when the active state of this object changes.
        /// </summary>
        public event EventHandler IsActiveChanged
        {
            // Lock-free subscription using the same compare-exchange retry pattern as NameChanged.
            add
            {
                EventHandler @event;
                EventHandler comparand = this.isActiveChanged;
                do
                {
                    @event = comparand;
                    EventHandler newValue = (EventHandler)Delegate.Combine(@event, value);
                    comparand = Interlocked.CompareExchange(ref this.isActiveChanged, newValue, @event);
                }
                while (comparand != @event);
            }

            remove
            {
                EventHandler @event;
                EventHandler comparand = this.isActiveChanged;
                do
                {
                    @event = comparand;
                    EventHandler newValue = (EventHandler)Delegate.Remove(@event, value);
                    comparand = Interlocked.CompareExchange(ref this.isActiveChanged, newValue, @event);
                }
                while (comparand != @event);
            }
        }

        /// <summary>
        /// Trigger a name-changed event.
        /// </summary>
        /// <param name="args">Holds both the old and the new names.</param>
        protected void OnNameChanged(NameChangedEventArgs args)
        {
            // Copying the field to a local first means a concurrent unsubscribe cannot turn it
            // null between the check and the call.
            var eh = this.nameChanged;
            if (eh != null)
            {
                eh(this, args);
            }
        }

        /// <summary>
        /// Trigger an is-active-changed event.
        /// </summary>
        protected void OnIsActiveChanged()
        {
            var eh = this.isActiveChanged;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Friendly to logging tools. Returns the name, global index and active state.
        /// </summary>
        /// <returns>The description.</returns>
        public override string ToString()
        {
            // Reads Name, GlobalIndex and IsActive through their virtual members, so overrides
            // affect the logged text. Example: "Card1 [GID: 3][active]".
            return string.Format(
                "{0} [GID: {1}][{2}]",
                this.Name,
                this.GlobalIndex,
                this.IsActive ? "active" : "inactive");
        }

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true"/> if the call to this emanated from the Dispose() method;
        /// false if the call to this emanated from the destructor. This parameter is used to control the treatment of
        /// managed resources owned by this object.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Name-change and active-state subscribers are both dropped here.
                if (disposing)
                {
                    // Release all subscribers too
                    this.nameChanged = null;
                    this.isActiveChanged = null;
                }
            }
            finally
            {
                // Tell our base class to get off its butt as well
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Base implementation of Name-changed handling, routes the notification to our subscribers
        /// </summary>
        /// <param name="oldName">The value <see cref="Name"/> returned before its change</param>
        protected virtual void HandleNameChanged(string oldName)
        {
            // Runs after the field is updated. Overrides should call the base to keep subscribers
            // notified.
            this.OnNameChanged(new NameChangedEventArgs(oldName, this.Name));
        }

        /// <summary>
        /// Base implementation of IsActive-changed handling, routes the notification to our subscribers
        /// </summary>
        protected virtual void HandleIsActiveChanged()
        {
            this.OnIsActiveChanged();
        }
    }
}
