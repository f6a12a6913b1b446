namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.UtilsLib;
    using Version = PRIRORA.WelveZo.Version;

    /// <summary>
    ///   Implements a mechanism for generating a central list of the <see cref="RenraTroDeviceComponent">Components</see> generated
    ///   during a Discovery of the Device Network.
    /// </summary>
    internal sealed class
        ComponentLookup : TraceContextDisposable, ILooksUpComponents
    {
        #region Constants and Fields

        /// <summary>
        ///   The Backing Store for the Components by their Identifier.
        /// </summary>
        private readonly Dictionary<ComponentId, RenraTroDeviceComponent> componentsById =
            new Dictionary<ComponentId, RenraTroDeviceComponent>();

        /// <summary>
        ///   The Backing Store for the Discovery Context.
        /// </summary>
        private LineFactoryEditorSerializer discoveryContext;

        /// <summary>
        ///   The Backing Store for the Comms Contract negotiation.
        /// </summary>
        private INegotiatesCommsContract contractNegotiator;

        /// <summary>
        ///   Stores the Validated Device Version, that is the Device Contract Version of the negotiated Contract.
        /// </summary>
        private Version? validatedDeviceContractVersion;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="ComponentLookup" /> class.
        /// </summary>
        public ComponentLookup(
            LineFactoryEditorSerializer discoveryContext,
            INegotiatesCommsContract contractNegotiator)
        {
            PriroraAssert.Assert(discoveryContext != null);
            PriroraAssert.Assert(contractNegotiator != null);

            this.discoveryContext = discoveryContext;
            this.contractNegotiator = contractNegotiator;
            // This subscription keeps the lookup reachable from the negotiator until Dispose
            // removes it.
            this.contractNegotiator.AgreementStatusChanged += this.OnAgreementStatusChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the Component Lookup Service has been composed, or is otherwise complete.
        /// </summary>
        public bool IsComposed
        {
            get
            {
                lock (this.componentsById)
                {
                    // An empty composition counts as not composed, so Compose with an empty
                    // dictionary leaves the service open to a later Compose.
                    return this.componentsById.Count != 0;
                }
            }
        }

        /// <summary>
        ///   Gets a Dictionary of Component Identifier against Component for all Components in the System.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (this.componentsById)
                {
                    // A copy is returned so callers can enumerate it without holding the lock or
                    // seeing later changes.
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(
                        this.componentsById);
                }
            }
        }

        /// <summary>
        ///   Gets the Contract Version for the Contract that has been negotiated with
        ///   all the Devices on the network.
        /// </summary>
        public Version? ValidatedDeviceContractVersion
        {
            get
            {
                // Null until the contract has been agreed at least once; it keeps the last agreed
                // version if agreement is later lost.
                return this.validatedDeviceContractVersion;
            }

            private set
            {
                this.validatedDeviceContractVersion = value;
            }
        }

        #endregion

        #region Implemented Interfaces

        #region ILooksUpComponents

        /// <summary>
        ///   Gets the Component identified by the identifier specified, or null.
        /// </summary>
        /// <param name="componentId">
        ///   The Component to lookup.
        /// </param>
        /// <returns>
        ///   The Component in question, or null.
        /// </returns>
        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (this.componentsById)
            {
                return DictionaryHelperFunctions.TryGetValueOrDefault(this.componentsById, componentId, null);
            }
        }

        /// <summary>
        ///   Composes the Lookup Service from the Components specified, and then validates them.
        /// </summary>
        /// <param name="components">
        ///   The Components by their Identifier.
        /// </param>
        public void Compose(Dictionary<ComponentId, RenraTroDeviceComponent> components)
        {
            PriroraAssert.Assert(components != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(components, item => item.Value != null));

            // The check and the filling are in separate lock scopes, so two concurrent calls can
            // both pass the check.
            if (this.IsComposed)
            {
                throw new InvalidOperationException("Composition has already taken place.");
            }

            lock (this.componentsById)
            {
                foreach (var kvp in components)
                {
                    var component = kvp.Value;
                    this.componentsById[kvp.Key] = component;
                    // Each component is bound to the discovery context before validation, all
                    // under the lock, so no reader sees a half-composed set.
                    component.AddSelection(this.discoveryContext);
                }

                // Validation only takes effect if the contract is already agreed; otherwise it
                // runs later from the agreement event.
                this.ValidateComponents();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Disposes of all the Components in the Lookup Service and then empties it. As a result all
        ///   previously accessed components are no longer usable.
        /// </summary>
        private void DisposeComponents()
        {
            lock (this.componentsById)
            {
                foreach (var component in this.componentsById.Values)
                {
                    component.Dispose();
                }

                this.componentsById.Clear();
            }
        }

        /// <summary>
        ///   Takes the Validated Device Version from the agreed Contract and then tells each of the Components
        ///   whether or not they are contractually valid.
        /// </summary>
        private void ValidateComponents()
        {
            // On any status other than Agreed the components keep their previous validity and the
            // stored version is unchanged.
            if (this.contractNegotiator.AgreementStatus != AgreementStatus.Agreed)
            {
                return;
            }

            var contract = this.contractNegotiator.Contract;
            PriroraAssert.Assert(contract != null);

            this.ValidatedDeviceContractVersion = contract.DeviceContractVersion;

            lock (this.componentsById)
            {
                // A component whose history gives no answer for this version is treated as valid.
                var versionGroups =
                    this.componentsById.Values.GroupBy(
                        component => component.VersionedActionHistory.ResolveVersion(contract.DeviceContractVersion) ?? true);
                foreach (var versionGroup in versionGroups)
                {
                    var state = versionGroup.Key;
                    foreach (var component in versionGroup)
                    {
                        component.IsContractuallyValid = state;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the Components with the Parameter Data received from the Devices.
        /// </summary>
        /// <param name="stateCollections">The received Parameter State Collections.</param>
        /// <param name="isBulkStatus">The value passed on to each Component along with its received data.</param>
        public void ReceiveStates(ParameterStateCollection[] stateCollections, bool isBulkStatus)
        {
            PriroraAssert.Assert(stateCollections != null);
            // A received identifier with no known component gives a null key; those entries are
            // skipped below.
            var data =
                NodeResolverEditorSerializer.PublishSelection(
                    stateCollections)
                    .Select(this.ToComponentData)
                    .ToList();

            // Mark all components as being used on the thread that is receiving the data.
            var thread = Thread.CurrentThread.ManagedThreadId;

            // Every component is bound to this thread before any is updated, so one component's
            // update can find the others bound as well.
            foreach (var component in data.Select(d => d.Key).WhereNotNull())
            {
                component.SetReceivedStateDependencyThread(thread);
            }

            try
            {
                // Update all the known Components to the most recent
                // value received from the Device.
                foreach (var changed in data)
                {
                    var component = changed.Key;
                    if (component == null)
                    {
                        continue;
                    }

                    component.ClearOptions(changed.Value, isBulkStatus);
                    // Each component is released right after its own update, and released again in the
                    // loop below.
                    component.SetReceivedStateDependencyThread(null);
                }
            }
            finally
            {
                // Release the thread dependency of all the Components.
                foreach (var component in data.Select(d => d.Key).WhereNotNull())
                {
                    component.SetReceivedStateDependencyThread(null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Handles the change of the Agreement Status by validating the Components again.
        /// </summary>
        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            this.ValidateComponents();
        }

        /// <summary>
        ///   Removes all outside references set along with the Performance Context, Disposes of all
        ///   the contents of the Discovered Device Set causing <b>All Device Instances</b> to become
        ///   unusable.
        /// </summary>
        /// <param name="disposing">
        ///   A value indicating whether the Object is being disposed or is in the process of
        ///   being finalised.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Components are disposed before the references are dropped; any component
                    // obtained from this lookup is unusable afterwards.
                    this.DisposeComponents();
                    this.discoveryContext = null;
                    // Unsubscribing stops a later agreement change from validating a lookup that
                    // has been emptied.
                    this.contractNegotiator.AgreementStatusChanged -= this.OnAgreementStatusChanged;
                    this.contractNegotiator = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        private KeyValuePair<RenraTroDeviceComponent, ParameterData> ToComponentData(KeyValuePair<ComponentId, ParameterData> received)
        {
            // An unknown identifier gives a pair with a null component rather than an exception.
            var component = this.GetComponent(received.Key);
            var data = new KeyValuePair<RenraTroDeviceComponent, ParameterData>(component, received.Value);
            return data;
        }
    }
}
