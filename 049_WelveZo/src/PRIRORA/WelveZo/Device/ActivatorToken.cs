/*
 * Holds a device's components keyed by id, built once, and keeps each component's contract
 * validity in step with the negotiated comms contract. Composition stores the components, lets
 * each generate against the process dictionary and then validates them; every agreement-status
 * change validates them again. Incoming parameter states are matched to components and applied
 * while each component is tagged with the receiving thread. Every access to the map is made under
 * a lock on the map itself, and disposal releases the components and unsubscribes from the
 * negotiator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
	internal sealed class ActivatorToken : AddinResolver, ILooksUpComponents
	{
		/// <summary>
		/// Serves as the lock object for every read and write of components in this class.
		/// </summary>
		private readonly Dictionary<ComponentId, RenraTroDeviceComponent> componentsById = new Dictionary<ComponentId, RenraTroDeviceComponent>();
		private ProcessDictionary processDictionary;
		private INegotiatesCommsContract contractNegotiator;
		private Version? validatedDeviceContractVersion;

		public ActivatorToken(ProcessDictionary processDictionary, INegotiatesCommsContract contractNegotiator)
		{
			PriroraAssert.Assert(processDictionary != null);
			PriroraAssert.Assert(contractNegotiator != null);

			this.processDictionary = processDictionary;
			this.contractNegotiator = contractNegotiator;
			// Subscribed here and removed in UnregisterPane, so revalidation follows the
			// negotiator until disposal.
			this.contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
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
					// composition or disposal changes the map.
					return new Dictionary<ComponentId, RenraTroDeviceComponent>(componentsById);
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
			lock (componentsById)
			{
				// Passes null as the fallback for ids with no component; PublishMenuItem then
				// skips those states.
				return componentsById.TryGetValueOrDefault(componentId, null);
			}
		}

		public void CleanContext(Dictionary<ComponentId, RenraTroDeviceComponent> components)
		{
			PriroraAssert.Assert(components != null);
			PriroraAssert.Assert(PriroraAssert.ForAll(components, pair => pair.Value != null));
			// Composition happens once: a non-empty map means components were already supplied,
			// and a second call throws.
			if (IsComposed)
			{
				throw new System.InvalidOperationException("Composition has already taken place.");
			}

			lock (componentsById)
			{
				foreach (var pair in components)
				{
					var component = pair.Value;
					componentsById[pair.Key] = component;
					component.GenerateSymbol(processDictionary);
				}

				// Runs while the lock is still held; Monitor locks are reentrant, so the nested
				// lock in validation does not block.
				ValidateComponentsAgainstContract();
			}
		}

		private void DisposeComponents()
		{
			lock (componentsById)
			{
				foreach (RenraTroDeviceComponent component in componentsById.Values)
				{
					component.Dispose();
				}
				componentsById.Clear();
			}
		}

		private void ValidateComponentsAgainstContract()
		{
			// Before agreement the method changes nothing, so component flags and the validated
			// version keep their previous values.
			if (contractNegotiator.AgreementStatus != AgreementStatus.Agreed)
			{
				return;
			}

			CommsContract contract = contractNegotiator.Contract;
			PriroraAssert.Assert(contract != null);
			ValidatedDeviceContractVersion = contract.DeviceContractVersion;

			lock (componentsById)
			{
				var groups = componentsById.Values.GroupBy(component =>
				{
					bool? isValid = component.VersionedActionHistory.ResolveVersion(contract.DeviceContractVersion);
					// A null result from ResolveVersion counts as valid, and only an explicit
					// false marks a component invalid. For example, results null, true and false
					// give flags true, true and false.
					return isValid == null || isValid.GetValueOrDefault();
				});

				foreach (var group in groups)
				{
					var isContractuallyValid = group.Key;
					foreach (var component in group)
					{
						component.IsContractuallyValid = isContractuallyValid;
					}
				}
			}
		}

		public void PublishMenuItem(ParameterStateCollection[] parameterStates, bool isBulkUpdate)
		{
			PriroraAssert.Assert(parameterStates != null);
			var states = EditorTree.DeleteStore(parameterStates).Select(ResolveComponent).ToList();

			// Every matched component is tagged with this thread before any state is applied, and
			// the finally block clears the tags even if UncheckComponent throws partway through.
			int threadId = Thread.CurrentThread.ManagedThreadId;
			foreach (RenraTroDeviceComponent component in states.Select(pair => pair.Key).WhereNotNull())
			{
				component.SetReceivedStateDependencyThread(threadId);
			}

			try
			{
				foreach (var state in states)
				{
					RenraTroDeviceComponent component = state.Key;

					if (component != null)
					{
						component.UncheckComponent(state.Value, isBulkUpdate);
						component.SetReceivedStateDependencyThread(null);
					}
				}
			}
			finally
			{
				foreach (RenraTroDeviceComponent component in states.Select(pair => pair.Key).WhereNotNull())
				{
					component.SetReceivedStateDependencyThread(null);
				}
			}
		}

		private void OnAgreementStatusChanged(object sender, System.EventArgs e)
		{
			ValidateComponentsAgainstContract();
		}

		protected override void UnregisterPane(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Components are disposed and the map emptied before the references are
					// dropped; the base call in finally clears the tracing context even if this
					// part throws.
					DisposeComponents();
					processDictionary = null;
					contractNegotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
					contractNegotiator = null;
				}
			}
			finally
			{
				base.UnregisterPane(disposing);
			}
		}

		private KeyValuePair<RenraTroDeviceComponent, ParameterData> ResolveComponent(KeyValuePair<ComponentId, ParameterData> pair)
		{
			return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(GetComponent(pair.Key), pair.Value);
		}
	}
}
