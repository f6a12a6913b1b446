namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Synchronises the last received states of a component collection, buffering the resulting state
    /// transactions whilst doing so.
    /// </summary>
    internal sealed class XmlFileStack : MenuItemEventArgs, ISynchronises
    {
        #region Fields

        /// <summary>
        /// The component collection.
        /// </summary>
        private ILooksUpComponents components;

        /// <summary>
        /// The state buffer.
        /// </summary>
        private IBuffersTxComponentStates stateBuffer;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileStack"/> class.
        /// </summary>
        /// <param name="components">
        /// The component collection whose last received states are to be determined.
        /// </param>
        /// <param name="stateBuffer">
        /// The state buffer for which transactions should be queued.
        /// </param>
        internal XmlFileStack(ILooksUpComponents components, IBuffersTxComponentStates stateBuffer)
        {
            this.components = components;

            this.stateBuffer = stateBuffer;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the components whose state is not synchronised.
        /// </summary>
        private IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents
        {
            // ComponentsById gives a copy of the map, so this filter runs outside the collection's
            // lock.
            get { return this.components.ComponentsById.Values.Where(component => !component.StateIsSynchronised).ToArray(); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is synchronised.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is synchronised; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsSynchronised
        {
            // Builds a full snapshot on every read, so the cost is linear in the number of
            // components.
            get { return !UnsynchronisedComponents.Any(); }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Makes the last received state for each component in the component collection synchronise with the (possibly
        /// null) last received state.
        /// </summary>
        /// <returns>
        /// True if there were unsynchronised components and if they were Synchronised.
        /// </returns>
        public Boolean Synchronise()
        {
            // UnsynchronisedComponents already returns a fresh array. Taking one snapshot means
            // the emptiness check and the loop both work on the same set, even if components
            // change state during the call.
            var unsynchronisedComponents =
                this.UnsynchronisedComponents.ToArray();

            // Returns false when nothing needed synchronising. In that case no buffering is
            // started and nothing is logged.
            if (0 == unsynchronisedComponents.Length)
            {
                return false;
            }

            this.SynchroniseComponents(unsynchronisedComponents);

            return true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Synchronizes the state of all the listed components whilst the state buffer is buffering.
        /// </summary>
        /// <param name="components">
        /// The unsynchronized components to be synchronized.
        /// </param>
        private void SynchroniseComponents(RenraTroDeviceComponent[] components)
        {
            ViewForm(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", components.Length);

            // Every component is synchronised between StartBuffering and StopBuffering, so the
            // states they produce are buffered together rather than sent one by one. The finally
            // block makes sure StopBuffering runs even if a component throws, so buffering is
            // never left on.
            this.stateBuffer.StartBuffering(this);

            try
            {
                foreach (var component in components)
                {
                    component.SynchroniseState();
                }
            }
            finally
            {
                this.stateBuffer.StopBuffering(this);
            }
        }

        /// <summary>
        /// Releases resources held by the object.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release
        /// only unmanaged resources.
        /// </param>
        protected override void ListAspect(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    // The references are only dropped here. The collection and buffer are owned
                    // elsewhere and are not disposed.
                    this.components = null;
                    this.stateBuffer = null;
                }
            }
            finally
            {
                base.ListAspect(disposing);
            }
        }
        #endregion
    }

    /// <summary>
    /// Ensures that state buffering on the device only results in one omnibus message being sent at a time regardless
    /// of threads operating on the state of device parameters.
    /// </summary>
    /// <ThreadSafety>
    /// The public methods of this class are thread-safe.  The code therein ensures that the buffer of parameter updates
    /// will not be magically changed by another thread during processing of any public method. That is, any
    /// compound operation on the buffer via the public methods of this class will appear atomic to the sole actor
    /// of that operation.
    /// </ThreadSafety>
    internal sealed class ProcessContext : MenuItemEventArgs
    {
        #region Fields

        /// <summary>
        /// The lock guarding the state buffer.
        /// </summary>
        private readonly Object syncRoot = new Object();

        /// <summary>
        /// The buffered (component, state) pairs in the order in which they were buffered.
        /// </summary>
        private readonly List<KeyValuePair<RenraTroDeviceComponent, Object>> bufferedStates =
            new List<KeyValuePair<RenraTroDeviceComponent, Object>>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessContext"/> class.
        /// </summary>
        public ProcessContext()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the state buffer holds any states.
        /// </summary>
        /// <remarks>
        /// The emptiness of the state buffer must be accessible to other tasks.
        /// </remarks>
        internal Boolean EnableDeployment()
        {
            lock (this.syncRoot)
            {
                // The lock makes sure the count read here is not torn by a pull or append running
                // at the same time.
                return bufferedStates.Count > 0;
            }
        }

        /// <summary>
        /// Returns the arguments for the all messages in buffer and then empties the message buffer.
        /// </summary>
        /// <returns>
        /// Arguments for all messages in state buffer.
        /// </returns>
        internal Arguments SortXmlFile()
        {
            // Reserves syncRoot until state buffer is emptied: the emptiness of the state buffer must be accessible to other
            // tasks.  gets-and-empties is atomic.
            Arguments outcome = null;
            lock (syncRoot)
            {
                // The arguments are built before Clear because SortStream reads the list that is
                // about to be emptied. On an empty buffer this still builds arguments, from an
                // empty sequence.
                outcome =
                    new Arguments(Result.SetParameterStates, PathEditor.SortStream(bufferedStates, false));

                ViewForm(TraceEventType.Verbose, "Pulling buffered states: {0}.", outcome);

                bufferedStates.Clear();
            }

            return outcome;
        }

        /// <summary>
        /// Returns the arguments for the first <paramref name="count"/> states of the state buffer,
        /// removing that partition from the state buffer.
        /// </summary>
        /// <param name="count">
        /// Location of the first state not to be returned.
        /// </param>
        /// <returns>
        /// Arguments for the elements in the state buffer before the <paramref name="count"/>-th
        /// position.
        /// </returns>
        internal Arguments InsertDomain(Int32 count)
        {
            // Reserves syncRoot until state buffer is emptied: the emptiness of the state buffer must be accessible to other
            // tasks.  gets-and-empties is atomic.
            Arguments outcome = null;

            lock (syncRoot)
            {
                // Take and Skip accept counts beyond the buffer size. A count of zero or less
                // pulls nothing and keeps everything. A count at or above Count pulls everything
                // and leaves the buffer empty.
                var pulledStates = bufferedStates.Take(count).ToList();

                var remainingStates = bufferedStates.Skip(count).ToList();

                outcome = new Arguments(Result.SetParameterStates, PathEditor.SortStream(pulledStates, false));

                ViewForm(TraceEventType.Verbose, "Pulling buffered states: {0}.", outcome);

                // The buffer is cleared and refilled inside the same lock as the read, so no state
                // buffered by another thread can fall between the pulled part and the remainder.
                bufferedStates.Clear();
                bufferedStates.AddRange(remainingStates);
            }

            return outcome;
        }

        /// <summary>
        /// Buffers a single state for the given component.
        /// </summary>
        /// <param name="component">
        /// The component whose state is to be buffered.
        /// </param>
        /// <param name="state">
        /// The state to be buffered for the component.
        /// </param>
        /// <returns>
        /// True if the new state is added to the state buffer.  False otherwise.
        /// </returns>
        internal Boolean DisconnectStream(RenraTroDeviceComponent component, Object state)
        {
            // The single pair goes through the same replace-or-append rule as a batch.
            return
                this.DeploySelection(
                    new List<KeyValuePair<RenraTroDeviceComponent, Object>>
                        {
                            new KeyValuePair<RenraTroDeviceComponent, Object>(component, state)
                        });
        }

        /// <summary>
        /// Buffers all the given (component, state) pairs in order.  A component validated by bulk status replaces
        /// the last state buffered for the same parameter on the same channel.
        /// </summary>
        /// <param name="states">
        /// Backing list of (component, state) pairs to be added in order.
        /// </param>
        /// <returns>
        /// True if all the new pairs are added to or changed in the buffer.  False otherwise.
        /// </returns>
        internal Boolean DeploySelection(IEnumerable<KeyValuePair<RenraTroDeviceComponent, Object>> states)
        {
            // The sequence is enumerated under the lock. A lazy sequence that touches this buffer
            // from another thread will block until the lock is released.
            PriroraAssert.Assert(states != null);

            lock (syncRoot)
            {
                foreach (var state in states)
                {
                    var component = state.Key;

                    var value = state.Value;

                    // Only the last buffered entry on the same channel is checked. An earlier
                    // entry for this parameter that is followed by another parameter on the
                    // channel is kept, so both states stay buffered.
                    var previousIndex =
                        bufferedStates.FindLastIndex(buffered => buffered.Key.Id.Channel == component.Id.Channel);

                    // The previous entry is replaced only when this component is validated by bulk
                    // status and channel, parameter id and ownership domain id all match. In every
                    // other case both states stay buffered, in order. Example: buffer [ch1/p5,
                    // ch2/p7] and a new ch1/p5 gives [ch2/p7, ch1/p5].
                    if (component.IsValidatedByBulkStatus && previousIndex >= 0)
                    {
                        if (bufferedStates[previousIndex].Key.Id.ParameterId == component.Id.ParameterId)
                        {
                            if (bufferedStates[previousIndex].Key.Id.OwnershipDomainId == component.Id.OwnershipDomainId)
                            {
                                ViewForm(
                                    TraceEventType.Verbose,
                                    "Removing previously Buffered State for {0}.",
                                    component);

                                // Removing the entry and then appending moves the newer state to
                                // the end of the buffer. Its position changes as well as its
                                // value.
                                bufferedStates.RemoveAt(previousIndex);
                            }
                        }
                    }

                    bufferedStates.Add(state);

                    ViewForm(TraceEventType.Verbose, "Buffered {0} for {1}.", value, component);
                }
            }

            // Raised outside the lock, so subscribers may call back into this buffer (for example
            // to pull states) without waiting on syncRoot. It is raised once per call, even when
            // the sequence passed in was empty.
            this.OnStateBuffered();

            return true;
        }
        #region Public Events

        /// <summary>
        /// The state buffered event.
        /// </summary>
        public event EventHandler variableHandle;

        #endregion

        #region Methods

        /// <summary>
        /// If subscribers are watching the state buffer, informs them that states were buffered.
        /// </summary>
        private void OnStateBuffered()
        {
            // The handler is copied to a local first, so an unsubscribe that happens between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = this.variableHandle;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Releases resources held by the object.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release
        /// only unmanaged resources.
        /// </param>
        /// <remarks>
        /// Calling <see cref="MenuItemEventArgs.Dispose"/> multiple times should have no effect after the first call.
        /// </remarks>
        protected override void ListAspect(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    lock (this.syncRoot)
                    {
                        this.bufferedStates.Clear();
                        // Returning inside try still runs the finally block, so the base disposal
                        // happens on this path too.
                        return;
                    }
                }
            }
            finally
            {
                base.ListAspect(disposing);
            }
        }
        #endregion
    }

    /// <summary>
    /// Abstract state buffer whose buffering operations are not supported; derived classes provide
    /// <see cref="IsBuffering"/>.
    /// </summary>
    internal abstract class AddinSet : IBuffersTxComponentStates
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether the state buffer is buffering.
        /// </summary>
        public abstract Boolean IsBuffering { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Initialises a new instance of the <see cref="AddinSet"/> class.
        /// </summary>
        protected AddinSet()
        {
        }
        #endregion



        /// <summary>
        /// Enters the buffering lock for this object.
        /// </summary>
        /// <param name="owner">
        /// The purported owner of the buffering-lock.
        /// </param>
        /// <returns>
        /// True if the buffering-lock is entered, otherwise false.
        /// </returns>
        Boolean IBuffersTxComponentStates.StartBuffering(Object owner)
        {
            // This base type cannot buffer. Any caller that reaches it through the interface gets
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Leaves the buffering lock for this object.
        /// </summary>
        /// <param name="owner">
        /// The purported owner of the buffering-lock.
        /// </param>
        /// <returns>
        /// True if the buffering-lock is left, otherwise false.
        /// </returns>
        Boolean IBuffersTxComponentStates.StopBuffering(Object owner)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Makes this implementation of <see cref="IBuffersTxComponentStates" /> immediately send state buffers.
        /// </summary>
        void IBuffersTxComponentStates.SetAutoValidateDevice(Boolean autoValidate)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A base for component collections. Lookups through it throw NotSupportedException, while the
    /// contract version and composition state are left to derived types.
    /// </summary>
    internal abstract class AspectHelper : ILooksUpComponents
    {
        #region Properties

        /// <summary>
        /// Gets the components managed by a <see cref="PriroraController"/>, keyed by their component ids, if
        /// this collection has been composed, otherwise null.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                // The map is not supported on this base type, so code that reads ComponentsById
                // through it always throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the valid app-device communications contract version or null if no such contract has
        /// been validated.
        /// </summary>
        public abstract PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion { get; }

        /// <summary>
        /// Gets a value indicating whether this component collection has been initialized yet.
        /// </summary>
        public abstract Boolean IsComposed { get; }
        #endregion

        #region Protected Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="AspectHelper"/>
        /// class.
        /// </summary>
        protected AspectHelper()
        {
        }
        #endregion



        /// <summary>
        /// Returns the valid component with specified component id if it can be found.
        /// </summary>
        /// <param name="componentId">
        /// The id of the component being asked for.
        /// </param>
        /// <returns>
        /// The requested component, or null if the component does not exist.
        /// </returns>
        RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A base for device lookup. Every member throws NotSupportedException.
    /// </summary>
    internal abstract class ControlHelper : ILooksUpDevices
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlHelper"/> class.
        /// </summary>
        protected ControlHelper()
        {
        }

        #endregion

        #region Explicit Interface Properties

        /// <summary>
        /// Gets all known, discovered devices.
        /// </summary>
        RenraTroDevice[] ILooksUpDevices.AllDevices
        {
            get
            {
                // Reading this through the interface always throws.
                throw new NotSupportedException();
            }
        }

        #endregion

        #region Explicit Interface Methods

        /// <summary>
        /// Gets all discovered devices with the specified device ID.
        /// </summary>
        /// <param name="deviceId">
        /// The device ID to search devices for.
        /// </param>
        /// <returns>
        /// All known discovered devices with the specified device ID.
        /// </returns>
        RenraTroDevice[] ILooksUpDevices.GetDevices(SolteRen.DeviceId deviceId)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Wraps a standard context for tracing.
    /// </summary>
    internal abstract class MenuItemEventArgs : IDisposable
    {
        #region Fields

        /// <summary>
        /// The tracing context.
        /// </summary>
        private DeploymentInfo tracingContext;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemEventArgs"/> class.
        /// </summary>
        protected MenuItemEventArgs()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the tracing context to use, which may be null after disposal.
        /// </summary>
        protected internal DeploymentInfo TracingContext
        {
            get
            {
                return this.tracingContext;
            }

            internal set
            {
                this.tracingContext = value;
            }
        }

        /// <summary>
        /// Gets the name of the device with which this object's TracingContext is involved, if
        /// such a thing exists.
        /// </summary>
        protected String EditTeltanex
        {
            get
            {
                var tracingContext = this.TracingContext;

                // After disposal the tracing context is null, so the text "DISPOSED" is used as
                // the device name instead.
                return tracingContext != null ? tracingContext.Name : "DISPOSED";
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Logs the text of the message with the specified level.
        /// </summary>
        /// <param name="traceEventType">
        /// The severity of the message.
        /// </param>
        /// <param name="message">
        /// The raw text of the message to log.
        /// </param>
        /// <param name="args">
        /// Optional context to format <paramref name="message" /> with.
        /// </param>
        protected void ViewForm(TraceEventType traceEventType, String message, params Object[] args)
        {
            var context = this.TracingContext;

            // Logging does nothing once the tracing context is gone. This means disposed objects
            // can still call ViewForm without an exception.
            if (context == null)
            {
                return;
            }

            var traceSource = context.TraceSource;
            if (traceSource == null)
            {
                return;
            }

            // The device name is put in front of the format string, not passed as an argument.
            // Braces in the name are doubled so that they are not read as format items.
            traceSource.TraceEvent(traceEventType, 0, this.EditTeltanex.Replace("{", "{{").Replace("}", "}}") + " " + message, args);
        }

        /// <summary>
        /// Calls <see cref="MenuItemEventArgs.ListAspect(bool)"/> to release managed resources.
        /// </summary>
        /// <remarks>
        /// Calling <see cref="Dispose"/> multiple times should have no effect after the first call.
        /// </remarks>
        public void Dispose()
        {
            this.ListAspect(true);

        }

        /// <summary>
        /// Releases resources held by the object.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release
        /// only unmanaged resources.
        /// </param>
        /// <remarks>
        /// Calling <see cref="Dispose"/> multiple times should have no effect after the first call.
        /// </remarks>
        protected virtual void ListAspect(Boolean disposing)
        {
            if (disposing)
            {
                // Only the context is cleared, so calling Dispose again repeats this harmlessly.
                this.TracingContext = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// This class holds the components of a device connection and provides access to them
    /// via the <see cref="ComponentsById"/> component map, keeping their contractual validity in line
    /// with the agreed app-device communications contract.
    /// </summary>
    internal sealed class ClientConverter : MenuItemEventArgs, ILooksUpComponents
    {
        private readonly Dictionary<ComponentId, RenraTroDeviceComponent> components =
            new Dictionary<ComponentId, RenraTroDeviceComponent>();

        /// <summary>
        /// The trace sink.
        /// </summary>
        private StoreOptions traceSink;

        /// <summary>
        /// Validates whether this device is usable.
        /// </summary>
        private INegotiatesCommsContract agreement;

        /// <summary>
        /// The app-device communications contract version.
        /// </summary>
        private PRIRORA.WelveZo.Version? validatedDeviceContractVersion;

        public ClientConverter(StoreOptions traceSink, INegotiatesCommsContract agreement)
        {
            PriroraAssert.Assert(traceSink != null);
            PriroraAssert.Assert(agreement != null);

            this.traceSink = traceSink;

            this.agreement = agreement;

            // The handler is subscribed here and removed only during disposal, so the agreement
            // keeps this object alive until it is disposed.
            this.agreement.AgreementStatusChanged += this.OnAgreementStatusChanged;
        }

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this component collection has been initialized yet.
        /// </summary>
        public Boolean IsComposed
        {
            get
            {
                // Composition is judged only by the map being non-empty, not by a separate flag.
                lock (this.components)
                {
                    return this.components.Count != 0;
                }
            }
        }

        /// <summary>
        /// Gets a copy of all the components managed by this <see cref="ClientConverter"/> keyed by their 
        /// component ids.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (this.components)
                {
                    // A copy is returned so callers can enumerate it without holding the lock, and
                    // changes they make do not reach this collection.
                    return
                        new Dictionary<ComponentId, RenraTroDeviceComponent>(this.components);
                }
            }
        }

        /// <summary>
        /// Gets the valid app-device communications contract version or null if no such contract has
        /// been validated.
        /// </summary>
        public PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion
        {
            get
            {
                return this.validatedDeviceContractVersion;
            }

            private set
            {
                this.validatedDeviceContractVersion = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the valid component with specified component id if it can be found.  Eventually, constant time
        /// related to the fraction of number of components with different ids contained in this
        /// <see cref="ClientConverter"/> divided by the underlying
        /// <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/> implementation.
        /// </summary>
        /// <param name="componentId">
        /// The id of the component being asked for.
        /// </param>
        /// <returns>
        /// The requested component, or null if the component does not exist.
        /// </returns>
        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (this.components)
            {
                return this.components.TryGetValueOrDefault(componentId);
            }
        }

        /// <summary>
        /// Creates and stores the components managed by this <see cref="ClientConverter"/> and insures constant time
        /// component retrieval related to the fraction of number of components with different ids contained in this
        /// <see cref="ClientConverter"/> divided by the underlying
        /// <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/> implementation.
        /// </summary>
        /// <param name="components">
        /// The map of component id to component.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Composition has already taken place.
        /// </exception>
        public void ReplaceDeployment(Dictionary<ComponentId, RenraTroDeviceComponent> components)
        {
            PriroraAssert.Assert(components != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(components, pair => pair.Value != null));

            // IsComposed is checked before the lock is taken, so two composers running at once can
            // both pass this check. Also, an empty map leaves the collection uncomposed, which
            // allows another call later.
            if (this.IsComposed)
            {
                throw new InvalidOperationException("Composition has already taken place.");
            }

            lock (this.components)
            {
                foreach (var pair in components)
                {
                    var component = pair.Value;

                    this.components[pair.Key] = component;

                    // Each component gets the shared trace sink as it is stored. This collection
                    // does not own that sink and never disposes it.
                    component.SortPartition(this.traceSink);
                }

                // Validity is applied as soon as composition finishes, so components added after
                // the contract was agreed still get a verdict.
                this.UpdateContractualValidity();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Disposes and forgets all the components managed by this object.
        /// </summary>
        private void DisposeComponents()
        {
            lock (this.components)
            {
                foreach (var component in this.components.Values)
                {
                    component.Dispose();
                }

                this.components.Clear();
            }
        }

        /// <summary>
        /// Resets all the existing components' IsContractuallyValid 
        /// state in line with the agreed app-device communications contract, if any, and records that
        /// contract's version.
        /// </summary>
        private void UpdateContractualValidity()
        {
            // Without an agreed contract, both the validity flags and the recorded version keep
            // their previous values. They are not reset.
            if (this.agreement.AgreementStatus != AgreementStatus.Agreed)
            {
                return;
            }

            var contract = this.agreement.Contract;

            PriroraAssert.Assert(contract != null);

            // The version is written outside the component lock and without any lock of its own,
            // so readers can see the new version before the flags are updated.
            this.ValidatedDeviceContractVersion = contract.DeviceContractVersion;

            lock (this.components)
            {
                // Components are grouped by verdict and the flag is then set group by group. When
                // the version history has no answer for a component, it is treated as valid.
                foreach (var group in this.components.Values.GroupBy(
                    component =>
                        {
                            var resolveVersion =
                                component.VersionedActionHistory.ResolveVersion(contract.DeviceContractVersion);

                            if (null == resolveVersion)
                            {
                                return true; // no information about this component
                            }

                            return resolveVersion.Value;
                        }))
                {
                    var isValid = group.Key;

                    foreach (var component in group)
                    {
                        component.IsContractuallyValid = isValid;
                    }
                }
            }
        }

        /// <summary>
        /// Synchronize the state of the components mapped by the respective source
        /// given via parameterStates.
        /// </summary>
        /// <param name="parameterStates">
        /// The parameter states.
        /// </param>
        /// <param name="receivedState">
        /// The received state.
        /// </param>
        public void SortStore(ParameterStateCollection[] parameterStates, Boolean receivedState)
        {
            PriroraAssert.Assert(parameterStates != null);

            // Ids that are not in the map resolve to a null component. Those pairs are skipped in
            // every loop below rather than raising an error.
            var action =
                PathEditor.EnableQueue(parameterStates).Select(this.ToComponentState).ToList();

            // Each component being updated is first tagged with the current thread, so
            // received-state dependencies are tied to this thread during the update. Tags are set
            // for all of them before any state is applied.
            var threadId = Thread.CurrentThread.ManagedThreadId;

            foreach (var component in
                action.Select(pair => pair.Key).WhereNotNull())
            {
                component.SetReceivedStateDependencyThread(threadId);
            }

            try
            {
                foreach (var pair in action)
                {
                    var component = pair.Key;
                    if (null != component)
                    {
                        // This component's thread tag is cleared as soon as its own state has been
                        // applied, even though the other components may still be pending.
                        component.ListAspect(pair.Value, receivedState);
                        component.SetReceivedStateDependencyThread(null);
                    }
                }
            }
            finally
            {
                // Clears every tag a second time. A component that appears more than once in the
                // action list gets its tag back cleared here.
                foreach (var component in
                    action.Select(pair => pair.Key).WhereNotNull())
                {
                    component.SetReceivedStateDependencyThread(null);
                }
            }
        }

        /// <summary>
        /// Handle agreementStatusChanged events.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void OnAgreementStatusChanged(Object sender, EventArgs e)
        {
            this.UpdateContractualValidity();
        }

        /// <summary>
        /// Releases the managed or unmanaged resources used by this object.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources. Passing false should be considered
        /// unsafe/abnormal termination which managed C# code should never do.
        /// </param>
        protected override void ListAspect(Boolean disposing)
        {
            try
            {
                // unregister
                if (disposing)
                {
                    // Components are disposed before the event is unsubscribed. An agreement
                    // change that arrives in between then finds an empty map and updates nothing.
                    this.DisposeComponents();

                    // Don't dispose traceSink as this object does not own it.
                    this.traceSink = null;

                    // Unregister event
                    if (this.agreement != null)
                    {
                        this.agreement.AgreementStatusChanged -= this.OnAgreementStatusChanged;
                        this.agreement = null;
                    }
                }
            }
            finally
            {
                base.ListAspect(disposing);
            }
        }

        private KeyValuePair<RenraTroDeviceComponent, ParameterData> ToComponentState(KeyValuePair<ComponentId, ParameterData> state)
        {
            // GetComponent takes the lock once for each state. An unknown id gives a null key, and
            // later steps skip it.
            return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(this.GetComponent(state.Key), state.Value);
        }
        #endregion
    }

    /// <summary>
    /// Sends bulk status requests and parameter states to devices via ConMon.
    /// </summary>
    internal sealed class DatabaseLoader
    {
        #region Static Fields

        /// <summary>
        /// The app-wide pseudo-random number generator, which is reused for reasons of
        /// lack of seeding causing the generator to effectively generate results
        /// randomly in difficult-to-predict intervals.
        /// </summary>
        private static readonly Random random =
            new Random();

        /// <summary>
        /// Trace sink for this class.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DevicesController");

        #endregion

        #region Fields

        /// <summary>
        /// ConMon client for this object.
        /// </summary>
        private readonly PRIRORA.DanteDotNet.ConMon.Client conMonClient;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseLoader"/> class.
        /// </summary>
        /// <param name="conMonClient">
        /// ConMon requests are sent via conMonClient.
        /// </param>
        public DatabaseLoader(PRIRORA.DanteDotNet.ConMon.Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");

            this.conMonClient = conMonClient;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets a pseudo-random number somewhere between the two given.
        /// </summary>
        /// <param name="minDelayMilliseconds">
        /// Minimum
        /// </param>
        /// <param name="maxDelayMilliseconds">
        /// Maximum
        /// </param>
        /// <returns>
        /// Random number in [<paramref name="minDelayMilliseconds"/>, <paramref name="maxDelayMilliseconds"/>).
        /// </returns>
        public static Double InsertXmlFile(Int32 minDelayMilliseconds, Int32 maxDelayMilliseconds)
        {
            PriroraAssert.Assert(minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1");
            PriroraAssert.Assert(minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds");

            // Get random delay in the range specified for batch.
            int outcome;
            lock (DatabaseLoader.random)
                outcome =
                DatabaseLoader.random.Next(
                    minDelayMilliseconds,
                    maxDelayMilliseconds);

            // Random.Next(min, max) returns a value from min up to, but not including, max. With
            // min at least 1, the result is at least 1. Example: Next(5, 10) gives 5 to 9.
            PriroraAssert.Assert(outcome >= 1, "returnValue >= 1");

            return outcome;
        }

        /// <summary>
        /// Creates the arguments to request the bulk status for the given communications contract.
        /// </summary>
        /// <param name="commsContract">
        /// The communications contract for which the bulk status is requested.
        /// </param>
        /// <returns>
        /// The bulk status request arguments.
        /// </returns>
        private static Arguments CreateBulkStatusArguments(
            CommsContract commsContract)
        {
            PriroraAssert.Assert(commsContract != null);

            // The null parameter id with a subscription result asks for all parameters together.
            // The contract attached to the request decides what the device reports.
            return new Arguments(Result.RequestParameterSubscription, ParameterId.NullParameter)
                       {
                           CommsContract =
                               commsContract
                       };
        }

        /// <summary>
        /// Requests the bulk status of the <paramref name="deviceName"/> device for the given contract.
        /// </summary>
        /// <param name="deviceName">
        /// The name of the device whose bulk status is requested.
        /// </param>
        /// <param name="commsContract">
        /// The agreed communications contract with the device.
        /// </param>
        public void JoinCondition(String deviceName, CommsContract commsContract)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(commsContract != null, "commsContract != null");

            // Arguments to request bulk status.
            var instructions =
                CreateBulkStatusArguments(commsContract);

            // The request message itself.
            var messages =
                this.ComposeMessages<RequestParameterOperation>(instructions, "RequestBulkStatus", deviceName).ToArray();

            // A bulk status request must fit in one message. If the composer splits it into
            // several or returns none, an exception is thrown and nothing is sent.
            if (messages.Length != 1)
            {
                throw new InvalidOperationException("Bulk status must be defined in one message.");
            }

            this.conMonClient.RequestSendControlMessage(this.CreateRequest(messages[0]), false);
        }

        /// <summary>
        /// Sends the states held by <paramref name="arguments"/> to the <paramref name="deviceName"/> device.
        /// </summary>
        /// <param name="deviceName">
        /// The name of the device to which the states are sent.
        /// </param>
        /// <param name="arguments">
        /// The states to send.
        /// </param>
        public void SortStream(string deviceName, Arguments arguments)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(arguments != null, "arguments != null");
            var messages =
                this.ComposeMessages<SetParameterOperation>(arguments, "SetParameterStates", deviceName);
            foreach (var message in messages)
            {
                // One request is sent per composed message, in order. If a later message fails to
                // send, the earlier ones have already gone.
                this.conMonClient.RequestSendControlMessage(this.CreateRequest(message), false);
            }
        }

        /// <summary>
        /// The messages to send to the device for the given arguments.
        /// </summary>
        /// <typeparam name="T">
        /// The operation the messages are composed for.
        /// </typeparam>
        /// <param name="arguments">
        /// Specification of what state to request or set.
        /// </param>
        /// <param name="messageName">
        /// The name of the message to compose.
        /// </param>
        /// <param name="deviceName">
        /// Device to which to send the messages.
        /// </param>
        /// <returns>
        /// The messages to send to the device.
        /// </returns>
        private IEnumerable<SolteRen.ConMon.TxMessage> ComposeMessages<T>(Arguments arguments, string messageName, string deviceName)
            where T : Operation
        {
            PriroraAssert.Assert(arguments != null);

            var messages = 
                MessageComposer.Instance.ComposeMessages<T>(arguments, messageName, deviceName);

            // The composer must never return null. An empty sequence sends nothing, and for a bulk
            // status request it throws.
            PriroraAssert.Assert(messages != null);

            return messages;
        }

        /// <summary>
        /// Creates the request for the given message, tracing it if it fails.
        /// </summary>
        /// <param name="message">
        /// The message to send.
        /// </param>
        private SolteRen.ConMon.TxMessageRequest CreateRequest(SolteRen.ConMon.TxMessage message)
        {
            // Every request carries the callback, so a failed send is logged through the
            // class-wide trace source and is not retried.
            return new SolteRen.ConMon.TxMessageRequest(message) { Callback = TraceFailure };
        }

        /// <summary>
        /// Traces the given request if it was not successful.
        /// </summary>
        /// <param name="request">
        /// The completed request.
        /// </param>
        private static void TraceFailure(SolteRen.ConMon.TxMessageRequest request)
        {
            // Successful requests are not logged.
            if (!request.WasSuccessful)
            {
                DatabaseLoader.trace.TraceEvent(TraceEventType.Error, 0, string.Format("TxMessageRequest {0} failed with {1}", request, request.ErrorString));
            }
        }
        #endregion
    }
}
