/*
 * Carries a device's routes and settings over when an offline configuration is reassigned. On each
 * ConfigurationUpdated event, when an old device is present, the templated routes from the old
 * address to the new address are computed and the old settings are applied to the new device. Then
 * every route of the old device's domain is unmade, and the computed routes are made. While routes
 * are being made, RoutesTransferTarget holds the new device's host id so other components, such as
 * the ownership inhibitor, can react to the transfer. Failures are reported to the optional
 * conflict handler.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

// ReSharper disable RedundantArgumentDefaultValueAttribute

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Transfers routes for local device and settings for offline device configuration upon offline device reassignment.
    /// </summary>
    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITransfersRoutesUponReassignment))]
    internal sealed class ReassignmentRoutesTransferrer : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// Non-null only during TransferRoutes, where it holds the new device's host id, and reset
        /// to null when that method finishes.
        /// </summary>
        private HostID? _routesTransferTarget;

        private HostID _localHostId { get { return routingContext.NetManager.LocalID; } }

        private readonly IRoutingContext routingContext;
        private readonly LocalClientRoutesUnmaker routesUnmaker;
        private readonly IHandlesAssignmentConflicts conflictHandler;

        /// <summary>
        /// One shared behaviour is used for every transfer specification, with
        /// FailurePolicy.RemoveAllRoutes and both flags false.
        /// </summary>
        private static readonly RoutingBehaviour transferBehaviour = new RoutingBehaviour(FailurePolicy.RemoveAllRoutes, false, false);

        /// <summary>
        /// Constructor for MEF.
        /// </summary>
        /// <param name="configurationManager"></param>
        /// <param name="context"></param>
        /// <param name="unmaker"></param>
        /// <param name="assignmentConflictHandler"></param>
        [ImportingConstructor]
        private ReassignmentRoutesTransferrer(
            IConfiguresOfflineDevices configurationManager,
            IRoutingContext context,
            LocalClientRoutesUnmaker unmaker,
            [Import(AllowDefault = true)] IHandlesAssignmentConflicts assignmentConflictHandler)
        {
            routingContext = context;
            routesUnmaker = unmaker;
            conflictHandler = assignmentConflictHandler;

            configurationManager.ConfigurationUpdated += OnConfigurationUpdated;
        }

        /// <summary>
        /// Raised when <see cref="RoutesTransferTarget"/> changes.
        /// </summary>
        public event EventHandler RoutesTransferTargetChanged;

        /// <summary>
        /// Gets the target <see cref="HostID"/> for reassigning routes, if a reassignment is in progress.
        /// </summary>
        public HostID? RoutesTransferTarget
        {
            get { return _routesTransferTarget; }
            private set
            {
                // Assigning the current value raises no event, so subscribers see only real
                // changes, for example null to a host id and back.
                if (_routesTransferTarget == value) return;
                _routesTransferTarget = value;
                OnRoutesTransferTargetChanged();
            }
        }

        private void OnRoutesTransferTargetChanged()
        {
            var handler = RoutesTransferTargetChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private static Address GetAddress(DanteDeviceDriver device)
        {
            return device.NetHost.Address;
        }

        private AddressedRoutesSpecifier[] SpecifyRouteTransfers(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            return routingContext.SpecifyTemplatedRoutes(_localHostId, GetAddress(oldDevice), GetAddress(newDevice),
                transferBehaviour, _localHostId);
        }

        private void TransferRoutes(AddressedRoutesSpecifier[] routeTransfers, DanteDeviceDriver newDevice)
        {
            // The target is set before any route is made, so an ownership check that runs during
            // MakeRoutes already sees the new device as the transfer target.
            RoutesTransferTarget = GetAddress(newDevice).HostID;
            try
            {
                foreach (var applicable in routeTransfers)
                {
                    var results = routingContext.RoutingServer.MakeRoutes(applicable);
                    // Only the first non-Completed result of each specifier is reported. Failures
                    // are dropped silently when no IHandlesAssignmentConflicts was exported, since
                    // the import allows a null default.
                    if (results.Any(p => p != Result.Completed) && conflictHandler != null) conflictHandler.HandleFailureToTransferRoute(applicable, results.First(p => p != Result.Completed), newDevice);
                }
            }
            finally
            {
                // Running this in finally clears the target even when MakeRoutes throws, so
                // ownership is not left inhibited for that host.
                RoutesTransferTarget = null;
            }
        }

        private void ReassignDevice(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            if (oldDevice == null) return;

            AddressedRoutesSpecifier[] routeTransfers = null;
            // When the configuration loses its device and the new device is null, no routes or
            // settings are carried over, but the old device's routes are still unmade.
            if (newDevice != null)
            {
                routeTransfers = SpecifyRouteTransfers(oldDevice, newDevice);
                TransferSettings(oldDevice, newDevice);
            }

            // The transfers are computed before this call, while the old device's routes still
            // exist, and made only after it.
            UnmakeRoutes(oldDevice);

            if (routeTransfers != null) TransferRoutes(routeTransfers, newDevice);
        }

        private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            var from = oldDevice.Settings;
            if (from == null) return;
            // The old device's name is not passed on: Name is nulled on the settings before they
            // are applied to the new device.
            from.Name = null;
            if (!newDevice.ApplySettings(0, from) && conflictHandler != null)
                conflictHandler.HandleFailureToTransferSettings(from, newDevice);
        }

        private void UnmakeRoutes(DanteDeviceDriver device)
        {
            routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device));
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            ReassignDevice(e.OldDevice, e.Device);
        }
    }
}
