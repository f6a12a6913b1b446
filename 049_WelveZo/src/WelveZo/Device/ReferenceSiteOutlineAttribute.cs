/*
 * Holds the known device components keyed by id and marks each one as valid or invalid against the
 * comms contract once negotiation is agreed. HideTemplate fills the set, binds each component to
 * the component context and validates, and a later agreement-status change runs validation again.
 * UncheckView maps incoming parameter states to components by id and applies them, tagging each
 * matched component with the current thread while it runs. Reads lock the dictionary and return
 * copies or single items. Dispose unsubscribes, disposes every component and empties the set.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::PRIRORA.WelveZo;
    using global::PRIRORA.WelveZo.Device;
    using global::PRIRORA.WelveZo.Implementation;
    using global::PRIRORA.UtilsLib;

    /// <summary>
    /// A lookup for all Dante components in the system, will only show the known components.
    /// </summary>
    internal sealed class ReferenceSiteOutlineAttribute : DriveManagerOutlineAttribute, ILooksUpComponents
    {   
        #region Fields
     
        private LineStreamOutlineAttribute componentContext;

        private INegotiatesCommsContract contractNegotiator;

        private readonly Dictionary<ComponentId, RenraTroDeviceComponent> components =
            new Dictionary<ComponentId, RenraTroDeviceComponent>();

        /// <summary>
        /// Null until a validation pass finds an agreed contract, and it is not reset when the
        /// agreement later changes.
        /// </summary>
        private global::PRIRORA.WelveZo.Version? validatedDeviceContractVersion;

        #endregion

        #region Constructors and Destructors

        public ReferenceSiteOutlineAttribute(LineStreamOutlineAttribute componentContext, INegotiatesCommsContract contractNegotiator)
        {
            PriroraAssert.Assert(componentContext != null);
            PriroraAssert.Assert(contractNegotiator != null);

            this.componentContext = componentContext;
            this.contractNegotiator = contractNegotiator;

            // Removed again in CleanOutline. Until then the negotiator holds a reference to this
            // object.
            this.contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether Compose has been called.
        /// </summary>
        public bool IsComposed
        {
            get
            {
                lock (components)
                {
                    // Composition is inferred from a non-empty set, so composing with an empty
                    // dictionary leaves this false and allows another HideTemplate call.
                    return components.Count != 0;
                }
            }
        }

        /// <summary>
        /// Gets the validated device contract version if Compose has been called.
        /// </summary>
        public global::PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion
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

        /// <summary>
        /// Gets <see cref="RenraTroDeviceComponent" /> components by id.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (components)
                {
                    // Returns a copy so callers can iterate without holding the lock, but the
                    // component objects themselves are shared.
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(components);
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the component with the componentId.
        /// </summary>
        /// <param name="componentId">The component id.</param>
        /// <returns>The component or null if it does not exist.</returns>
        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (components)
            {
                // Unknown ids give null, and ToComponentState passes that null on so the
                // UncheckView loops can skip it.
                return components.TryGetValueOrDefault(componentId, null);
            }
        }

        public void HideTemplate(Dictionary<ComponentId, RenraTroDeviceComponent> newComponents)
        {
            PriroraAssert.Assert(newComponents != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(newComponents, pair => pair.Value != null));

            // Composition happens once: a second call after a non-empty set has been stored
            // throws.
            if (IsComposed)
            {
                throw new InvalidOperationException("Composition has already taken place.");
            }

            lock (components)
            {
                foreach (var pair in newComponents)
                {
                    var component = pair.Value;
                    // Uses the indexer, so a repeated key overwrites the entry instead of
                    // throwing.
                    components[pair.Key] = component;
                    component.SearchPath(componentContext);
                }

                // Runs inside the lock, so locked readers see the components only after they are
                // marked. The lock is re-entered inside, and validation does nothing until the
                // contract is agreed.
                ValidateComponents();
            }
        }

        #endregion

        #region Other Methods

        private void DisposeComponents()
        {
            lock (components)
            {
                foreach (var component in components.Values)
                {
                    component.Dispose();
                }

                components.Clear();
            }
        }

        private void ValidateComponents()
        {
            var validator = new ContractValidator();

            // Without an agreed contract, components keep their current IsContractuallyValid and
            // the stored version is left unchanged.
            if (contractNegotiator.AgreementStatus != AgreementStatus.Agreed)
            {
                return;
            }

            validator.Contract = contractNegotiator.Contract;

            PriroraAssert.Assert(validator.Contract != null);

            ValidatedDeviceContractVersion = validator.Contract.DeviceContractVersion;

            lock (components)
            {
                // Grouping by the validator's result gives at most two groups, true and false, and
                // each member receives its group's key.
                var groups = components.Values.GroupBy(validator.IsValid);

                foreach (var group in groups)
                {
                    var isValid = group.Key;

                    foreach (var member in group)
                    {
                        member.IsContractuallyValid = isValid;
                    }
                }
            }
        }

        public void UncheckView(ParameterStateCollection[] states, bool flag)
        {
            PriroraAssert.Assert(states != null);

            // Flattened states are paired with their component, and ids that are not in the set
            // give a null key, which every loop below skips.
            var list = SolutionListOutlineAttribute.ShowNetwork(states).Select(ToComponentState).ToList();
            int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // Every matched component is tagged before any state is applied, and the finally block
            // clears the tags even if applying one state throws.
            foreach (var component in list.Select(pair => pair.Key).WhereNotNull())
            {
                component.SetReceivedStateDependencyThread(currentThreadId);
            }

            try
            {
                foreach (var pair in list)
                {
                    var component = pair.Key;

                    if (component != null)
                    {
                        component.HideTemplate(pair.Value, flag);
                        // Cleared right after its own state is applied, so components later in the
                        // list still carry the tag while earlier ones no longer do.
                        component.SetReceivedStateDependencyThread(null);
                    }
                }
            }
            finally
            {
                foreach (var component in list.Select(pair => pair.Key).WhereNotNull())
                {
                    component.SetReceivedStateDependencyThread(null);
                }
            }
        }

        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            ValidateComponents();
        }

        protected override void CleanOutline(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DisposeComponents();
                    componentContext = null;
                    // Unsubscribed before the reference is dropped, so later status changes no
                    // longer call ValidateComponents on this object.
                    contractNegotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
                    contractNegotiator = null;
                }
            }
            finally
            {
                base.CleanOutline(disposing);
            }
        }

        private KeyValuePair<RenraTroDeviceComponent, ParameterData> ToComponentState(KeyValuePair<ComponentId, ParameterData> state)
        {
            return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(GetComponent(state.Key), state.Value);
        }

        #endregion

        private sealed class ContractValidator
        {
            public global::PRIRORA.WelveZo.Implementation.CommsContract Contract;

            internal bool IsValid(RenraTroDeviceComponent component)
            {
                // A null result means the history gives no answer for this version, so the
                // component counts as valid. Otherwise the resolved flag decides, for example
                // false marks it invalid.
                bool? resolved = component.VersionedActionHistory.ResolveVersion(Contract.DeviceContractVersion);
                if (!resolved.HasValue)
                {
                    return true;
                }

                return resolved.GetValueOrDefault();
            }
        }
    }
}
