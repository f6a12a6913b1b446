/*
 * Moves routes and settings from one device driver to another when an offline configuration's
 * device changes. The constructor subscribes to ConfigurationUpdated, and each update calls
 * TransferDevice with the old and new drivers. TransferDevice captures templated route specs and
 * copies settings first, then unmakes the old device's routes, then remakes the captured routes.
 * While the routes are remade, RoutesTransferTarget holds the new host ID so other components can
 * see the transfer. Failures go to an optional conflict handler.
 */
using PRIRORA.SolraLor;
using System;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.IODevice;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.JalveVik.Device;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.UtilsLib;
using static PRIRORA.RoutingEngine.Result;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    [Export(typeof(ITransfersRoutesUponReassignment))]
    internal sealed class GroupStackMemoryResolver : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// This single behaviour, with FailurePolicy.Refuse, is passed to every templated route
        /// spec this class builds.
        /// </summary>
        static readonly RoutingBehaviour __transferBehaviour = new RoutingBehaviour(FailurePolicy.Refuse, false, false);

        readonly IRoutingContext __routingContext;
        readonly LocalClientRoutesUnmaker __localRouteUnmaker;
        /// <summary>
        /// May be null because the import allows a default, so every use below is guarded.
        /// </summary>
        readonly IHandlesAssignmentConflicts __conflictHandler;

        [ImportingConstructor]
        GroupStackMemoryResolver(
            IConfiguresOfflineDevices offlineDeviceConfigurationService, 
            IRoutingContext multiQueryArgument, 
            LocalClientRoutesUnmaker localRouteUnmaker, 
            [Import(AllowDefault = true)] IHandlesAssignmentConflicts offlineReassignmentConflictHandler
            )
        {
            __routingContext    = multiQueryArgument;
            __localRouteUnmaker = localRouteUnmaker;
            __conflictHandler   = offlineReassignmentConflictHandler;
            offlineDeviceConfigurationService.ConfigurationUpdated += OnConfigurationUpdated;
        }

        HostID LocalHostId         => __routingContext.NetManager.LocalId;
        HostID? __routesTransferTarget;
        

        public HostID? RoutesTransferTarget
        {
            get { return __routesTransferTarget;  }
            // Raises RoutesTransferTargetChanged only on a real change, so a second assignment of
            // the same value, including null, fires nothing.
            private set {
                if (__routesTransferTarget == value)
                    return;

                __routesTransferTarget = value;
                OnRoutesTransferTargetChanged();
            }
        }

        public event EventHandler RoutesTransferTargetChanged;

        void OnRoutesTransferTargetChanged()
        {
            RoutesTransferTargetChanged?.Invoke(this, EventArgs.Empty);
        }

        static Address GetAddress(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);
            return device.NetHost.Address;
        }

        AddressedRoutesSpecifier[] SpecifyTransferRoutes(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);
            
            // Builds route specs for the local host from the old device's address to the new one,
            // passing LocalHostId both first and last.
            return __routingContext.SpecifyTemplatedRoutes(LocalHostId, GetAddress(oldDevice), GetAddress(newDevice), __transferBehaviour, LocalHostId);
        }

        void ApplyTransferRoutes(AddressedRoutesSpecifier[] routeSpecifiers, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(routeSpecifiers != null);
            PriroraAssert.Assert(newDevice != null);

            // Set before any route is made so that code reading RoutesTransferTarget during
            // MakeRoutes sees the target. The finally clears it even if MakeRoutes throws.
            RoutesTransferTarget = GetAddress(newDevice).HostID;
            try {
                foreach (var routeSpec in routeSpecifiers) {

                    var results = __routingContext.RoutingServer.MakeRoutes(routeSpec);
                    // Only the first failing result of a spec reaches the handler. Without a
                    // handler, failed specs are skipped and the loop goes on.
                    if (results.Any(result => result != OperationSucceeded) && __conflictHandler != null) {
                        /* Route spec can't be used to transfer route.  Give the implementing class a chance to compensate. */
                        __conflictHandler.HandleFailureToTransferRoute(routeSpec, results.First(result => result != OperationSucceeded), newDevice);
                    }
                }
            }
            finally {
                /* Done with the HINT */
                RoutesTransferTarget = null;
            }
        }

        void TransferDevice(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            // With no old device there are no routes or settings to carry over.
            if (oldDevice == null)
                return;

            AddressedRoutesSpecifier[] subscriptions = null;
            // With no new device, the old device's routes are still unmade but nothing is
            // recreated.
            if (newDevice != null) {
                subscriptions = SpecifyTransferRoutes( oldDevice, newDevice);
                TransferSettings( oldDevice, newDevice);
            }
            // Specs are captured before the old routes are unmade and applied only afterwards, so
            // the new routes are made once the old device's routes in the domain are gone.
            UnmakeRoutes(oldDevice);
            if (subscriptions != null)
                ApplyTransferRoutes( subscriptions, newDevice);
        }

        void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);
            
            var transferSettings = oldDevice.Settings;
            if (transferSettings == null)
                return;

            // The name is cleared on the settings taken from the old device before they reach the
            // new one.
            transferSettings.Name = null;

            // ApplySettings is called with 0 as its first argument. A false result is passed to
            // the optional conflict handler.
            if (newDevice.ApplySettings(0, transferSettings))
                return;

            __conflictHandler?.HandleFailureToTransferSettings(transferSettings, newDevice);
        }

        void UnmakeRoutes(DanteDeviceDriver oldDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            __localRouteUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(oldDevice));
        }

        /// <summary>
        /// OldDevice or Device may be null, and TransferDevice handles both cases.
        /// </summary>
        void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            TransferDevice(e.OldDevice, e.Device);
        }
    }
}
