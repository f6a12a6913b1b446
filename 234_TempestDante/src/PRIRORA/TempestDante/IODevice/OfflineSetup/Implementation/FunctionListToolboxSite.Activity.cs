/*
 * Reacts to ConfigurationUpdated by moving an offline configuration's routes and settings from its
 * old Dante device to the new one. OnConfigurationUpdated calls ReassignDevice, which builds
 * templated route specifiers from the old address to the new one and copies the old settings. It
 * then unmakes every route of the old device and finally makes the specified routes on the new
 * device. While those routes are being made, RoutesTransferTarget holds the new device's host ID
 * and listeners are told of each change. Failures to copy settings or make routes go to the
 * optional conflict handler.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IOfflineSetupInitComponent))]
    [Export(typeof(ITransfersRoutesUponReassignment))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FunctionListToolboxSite : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// Built once and shared by every transfer: each transfer uses undo-on-failure and replaces
        /// existing routes.
        /// </summary>
        private static readonly RoutingBehaviour TransferRoutingBehaviour =
            new RoutingBehaviour(FailurePolicy.UndoOnFailure, ReplaceMode.ReplaceExisting, true);

        private readonly Router router;
        private readonly LocalClientRoutesUnmaker routesUnmaker;
        /// <summary>
        /// Imported with AllowDefault, so it may be null; each use checks for null, and without a
        /// handler transfer failures go unreported.
        /// </summary>
        private readonly IHandlesAssignmentConflicts conflictHandler;

        #region private fields

        /// <summary>
        /// Non-null only while MakeTransferredRoutes runs; the finally block there resets it to
        /// null.
        /// </summary>
        private HostID? routesTransferTarget;
        private EventHandler routesTransferTargetChanged;

        #endregion

        [ImportingConstructor]
        private FunctionListToolboxSite(IConfiguresOfflineDevices offlineDevices,
                                        Router router,
                                        LocalClientRoutesUnmaker routesUnmaker,
                                        [Import(AllowDefault = true)] IHandlesAssignmentConflicts conflictHandler)
        {
            this.router = router;
            this.routesUnmaker = routesUnmaker;
            this.conflictHandler = conflictHandler;
            // The subscription is made in the constructor and nothing in this class removes it, so
            // this shared part keeps handling updates for as long as the configuration source
            // exists.
            offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
        }

        #region public events

        /// <summary>
        /// The add and remove accessors use a compare-exchange loop so that concurrent subscribers
        /// cannot overwrite each other. Each pass combines the delegate last read and stores the
        /// result only if the field still holds that delegate. Otherwise it retries with the
        /// delegate another thread stored.
        /// </summary>
        public event EventHandler RoutesTransferTargetChanged
        {
            add
            {
                EventHandler expected;
                EventHandler current = routesTransferTargetChanged;
                do
                {
                    expected = current;
                    EventHandler combined = expected + value;
                    current = System.Threading.Interlocked.CompareExchange(ref routesTransferTargetChanged, combined, expected);
                } while (current != expected);
            }

            remove
            {
                EventHandler expected;
                EventHandler current = routesTransferTargetChanged;
                do
                {
                    expected = current;
                    EventHandler reduced = expected - value;
                    current = System.Threading.Interlocked.CompareExchange(ref routesTransferTargetChanged, reduced, expected);
                } while (current != expected);
            }
        }

        #endregion

        #region public properties

        public HostID? RoutesTransferTarget
        {
            get
            {
                return routesTransferTarget;
            }

            private set
            {
                // Assigning the same value raises no event, so only real changes, such as null to
                // a host ID and back, notify listeners.
                if (routesTransferTarget == value)
                {
                    return;
                }

                routesTransferTarget = value;
                OnRoutesTransferTargetChanged();
            }
        }

        #endregion

        private void OnRoutesTransferTargetChanged()
        {
            // The field is copied to a local first so a concurrent removal between the null check
            // and the call cannot leave a null delegate to invoke.
            EventHandler handler = routesTransferTargetChanged;
            if (handler != null) handler(this, EventArgs.Empty);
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

            return router.SpecifyTemplatedRoutes(NetManager.Instance.LocalId,
                                                 GetAddress(oldDevice),
                                                 GetAddress(newDevice),
                                                 TransferRoutingBehaviour, NetManager.Instance.LocalId);
        }

        private void MakeTransferredRoutes(AddressedRoutesSpecifier[] routeSpecifiers, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(routeSpecifiers != null);
            PriroraAssert.Assert(newDevice != null);
            // Set before any route is made so listeners can see the target during the whole loop;
            // the finally block clears it even if MakeRoutes throws.
            RoutesTransferTarget = GetAddress(newDevice).HostID;
            try
            {
                foreach (var routeSpecifier in routeSpecifiers)
                {
                    var results = router.RoutingServer.MakeRoutes(routeSpecifier);
                    // Only the first non-success result of a specifier reaches the handler. The
                    // loop then goes on with the next specifier, so one failed specifier does not
                    // stop the rest.
                    if (results.Any(result => result != Result.Success) && conflictHandler != null)
                    {
                        conflictHandler.HandleFailureToTransferRoute(routeSpecifier, results.First(result => result != Result.Success), newDevice);
                    }
                }
            }
            finally
            {
                RoutesTransferTarget = null;
            }
        }

        private void ReassignDevice(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            // Without an old device there is nothing to transfer or unmake.
            if (oldDevice == null)
            {
                return;
            }
            AddressedRoutesSpecifier[] routeSpecifiers = null;

            // With no new device only the old routes are unmade. The specifiers stay null, so no
            // routes are made.
            if (newDevice != null)
            {
                // The specifiers are built from the old device's address before its routes are
                // unmade, and the routes are remade only after that unmaking.
                routeSpecifiers = SpecifyRoutesToTransfer(oldDevice, newDevice);
                TransferSettings(oldDevice, newDevice);
            }

            UnmakeAllRoutes(oldDevice);

            if (routeSpecifiers != null)
            {
                MakeTransferredRoutes(routeSpecifiers, newDevice);
            }
        }

        private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            var settings = oldDevice.Settings;
            // A device with no settings gets no settings transfer and no report to the conflict
            // handler.
            if (settings == null)
            {
                return;
            }

            // Name is cleared on the settings taken from the old device before they are applied,
            // so the old device's name is not part of what the new device receives.
            settings.Name = null;

            // A false result is reported to the conflict handler when there is one; otherwise the
            // failure is ignored.
            if (!newDevice.ApplySettings(0, settings))
            {
                if (conflictHandler != null)
                {
                    conflictHandler.HandleFailureToTransferSettings(settings, newDevice);
                }
            }
        }

        private void UnmakeAllRoutes(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            // Each message produced while unmaking the routes is shown on the status bar as a
            // warning.
            routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device), message => StatusBar.SendMessage(new WarningMsgEventArgs(message)));
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            ReassignDevice(e.OldDevice, e.Device);
        }
    }
}
