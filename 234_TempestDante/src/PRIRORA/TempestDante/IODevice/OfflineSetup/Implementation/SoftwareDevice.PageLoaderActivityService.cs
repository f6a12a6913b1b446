/*
 * Moves routes and settings from an old device to a new one whenever the configurator reports an
 * updated configuration. TransferConfiguration first asks the routing context for templated route
 * specifiers that map the old address to the new one. It then copies the old settings onto the new
 * driver, unmakes every route within the old device's domain, and finally makes the rebuilt
 * routes. While those routes are being made, RoutesTransferTarget holds the new host ID so that
 * ownership logic can see a transfer in progress. The finally block resets it to null even if
 * making routes throws.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using SolraLor;
	using PRIRORA.RoutingEngine;
	using PRIRORA.RoutingEngine.Templating;
	using System;
	using System.ComponentModel.Composition;
	using System.Linq;
	using UtilsLib;

	[Export(typeof(IOfflineSetupInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ITransfersRoutesUponReassignment))]
	internal sealed class PageLoaderActivityService : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
	{
		private readonly IRoutingContext routingContext;
		private readonly LocalClientRoutesUnmaker routesUnmaker;
		private readonly IHandlesAssignmentConflicts conflictHandler;
		/// <summary>
		/// Every transferred route uses the RollBack failure policy.
		/// </summary>
		private static readonly RoutingBehaviour transferBehaviour = new RoutingBehaviour(FailurePolicy.RollBack, false, false);
		/// <summary>
		/// Non-null only inside MakeTransferredRoutes.
		/// </summary>
		private HostID? routesTransferTarget;

		[ImportingConstructor]
		private PageLoaderActivityService(IConfiguresOfflineDevices configurator, IRoutingContext routingContext, LocalClientRoutesUnmaker routesUnmaker, [Import(AllowDefault = true)]
		IHandlesAssignmentConflicts conflictHandler)
		{
			this.routingContext = routingContext;
			this.routesUnmaker = routesUnmaker;
			this.conflictHandler = conflictHandler;
			// Subscribing in the constructor means transfers start as soon as MEF creates this
			// shared part.
			configurator.ConfigurationUpdated += OnConfigurationUpdated;
		}

		private HostID LocalHostId
		{
			get
			{
				return routingContext.NetManager.LocalId;
			}
		}

		public HostID? RoutesTransferTarget
		{
			get
			{
				return routesTransferTarget;
			}
			private set
			{
				// Equal values, null to null included, raise no change event.
				if (routesTransferTarget == value)
				{
					return;
				}
				routesTransferTarget = value;
				OnRoutesTransferTargetChanged();
			}
		}

		public event EventHandler RoutesTransferTargetChanged;

		private void OnRoutesTransferTargetChanged()
		{
			RoutesTransferTargetChanged?.Invoke(this, EventArgs.Empty);
		}

		private static Address GetAddress(TempestDante.IODevice.DanteDeviceDriver device)
		{
			PriroraAssert.Assert(device != null);
			return device.NetHost.Address;
		}

		private AddressedRoutesSpecifier[] SpecifyTransferredRoutes(TempestDante.IODevice.DanteDeviceDriver oldDevice, TempestDante.IODevice.DanteDeviceDriver newDevice)
		{
			PriroraAssert.Assert(oldDevice != null);
			PriroraAssert.Assert(newDevice != null);
			// The local host ID is passed as both the first and the last argument;
			// TransferConfiguration calls this before UnmakeRoutes removes the old device's
			// routes.
			return routingContext.SpecifyTemplatedRoutes(LocalHostId, GetAddress(oldDevice), GetAddress(newDevice), transferBehaviour, LocalHostId);
		}

		private void MakeTransferredRoutes(AddressedRoutesSpecifier[] routeSpecifiers, TempestDante.IODevice.DanteDeviceDriver newDevice)
		{
			PriroraAssert.Assert(routeSpecifiers != null);
			PriroraAssert.Assert(newDevice != null);
			// Set before any route is made, so EditorOptionsActivityService blocks automatic
			// ownership of the new host during MakeRoutes.
			RoutesTransferTarget = GetAddress(newDevice).HostID;
			try
			{
				foreach (var routeSpecifier in routeSpecifiers)
				{
					var results = routingContext.RoutingServer.MakeRoutes(routeSpecifier);

					// Only the first non-OK result per specifier is reported, and only when a
					// handler was imported; otherwise failures go unreported.
					if (results.Any(r => r != Result.OK) && conflictHandler != null)
					{
						conflictHandler.HandleFailureToTransferRoute(routeSpecifier, results.First(r => r != Result.OK), newDevice);
					}
				}
			}
			finally
			{
				RoutesTransferTarget = null;
			}
		}

		private void TransferConfiguration(TempestDante.IODevice.DanteDeviceDriver oldDevice, TempestDante.IODevice.DanteDeviceDriver newDevice)
		{
			// A missing old device means nothing to transfer. With no new device, the old routes
			// are still unmade but none are remade.
			if (oldDevice == null)
			{
				return;
			}
			AddressedRoutesSpecifier[] array = null;

			if (newDevice != null)
			{
				array = SpecifyTransferredRoutes(oldDevice, newDevice);
				TransferSettings(oldDevice, newDevice);
			}
			UnmakeRoutes(oldDevice);
			if (array != null)
			{
				MakeTransferredRoutes(array, newDevice);
			}
		}

		private void TransferSettings(TempestDante.IODevice.DanteDeviceDriver oldDevice, TempestDante.IODevice.DanteDeviceDriver newDevice)
		{
			PriroraAssert.Assert(oldDevice != null);
			PriroraAssert.Assert(newDevice != null);
			var settings = oldDevice.Settings;
			if (settings == null)
			{
				return;
			}
			// The old device's Name is nulled on this settings object before it is applied, so the
			// old name is not handed to the new driver.
			settings.Name = null;

			// A failed apply is reported only when a conflict handler was imported.
			if (!newDevice.ApplySettings(0, settings) && conflictHandler != null)
			{
				conflictHandler.HandleFailureToTransferSettings(settings, newDevice);
			}
		}

		private void UnmakeRoutes(TempestDante.IODevice.DanteDeviceDriver device)
		{
			PriroraAssert.Assert(device != null);
			routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device));
		}

		private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
		{
			TransferConfiguration(e.OldDevice, e.Device);
		}
	}
}
