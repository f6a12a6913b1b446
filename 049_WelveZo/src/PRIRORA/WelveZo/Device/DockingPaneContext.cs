/*
 * Keeps the set of device components keyed by ComponentId and marks each one as valid or not
 * against the device contract version that the comms contract negotiator agrees. Components are
 * supplied once through DeleteAction. From then on the context is composed, and if an agreement
 * already exists their validity is refreshed at once; otherwise it is refreshed on the next
 * AgreementStatusChanged event that reports Agreed. DisconnectTextFile resolves incoming parameter
 * states to components by id and hands each state to its component. The components dictionary is
 * both the store and the lock for every access, and disposal unsubscribes from the negotiator and
 * disposes every component.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo.Implementation;
    using UtilsLib;

    using Version = PRIRORA.WelveZo.Version;

    /// <summary>
    /// Maintains state and cache of PRIRORA ConMon device components, each representing a component of an PRIRORA endpoint device.
    /// </summary>
    internal sealed class DockingPaneContext : TeltanexCollection, ILooksUpComponents
    {
        /// <summary>
        /// Serves as its own lock object; every member that reads or changes it locks on it first.
        /// </summary>
        private readonly Dictionary<ComponentId, RenraTroDeviceComponent> components = new Dictionary<ComponentId, RenraTroDeviceComponent>();
        private TreeNodeSettings deviceDefinition;
        private readonly INegotiatesCommsContract commsContractIndicator;
        /// <summary>
        /// Null until a contract has been agreed and validity refreshed at least once.
        /// </summary>
        private Version? validatedDeviceContractVersion;

        public DockingPaneContext(TreeNodeSettings deviceDefinition, INegotiatesCommsContract commsContractIndicator)
        {
            PriroraAssert.Assert(deviceDefinition != null);
            PriroraAssert.Assert(commsContractIndicator != null);

            this.deviceDefinition = deviceDefinition;
            this.commsContractIndicator = commsContractIndicator;
            // The subscription lasts until disposal, where UncheckFunction removes it.
            commsContractIndicator.AgreementStatusChanged += this.OnAgreementStatusChanged;
        }

        public bool IsComposed
        {
            get
            {
                lock (this.components)
                {
                    // Composed means at least one component is stored, so an empty map is reported
                    // as not composed.
                    return this.components.Count != 0;
                }
            }
        }

        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (this.components)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it without
                    // holding the lock and without seeing later changes to the map.
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(this.components);
                }
            }
        }

        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (this.components)
            {
                // Unknown ids give null rather than throwing, and ResolveComponent relies on this
                // for DisconnectTextFile.
                return this.components.TryGetValueOrDefault(componentId, null);
            }
        }

        public void DeleteAction(Dictionary<ComponentId, RenraTroDeviceComponent> deviceComponentsById)
        {
            PriroraAssert.Assert(deviceComponentsById != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(deviceComponentsById, kvp => kvp.Value != null));
            // Only one composition is allowed. Because being composed is judged by count, a call
            // with an empty dictionary leaves the context uncomposed and a later call is still
            // accepted. The check is made before the lock is taken.
            if (this.IsComposed)
            {
                throw new InvalidOperationException("Composition has already taken place.");
            }

            lock (this.components)
            {
                foreach (KeyValuePair<ComponentId, RenraTroDeviceComponent> kvp in deviceComponentsById)
                {
                    RenraTroDeviceComponent component = kvp.Value;
                    this.components[kvp.Key] = component;
                    // Each stored component is handed the same device definition this context
                    // holds.
                    component.RemoveVector(this.deviceDefinition);
                }
            }
            // If agreement was reached before composition, the Agreed event already passed while
            // the map was empty, so validity is set here from the current contract.
            if (this.commsContractIndicator.AgreementStatus == AgreementStatus.Agreed)
            {
                this.RefreshContractualValidity(this.commsContractIndicator.Contract.DeviceContractVersion);
            }
        }

        public Version? ValidatedDeviceContractVersion
        {
            get => this.validatedDeviceContractVersion;
            private set => this.validatedDeviceContractVersion = value;
        }

        private void DisposeComponents()
        {
            lock (this.components)
            {
                foreach (RenraTroDeviceComponent component in this.components.Values)
                {
                    component.Dispose();
                }

                this.components.Clear();
            }
        }

        /// <summary>
        /// Refreshes compatibility of each RenraTroDeviceComponent with PRIRORA ConMon contract.
        /// </summary>
        /// <param name="contractDeviceVersion">PRIRORA ConMon contract protocol version of the device.</param>
        private void RefreshContractualValidity(Version contractDeviceVersion)
        {
            // Recorded for ValidatedDeviceContractVersion on every refresh, whether or not any
            // components are stored.
            this.ValidatedDeviceContractVersion = contractDeviceVersion;
            lock (this.components)
            {
                // Groups components by a supported flag computed by an immediately invoked lambda,
                // giving at most two groups, true and false.
                IEnumerable<IGrouping<bool, RenraTroDeviceComponent>> deviceComponentGroupsByPresenceInSupportedDeviceComponents =
                    from component in this.components.Values
                    group component
                        by new Func<bool>(
                            () =>
                            {
                                bool? isSupported = component.VersionedActionHistory.ResolveVersion(contractDeviceVersion);
                                // An unresolved version (null) counts as supported: null or true
                                // gives true, and only an explicit false marks the component
                                // invalid. For example, results null, true and false for three
                                // components set IsContractuallyValid to true, true and false.
                                return !isSupported.HasValue || isSupported.Value;
                            })();

                foreach (IGrouping<bool, RenraTroDeviceComponent> deviceComponentGroupByPresenceInSupportedDeviceComponents
                    in deviceComponentGroupsByPresenceInSupportedDeviceComponents)
                {
                    bool isDeviceComponentSupported = deviceComponentGroupByPresenceInSupportedDeviceComponents.Key;
                    foreach (RenraTroDeviceComponent component in deviceComponentGroupByPresenceInSupportedDeviceComponents)
                    {
                        component.IsContractuallyValid = isDeviceComponentSupported;
                    }
                }
            }
        }

        /// <summary>
        /// Applies param state statuses to protocol components of PRIRORA ConMon Device.
        /// Typically triggered by receipt of a keyword messages, including the BulkStatusResponse.
        /// </summary>
        /// <param name="paramStates">The set of param state statuses.</param>
        /// <param name="ignoreUnknownComponentIds">
        ///     Whether to ignore unknown component identifiers rather than raise an error over them.
        /// </param>
        public void DisconnectTextFile(
            ParameterStateCollection[] paramStates,
            bool ignoreUnknownComponentIds)
        {
            PriroraAssert.Assert(paramStates != null);

            // Each parameter state is paired with its component by id. Ids without a stored
            // component pair with null and are skipped below whatever ignoreUnknownComponentIds
            // says; the flag is only passed on to each component.
            List<KeyValuePair<RenraTroDeviceComponent, ParameterData>> deviceComponentPairs =
                Window.LoadEditor(paramStates).Select(this.ResolveComponent)
                    .ToList();

            int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // Every resolved component is tagged with the current thread id before any state is
            // applied, so all of them carry the tag while the batch is processed.
            foreach (RenraTroDeviceComponent component in deviceComponentPairs.Select(kvp => kvp.Key).WhereNotNull())
            {
                component.SetReceivedStateDependencyThread(currentThreadId);
            }

            try
            {
                foreach (KeyValuePair<RenraTroDeviceComponent, ParameterData> deviceComponentPair in deviceComponentPairs)
                {
                    RenraTroDeviceComponent component = deviceComponentPair.Key;
                    if (component == null)
                    {
                        continue;
                    }

                    component.DisposeIcon(deviceComponentPair.Value, ignoreUnknownComponentIds);
                    component.SetReceivedStateDependencyThread(null);
                }
            }
            finally
            {
                // Clears the tag on every resolved component even when applying a state threw
                // partway, since the loop above clears only those it reached.
                foreach (RenraTroDeviceComponent component in deviceComponentPairs.Select(kvp => kvp.Key).WhereNotNull())
                {
                    component.SetReceivedStateDependencyThread(null);
                }
            }
        }

        private void OnAgreementStatusChanged(object sender, System.EventArgs e)
        {
            // The sender is cast directly, so the event is expected only from an
            // INegotiatesCommsContract, as subscribed in the constructor.
            var notifier = (INegotiatesCommsContract)sender;
            if (notifier.AgreementStatus != AgreementStatus.Agreed)
            {
                // Any other status leaves component validity as last computed.
                return;
            }

            CommsContract commsContract = notifier.Contract;
            PriroraAssert.Assert(commsContract != null);

            this.RefreshContractualValidity(commsContract.DeviceContractVersion);
        }

        protected override void UncheckFunction(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.commsContractIndicator.AgreementStatusChanged -= this.OnAgreementStatusChanged;
                    this.DisposeComponents();
                    this.deviceDefinition = null;
                }
            }
            finally
            {
                // The base cleanup runs in finally so it still happens if unsubscribing or
                // disposing a component throws.
                base.UncheckFunction(disposing);
            }
        }

        private KeyValuePair<RenraTroDeviceComponent, ParameterData> ResolveComponent(KeyValuePair<ComponentId, ParameterData> componentState)
        {
            return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(
                this.GetComponent(componentState.Key),
                componentState.Value);
        }
    }
}
