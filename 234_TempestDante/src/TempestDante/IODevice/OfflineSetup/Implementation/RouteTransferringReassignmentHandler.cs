/*
 * Carries routes and settings from a device's old driver to its new one when an offline
 * configuration is reassigned. The constructor subscribes to the configurator's
 * ConfigurationUpdated event, which runs HandleReassignment. That method captures templated route
 * specifiers and copies settings, then unmakes every route of the old device within the domain,
 * then makes the captured routes on the new device. While those routes are being made,
 * RoutesTransferTarget holds the new device's host id, which other components read through
 * ITransfersRoutesUponReassignment. Failures go to an optional conflict handler.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    [Export(typeof(ITransfersRoutesUponReassignment))]
    internal sealed class RouteTransferringReassignmentHandler
        : IOfflineSetupInitComponent,
          ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// Every transfer specifier is built with this one behaviour, whose failure policy is Skip.
        /// </summary>
        private static readonly RoutingBehaviour TransferBehaviour = new RoutingBehaviour(FailurePolicy.Skip, false, false);
        private readonly IRoutingContext routingContext;
        private readonly LocalClientRoutesUnmaker routesUnmaker;
        /// <summary>
        /// Optional import: it may be null, and every failure report is guarded by a null check.
        /// </summary>
        private readonly IHandlesAssignmentConflicts conflictHandler;
        private HostID? routesTransferTarget;

        [ImportingConstructor]
        private RouteTransferringReassignmentHandler(IConfiguresOfflineDevices configurator, IRoutingContext routingContext,
                                    LocalClientRoutesUnmaker routesUnmaker,
                                    [Import(AllowDefault = true)]
                                    IHandlesAssignmentConflicts conflictHandler)
        {
            this.routingContext = routingContext;
            this.routesUnmaker = routesUnmaker;
            this.conflictHandler = conflictHandler;

            configurator.ConfigurationUpdated += OnConfigurationUpdated;
        }

        private HostID LocalId
        {
            get { return routingContext.NetManager.LocalId; }
        }

        public HostID? RoutesTransferTarget
        {
            get { return routesTransferTarget; }
            // Raises RoutesTransferTargetChanged only on a real change, so a transfer starting
            // from null fires it once when set and once when cleared.
            private set
            {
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

        private static Address GetAddress(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            return device.NetHost.Address;
        }

        private AddressedRoutesSpecifier[] SpecifyRoutesToTransfer(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            return routingContext.SpecifyTemplatedRoutes(
                                                       LocalId,
                                                       GetAddress(oldDevice),
                                                       GetAddress(newDevice),
                                                       TransferBehaviour,
                                                       LocalId);
        }

        private void TransferRoutes(AddressedRoutesSpecifier[] specifiers, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(specifiers != null);
            PriroraAssert.Assert(newDevice != null);

            // Set before any route is made, so ownership checks during MakeRoutes see the new
            // device as the target; the finally block clears it even if making routes throws.
            RoutesTransferTarget = GetAddress(newDevice).HostID;
            try
            {
                foreach (AddressedRoutesSpecifier specifier in specifiers)
                {
                    Result[] results = routingContext.RoutingServer.MakeRoutes(specifier);

                    // Any result other than NoChange counts as a failure, and only the first such
                    // result of each specifier is reported; without a handler, failures are
                    // dropped.
                    if (results.Any(result => result != Result.NoChange) && conflictHandler != null)
                    {
                        conflictHandler.HandleFailureToTransferRoute(specifier, results.First(result => result != Result.NoChange), newDevice);
                    }
                }
            }
            finally
            {
                RoutesTransferTarget = null;
            }
        }

        private void HandleReassignment(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            // Without an old device there is nothing to carry over; with no new device, the old
            // device's routes are still unmade and nothing is transferred.
            if (oldDevice == null)
            {
                return;
            }

            AddressedRoutesSpecifier[] specifiers = null;
            if (newDevice != null)
            {
                // Specifiers and settings are taken before UnmakeAllRoutes runs, so both are read
                // while the old device's routes are still made.
                specifiers = SpecifyRoutesToTransfer(oldDevice, newDevice);
                TransferSettings(oldDevice, newDevice);
            }

            UnmakeAllRoutes(oldDevice);

            if (specifiers != null)
            {
                TransferRoutes(specifiers, newDevice);
            }
        }

        private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            DeviceSettings settings = oldDevice.Settings;
            // A driver without settings leaves the new device untouched and reports no conflict.
            if (settings == null)
            {
                return;
            }

            // Name is cleared in the settings handed to the new device, so the old device's name
            // is not part of what is applied.
            settings.Name = null;

            if (!newDevice.ApplySettings(0, settings) && conflictHandler != null)
            {
                conflictHandler.HandleFailureToTransferSettings(settings, newDevice);
            }
        }

        private void UnmakeAllRoutes(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            // Each message the unmaker reports is shown on the status bar as a semi-short warning.
            routesUnmaker.UnmakeAllRoutesWithinDomain(
                                                       GetAddress(device),
                                                       message =>
                                                       StatusBar.SendMessage(
                                                                             new WarningMsgEventArgs(
                                                                                                     message,
                                                                                                     MsgAssignerArgs
                                                                                                         .StatusMessageDuration
                                                                                                         .SemiShort)));
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            HandleReassignment(e.OldDevice, e.Device);
        }
    }
}
