/*
 * Holds device components keyed by ComponentId, marks each as contractually valid or not once the
 * negotiator has an agreed contract, and forwards incoming parameter state to the matching
 * components. FormatProject adds the components, links each to the application component queue,
 * and runs validation. Validation runs again whenever the negotiator raises
 * AgreementStatusChanged. Reads and writes of the dictionary take a lock on the dictionary itself,
 * and ExitConfig disposes the components and unsubscribes from the negotiator.
 */
namespace PRIRORA.WelveZo.Device {
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.UtilsLib;

    internal sealed class ViewSerializerActivityQueue : BookmarkResolverActivityQueue, ILooksUpComponents
    {
        public ViewSerializerActivityQueue(DriveServiceActivityQueue applicationComponentsById, INegotiatesCommsContract commsContractNegotiator) {
            PriroraAssert.Assert(applicationComponentsById != null);
            PriroraAssert.Assert(commsContractNegotiator != null);
            m_ApplicationComponentsById = applicationComponentsById;
            m_CommsContractNegotiator = commsContractNegotiator;
            // This subscription keeps component validity in step with negotiation status until
            // ExitConfig removes it.
            m_CommsContractNegotiator.AgreementStatusChanged += HandleAgreementStatusChanged;
        }

        private DriveServiceActivityQueue m_ApplicationComponentsById; private readonly Dictionary<ComponentId, RenraTroDeviceComponent> m_ComponentsById = new Dictionary<ComponentId, RenraTroDeviceComponent>();
        private INegotiatesCommsContract m_CommsContractNegotiator; private Version? m_ValidatedDeviceContractVersion;

        /// <summary>
        /// Composed means at least one component is held, so calling FormatProject with an empty
        /// dictionary leaves the queue uncomposed and a second call is still allowed.
        /// </summary>
        public bool IsComposed {
            get {
                lock(m_ComponentsById)
                    return m_ComponentsById.Count != 0;
            }
        }
        /// <summary>
        /// The copy is taken under the lock, so callers can iterate it while the original changes.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById {
            get {
                lock(m_ComponentsById)
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(m_ComponentsById);
            }
        }
        public Version? ValidatedDeviceContractVersion {
            get => m_ValidatedDeviceContractVersion;
            private set {
                m_ValidatedDeviceContractVersion = value;
            }
        }
        /// <summary>
        /// Returns null for an unknown id, which ToComponentStateData and SplitPackage use to skip
        /// components the application does not know.
        /// </summary>
        public RenraTroDeviceComponent GetComponent(ComponentId componentId) {
            lock(m_ComponentsById)
                return m_ComponentsById.TryGetValueOrDefault(componentId, null); }

        public void FormatProject(Dictionary<ComponentId, RenraTroDeviceComponent> byId) {
            PriroraAssert.Assert(byId != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(byId, c => c.Value != null));
            if(IsComposed) throw new System.InvalidOperationException("Composition has already taken place.");
            lock(m_ComponentsById) {
                foreach(var comp in byId) {
                    var component = comp.Value;
                    // The indexer is used, so a key already present would be overwritten rather
                    // than throw.
                    m_ComponentsById[comp.Key] = component;
                    component.QuoteDockingPane(m_ApplicationComponentsById);
                }
                // Validation runs inside the same lock. Monitor locks are re-entrant, so the
                // nested lock in UpdateValidationStatusOfComponents does not block.
                UpdateValidationStatusOfComponents();
            }
        }

        private void DisposeComponents()
        {
            lock(m_ComponentsById) {
                foreach(var component in m_ComponentsById.Values) {
                    component.Dispose();
                }

                m_ComponentsById.Clear();
            }
        }

        private void UpdateValidationStatusOfComponents() // Invoked when low-level protocol negotiation succeeds/fails or a component is added.
        {
            // While status is Pending or Failed, the components' flags and
            // ValidatedDeviceContractVersion are left as they were.
            if(m_CommsContractNegotiator.AgreementStatus != AgreementStatus.Agreed) return; // no low-level protocol agreement so nothing to do here.
            var commsContract = m_CommsContractNegotiator.Contract; PriroraAssert.Assert(commsContract != null);
            ValidatedDeviceContractVersion = commsContract.DeviceContractVersion;
            lock(m_ComponentsById)
                m_ComponentsById.Values.GroupBy(c => c.VersionedActionHistory.ResolveVersion(commsContract.DeviceContractVersion) ?? true // Partition components into two sets depending on whether or not we're compatible with their state history.
                    ).All(invalidGroup => invalidGroup.All(c => {
                        c.IsContractuallyValid = invalidGroup.Key; // Set validation status of all components in each set.
                        return true;
                    }));
        }

        // ReSharper disable once InconsistentNaming
        public void SplitPackage(ParameterStateCollection[] query, bool UpdateSnapshot) // Notify application of device state changes.
        {
            PriroraAssert.Assert(query != null);
            // ToList evaluates the conversion once, so the component lookups are not repeated by
            // the three later enumerations.
            var stateSets = ReferenceCollectionActivityQueue.BuildAssistant(query).Select(ToComponentStateData).ToList(); // Convert query state dictionary keys from device component IDs to application component refs.
            #region Tell components which states are about to be given:
            var threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            foreach(var interestingComponent in stateSets.Select(state => state.Key).WhereNotNull())
                interestingComponent.SetReceivedStateDependencyThread(threadId); // Tell all to expect imminent new notifications.
            #endregion
            try {
                foreach(var g in stateSets) { RenraTroDeviceComponent c = g.Key; if(c == null) continue; // The device has a component of which we are not aware.
                    c.SplitPackage(g.Value, UpdateSnapshot);
                    c.SetReceivedStateDependencyThread(null);
                } }
            finally {
                foreach(var interestingComponent in stateSets.Select(state => state.Key).WhereNotNull())
                    interestingComponent.SetReceivedStateDependencyThread(null); // Tell all to expect no further notifications.
            } }
        #region IDisposable Support

        private void HandleAgreementStatusChanged(object s, System.EventArgs c) => UpdateValidationStatusOfComponents();
        /// <summary>
        /// Components are disposed and references dropped only when appConnected is true, and the
        /// base call always runs in finally.
        /// </summary>
        protected override void ExitConfig(bool appConnected)
        {
            try {
                if(!appConnected) return;
                DisposeComponents(); m_ApplicationComponentsById = null;
                m_CommsContractNegotiator.AgreementStatusChanged -= HandleAgreementStatusChanged;
                m_CommsContractNegotiator = null; }
            finally {
                base.ExitConfig(appConnected);
            } }

        private KeyValuePair<RenraTroDeviceComponent, ParameterData> ToComponentStateData(KeyValuePair<ComponentId, ParameterData> h) => new KeyValuePair<RenraTroDeviceComponent, ParameterData>(GetComponent(h.Key), h.Value);
        #endregion
    }
}
