/*
 * Moves routing and settings from one device driver to another when an offline configuration is
 * reassigned. On each ConfigurationUpdated event it computes templated route specifiers from old
 * to new and copies the old settings, minus the name, to the new driver. It then unmakes all of
 * the old device's routes within the domain and makes the computed routes. While routes are being
 * made, RoutesTransferTarget exposes the new host so other components, such as the ownership
 * override, can react; it is cleared afterwards even if making throws. Failures go to an optional
 * conflict handler.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[Export(typeof(IOfflineSetupInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ITransfersRoutesUponReassignment))]
	internal sealed class OfflineSetupRouter : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
	{
		/// <summary>
		/// Transfer batches continue past individual failures and neither persist imposed routes
		/// nor transfer state.
		/// </summary>
		private static readonly RoutingBehaviour transferRoutingBehaviour = new RoutingBehaviour(FailurePolicy.ContinueBatch, makeImposedRoutesPersist: false, transferState: false);
		private readonly IRoutingContext routingContext;
		private readonly LocalClientRoutesUnmaker routesUnmaker;
		private readonly IHandlesAssignmentConflicts conflictHandler;
		private HostID? routesTransferTarget;

		private HostID LocalHostId => routingContext.NetManager.LocalId;

		public HostID? RoutesTransferTarget
		{
			get
			{
				return routesTransferTarget;
			}
			private set
			{
				// Assigning the current value does nothing, so RoutesTransferTargetChanged fires
				// only on real changes.
				if (routesTransferTarget == value)
				{
					return;
				}
				routesTransferTarget = value;
				OnRoutesTransferTargetChanged();
			}
		}

		public event EventHandler RoutesTransferTargetChanged;

		[ImportingConstructor]
		private OfflineSetupRouter([Import] IConfiguresOfflineDevices offlineDevices, [Import] IRoutingContext routingContext, [Import] LocalClientRoutesUnmaker routesUnmaker, [Import(AllowDefault = true)] IHandlesAssignmentConflicts conflictHandler)
		{
			this.routingContext = routingContext;
			this.routesUnmaker = routesUnmaker;
			this.conflictHandler = conflictHandler;
			offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
		}

		private void OnRoutesTransferTargetChanged()
		{
			RoutesTransferTargetChanged?.Invoke(this, EventArgs.Empty);
		}

		private static Address GetAddress(DanteDeviceDriver device)
		{
			PriroraAssert.Assert(device != null);
			return device.NetHost.Address;
		}

		private AddressedRoutesSpecifier[] SpecifyRoutesToTransfer(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
		{
			PriroraAssert.Assert(oldDevice != null);
			PriroraAssert.Assert(newDevice != null);
			return routingContext.SpecifyTemplatedRoutes(LocalHostId, GetAddress(oldDevice), GetAddress(newDevice), transferRoutingBehaviour, LocalHostId);
		}

		private void MakeTransferredRoutes(AddressedRoutesSpecifier[] routesSpecifiers, DanteDeviceDriver newDevice)
		{
			PriroraAssert.Assert(routesSpecifiers != null);
			PriroraAssert.Assert(newDevice != null);
			RoutesTransferTarget = GetAddress(newDevice).HostID;
			try
			{
				foreach (AddressedRoutesSpecifier routesSpecifier in routesSpecifiers)
				{
					Result[] results = routingContext.RoutingServer.MakeRoutes(routesSpecifier);
					// FailureRouteExists results are ignored; the handler receives the first other
					// result. Example: results [FailureRouteExists, X] pass X to the handler, and
					// all-FailureRouteExists results pass nothing.
					if (results.Any((Result result) => result != Result.FailureRouteExists) && conflictHandler != null)
					{
						conflictHandler.HandleFailureToTransferRoute(routesSpecifier, results.First((Result result) => result != Result.FailureRouteExists), newDevice);
					}
				}
			}
			finally
			{
				RoutesTransferTarget = null;
			}
		}

		private void TransferDevice(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
		{
			// With no old driver there is nothing to transfer. With no new driver the old routes
			// are still unmade and nothing is made.
			if (oldDevice == null)
			{
				return;
			}
			AddressedRoutesSpecifier[] routesSpecifiers = null;
			if (newDevice != null)
			{
				// Specifiers and settings are taken from the old device before its routes are
				// unmade.
				routesSpecifiers = SpecifyRoutesToTransfer(oldDevice, newDevice);
				TransferSettings(oldDevice, newDevice);
			}
			UnmakeRoutes(oldDevice);
			if (routesSpecifiers != null)
			{
				MakeTransferredRoutes(routesSpecifiers, newDevice);
			}
		}

		private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
		{
			PriroraAssert.Assert(oldDevice != null);
			PriroraAssert.Assert(newDevice != null);
			DeviceSettings settings = oldDevice.Settings;
			if (settings == null)
			{
				return;
			}
			// Name is nulled on the settings before they are applied, so the old name is not
			// passed on.
			settings.Name = null;
			if (!newDevice.ApplySettings(0, settings) && conflictHandler != null)
			{
				conflictHandler.HandleFailureToTransferSettings(settings, newDevice);
			}
		}

		private void UnmakeRoutes(DanteDeviceDriver device)
		{
			PriroraAssert.Assert(device != null);
			// Warnings raised while unmaking are shown on the status bar as long-duration
			// messages.
			routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device), ShowWarning);
		}

		private static void ShowWarning(string message)
		{
			StatusBar.SendMessage(new WarningMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
		}

		private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
		{
			TransferDevice(e.OldDevice, e.Device);
		}
	}
}
