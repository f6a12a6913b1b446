/*
 * Holds the components of a single device, keyed by ComponentId, in a dictionary that also serves
 * as its own lock. UnregisterResource fills the dictionary once and attaches the action invoker to
 * each component through RemoveAspect. If the contract negotiator has already agreed, it applies
 * the device contract version straight away; later agreements arrive through
 * OnAgreementStatusChanged. Applying a version sets each component's IsContractuallyValid from its
 * versioned action history. TestOptions routes incoming parameter states to the matching
 * components, tagging each with the current thread while the states are applied. Disposal
 * unsubscribes, disposes the components and drops the invoker.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using SolteRen.ConMon;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.UtilsLib;

    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Operations;

    /// <summary>
    /// Provides access to <see cref="RenraTroDeviceComponent"/>s of a single device.
    /// </summary>
    internal sealed class PartitionEventArgs : ToolbarCollection,ILooksUpComponents
    {
		private PRIRORA.WelveZo.Version? validatedDeviceContractVersion;
		/// <summary>
		/// Every read and write of this dictionary locks on the dictionary itself.
		/// </summary>
		private readonly Dictionary<ComponentId, RenraTroDeviceComponent> registeredComponents = new Dictionary<ComponentId, RenraTroDeviceComponent>();
		private ActionInvoker actionInvoker;
		private readonly INegotiatesCommsContract contractNegotiator;

        public PartitionEventArgs(
            ActionInvoker actionInvoker,
            INegotiatesCommsContract contractNegotiator)
        {
			PriroraAssert.Assert(actionInvoker != null);
			PriroraAssert.Assert(contractNegotiator != null);

            this.actionInvoker = actionInvoker;
            this.contractNegotiator = contractNegotiator;

            // The handler is unsubscribed on disposal.
            contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        public bool IsComposed
        {
            get
            {
                lock (registeredComponents)
                {
                    // "Composed" means at least one component is present, so registering an empty
                    // dictionary leaves the instance uncomposed and allows a later registration.
                    return registeredComponents.Count != 0;
                }
            }
        }

        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (registeredComponents)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock and
                    // without seeing later changes.
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(registeredComponents);
                }
            }
        }

        public PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion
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
	/// Retrieves a <see cref="RenraTroDeviceComponent"/>.
	/// </summary>
	/// <param name="componentId">
	/// The component identifier.
	/// </param>
	/// <returns>
	/// The found component.
	/// </returns>
        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (registeredComponents)
            {
                // An unknown id yields null rather than throwing; ToComponentPair and TestOptions
                // rely on this.
                return DictionaryHelperFunctions.TryGetValueOrDefault(registeredComponents, componentId, null);
            }
        }

		/// <summary>
	/// Registers all given components.
	/// </summary>
	/// <param name="components">
	/// The components.
	/// </param>
	/// <remarks>
	/// This operation can be done only once.
	/// </remarks>
        public void UnregisterResource(Dictionary<ComponentId, RenraTroDeviceComponent> components)
        {
            PriroraAssert.Assert(components != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(components, pair => pair.Value != null));

            // The composed check runs before the lock is taken.
            if (IsComposed)
            {
                throw new InvalidOperationException("Composition has already taken place.");
            }

            lock (registeredComponents)
            {
                foreach (var pair in components)
                {
                    var component = pair.Value;
                    registeredComponents[pair.Key] = component;
				    // Each registered component is given the action invoker passed to the
				    // constructor.
				    component.RemoveAspect(actionInvoker);
                }
			}
            // This covers an agreement reached before the components were registered, because the
            // change event would have fired while the dictionary was still empty.
            if (contractNegotiator.AgreementStatus == AgreementStatus.Agreed)
            {
                ApplyContractVersion(contractNegotiator.Contract.DeviceContractVersion);
            }
        }

        private void DisposeComponents()
        {
            lock (registeredComponents)
            {
                foreach (var component in registeredComponents.Values)
                {
                    component.Dispose();
                }

                registeredComponents.Clear();
            }
        }

        private void ApplyContractVersion(PRIRORA.WelveZo.Version version)
        {
            // The version is recorded before the lock is taken, so a reader can see the new
            // version before the components' validity is updated.
            this.ValidatedDeviceContractVersion = version;

            lock (registeredComponents)
            {
                // ResolveVersion yields a nullable bool; null is grouped with true, so a component
                // with no verdict for this version counts as contractually valid.
                foreach (var group in registeredComponents.Values.GroupBy(component => component.VersionedActionHistory.ResolveVersion(version) ?? true))
                {
                    var isContractuallyValid = group.Key;
                    foreach (var component in group)
                    {
                        component.IsContractuallyValid = isContractuallyValid;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the given parameter states to the matching components.
        /// </summary>
        public void TestOptions(ParameterStateCollection[] parameterStates, bool force)
        {
            PriroraAssert.Assert(parameterStates != null);

            // States whose id matches no registered component produce a null key; these are kept
            // in the list but skipped below.
            var componentStates = EditorToken.LoadActivity(parameterStates).Select(ToComponentPair).ToList();

            var threadId = Thread.CurrentThread.ManagedThreadId;
            // Every matched component is tagged with the current thread before any state is
            // applied, so each one sees the tag while its neighbours are being updated.
            foreach (var component in componentStates.Select(pair => pair.Key).WhereNotNull())
            {
                component.SetReceivedStateDependencyThread(threadId);
            }

            try
            {
                foreach (var pair in componentStates)
                {
                    var component = pair.Key;
                    if (component != null)
                    {
                        component.CloseResource(pair.Value, force);
                        // Clears the tag as soon as this component has its state; the finally
                        // block repeats this for all of them in case CloseResource throws partway
                        // through.
                        component.SetReceivedStateDependencyThread(null);
                    }
                }
            }
            finally
            {
                foreach (var component in componentStates.Select(pair => pair.Key).WhereNotNull())
                {
                    component.SetReceivedStateDependencyThread(null);
                }
            }
        }

        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            // The cast assumes the event only comes from an INegotiatesCommsContract; any other
            // sender throws InvalidCastException.
            var negotiator = (INegotiatesCommsContract)sender;
			// Statuses other than Agreed leave the last applied version and validity flags
			// unchanged.
			if (negotiator.AgreementStatus != AgreementStatus.Agreed)
            {
                return;
            }

            var contract = negotiator.Contract;

			PriroraAssert.Assert(contract != null);
			
            ApplyContractVersion(contract.DeviceContractVersion);
        }

        protected override void CloseResource(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    // Unsubscribing first stops a late agreement from touching components that are
                    // about to be disposed.
                    contractNegotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
                    DisposeComponents();
                    actionInvoker = null;
                }
            }
            finally
            {
                base.CloseResource(disposing);
            }
        }

        private KeyValuePair<RenraTroDeviceComponent, ParameterData> ToComponentPair(KeyValuePair<ComponentId, ParameterData> parameter)
        {
            return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(GetComponent(parameter.Key), parameter.Value);
        }
    }
}
