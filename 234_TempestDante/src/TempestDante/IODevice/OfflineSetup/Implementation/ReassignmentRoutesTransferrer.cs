/*
 * Moves an offline configuration's setup from the old driver to the new one when
 * ConfigurationUpdated reports a reassignment. It first computes templated routes from the old
 * address to the new one and copies settings without the name, then unmakes every route of the old
 * device within its domain, and then makes the computed routes. While they are made,
 * RoutesTransferTarget holds the new host so the ownership inhibitor can act, and failures go to
 * an optional conflict handler. It is exported both as an init component and as
 * ITransfersRoutesUponReassignment.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof (IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ITransfersRoutesUponReassignment))]
    internal sealed class ReassignmentRoutesTransferrer : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.ContinueOnFail, false, false);
        private readonly IRoutingContext routingContext;
        private readonly LocalClientRoutesUnmaker routesUnmaker;
        /// <summary>
        /// May be null: the import allows a default, so when no handler is exported, transfer
        /// failures are not reported.
        /// </summary>
        private readonly IHandlesAssignmentConflicts conflictHandler;
        /// <summary>
        /// Non-null only while TransferRoutes runs.
        /// </summary>
        private HostID? routesTransferTarget;

        [ImportingConstructor]
        private ReassignmentRoutesTransferrer(
             IConfiguresOfflineDevices offlineDevicesConfigurator,
             IRoutingContext routingContext,
            LocalClientRoutesUnmaker routesUnmaker,
            [Import(AllowDefault = true)] IHandlesAssignmentConflicts conflictHandler)
        {
            this.routingContext = routingContext;
            this.routesUnmaker = routesUnmaker;
            this.conflictHandler = conflictHandler;
            offlineDevicesConfigurator.ConfigurationUpdated += OnConfigurationUpdated;
        }

        private HostID LocalHostId
        {
            get
            {
                return routingContext.NetManager.LocalId;
            }
        }

        public event EventHandler RoutesTransferTargetChanged;

        public HostID? RoutesTransferTarget
        {
            get
            {
                return routesTransferTarget;
            }
            private set
            {
                // Assigning the current value raises nothing, so the event marks real changes
                // only.
                if (routesTransferTarget == value)
                {
                    return;
                }
                routesTransferTarget = value;
                OnRoutesTransferTargetChanged();
            }
        }
        private void OnRoutesTransferTargetChanged()
        {
            var handler = RoutesTransferTargetChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, EventArgs.Empty);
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

            // The local host id is passed as both the first and the last argument; the templated
            // routes map the old device's address onto the new one's.
            var routes = routingContext.SpecifyTemplatedRoutes(LocalHostId, GetAddress(oldDevice),
                GetAddress(newDevice), routingBehaviour, LocalHostId);
            return routes;
        }

        private void TransferRoutes(AddressedRoutesSpecifier[] routes, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(routes != null);
            PriroraAssert.Assert(newDevice != null);

            // Set before any route is made and cleared in finally, so the target does not stay set
            // if MakeRoutes throws.
            RoutesTransferTarget = GetAddress(newDevice).HostID;
            try
            {
                foreach (var route in routes)
                {
                    var results = routingContext.RoutingServer.MakeRoutes(route);
                    // Only the first non-success result per route is reported; e.g. results
                    // Success, A, B report A. The next route is still attempted.
                    if (results.Any(result => result != Result.Success)
                        &&
                        conflictHandler != null)
                    {
                        conflictHandler.HandleFailureToTransferRoute(
                            route,
                            results.First(result => result != Result.Success),
                            newDevice);
                    }
                }
            }
            finally
            {
                RoutesTransferTarget = null;
            }
        }

        private void TransferConfiguration(
             DanteDeviceDriver oldDevice,
           DanteDeviceDriver newDevice)
        {
            // With no old driver there is nothing to transfer from, so nothing is unmade either.
            if (oldDevice == null)
            {
                return;
            }

            AddressedRoutesSpecifier[] routes = null;

            // With no new driver, no routes are computed and no settings copied, but the old
            // device's routes are still unmade below.
            if (newDevice != null)
            {
                routes = SpecifyRoutesToTransfer(oldDevice, newDevice);
                TransferSettings(oldDevice, newDevice);
            }

            // Runs after routes are computed and settings copied from the old driver, and before
            // the computed routes are made for the new one.
            UnmakeAllRoutes(oldDevice);

            if (routes != null)
            {
                TransferRoutes(routes, newDevice);
            }
        }

        private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            var settings = oldDevice.Settings;
            if (settings == null)
            {
                return;
            }
            // The name is nulled before applying, so the old driver's name is not carried over in
            // these settings.
            settings.Name = null;
            // A false return counts as a failure and is reported only when a conflict handler was
            // imported.
            if (!newDevice.ApplySettings(0, settings) && conflictHandler != null)
            {
                conflictHandler.HandleFailureToTransferSettings(settings, newDevice);
            }
        }

        private void UnmakeAllRoutes(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            // Each message from the unmaker is shown as a long-duration status-bar warning.
            routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device), message => StatusBar.SendMessage(new WarningMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long, Guid.Empty)));
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            // OldDevice is the driver being left and Device the one taking over; either may be
            // null, and TransferConfiguration handles both cases.
            TransferConfiguration(e.OldDevice, e.Device);
        }
    }
}
