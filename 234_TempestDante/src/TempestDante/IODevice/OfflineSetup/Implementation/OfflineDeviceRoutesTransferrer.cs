/*
 * Moves an offline configuration's routes and settings when a ConfigurationUpdated event reports a
 * new device for it. The templated routes from the old device's address to the new one are
 * specified first, the old device's settings are applied to the new device, all of the old
 * device's routes are removed, and then the specified routes are made. While routes are made,
 * RoutesTransferTarget holds the new device's HostID, and each change of it raises
 * RoutesTransferTargetChanged. Route and settings failures go to the optional conflict handler,
 * and route-removal failures go to the status bar as warnings.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITransfersRoutesUponReassignment))]
    internal sealed class OfflineDeviceRoutesTransferrer : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        #region State

        private readonly Router _router;
        private readonly LocalClientRoutesUnmaker _routesRemover;
        /// <summary>
        /// Imported with AllowDefault, so this is null when no handler is exported, and every use
        /// checks for that.
        /// </summary>
        private readonly IHandlesAssignmentConflicts _failureLogger;
        /// <summary>
        /// Holds a value only while TransferRoutes is running; otherwise it is null.
        /// </summary>
        private HostID? _routesTransferTarget;

        #endregion // State

        #region Constructor

        [ImportingConstructor]
        private OfflineDeviceRoutesTransferrer(IConfiguresOfflineDevices offlineDeviceSetup,
                                          Router router,
                                          LocalClientRoutesUnmaker routesRemover,
                                          [Import(AllowDefault = true)] IHandlesAssignmentConflicts failureLogger)
        {
            _router = router;
            _routesRemover = routesRemover;
            _failureLogger = failureLogger;

            offlineDeviceSetup.ConfigurationUpdated += OnConfigurationUpdated;
        }

        #endregion // Constructor

        #region Private Static Data

        /// <summary>
        /// Every specification uses this one behaviour: failures disconnect, default replace mode,
        /// and no failure status shown.
        /// </summary>
        private static readonly RoutingBehaviour RoutingBehaviour = new RoutingBehaviour(FailurePolicy.Disconnect, ReplaceMode.Default, showFailureStatus: false);

        #endregion // Private Static Data

        #region ITransfersRoutesUponReassignment Implementation

        public HostID? RoutesTransferTarget
        {
            get { return _routesTransferTarget; }
            private set
            {
                // Nullable equality compares both presence and value, so setting null when already
                // null, or the same HostID again, raises no event.
                if (_routesTransferTarget == value) { return; }
                _routesTransferTarget = value;
                OnRoutesTransferTargetChanged();
            }
        }

        public event EventHandler RoutesTransferTargetChanged;

        #endregion // ITransfersRoutesUponReassignment Implementation

        #region Private Methods

        private void OnRoutesTransferTargetChanged()
        {
            RoutesTransferTargetChanged?.Invoke(this, EventArgs.Empty);
        }

        private static Address GetAddress(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null);
            return danteDeviceDriver.NetHost.Address;
        }

        private AddressedRoutesSpecifier[] SpecifyRoutesToTransfer(DanteDeviceDriver origDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(origDevice != null);
            PriroraAssert.Assert((newDevice != null));

            // The local client id is passed as both the first and last argument, and the old and
            // new addresses give the source and target of the templated routes.
            return _router.SpecifyTemplatedRoutes(NetManager.Instance.LocalId,
                GetAddress(origDevice),
                GetAddress(newDevice),
                RoutingBehaviour,
                NetManager.Instance.LocalId);
        }

        private void TransferRoutes(AddressedRoutesSpecifier[] routes, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(routes != null);
            PriroraAssert.Assert(newDevice != null);

            // The target is set before any route is made and cleared in the finally block, so it
            // returns to null even if MakeRoutes throws; each transfer therefore raises the
            // changed event twice.
            RoutesTransferTarget = GetAddress(newDevice).HostID;
            try
            {
                foreach (var route in routes)
                {
                    var result = _router.RoutingServer.MakeRoutes(route);
                    // Only the first non-success result of a specifier is reported; with no
                    // handler, failures are passed over and the loop goes on to the next
                    // specifier.
                    if (result.Any(r => r != Result.Success) && _failureLogger != null)
                    {
                        _failureLogger.HandleFailureToTransferRoute(route, result.First(r => r != Result.Success), newDevice);
                    }
                }
            }
            finally
            {
                RoutesTransferTarget = null;
            }
        }

        private void TransferConfiguration(DanteDeviceDriver origDevice, DanteDeviceDriver newDevice)
        {
            // With no old device there is nothing to transfer from, so neither removal nor
            // transfer happens.
            if (origDevice == null) { return;  }

            AddressedRoutesSpecifier[] routes = null;
            // When the new device is null, the old device's routes are still removed below but
            // nothing is specified or made.
            if (newDevice != null)
            {
                // This runs before RemoveAllRoutes, so the specification is taken while the old
                // device's routes are still in place.
                routes = SpecifyRoutesToTransfer(origDevice, newDevice);
                UpdateOtherSettings(origDevice, newDevice);
            }

            RemoveAllRoutes(origDevice);
            if(routes != null)
            {
                TransferRoutes(routes, newDevice);
            }

        }

        private void UpdateOtherSettings(DanteDeviceDriver origDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(origDevice != null);
            PriroraAssert.Assert(newDevice != null);

            var newSettings = origDevice.Settings;
            // A device without settings skips the settings transfer; route transfer is unaffected.
            if (newSettings == null)
            {
                return;
            }

            //Set this copy's network name to null to force a network data gathering of the new device's settings.
            newSettings.Name = null;
            // A false result from ApplySettings counts as failure and is reported only if a
            // handler was imported.
            if ((!newDevice.ApplySettings(expectedAudioFormat: 0, settings: newSettings)) && (_failureLogger != null))
            {
                _failureLogger.HandleFailureToTransferSettings(newSettings, newDevice);
            }
        }

        private void RemoveAllRoutes(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null);

            // Removal is limited to the domain of the old device's address, and each failure
            // message goes to OutputRouteRemovalFailureMessage.
            _routesRemover.UnmakeAllRoutesWithinDomain(GetAddress(danteDeviceDriver), OutputRouteRemovalFailureMessage);
        }

        #endregion // Private Methods

        #region Private Event Handlers

        /// <summary>
        /// Called in response to an offline device going online; transfers routes (or streams) from the offline device to an online device, 
        /// and transfers other configuration information between them.
        /// </summary>
        /// <param name="sender">The instance that raised the event.</param>
        /// <param name="eventArgs">Event arguments containing the affected devices.</param>
        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs eventArgs)
        {
            // The old device is the configuration's previous device and Device is the one it now
            // refers to.
            TransferConfiguration(eventArgs.OldDevice, eventArgs.Device);
        }

        #region Private Static Event Handlers

        private static void OutputRouteRemovalFailureMessage(string failureMessage)
        {
            // Failures are shown as warnings only; they do not stop the transfer that follows.
            StatusBar.SendMessage(new WarningMsgEventArgs(failureMessage));
        }

        #endregion // Private Static Event Handlers

        #endregion // Private Event Handlers
    }
}
