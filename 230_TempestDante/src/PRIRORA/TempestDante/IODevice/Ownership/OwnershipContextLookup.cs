using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
	/// <summary>
	/// A discoverable instance that maintains a dictionary of ownership context objects indexed by the addresses of the domains they contain.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (ILooksUpOwnershipContext))]
	[Export(typeof (Construction.DeviceComponentBuilder))]
	public sealed class OwnershipContextLookup:
		Construction.DeviceComponentBuilder,
		ILooksUpOwnershipContext
	{
		/// <summary>
		/// One context can appear under many keys, one per domain address it covers. All access is
		/// under a lock on this dictionary.
		/// </summary>
		private readonly Dictionary<Address, IOwnershipContext> addressToOwnershipContext =
			new Dictionary<Address, IOwnershipContext>();

		public IOwnershipContext GetOwnershipContext(Address address)
		{
			lock (this.addressToOwnershipContext)
			{
				// Returns null for an address with no context.
				return this.addressToOwnershipContext.TryGetValueOrDefault(address);
			}
		}

		/// <summary>
		/// Handles addition of new device components.
		/// </summary>
		/// <param name="danteDeviceDriver">The dante device driver.</param>
		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			this.AddToDictionary(danteDeviceDriver);
		}

		/// <summary>
		/// Handles removal of device components.
		/// </summary>
		/// <param name="danteDeviceDriver">The dante device driver.</param>
		protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceRemoved(danteDeviceDriver);
			this.RemoveFromDictionary(danteDeviceDriver);
		}

		private void AddToDictionary(DanteDeviceDriver danteDeviceDriver)
		{
			lock (this.addressToOwnershipContext)
			{
				// Contexts for IO without one are skipped; an address already present is
				// overwritten by the later context.
				foreach (IOwnershipContext ownershipContext in danteDeviceDriver.ChannelOwnershipContexts().WhereNotNull())
				{
					foreach (Address address in ownershipContext.SubjectDomains.Select(domain => domain.Address))
					{
						this.addressToOwnershipContext[address] = ownershipContext;
					}
				}
			}
		}

		private void RemoveFromDictionary(DanteDeviceDriver danteDeviceDriver)
		{
			// Removes every key nested under the device's host address, not just the contexts the
			// device added.
			Address deviceAddress = danteDeviceDriver.NetHost.Address;
			lock (this.addressToOwnershipContext)
			{
				foreach (
					Address address in this.addressToOwnershipContext.Keys.Where(deviceAddress.Nests).ToArray())
				{
					this.addressToOwnershipContext.Remove(address);
				}
			}
		}
	}
}
