/*
 * Holds a device's components keyed by ComponentId and keeps their contract validity in step with
 * the negotiated comms contract. ListDisk fills the table once and attaches each component to the
 * shared context. Whenever the negotiator reports an agreed contract, every component is flagged
 * valid or invalid for that contract's device version. LoadDomain routes received parameter states
 * to their components, and disposal unsubscribes from the negotiator and disposes the components.
 * The table is locked on every access, and ComponentsById hands out copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Device;
using Version = PRIRORA.WelveZo.Version;
namespace PRIRORA.WelveZo.Device
{
	internal sealed class PageSettings : ActionSerializer, ILooksUpComponents
	{
		private sealed class VersionResolver
		{
			public Version version;

			public VersionResolver()
			{
			}

			/// <summary>
			/// A component whose history cannot resolve the version (null) is treated as valid;
			/// otherwise its own answer decides.
			/// </summary>
			internal bool IsValid(RenraTroDeviceComponent component)
			{
				bool? resolved = component.VersionedActionHistory.ResolveVersion(this.version);
				if (!resolved.HasValue)
				{
					return true;
				}
				return resolved.GetValueOrDefault();
			}
		}

		private StubEventArgs componentContext;

		private readonly INegotiatesCommsContract contractNegotiator;

		private Version? validatedDeviceContractVersion;

		private readonly Dictionary<ComponentId, RenraTroDeviceComponent> componentsById = new Dictionary<ComponentId, RenraTroDeviceComponent>();

		public PageSettings(StubEventArgs componentContext, INegotiatesCommsContract contractNegotiator)
		{
			PriroraAssert.Assert(componentContext != null);
			PriroraAssert.Assert(contractNegotiator != null);
			this.componentContext = componentContext;
			this.contractNegotiator = contractNegotiator;
			contractNegotiator.AgreementStatusChanged += new EventHandler(OnAgreementStatusChanged);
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
					// Returns a snapshot copy, so callers can iterate it without holding the lock
					// while composition or disposal changes the table.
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
				return DictionaryHelperFunctions.TryGetValueOrDefault(componentsById, componentId, null);
			}
		}

		public void ListDisk(Dictionary<ComponentId, RenraTroDeviceComponent> components)
		{
			PriroraAssert.Assert(components != null);
			PriroraAssert.Assert(PriroraAssert.ForAll(components, (x => x.Value != null)));
			// Composition happens once; any call made after the table is non-empty throws. An
			// empty dictionary leaves the table empty, so a later call is still allowed.
			if (IsComposed)
			{
				throw new InvalidOperationException("Composition has already taken place.");
			}

			lock (componentsById)
			{
				foreach (KeyValuePair<ComponentId, RenraTroDeviceComponent> entry in components)
				{
					RenraTroDeviceComponent component = entry.Value;
					componentsById[entry.Key] = component;
					component.ConnectForm(componentContext);
				}
			}
			// If the contract was agreed before composition, the status event has already fired,
			// so the version is applied here to cover the new components.
			if (contractNegotiator.AgreementStatus == AgreementStatus.Agreed)
			{
				ApplyContractVersion(contractNegotiator.Contract.DeviceContractVersion);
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

		private void ApplyContractVersion(Version version)
		{
			PageSettings.VersionResolver resolver = new PageSettings.VersionResolver();
			resolver.version = version;
			ValidatedDeviceContractVersion = new Version?(resolver.version);
			lock (componentsById)
			{
				// Components are grouped by validity and each group's flag is set. For example,
				// three components resolving true, null and false end up valid, valid and invalid.
				foreach (IGrouping<bool, RenraTroDeviceComponent> group in componentsById.Values.GroupBy(resolver.IsValid))
				{
					bool isValid = group.Key;
					foreach (RenraTroDeviceComponent component in group)
					{
						component.IsContractuallyValid = isValid;
					}
				}
			}
		}

		public void LoadDomain(ParameterStateCollection[] states, bool flag)
		{
			PriroraAssert.Assert(states != null);
			// Each ComponentId is looked up in the table; ids with no component pair with null and
			// are skipped below.
			List<KeyValuePair<RenraTroDeviceComponent, ParameterData>> entries = (from x in TextFileSettings.AttachConnection(states)
				select this.ToComponentEntry(x)).ToList<KeyValuePair<RenraTroDeviceComponent, ParameterData>>();
			// Every matched component gets the current thread id before any state is applied, and
			// each is cleared right after its own state is applied.
			int threadId = Thread.CurrentThread.ManagedThreadId;
			foreach (RenraTroDeviceComponent component in (from x in entries
				select x.Key)
				.WhereNotNull<RenraTroDeviceComponent>())
			{
				component.SetReceivedStateDependencyThread(new int?(threadId));
			}
			try
			{
				foreach (KeyValuePair<RenraTroDeviceComponent, ParameterData> entry in entries)
				{
					RenraTroDeviceComponent component = entry.Key;
					if (component != null)
					{
						component.FreeVector(entry.Value, flag);
						component.SetReceivedStateDependencyThread(default(int?));
					}
				}
			}
			finally
			{
				// The finally clears the thread id on every matched component, including any not
				// reached because an earlier FreeVector call threw.
				foreach (RenraTroDeviceComponent component in (from x in entries
					select x.Key)
					.WhereNotNull<RenraTroDeviceComponent>())
				{
					component.SetReceivedStateDependencyThread(default(int?));
				}
			}
		}

		private void OnAgreementStatusChanged(object sender, EventArgs e)
		{
			INegotiatesCommsContract negotiator = (INegotiatesCommsContract)sender;
			// Only the Agreed status matters; any other status leaves the recorded version and the
			// validity flags unchanged.
			if (negotiator.AgreementStatus != AgreementStatus.Agreed)
			{
				return;
			}
			CommsContract contract = negotiator.Contract;
			PriroraAssert.Assert(contract != null);
			ApplyContractVersion(contract.DeviceContractVersion);
		}

		protected override void FreeVector(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Removing a newly created delegate works because delegate equality compares
					// the target and the method.
					contractNegotiator.AgreementStatusChanged -= new EventHandler(OnAgreementStatusChanged);
					DisposeComponents();
					componentContext = null;
				}
			}
			finally
			{
				base.FreeVector(disposing);
			}
		}

		private KeyValuePair<RenraTroDeviceComponent, ParameterData> ToComponentEntry(KeyValuePair<ComponentId, ParameterData> entry)
		{
			return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(GetComponent(entry.Key), entry.Value);
		}

	}

}
