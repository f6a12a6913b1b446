/*
 * Keeps the components that make up one device, keyed by component id, and ties them to the device
 * host and to a contract negotiator. Components are installed once. Each is then flagged as
 * contractually valid or not whenever an agreed contract is available, both at installation and on
 * every status change. Received state batches are paired with components by id and applied in
 * order. All map access locks the map itself, and disposal disposes every component and detaches
 * from the negotiator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class ComponentManager : TraceableComponent, ILooksUpComponents
    {
        private IDeviceComponentHost parentDevice;

        private INegotiatesCommsContract contractNegotiator;

        private readonly Dictionary<ComponentId, RenraTroDeviceComponent> componentsById = new Dictionary<ComponentId, RenraTroDeviceComponent>();

        /// <summary>
        /// Set only when the negotiator reports an agreed contract. It stays null until then and
        /// keeps the last agreed value afterwards.
        /// </summary>
        private Version? validatedDeviceContractVersion;

        public ComponentManager(IDeviceComponentHost device, INegotiatesCommsContract negotiator)
        {
            PriroraAssert.Assert(device != null);
            PriroraAssert.Assert(negotiator != null);
            parentDevice = device;
            contractNegotiator = negotiator;
            // Every later change of agreement status re-runs the validity check on the installed
            // components; Dispose removes this handler.
            contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        public bool IsComposed
        {
            get
            {
                lock (componentsById)
                {
                    return componentsById.Count != 0;
                }
            }
        }

        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (componentsById)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock while
                    // other threads change the map.
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(componentsById);
                }
            }
        }

        public Version? ValidatedDeviceContractVersion
        {
            get
            {
                return validatedDeviceContractVersion;
            }
            private set
            {
                validatedDeviceContractVersion = value;
            }
        }

        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (componentsById)
            {
                // Yields null for an unknown id, and ResolveComponent passes that null on so
                // states for unknown components are skipped.
                return componentsById.TryGetValueOrDefault(componentId, null);
            }
        }

        public void CreateAllDeviceComponents(Dictionary<ComponentId, RenraTroDeviceComponent> components)
        {
            PriroraAssert.Assert(components != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(components, x => x.Value != null));
            // Composition happens once, and a second call throws. An empty map leaves IsComposed
            // false, so a later call is still allowed.
            if (IsComposed)
                throw new InvalidOperationException("Composition has already taken place.");
            lock (componentsById)
            {
                foreach (var keyValuePair in components)
                {
                    var deviceComponent = keyValuePair.Value;
                    componentsById[keyValuePair.Key] = deviceComponent;
                    deviceComponent.AttachHost(parentDevice);
                }
                // Runs while the lock is held; C# lock is re-entrant for the same thread, so the
                // nested lock inside does not block. If no contract is agreed yet, validity is set
                // later by the status-change handler.
                ValidateComponentContracts();
            }
        }

        private void DisposeComponents()
        {
            lock (componentsById)
            {
                foreach (var deviceComponent in componentsById.Values)
                    deviceComponent.Dispose();
                componentsById.Clear();
            }
        }

        private void ValidateComponentContracts()
        {
            if (contractNegotiator.AgreementStatus != AgreementStatus.Agreed)
                return;
            var contract = contractNegotiator.Contract;
            PriroraAssert.Assert(contract != null);
            ValidatedDeviceContractVersion = contract.DeviceContractVersion;
            lock (componentsById)
            {
                // Components are split into two groups by their answer for the agreed device
                // contract version, and a component whose history resolves no answer counts as
                // valid. For example, with answers true, false and none, the first and third are
                // marked valid and the second invalid.
                foreach (var grouping in componentsById.Values.GroupBy(x =>
                                                                 {
                                                                     var versionCompatible = x.VersionedActionHistory.ResolveVersion(contract.DeviceContractVersion);
                                                                     if (!versionCompatible.HasValue)
                                                                         return true;
                                                                     return versionCompatible.GetValueOrDefault();
                                                                 }))
                {
                    var key = grouping.Key;
                    foreach (var deviceComponent in grouping)
                        deviceComponent.IsContractuallyValid = key;
                }
            }
        }

        public void ProcessReceivedComponentStates(ParameterStateCollection[] parameterStates, bool flag)
        {
            PriroraAssert.Assert(parameterStates != null);
            // Each state is paired with the component found by its id. Unknown ids pair with null;
            // they stay in the list but are skipped below.
            var componentStates = ParameterStateFactory.JoinDirectory(parameterStates).Select(ResolveComponent).ToList();
            var currentManagedThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // Every component in the batch is tagged with the current thread before any state is
            // applied, so components whose states come later are already tagged while earlier ones
            // are processed.
            foreach (var deviceComponent in componentStates.Select(x => x.Key).WhereNotNull())
                deviceComponent.SetReceivedStateDependencyThread(currentManagedThreadId);
            try
            {
                foreach (var componentState in componentStates)
                {
                    var deviceComponent = componentState.Key;
                    if (deviceComponent != null)
                    {
                        deviceComponent.ProcessReceivedState(componentState.Value, flag);
                        deviceComponent.SetReceivedStateDependencyThread(null);
                    }
                }
            }
            finally
            {
                // Clears the tag again for all components, so none keeps it after the batch,
                // even when a state application throws.
                foreach (var deviceComponent in componentStates.Select(x => x.Key).WhereNotNull())
                    deviceComponent.SetReceivedStateDependencyThread(null);
            }
        }

        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            ValidateComponentContracts();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Cleanup runs only on explicit disposal. Components are disposed and the map is
                // cleared, then the handler is removed so no further status change reaches this
                // object.
                if (disposing)
                {
                    DisposeComponents();
                    parentDevice = null;
                    contractNegotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
                    contractNegotiator = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private KeyValuePair<RenraTroDeviceComponent, ParameterData> ResolveComponent(KeyValuePair<ComponentId, ParameterData> parameterState)
        {
            return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(GetComponent(parameterState.Key), parameterState.Value);
        }
    }
}
