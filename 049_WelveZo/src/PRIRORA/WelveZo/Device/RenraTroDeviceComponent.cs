namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    using PriroraAssert = UtilsLib.PriroraAssert;

    /// <summary>
    /// Represents a component of a control monitored device.
    /// </summary>
    public abstract class RenraTroDeviceComponent : IDisposable
    {
        #region Fields

        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly TraceSource TraceSource = new SeverityTraceSource(
            typeof(RenraTroDeviceComponent).FullName,
            SourceLevels.Warning);

        public readonly ComponentId Id;

        /// <summary>
        /// Stores the device that hosts this instance.
        /// </summary>
        private IDeviceComponentHost bufferingSupplier;

        /// <summary>
        /// The component states helper
        /// </summary>
        private readonly VersionedActionHistory versionedActionHistory;

        /// <summary>
        /// The cached contractual validity.
        /// </summary>
        /// <remarks>True if the parameter-device
        /// relationship is valid, false if it is definitely invalid,
        /// null if it is changing or not known to be true or false.</remarks>
        private bool? contractuallyValidity;

        /// <summary>
        /// Stores whether this instance uses received component state synchronization.
        /// </summary>
        private readonly bool usesReceivedStateSynchronization;

        /// <summary>
        /// Indicates whether buffering should be bypassed.
        /// </summary>
        private readonly bool shouldBypassBuffering;

        /// <summary>
        /// The component state sync root
        /// </summary>
        private readonly object componentStateSyncRoot = new object();

        /// <summary>
        /// The last requested state.
        /// </summary>
        private object lastRequestedState;

        /// <summary>
        /// The when the last requested state was set
        /// </summary>
        private ulong? lastRequestedStateTime;

        /// <summary>
        /// The thread id corresponding to when the last requested state was set
        /// </summary>
        private int? lastRequestedStateThreadId;

        /// <summary>
        /// The last received data.
        /// </summary>
        private ParameterData lastReceivedData;

        /// <summary>
        /// When the last received state was set
        /// </summary>
        private ulong? lastReceivedStateTime;

        /// <summary>
        /// The thread id corresponding to when the last received state was set
        /// </summary>
        private int? lastReceivedStateThreadId;

        /// <summary>
        /// Indicates whether the last set state is different to the last received state
        /// and we're offline, so does not need to be resent as a synchronizing state.
        /// </summary>
        /// <remarks>
        /// We could get rid of this as it's really just the following:
        /// (LastRequestedState != KnownState) && (!IsDeviceOnline)
        /// It's cheaper to store it as a separate field,
        /// And storing it as a field means we don't have to lock the requested/received states
        /// while doing the comparison.
        /// </remarks>
        private bool hasOfflineRequestedState;

        /// <summary>
        /// Identifies the thread of the receive pump, for detecting re-entrancy
        /// </summary>
        private int? receivedStateDependencyThreadId;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RenraTroDeviceComponent"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="versionedActionHistory">The component states helper.</param>
        protected RenraTroDeviceComponent(ComponentId id, VersionedActionHistory versionedActionHistory)
        {
            PriroraAssert.Assert(id != null);
            PriroraAssert.Assert(versionedActionHistory != null);

            this.Id = id;
            this.versionedActionHistory = versionedActionHistory;
            this.usesReceivedStateSynchronization = !ParameterIdHelpers.UsesStatelessStream(this.Id.ParameterId);
            this.shouldBypassBuffering = ParameterIdHelpers.ShouldBypassBuffering(this.Id.ParameterId);
        }

        #endregion Constructors

        public object CompositionContext => this.bufferingSupplier;

        #region Properties

        /// <summary>
        ///     Gets the Component States Helper for this instance.
        /// </summary>
        public virtual VersionedActionHistory VersionedActionHistory
        {
            get
            {
                PriroraAssert.Assert(this.versionedActionHistory != null);
                return this.versionedActionHistory;
            }
        }

        /// <summary>
        ///     Gets a flag indicating whether the component's parameter is supported on the device.
        /// </summary>
        public bool IsContractuallyValid
        {
            get
            {
                return this.contractuallyValidity.HasValue && this.contractuallyValidity.Value;
            }

            internal set
            {
                if (this.contractuallyValidity.HasValue && (this.contractuallyValidity.Value == value))
                {
                    return;
                }

                this.contractuallyValidity = value;

                this.HandleIsContractuallyValidChanged();
            }
        }

        /// <summary>
        ///     Gets a flag indicating whether the component's parameter is <b>not</b> supported on the device.
        /// </summary>
        public bool IsContractuallyInvalid
        {
            get
            {
                return this.contractuallyValidity.HasValue && !this.contractuallyValidity.Value;
            }
        }

        /// <summary>
        ///     Gets a flag indicating whether the state of this component is validated by bulk status.
        /// </summary>
        public bool IsValidatedByBulkStatus => this.usesReceivedStateSynchronization;

        /// <summary>
        ///     Gets a value indicating whether this instance should bypass buffering.
        /// </summary>
        public bool ShouldBypassBuffering => this.shouldBypassBuffering;

        /// <summary>
        /// Gets the received state dependency thread id.
        /// </summary>
        public int? ReceivedStateDependencyThreadId
        {
            get
            {
                return this.receivedStateDependencyThreadId;
            }

            private set
            {
                this.receivedStateDependencyThreadId = value;
            }
        }

        #endregion Properties

        #region Public methods and operators

        /// <summary>
        /// Sets the received state dependency thread.
        /// </summary>
        /// <param name="receivedStateDependencyThreadId">The received state dependency thread id.</param>
        public virtual void SetReceivedStateDependencyThread(int? receivedStateDependencyThreadId)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SetReceivedStateDependencyThread: Dependency ThreadId = {0}", receivedStateDependencyThreadId);
            this.ReceivedStateDependencyThreadId = receivedStateDependencyThreadId;
        }

        /// <summary>
        ///     Gets or sets the last state requested by the control surface (or some control character on behalf of it).
        /// </summary>
        /// <remarks>
        ///     This does not reflect the state actually currently set on the device.
        ///     It is the value of the state as of this component's most recent RequestSetState call.
        /// </remarks>
        public object LastRequestedState
        {
            get
            {
                return this.lastRequestedState;
            }

            set
            {
                if ((this.lastRequestedState != null && !this.lastRequestedState.Equals(value)) ||
                    (value != null && !value.Equals(this.lastRequestedState)))
                {
                    this.lastRequestedState = value;

                    if (value == null)
                    {
                        this.lastRequestedStateTime = null;
                        this.lastRequestedStateThreadId = null;
                    }
                    else
                    {
                        this.lastRequestedStateTime = EnvironmentEx.TickCount64;
                        this.lastRequestedStateThreadId = Thread.CurrentThread.ManagedThreadId;
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the time of the last requested state
        /// </summary>
        public ulong? LastRequestTime => this.lastRequestedStateTime;

        /// <summary>
        ///     Gets the thread id of the last requested state
        /// </summary>
        public int? LastRequestThreadId => this.lastRequestedStateThreadId;

        /// <summary>
        ///     Gets or sets the last state received by the control monitor =
        ///     The state the device claims itself to be in currently.
        /// </summary>
        public ParameterData LastReceivedData
        {
            get
            {
                return this.lastReceivedData;
            }

            set
            {
                if ((this.lastReceivedData != null && !this.lastReceivedData.Equals(value)) ||
                    (value != null && !value.Equals(this.lastReceivedData)))
                {
                    this.lastReceivedData = value;

                    if (value == null)
                    {
                        this.lastReceivedStateTime = null;
                        this.lastReceivedStateThreadId = null;
                    }
                    else
                    {
                        this.lastReceivedStateTime = EnvironmentEx.TickCount64;
                        this.lastReceivedStateThreadId = Thread.CurrentThread.ManagedThreadId;
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the time of the last received state
        /// </summary>
        public ulong? LastReceiveTime => this.lastReceivedStateTime;

        /// <summary>
        ///     Gets the thread id of the last received state
        /// </summary>
        public int? LastReceiveThreadId => this.lastReceivedStateThreadId;

        /// <summary>
        ///     Gets a flag indicating whether the last state requested by the control surface (or some control character on behalf
        ///     of it) is the same as the last state received from the device.
        /// </summary>
        public bool StateIsSynchronised
        {
            get
            {
                lock (this.componentStateSyncRoot)
                {
                    return this.StateIsSynchronisedCore;
                }
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the last state requested by the control surface (or some control character on behalf
        /// of it) is the same as the last state received from the device.
        /// </summary>
        private bool StateIsSynchronisedCore
        {
            get
            {
                if (this.lastReceivedData == null)
                {
                    // If we haven't got any states then possibly it's because it has only very recently been
                    // discovered so by definition it's still synchronising.
                    return false;
                }

                if (this.LastRequestedState == null)
                {
                    // We haven't requested any states, so we've got no reason to push a state
                    return true;
                }

                return this.LastRequestedState.Equals(this.lastReceivedData.State);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether requested and received states may be sent.
        /// </summary>
        private bool MayPushOutState
        {
            get
            {
                if (!this.IsContractuallyValid)
                {
                    return false;
                }

                if (!this.IsValidatedByBulkStatus)
                {
                    return true;
                }

                if (!this.IsOnline)
                {
                    return false;
                }

                return this.lastReceivedData != null;
            }
        }

        /// <summary>
        ///     Gets a flag indicating whether the device owning this component is currently usable (alive as the SNMP folks mean
        ///     it).
        /// </summary>
        public bool IsOnline => this.bufferingSupplier != null && this.bufferingSupplier.IsOnline && !this.bufferingSupplier.IsOnlineAmbiguous;

        /// <summary>
        ///     Gets a flag indicating whether this component allows offline changes.
        /// </summary>
        public bool AllowsOfflineChanges => this.bufferingSupplier != null && this.bufferingSupplier.AllowsOfflineChanges;

        /// <summary>
        ///     Gets a flag indicating whether this instance has an offline requested state.
        /// </summary>
        public bool HasOfflineRequestedState
        {
            get
            {
                return this.hasOfflineRequestedState;
            }

            private set
            {
                this.hasOfflineRequestedState = value;
            }
        }

        #endregion Public methods and operators

        #region Methods

        /// <summary>
        ///     Handles the change of the last received state.
        /// </summary>
        /// <param name="lastReceivedState">The last received state.</param>
        /// <param name="isStateFromBulkStatus">True if the state was received as part of a bulk status response.</param>
        /// <returns>True if the change was handled, otherwise false.</returns>
        protected abstract bool HandleLastReceivedStateChanged(object lastReceivedState, bool isStateFromBulkStatus);

        /// <summary>
        ///     Handles the attachment of this instance to its device.
        /// </summary>
        protected virtual void HandleIntegrated()
        {
        }

        /// <summary>
        ///     Clears the last requested state without transmitting synchronising states.
        /// </summary>
        /// <returns>True if this instance's data was dumped, otherwise false.</returns>
        protected bool DropRequestedState()
        {
            lock (this.componentStateSyncRoot)
            {
                this.LastRequestedState = null;
                this.HasOfflineRequestedState = false;

                return true;
            }
        }

        /// <summary>
        ///     Enqueues the requested state if this instance allows offline changes.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>True if the requested state queue was appended, otherwise false.</returns>
        private bool QueueOfflineRequestedState(object state)
        {
            PriroraAssert.Assert(state != null);
            if (!this.AllowsOfflineChanges)
            {
                return false;
            }

            lock (this.componentStateSyncRoot)
            {
                this.LastRequestedState = state;
                this.HasOfflineRequestedState = true;

                return true;
            }
        }

        /// <summary>
        ///     Pushes out the offline requested state, if there is one.
        /// </summary>
        /// <returns>
        ///     True if the offline requested state was posted, otherwise false.
        /// </returns>
        internal bool DequeueRequestedState()
        {
            if (!this.HasOfflineRequestedState)
            {
                return false;
            }

            if (this.Id.ParameterId == ParameterId.BatteryStatus)
            {
                return false;
            }

            lock (this.componentStateSyncRoot)
            {
                return this.PushOutLastRequestedState();
            }
        }

        /// <summary>
        ///     Gets the local host as owner.
        /// </summary>
        /// <returns>Localhost as an owner.</returns>
        protected virtual Owner LocalHostAsOwner => null;

        /// <summary>
        ///     Determines whether the specified owner is neither none nor the local host.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the specified owner is another owner; otherwise, <c>false</c>.</returns>
        private bool IsForeignOwner(Owner value)
        {
            PriroraAssert.Assert(value != null);
            return !value.Equals(Owner.None) && !value.Equals(this.LocalHostAsOwner);
        }

        /// <summary>
        ///     Handles changes to the IsContractuallyValid property
        /// </summary>
        protected virtual void HandleIsContractuallyValidChanged()
        {
        }

        /// <summary>
        ///     Gets the last received state.
        /// </summary>
        /// <typeparam name="T">type of control</typeparam>
        /// <param name="result">The result.</param>
        /// <returns>
        ///     <c>true</c> if a state of the given type was received, <c>false</c> otherwise.
        /// </returns>
        public bool GetLastReceivedState<T>(out T result)
        {
            object resultAsObject;
            lock (this.componentStateSyncRoot)
            {
                resultAsObject = this.lastReceivedData == null ? null : this.lastReceivedData.State;
            }

            if (resultAsObject is T)
            {
                result = (T)resultAsObject;
                return true;
            }
            else
            {
                result = default(T);
                return false;
            }
        }

        /// <summary>
        ///     Attaches the hosting device to this instance.
        /// </summary>
        /// <param name="value">The hosting device.</param>
        internal void AttachHost(IDeviceComponentHost value)
        {
            if (this.bufferingSupplier != null)
            {
                this.bufferingSupplier.IsOnlineChanged -= this.OnHostIsOnlineChanged;
            }

            this.bufferingSupplier = value;

            if (this.bufferingSupplier != null)
            {
                this.bufferingSupplier.IsOnlineChanged += this.OnHostIsOnlineChanged;
            }

            this.HandleIntegrated();
        }

        /// <summary>
        ///     Handles the device is online changed.
        /// </summary>
        private void OnHostIsOnlineChanged(object sender, EventArgs e)
        {
            this.HandleIsOnlineChanged();
        }

        /// <summary>
        ///     Handles changes to the online state of the hosting device.
        /// </summary>
        protected virtual void HandleIsOnlineChanged()
        {
        }

        /// <summary>
        ///     Interprets a call to set the last received state.
        /// </summary>
        /// <param name="lastReceivedData">The state received from the device.</param>
        /// <param name="receivedDataDueToBulkStatus">True if the given stateExt was received as part of a bulk status response</param>
        internal void ProcessReceivedState(ParameterData lastReceivedData, bool receivedDataDueToBulkStatus)
        {
            PriroraAssert.Assert(lastReceivedData != null);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessReceivedState: {0} ({1})", this.Id, lastReceivedData);

            lock (this.componentStateSyncRoot)
            {
                this.LastReceivedData = lastReceivedData;
                if (this.LastReceivedData.ResultCode != ResultCode.Ok)
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessReceivedState: ResultCode = {0}", this.LastReceivedData.ResultCode);
                    this.HandleReceivedResultCode(this.LastReceivedData.ResultCode, this.LastReceivedData.State);
                    return;
                }

                if (this.HasOfflineRequestedState)
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessReceivedState: HasOfflineRequestedState - {0}", this.LastRequestedState);
                    if (this.StateIsSynchronisedCore)
                    {
                        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessReceivedState: StateIsSynchronisedCore");
                        this.HasOfflineRequestedState = false;
                    }
                    else
                    {
                        if (this.DequeueRequestedState())
                        {
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessReceivedState: Pushed out OfflineRequestedState");
                            return;
                        }
                    }
                }
            }

            this.HandleLastReceivedStateChanged(lastReceivedData.State, receivedDataDueToBulkStatus);
        }

        /// <summary>
        ///     Handles the received result code.
        /// </summary>
        /// <param name="receivedResultCode">The received result code.</param>
        /// <param name="receivedState">The received state.</param>
        protected virtual void HandleReceivedResultCode(ResultCode receivedResultCode, object receivedState)
        {
        }

        /// <summary>
        ///     Appends a state to communicate to the monitor to set on the device.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>True if the state was appended, false otherwise.</returns>
        public bool RequestSetState(object state, bool checkLastStateTime = false, bool pushOutState = true)
        {
            PriroraAssert.Assert(state != null);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RequestSetState: {0} ({1})", this.Id, state);

            if (!this.IsOnline)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RequestSetState: !Online");
                return this.QueueOfflineRequestedState(state);
            }

            if (!this.IsContractuallyValid)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RequestSetState: !ContractuallyValid");
                return !this.IsContractuallyInvalid && this.QueueOfflineRequestedState(state);
            }

            lock (this.componentStateSyncRoot)
            {
                if (this.LastRequestedState != null)
                {
                    // if we've rx'ed a state since we last set one request, and the state's different to what we're asking, just push out the state
                    if (!checkLastStateTime || (this.LastRequestTime.HasValue && this.LastReceiveTime.HasValue && this.LastRequestTime.Value > this.LastReceiveTime.Value))
                    {
                        // only set the state if it's different to the one currently there
                        if (this.LastRequestedState.Equals(state))
                        {
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RequestSetState !Different");
                            return true;
                        }
                    }
                }

                this.LastRequestedState = state;
                if (pushOutState)
                {
                    var pushed = this.PushOutLastRequestedState();
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RequestSetState: Pushed ({0})", pushed);
                    return pushed;
                }
            }

            return true;
        }

        /// <summary>
        ///     Moves the value of the last requested state to the value of last received state.
        /// </summary>
        /// <returns>True if the last requested state was changed, otherwise false.</returns>
        protected bool SynchroniseRequestedStateToReceivedState()
        {
            lock (this.componentStateSyncRoot)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SynchroniseRequestedStateToReceivedState");
                if (this.StateIsSynchronisedCore)
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SynchroniseRequestedStateToReceivedState: Nothing to synchronise.");
                    return false;
                }

                var toCopy = this.LastReceivedData;
                PriroraAssert.Assert(toCopy != null);
                this.LastRequestedState = toCopy.State;

                return true;
            }
        }

        /// <summary>
        ///     Pushes out the last requested state if it differs from the last received state.
        /// </summary>
        /// <returns>Value of SetState if a push out occurred, otherwise false.</returns>
        public bool SynchroniseState()
        {
            if (this.StateIsSynchronised)
            {
                return false;
            }

            return this.PushOutLastRequestedState();
        }

        /// <summary>
        ///     Pushes out the last requested state if possible.
        /// </summary>
        /// <returns>Value of SetState if a push out occurred, otherwise false.</returns>
        private bool PushOutLastRequestedState()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PushOutLastRequestedState: {0}", this.Id);
            if (!this.CanPushOutState(this.LastRequestedState))
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PushOutLastRequestedState: !CanPushOutState");
                return false;
            }

            var setState = this.bufferingSupplier?.TransmitParameterState(this, this.LastRequestedState) ?? false;
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PushOutLastRequestedState: SetState ({0})", setState);
            return setState;
        }

        /// <summary>
        /// Pushes the state out.
        /// </summary>
        /// <param name="statesByComponent">The states by component.</param>
        /// <returns>
        /// True if any of the states were pushed, otherwise false.
        /// </returns>
        public bool PushOutStates(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> statesByComponent)
        {
            return this.bufferingSupplier.Commit(statesByComponent);
        }

        /// <summary>
        ///     Determines whether this instance can push out the specified state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>
        ///     <c>true</c> if this instance can push out; otherwise, <c>false</c>.
        /// </returns>
        public bool CanPushOutState(object state)
        {
            if (state == null)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "CanPushOutState: NullState");
                return false;
            }

            if (!this.MayPushOutState)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "CanPushOutState: !MayPushOutState");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="RenraTroDeviceComponent"/> class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases all the resources used by this <see cref="RenraTroDeviceComponent"/> class.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> dispose of managed resources too.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this.componentStateSyncRoot)
                {
                    this.LastReceivedData = null;
                    this.LastRequestedState = null;
                }

                if (this.bufferingSupplier != null)
                {
                    this.bufferingSupplier.IsOnlineChanged -= this.OnHostIsOnlineChanged;
                }

                this.bufferingSupplier = null;
            }
        }

        #endregion Methods
    }
}
