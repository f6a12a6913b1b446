/*
 * Keeps local routes in step with the Dante I/O and slot-assignment registries. When Dante sources
 * or dests are registered, or their terminal-slot assignments become available, it asks the
 * router's routes refresher to try initialising local routes, passing a reason that names the
 * affected addresses. When a source or dest is being deregistered, it reports the lost address.
 * Slot-assignment changes from the imported announcer are re-raised through
 * RoutingResourceChanged. All handlers are attached in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting.AutoAdjustment
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IDanteRoutingInitComponent))]
	[Export(typeof(DanteRoutesReinitialiser))]
	public sealed class DanteRoutesReinitialiser
		: IDanteRoutingInitComponent
	{
		public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;

		/// <summary>
		/// Copying the delegate to a local first means a handler removed between the null check and
		/// the call cannot cause a null invocation. The event is raised with a null sender.
		/// </summary>
		public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
		{
			var resourceChanged = RoutingResourceChanged;
			if (resourceChanged != null)
			{
				resourceChanged(null, eventArgs);
			}
		}

		/// <summary>
		/// Since the part is shared, each registry handler is attached once per container.
		/// </summary>
		[ImportingConstructor]
		private DanteRoutesReinitialiser(IAnnouncesDeviceTerminalSlotAssignmentChanges announcer)
		{
			DanteIoRegistry.Instance.Sources.ItemsRegistered += OnSourcesRegistered;
			DanteIoRegistry.Instance.Sources.DeregisteringItem += OnDeregisteringDanteSource;
			DanteIoRegistry.Instance.Dests.ItemsRegistered += OnDestsRegistered;
			DanteIoRegistry.Instance.Dests.DeregisteringItem += OnDeregisteringDanteDest;

			DanteAudioSlotAssignmentRegistry.Sources.ItemsRegistered += OnSourceTerminalSlotAssignmentsAvailable;
			DanteAudioSlotAssignmentRegistry.Dests.ItemsRegistered += OnDestTerminalSlotAssignmentsAvailable;

			announcer.DeviceTerminalSlotAssignmentsChanged += OnDeviceTerminalSlotAssignmentsChanged;
		}

		private static void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
		{
			var addresses = e.Item.All.Select(routable => routable.Address);
			Router.Instance.RoutesRefresher.TryInitialiseLocalRoutes("dests registered: " + DescribeAddresses(addresses));
		}

		/// <summary>
		/// Builds a short label for a batch of addresses: empty for none, the bare address for one,
		/// and a bracketed address or bracketed range for several.
		/// </summary>
		private static string DescribeAddresses(IEnumerable<Address> addressesToDescribe)
		{
			Address[] addresses = addressesToDescribe.ToArray();
			
			if (addresses.Length > 1)
			{
				// The common qualification is taken from the first two addresses only, and the
				// range is then judged across all of them.
				AddressQualification commonField = Address.LowestCommonQualification(addresses[0], addresses[1]);

				// The field just below the common one must exist and be no finer than Component.
				// Otherwise the method falls through and returns an empty string.
				if (commonField != AddressQualification.FullyMasked && commonField < AddressQualification.Component)
				{
					AddressQualification nextField = commonField + 1;

					// If any address holds ushort.MaxValue in that field, no range is computed,
					// and only the first address is shown in brackets.
					if (addresses.Any(x => x[nextField].Equals(ushort.MaxValue)))
					{
						return "[" + addresses[0].ToDecoratedString() + "]";
					}

					// For example, next-field values 3, 7 and 5 give "[address with 3]-[address
					// with 7]". MaxValue was excluded above, so the first address always replaces
					// both the initial lowest and the initial FullyMasked values.
					ushort lowestValue = ushort.MaxValue;
					var lowestAddress = Address.FullyMasked;
					ushort highestValue = 0;
					var highestAddress = addresses[0];

					foreach (Address address in addresses)
					{
						if (address[nextField] < lowestValue)
						{
							lowestValue = address[nextField];
							lowestAddress = address;
						}

						if (address[nextField] > highestValue)
						{
							highestValue = address[nextField];
							highestAddress = address;
						}
					}

					// Both ends are the same address only when every address has the same value in
					// that field.
					if (lowestAddress.Equals(highestAddress))
					{
						return String.Format("[{0}]", lowestAddress.ToDecoratedString());
					}

					return "[" + lowestAddress.ToDecoratedString() + "]-[" + highestAddress.ToDecoratedString() + "]";
				}
			}
			else if (addresses.Length == 1)
			{
				return addresses[0].ToDecoratedString() ?? "";
			}

			return string.Empty;
		}

		private static void OnDeregisteringDanteDest(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
		{
	        HandleLossOfResource(e.Item.Address);
	    }

		/// <summary>
		/// Losses are passed on only for addresses below host level whose host is online.
		/// </summary>
		private static void HandleLossOfResource(Address address)
		{
			if (!address.IsHostID && address.IsHostOnline())
			{
				Router.Instance.RoutesRefresher.HandleLossOfResourceAtAddress(address);
			}
		}

		private static void OnSourcesRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
		{
			var addresses = e.Item.All.Select(routable => routable.Address);
			Router.Instance.RoutesRefresher.TryInitialiseLocalRoutes("sources registered: " + DescribeAddresses(addresses));
		}

		private static void OnDeregisteringDanteSource(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> e)
		{
			HandleLossOfResource(e.Item.Address);
		}

		private void OnDeviceTerminalSlotAssignmentsChanged(object sender, RegistrationEventArgs<Address> eventArgs)
		{
			OnRoutingResourceChanged(eventArgs);
		}

		private static void OnDestTerminalSlotAssignmentsAvailable(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
		{
			// Empty batches are ignored here, whereas the plain registration handlers pass them on
			// regardless.
			if (e.Item.All.Length != 0)
			{
				var addresses = e.Item.All.Select(routable => routable.Address);
				Router.Instance.RoutesRefresher.TryInitialiseLocalRoutes("TerminalSlot dests registered: " + DescribeAddresses(addresses));
			}
		}

		private static void OnSourceTerminalSlotAssignmentsAvailable(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
		{
			if (e.Item.All.Length != 0)
			{
				var addresses = e.Item.All.Select(routable => routable.Address);
				Router.Instance.RoutesRefresher.TryInitialiseLocalRoutes("TerminalSlot sources registered: " + DescribeAddresses(addresses));
			}
		}
	}
}
