/*
 * Moves routes and settings from a device to the one replacing it when an offline configuration is
 * updated. ReassignDevice first specifies templated routes from the old device to the new one and
 * copies the settings. It then unmakes every route of the old device and makes the specified
 * routes. While those routes are made, RoutesTransferTarget holds the new device's host ID, which
 * AssemblyLayoutToolbarProvider reads to block automatic local ownership of that host. Failures go
 * to the conflict handler, which may be absent.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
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

    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITransfersRoutesUponReassignment))]
    internal sealed class SolutionDictionaryToolbarProvider : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// Abort failure policy with replace mode off, shared by every transfer.
        /// </summary>
        private static readonly RoutingBehaviour TransferBehaviour = new RoutingBehaviour(
                FailurePolicy.Abort,
                ReplaceMode.Off,
                false);

        private readonly Router router;
        private readonly LocalClientRoutesUnmaker routesUnmaker;
        private readonly IHandlesAssignmentConflicts conflictHandler;
        /// <summary>
        /// Non-null only while TransferRoutes runs.
        /// </summary>
        private HostID? routesTransferTarget;

        [ImportingConstructor]
        private SolutionDictionaryToolbarProvider(
                IConfiguresOfflineDevices offlineDevices,
                Router router,
                LocalClientRoutesUnmaker routesUnmaker,
                [Import(AllowDefault = true)] IHandlesAssignmentConflicts conflictHandler)
        {
            this.router = router;
            this.routesUnmaker = routesUnmaker;
            this.conflictHandler = conflictHandler;

            offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
        }

        public event EventHandler RoutesTransferTargetChanged;

        public HostID? RoutesTransferTarget
        {
            get
            {
                return routesTransferTarget;
            }

            // Raises RoutesTransferTargetChanged only when the value actually changes, so setting
            // the same target twice notifies once.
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

        private void OnRoutesTransferTargetChanged()
        {
            RoutesTransferTargetChanged?.Invoke(this, EventArgs.Empty);
        }

        private static Address GetAddress(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            return device.NetHost.Address;
        }

        private AddressedRoutesSpecifier[] SpecifyTransferRoutes(
                DanteDeviceDriver oldDevice,
                DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            return router.SpecifyTemplatedRoutes(
                    NetManager.Instance.LocalId,
                    GetAddress(oldDevice),
                    GetAddress(newDevice),
                    TransferBehaviour,
                    NetManager.Instance.LocalId);
        }

        private void TransferRoutes(
                AddressedRoutesSpecifier[] specifiers,
                DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(specifiers != null);
            PriroraAssert.Assert(newDevice != null);

            // The target is set before any route is made and reset in finally, so an exception
            // from MakeRoutes still clears it and raises the change event again.
            RoutesTransferTarget = GetAddress(newDevice).HostID;

            try
            {
                foreach (var specifier in specifiers)
                {
                    var results = router.RoutingServer.MakeRoutes(specifier);

                    // NoDeviceFound results are ignored. Otherwise the handler receives only the
                    // first such result, once per specifier.
                    if (results.Any(result => result != Result.NoDeviceFound))
                    {
                        conflictHandler?.HandleFailureToTransferRoute(
                                specifier,
                                results.First(result => result != Result.NoDeviceFound),
                                newDevice);
                    }
                }
            }
            finally
            {
                RoutesTransferTarget = null;
            }
        }

        private void ReassignDevice(
                DanteDeviceDriver oldDevice,
                DanteDeviceDriver newDevice)
        {
            // With no old device there is nothing to transfer or unmake. With no new device, the
            // old device's routes are only unmade.
            if (oldDevice == null)
            {
                return;
            }

            var templatedRoutes = default(AddressedRoutesSpecifier[]);

            if (newDevice != null)
            {
                // The specifiers are built before the old routes are unmade below, while those
                // routes still exist, and the new routes are made only after that.
                templatedRoutes = SpecifyTransferRoutes(oldDevice, newDevice);
                TransferSettings(oldDevice, newDevice);
            }

            UnmakeRoutes(oldDevice);

            if (templatedRoutes != null)
            {
                TransferRoutes(templatedRoutes, newDevice);
            }
        }

        private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            var deviceSettings = oldDevice.Settings;

            if (deviceSettings == null)
            {
                return;
            }

            // Clears the name so the old device's name is not passed on with the other settings.
            // If the new device rejects the settings, the conflict handler is told.
            deviceSettings.Name = null;
            if (!newDevice.ApplySettings(DeviceOrigin.Local, deviceSettings))
            {
                conflictHandler?.HandleFailureToTransferSettings(deviceSettings, newDevice);
            }
        }

        private void UnmakeRoutes(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            // Each message from the unmaker is shown on the status bar as a warning.
            routesUnmaker.UnmakeAllRoutesWithinDomain(
                    GetAddress(device),
                    message => StatusBar.SendMessage(
                            new WarningMsgEventArgs(message)));
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            ReassignDevice(e.OldDevice, e.Device);
        }
    }
}
