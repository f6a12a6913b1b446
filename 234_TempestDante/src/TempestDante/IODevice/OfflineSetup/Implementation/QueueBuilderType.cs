/*
 * Moves routes and settings from an old device driver to its replacement when an offline
 * configuration is updated. The update handler calls TransferConfiguration, which specifies
 * templated routes from the old address to the new one and copies the settings. It then unmakes
 * every route in the old device's domain and makes the specified routes. While routes are made,
 * RoutesTransferTarget holds the new host id, and failures go to the optional conflict handler.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ITransfersRoutesUponReassignment))]
	[Export(typeof(IOfflineSetupInitComponent))]
	internal sealed class QueueBuilderType : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
	{
		/// <summary>
		/// Only results equal to this value count as success; any other result from MakeRoutes is
		/// treated as a failure.
		/// </summary>
		private const Result SuccessResult = (Result)26;

		private readonly IRoutingContext routingContext;

		private readonly LocalClientRoutesUnmaker routesUnmaker;

		private readonly IHandlesAssignmentConflicts conflictHandler;

		private static readonly RoutingBehaviour transferBehaviour = new RoutingBehaviour((FailurePolicy)1, false, false);

		private HostID? routesTransferTarget;


		private HostID LocalID
		{
			get
			{
				return this.routingContext.NetManager.LocalID;
			}
		}

		public HostID? RoutesTransferTarget
		{
			get
			{
				return this.routesTransferTarget;
			}
			private set
			{
				HostID? current = this.routesTransferTarget;
				HostID? next = value;
				// Assigns and notifies only on a real change, treating null and a value as
				// different. Setting null when it is already null, or the same host id twice,
				// raises nothing.
				if ((current.GetValueOrDefault() == next.GetValueOrDefault() ? current.HasValue != next.HasValue : true))
				{
					this.routesTransferTarget = value;
					this.OnRoutesTransferTargetChanged();
				}
			}
		}

		public event EventHandler RoutesTransferTargetChanged;

		[ImportingConstructor]
		private QueueBuilderType(IConfiguresOfflineDevices offlineDevices, IRoutingContext routingContext, LocalClientRoutesUnmaker routesUnmaker, [Import(AllowDefault=true)] IHandlesAssignmentConflicts conflictHandler)
		{
			this.routingContext = routingContext;
			this.routesUnmaker = routesUnmaker;
			this.conflictHandler = conflictHandler;
			offlineDevices.ConfigurationUpdated += new EventHandler<ConfigurationChangeEventArgs>(this.OnConfigurationUpdated);
		}

		private void OnRoutesTransferTargetChanged()
		{
			EventHandler eventHandler = this.RoutesTransferTargetChanged;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		private static Address GetAddress(DanteDeviceDriver device)
		{
			return device.NetHost.Address;
		}

		private AddressedRoutesSpecifier[] SpecifyTransferredRoutes(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
		{
			return this.routingContext.SpecifyTemplatedRoutes(this.LocalID, QueueBuilderType.GetAddress(oldDevice), QueueBuilderType.GetAddress(newDevice), QueueBuilderType.transferBehaviour, new HostID?(this.LocalID));
		}

		private void TransferRoutes(AddressedRoutesSpecifier[] specifiers, DanteDeviceDriver newDevice)
		{
			// The target is set before any route is made and cleared in finally. It is therefore
			// reset, and RoutesTransferTargetChanged raised again, even when MakeRoutes or the
			// conflict handler throws.
			this.RoutesTransferTarget = new HostID?(QueueBuilderType.GetAddress(newDevice).HostID);
			try
			{
				foreach (AddressedRoutesSpecifier specifier in specifiers)
				{
					Result[] results = this.routingContext.RoutingServer.MakeRoutes(specifier);
					// Only the first failing result of each specifier is reported, and the loop
					// continues with the next specifier. When no conflict handler was imported,
					// failures are not reported.
					if (Enumerable.Any<Result>(results, (Result i) => i != SuccessResult) && this.conflictHandler != null)
					{
						this.conflictHandler.HandleFailureToTransferRoute(specifier, Enumerable.First<Result>(results, (Result i) => i != SuccessResult), newDevice);
					}
				}
			}
			finally
			{
				this.RoutesTransferTarget = new HostID?();
			}
		}

		private void TransferConfiguration(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
		{
			AddressedRoutesSpecifier[] specifiers;
			if (oldDevice == null)
			{
				return;
			}
			// The order is: specify routes and copy settings, unmake the old device's routes, then
			// make the new ones. With no new device, the old device's routes are only unmade, and
			// with no old device nothing happens.
			specifiers = null;
			if (newDevice != null)
			{
				specifiers = this.SpecifyTransferredRoutes(oldDevice, newDevice);
				this.TransferSettings(oldDevice, newDevice);
			}
			this.UnmakeRoutes(oldDevice);
			if (specifiers != null)
			{
				this.TransferRoutes(specifiers, newDevice);
			}
		}

		private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
		{
			DeviceSettings settings = oldDevice.Settings;
			// An old driver without settings transfers none, though its routes are still moved by
			// the caller.
			if (settings == null)
			{
				return;
			}
			settings.Name = null;
			// A false return from ApplySettings counts as failure and is reported with the
			// settings and the new device when a conflict handler exists.
			if (!newDevice.ApplySettings(0, settings) && this.conflictHandler != null)
			{
				this.conflictHandler.HandleFailureToTransferSettings(settings, newDevice);
			}
		}

		private void UnmakeRoutes(DanteDeviceDriver device)
		{
			this.routesUnmaker.UnmakeAllRoutesWithinDomain(QueueBuilderType.GetAddress(device));
		}

		private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
		{
			this.TransferConfiguration(e.OldDevice, e.Device);
		}
	}
}
