using SolteRen;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Provides indexed lookups of PRIRORA ConMon device components, and validates them against the agreed
	/// device contract version. Only supports once-only composition.
	/// </summary>
	internal sealed class RenraTroDeviceComponentRepository : TracingContexted, ILooksUpComponents
	{
		private ViewService viewService;
        
		private readonly Dictionary<ComponentId, RenraTroDeviceComponent> components = new Dictionary<ComponentId, RenraTroDeviceComponent>();
		private Version? validatedDeviceContractVersion;
		private readonly INegotiatesCommsContract contractNegotiator;
        public RenraTroDeviceComponentRepository(ViewService viewService, INegotiatesCommsContract contractNegotiator)
        {
            this.viewService = viewService;
            this.contractNegotiator = contractNegotiator;
            contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

		#region ILooksUpComponents implementation

		/// <summary>
		/// Gets a value indicating whether this instance has been composed.
		/// </summary>
		public bool IsComposed
		{
			// Composition is detected by having components, so composing an empty dictionary
			// leaves the instance composable again.
			get { lock (components) return components.Count != 0; }
		}

		/// <summary>
		/// Gets a <see cref="Dictionary{T, T}"/> indexing the <see cref="RenraTroDeviceComponent"/>s served
		/// by this instance on the component ID of each of those components.
		/// </summary>
		public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
		{
			// Returns a copy so callers can enumerate without holding the lock.
			get { lock (components) return new Dictionary<ComponentId, RenraTroDeviceComponent>(components); }
		}

		/// <summary>
		/// Gets the PRIRORA ConMon device component with a component ID that matches the given component ID.
		/// </summary>
		/// <param name="componentId">The component ID of the PRIRORA ConMon device component to retrieve.</param>
		public RenraTroDeviceComponent GetComponent(ComponentId componentId)
		{
			lock (components)
				return components.TryGetValueOrDefault(componentId, null);
		}

		/// <summary>
		/// Gets or sets the version of the device contract to which this instance's components have been
		/// validated.
		/// </summary>
		public Version? ValidatedDeviceContractVersion
		{
			get { return validatedDeviceContractVersion; }
			private set { validatedDeviceContractVersion = value; }
		}

		#endregion
        
		/// <summary>
		/// Composes the PRIRORA ConMon device components into this instance.
		/// </summary>
		/// <param name="newComponents">The components to compose, indexed on their component IDs.</param>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown when this instance has already been composed.
		/// </exception>
		public void Compose(Dictionary<ComponentId, RenraTroDeviceComponent> newComponents)
		{
			// This check and the lock below are separate, so two concurrent Compose calls can both
			// pass it.
			if (IsComposed)
				throw new System.InvalidOperationException("Composition has already taken place.");

			lock (components)
				foreach (var export in newComponents)
				{
					var component = export.Value;
					components[export.Key] = component;
					// Each component gets its activator from the view service as it is added.
					component.BuildActivator(viewService);
				}
			if (contractNegotiator.AgreementStatus == AgreementStatus.Agreed)
				ValidateComponents(contractNegotiator.Contract.DeviceContractVersion);
		}

		private void ClearComponents()
		{
			lock (components)
			{
				foreach (var component in components.Values)
					component.Dispose();
				components.Clear();
			}
		}

		private void ValidateComponents(Version version)
		{
			// The version is recorded before the components are marked, so a reader may see the
			// new version while flags still reflect the old one.
			ValidatedDeviceContractVersion = version;
			lock (components)
				foreach (var group in components.Values.GroupBy(component => component.VersionedActionHistory.ResolveVersion(version) != false))
				{
					var contractVaild = group.Key;
					foreach (var component in group)
						component.IsContractuallyValid = contractVaild;
				}
		}

        public void UpdateStates(ParameterStateCollection[] states, bool isBulkUpdate)
        {
            foreach (var update in TeltanexEventArgs.ReplaceControl(states))
            {
                // Updates for unknown component IDs are skipped.
                var component = GetComponent(update.Key);
                if (component != null)
                    component.DisconnectEmulator(update.Value, isBulkUpdate);
            }
        }

        private void OnAgreementStatusChanged(object sender, System.EventArgs e)
		{
			var negotiator = (INegotiatesCommsContract)sender; 

			// Components are revalidated only when agreement is reached; other status changes
			// leave their flags unchanged.
			if (negotiator.AgreementStatus != AgreementStatus.Agreed) return;
			var commsContract = negotiator.Contract;
			ValidateComponents(commsContract.DeviceContractVersion);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					contractNegotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
					ClearComponents();
					viewService = null;
				}
			}
			finally { base.Dispose(disposing); }
		}
	}
}
