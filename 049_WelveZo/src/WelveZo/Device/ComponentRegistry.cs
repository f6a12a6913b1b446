/*
 * Holds the device components keyed by ComponentId and keeps each component's IsContractuallyValid
 * in step with the device contract version agreed by the negotiator. Compose fills the registry
 * once and hands each component the directory provider. If agreement already exists, it applies
 * the contract version at once; otherwise OnAgreementStatusChanged applies it when the negotiator
 * reports Agreed. Every access to the dictionary locks on the dictionary itself, and
 * ComponentsById returns a copy, so callers can enumerate it without holding the lock.
 * ApplyParameterStates routes incoming parameter data to the matching components and skips unknown
 * ids.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.WelveZo.Device
{
	internal sealed class ComponentRegistry : WelveZo.Device.TracedComponent, PRIRORA.WelveZo.Device.ILooksUpComponents
	{
		private readonly Dictionary<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> components = new Dictionary<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent>();

		private DirectoryProvider directoryProvider;

		private readonly PRIRORA.WelveZo.Device.INegotiatesCommsContract contractNegotiator;

		/// <summary>
		/// Stays null until a version is first applied; nothing here sets it back to null.
		/// </summary>
		private PRIRORA.WelveZo.Version? validatedDeviceContractVersion;

		public PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion
		{
			get
			{
				return this.validatedDeviceContractVersion;
			}
			private set
			{
				this.validatedDeviceContractVersion = value;
			}
		}

		/// <summary>
		/// The negotiator is dereferenced at once, so it must not be null; Dispose removes this
		/// subscription.
		/// </summary>
		public ComponentRegistry(DirectoryProvider directoryProvider, PRIRORA.WelveZo.Device.INegotiatesCommsContract contractNegotiator)
		{
			this.directoryProvider = directoryProvider;
			this.contractNegotiator = contractNegotiator;
			contractNegotiator.AgreementStatusChanged += new EventHandler(this.OnAgreementStatusChanged);
		}

		/// <summary>
		/// Returns null for an id that is not registered.
		/// </summary>
		public PRIRORA.WelveZo.Device.RenraTroDeviceComponent GetComponent(ComponentId componentId)
		{
			bool lockTaken = false;
			PRIRORA.WelveZo.Device.RenraTroDeviceComponent component;
			try
			{
				Monitor.Enter(this.components, ref lockTaken);
				component = this.components.TryGetValueOrDefault<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent>(componentId, null);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.components);
				}
			}
			return component;
		}

		/// <summary>
		/// Composing with an empty dictionary leaves this false, so Compose would then be accepted
		/// again.
		/// </summary>
		public bool IsComposed
		{
			get
			{
				bool lockTaken = false;
				bool isComposed;
				try
				{
					Monitor.Enter(this.components, ref lockTaken);
					isComposed = this.components.Count != 0;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.components);
					}
				}
				return isComposed;
			}
		}

		public Dictionary<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> ComponentsById
		{
			get
			{
				bool lockTaken = false;
				Dictionary<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> componentIds;
				try
				{
					Monitor.Enter(this.components, ref lockTaken);
					componentIds = new Dictionary<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent>(this.components);
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.components);
					}
				}
				return componentIds;
			}
		}

		/// <summary>
		/// Stores the version before taking the lock, then groups components by ResolveVersion,
		/// with an unresolved (null) result counted as valid. Example: results true, null and false
		/// mark the first two components valid and the third invalid.
		/// </summary>
		private void ApplyContractVersion(PRIRORA.WelveZo.Version version)
		{
			this.ValidatedDeviceContractVersion = new System.Nullable<PRIRORA.WelveZo.Version>(version);
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.components, ref lockTaken);
				foreach (IGrouping<bool, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> group in this.components.Values.GroupBy<PRIRORA.WelveZo.Device.RenraTroDeviceComponent, bool>((PRIRORA.WelveZo.Device.RenraTroDeviceComponent component) =>
				{
					bool? isValid = component.VersionedActionHistory.ResolveVersion(version);
					if (!isValid.HasValue)
					{
						return true;
					}
					return isValid.GetValueOrDefault();
				}))
				{
					bool isContractuallyValid = group.Key;
					foreach (PRIRORA.WelveZo.Device.RenraTroDeviceComponent deviceComponent in group)
					{
						deviceComponent.IsContractuallyValid = isContractuallyValid;
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.components);
				}
			}
		}

		/// <summary>
		/// Each lookup takes the lock on its own, and EditProcess runs outside it; ids with no
		/// component are skipped.
		/// </summary>
		public void ApplyParameterStates(ParameterStateCollection[] parameterStates)
		{
			PRIRORA.WelveZo.Device.RenraTroDeviceComponent component;
			foreach (KeyValuePair<ComponentId, ParameterData> keyValuePair in WelveZo.Device.ImageDesigner.PublishQueue(parameterStates))
			{
				component = this.GetComponent(keyValuePair.Key);
				if (component == null)
				{
					continue;
				}
				component.EditProcess(keyValuePair.Value);
			}
		}

		/// <summary>
		/// Throws InvalidOperationException once composed; a key that is already present is
		/// overwritten. The IsComposed check and the filling take the lock separately.
		/// </summary>
		public void Compose(Dictionary<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> componentsById)
		{
			if (this.IsComposed)
			{
				throw new InvalidOperationException("Composition has already taken place.");
			}
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.components, ref lockTaken);
				foreach (KeyValuePair<ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> pair in componentsById)
				{
					PRIRORA.WelveZo.Device.RenraTroDeviceComponent value = pair.Value;
					this.components[pair.Key] = value;
					value.DetachContext(this.directoryProvider);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.components);
				}
			}
			// Covers agreement reached before composition: an earlier event would have set the
			// version while no components existed to mark.
			if (this.contractNegotiator.AgreementStatus == PRIRORA.WelveZo.Device.AgreementStatus.Agreed)
			{
				this.ApplyContractVersion(this.contractNegotiator.Contract.DeviceContractVersion);
			}
		}

		/// <summary>
		/// Unsubscribing first keeps a late agreement from marking components that are being
		/// disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.contractNegotiator.AgreementStatusChanged -= new EventHandler(this.OnAgreementStatusChanged);
					this.DisposeComponents();
					this.directoryProvider = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// The sender is cast without a check, so any sender other than an INegotiatesCommsContract
		/// throws InvalidCastException. Statuses other than Agreed are ignored, so leaving
		/// agreement clears neither the version nor the flags.
		/// </summary>
		private void OnAgreementStatusChanged(object sender, EventArgs e)
		{
			PRIRORA.WelveZo.Device.INegotiatesCommsContract negotiator = (PRIRORA.WelveZo.Device.INegotiatesCommsContract)sender;
			if (negotiator.AgreementStatus != PRIRORA.WelveZo.Device.AgreementStatus.Agreed)
			{
				return;
			}
			CommsContract contract = negotiator.Contract;
			this.ApplyContractVersion(contract.DeviceContractVersion);
		}

		private void DisposeComponents()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.components, ref lockTaken);
				foreach (PRIRORA.WelveZo.Device.RenraTroDeviceComponent value in this.components.Values)
				{
					value.Dispose();
				}
				this.components.Clear();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.components);
				}
			}
		}
	}
}
