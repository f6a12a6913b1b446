/*
 * Holds one device's components by id, hands each one the host when composed, and marks each
 * component contractually valid or not once the comms contract is agreed. Validation runs from two
 * paths: at the end of Compose if agreement already exists, and from the negotiator's
 * AgreementStatusChanged event otherwise, so composition and agreement may arrive in either order.
 * Every read and write of the dictionary happens under a lock on the dictionary itself. Disposal
 * detaches the event handler, disposes every component and drops the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class ComponentRegistry : TracedDisposable, ILooksUpComponents
    {
        #region Instance Fields

        private StubStream host;

        private readonly INegotiatesCommsContract contractNegotiator;

        /// <summary>
        /// Null until a contract version has been validated; nothing here resets it to null when
        /// agreement is later lost.
        /// </summary>
        private Version? validatedDeviceContractVersion;

        private readonly
        Dictionary<ComponentId, RenraTroDeviceComponent> componentsById =
            new Dictionary<ComponentId, RenraTroDeviceComponent>();

        #endregion

        #region Constructors

        public ComponentRegistry(StubStream host, INegotiatesCommsContract contractNegotiator)
        {
            this.host = host;
            this.contractNegotiator = contractNegotiator;

            // The subscription is removed again in Dispose; until then the negotiator's event
            // keeps this registry reachable and calling its handler.
            contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        #endregion

        #region Public Members

        public bool IsComposed
        {
            get
            {
                // Composed means at least one component is held, so composing with an empty
                // dictionary leaves this false and Compose may be called again.
                lock (this.componentsById)
                {
                    return (this.componentsById.Count != 0);
                }
            }
        }

        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (this.componentsById)
                {
                    // A copy is returned so callers can enumerate it without holding the lock; the
                    // components in it are the same instances as in the registry.
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(this.componentsById);
                }
            }
        }

        public Version? ValidatedDeviceContractVersion
        {
            get { return validatedDeviceContractVersion; }
            private set { validatedDeviceContractVersion = value; }
        }

        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (this.componentsById)
            {
                return AssemblyResolverStubLoader.ConnectWindow(this.componentsById, componentId, null);
            }
        }

        /// <summary>
        /// Throws if already composed. Each entry is stored and then given the host through
        /// HideMethod. If the contract is already agreed, the new components are validated at once,
        /// since the status-changed event may have fired before composition.
        /// </summary>
        public void Compose(Dictionary<ComponentId, RenraTroDeviceComponent> components)
        {
            if (this.IsComposed)
            {
                throw new InvalidOperationException("Composition has already taken place.");
            }
            lock (this.componentsById)
            {
                foreach (var entry in components)
                {
                    RenraTroDeviceComponent component = entry.Value;

                    this.componentsById[entry.Key] = component;
                    component.HideMethod(this.host);
                }
            }
            if (this.contractNegotiator.AgreementStatus == AgreementStatus.Agreed)
            {
                this.ValidateContractVersion(this.contractNegotiator.Contract.DeviceContractVersion);
            }
        }

        #endregion

        #region Private Methods

        private void ClearComponents()
        {
            lock (this.componentsById)
            {
                // Components are disposed and the dictionary emptied inside one lock, so no
                // GetComponent call can slip in between the two steps.
                foreach (RenraTroDeviceComponent item in this.componentsById.Values)
                {
                    item.Dispose();
                }

                this.componentsById.Clear();
            }
        }

        private void ValidateContractVersion(Version version)
        {
            this.ValidatedDeviceContractVersion = version;
            lock (this.componentsById)
            {
                // Components are grouped by ResolveVersion's answer for the version, with null
                // counted as valid. For example, if A answers false, B null and C true, the groups
                // are false {A} and true {B, C}, and each component's flag is set from its group
                // key.
                var matchingComponents = from component in this.componentsById.Values
                                         group component by component.VersionedActionHistory.ResolveVersion(version) ?? true;

                foreach (var match in matchingComponents)
                {
                    bool contractuallyValid = match.Key;
                    foreach (var component in match)
                    {
                        component.IsContractuallyValid = contractuallyValid;
                    }
                }
            }
        }

        #endregion

        #region Other Members

        public void ApplyParameterStates(PRIRORA.WelveZo.Implementation.ParameterStateCollection[] parameterStates)
        {
            // Each pair from CheckMenuItem names a component id and the states for it; ids with no
            // registered component are skipped silently.
            foreach (var match in VectorContext.CheckMenuItem(parameterStates))
            {
                RenraTroDeviceComponent component = this.GetComponent(match.Key);
                if (component != null)
                {
                    component.DisposeDirectory(match.Value);
                }
            }
        }

        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            var contract = (INegotiatesCommsContract) sender;
            // Only an Agreed status triggers validation; other statuses leave earlier flags and
            // the validated version as they were.
            if (contract.AgreementStatus != AgreementStatus.Agreed)
            {
                return;
            }
            PRIRORA.WelveZo.Implementation.CommsContract commsContract = contract.Contract;
            this.ValidateContractVersion(commsContract.DeviceContractVersion);
        }

        /// <summary>
        /// The handler is detached first, then every component is disposed and the host dropped.
        /// base.Dispose sits in finally so the tracing context is released even if a component's
        /// Dispose throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.contractNegotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
                    this.ClearComponents();
                    this.host = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
