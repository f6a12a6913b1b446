/*
 * Handles an offline configuration that is updated to a different driver by moving the old
 * driver's settings, without the name, and then its routes onto the new driver. Routes are
 * specified from the old address to the new one before the old driver's routes are unmade. They
 * are then made one specifier at a time. While they are being made, RoutesTransferTarget holds the
 * new host, and its changes raise RoutesTransferTargetChanged. Failures go to the optional
 * conflict handler when one was imported.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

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

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
#pragma warning disable 169, 414

    /// <summary>
    /// A component which can configure the routing engine.
    ///
    /// Routing is invoked when devices are about to be assigned.
    /// Connections supporting the transfer of settings between devices
    /// are tried and routed individually.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IOfflineSetupInitComponent))]
    [Export(typeof (ITransfersRoutesUponReassignment))]
    sealed class DevicesAssigner : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// The event is raised only when the value actually changes. The value is the new driver's
        /// host during TransferRoutes and null otherwise.
        /// </summary>
        public HostID? RoutesTransferTarget
        {
            get { return routesTransferTarget; }
            private set
            {
                if (routesTransferTarget == value) return;
                routesTransferTarget = value;
                OnRoutesTransferTargetChanged();
            }
        }

        public event EventHandler RoutesTransferTargetChanged;

        readonly Router router;
        readonly LocalClientRoutesUnmaker routesUnmaker;
        readonly IHandlesAssignmentConflicts conflictHandler;

        HostID? routesTransferTarget;


        [ImportingConstructor]
        DevicesAssigner(IConfiguresOfflineDevices offlineDevicesConfigurator, Router router,
                        LocalClientRoutesUnmaker routesUnmaker,
                        [Import(AllowDefault = true)] IHandlesAssignmentConflicts conflictHandler)
        {
            this.router = router;
            this.routesUnmaker = routesUnmaker;
            this.conflictHandler = conflictHandler;

            offlineDevicesConfigurator.ConfigurationUpdated += OnConfigurationUpdated;
        }

        void OnRoutesTransferTargetChanged()
        {
            var handler = RoutesTransferTargetChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        static readonly RoutingBehaviour TransferRoutingBehaviour =
            new RoutingBehaviour(FailurePolicy.Throw, ReplaceMode.Retain, true);

        static Address GetAddress(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);
            return device.NetHost.Address;
        }

        AddressedRoutesSpecifier[] SpecifyRoutes(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            // The local id is passed as both the first and the last argument, with the old
            // driver's address as the source and the new one's as the target.
            return router.SpecifyTemplatedRoutes(NetManager.Instance.LocalId, GetAddress(oldDevice),
                                                 GetAddress(newDevice), TransferRoutingBehaviour,
                                                 NetManager.Instance.LocalId);
        }

        void TransferRoutes(AddressedRoutesSpecifier[] routes, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(routes != null);
            PriroraAssert.Assert(newDevice != null);

            // The target is set before any route is made and reset in finally, so an exception
            // from MakeRoutes still restores null and raises the change event.
            RoutesTransferTarget = GetAddress(newDevice).HostID;

            try
            {
                foreach (var route in routes)
                {
                    var result = router.RoutingServer.MakeRoutes(route);
                    // A non-OK result for one specifier does not stop the remaining ones. Only the
                    // first non-OK outcome is handed to the handler, and without a handler
                    // failures are dropped.
                    if (result.Any(outcome => outcome != Result.OK) && conflictHandler != null)
                    {
                        conflictHandler.HandleFailureToTransferRoute(route, result.First(outcome => outcome != Result.OK), newDevice);
                    }
                }
            }
            finally
            {
                RoutesTransferTarget = null;
            }
        }

        void ReassignDevice(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            // With no previous driver there are no settings or routes to move or unmake.
            if (oldDevice == null)
            {
                return;
            }

            AddressedRoutesSpecifier[] routes = null;

            // With no new driver the old routes are still unmade, just not moved. Settings are
            // transferred before the old routes are removed.
            if (newDevice != null)
            {
                routes = SpecifyRoutes(oldDevice, newDevice);
                TransferSettings(oldDevice, newDevice);
            }

            UnmakeRoutes(oldDevice);

            if (routes != null)
            {
                TransferRoutes(routes, newDevice);
            }
        }

        void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            // transfer everything in the settings except the name
            var newSettings = oldDevice.Settings;

            // A driver with no settings skips only this step; ReassignDevice still moves its
            // routes.
            if (newSettings == null)
            {
                return;
            }

            newSettings.Name = null;

            // apply settings, mode normal - don't let settings back from the device because not
            // everything is applicable
            if (!newDevice.ApplySettings(DeviceApplyMode.Normal, newSettings))
            {
                // A false result is reported to the handler with the settings as they were
                // applied; with no handler it is ignored.
                if (conflictHandler != null)
                {
                    conflictHandler.HandleFailureToTransferSettings(newSettings, newDevice);
                }
            }
        }

        void UnmakeRoutes(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            // Each message produced while unmaking is shown as a status bar warning instead of
            // halting the reassignment.
            routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device),
                                                      message =>
                                                          StatusBar.SendMessage(
                                                              new WarningMsgEventArgs(message)));
        }

        void OnConfigurationUpdated(Object sender, ConfigurationChangeEventArgs e)
        {
            ReassignDevice(e.OldDevice, e.Device);
        }
    }

#pragma warning restore 169, 414
}
