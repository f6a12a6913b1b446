/*
 * Moves routes and device settings from one device driver to another when the offline device
 * registry reports that a configuration now points at a different device. ReassignDevice captures
 * templated route specifiers for the old-to-new move, applies the old device's settings to the new
 * one, unmakes the old device's routes within the domain, and then makes the captured routes.
 * While those routes are being made, RoutesTransferTarget holds the new device's host ID, and
 * TransferTargetOwnershipInhibitor reads it. Failures go to an optional conflicts handler.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Templating;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///   Encapsulates the logic required to update routes when a device is reassigned.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Maintainability", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "MEF")]
    [Export (typeof (IOfflineSetupInitComponent))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (ITransfersRoutesUponReassignment))]
    internal sealed class RoutesTransferOnReassignment : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        [ImportingConstructor]
        private RoutesTransferOnReassignment
            (IConfiguresOfflineDevices offlineDeviceRegistry,
             IRoutingContext routingContext,
             LocalClientRoutesUnmaker localClientRoutesCleanup,
             [Import (AllowDefault = true)]IHandlesAssignmentConflicts conflictsResolver)
        {
            this.routingContext = routingContext;
            this.localClientRoutesCleanup = localClientRoutesCleanup;
            // Because of AllowDefault, the resolver is null when no part exports
            // IHandlesAssignmentConflicts, which is why every use of it checks for null first.
            this.conflictsResolver = conflictsResolver;

            offlineDeviceRegistry.ConfigurationUpdated += this.OnConfigurationUpdated;
        }

        #region ITransfersRoutesUponReassignment interface implementation

        public HostID? RoutesTransferTarget
        {
            get
            {
                return this.routesTransferTarget;
            }
            private set
            {
                // Setting the same value again raises no event, so listeners see only real
                // transitions, such as from null to a host ID and back.
                if (this.routesTransferTarget == value)
                {
                    return;
                }

                this.routesTransferTarget = value;
                this.OnRoutesTransferTargetChanged ();
            }
        }

        public event EventHandler RoutesTransferTargetChanged;

        #endregion

        private void OnRoutesTransferTargetChanged ()
        {
            this.RoutesTransferTargetChanged?.Invoke (this, EventArgs.Empty);
        }

        private PRIRORA.SolraLor.HostID LocalId
        {
            get
            {
                return this.routingContext.NetManager.LocalId;
            }
        }

        /// <summary>
        /// A single static instance is shared by every transfer and passed to
        /// SpecifyTemplatedRoutes for each old and new pair.
        /// </summary>
        private static readonly PRIRORA.RoutingEngine.RoutingBehaviour transferBehaviour = new PRIRORA.RoutingEngine.RoutingBehaviour (PRIRORA.RoutingEngine.FailurePolicy.Removal, false, false);

        private static PRIRORA.SolraLor.Address GetAddress (DanteDeviceDriver d)
        {
            PriroraAssert.Assert (d != null);
            return d.NetHost.Address;
        }

        private PRIRORA.RoutingEngine.AddressedRoutesSpecifier[] SpecifyTransferredRoutes (DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert (oldDevice != null);
            PriroraAssert.Assert (newDevice != null);
            return this.routingContext.SpecifyTemplatedRoutes (this.LocalId, GetAddress (oldDevice), GetAddress (newDevice),
                                                    RoutesTransferOnReassignment.transferBehaviour, this.LocalId);
        }

        private void TransferRoutes (PRIRORA.RoutingEngine.AddressedRoutesSpecifier[] availableRoutesSpecifiers, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert (availableRoutesSpecifiers != null);
            PriroraAssert.Assert (newDevice != null);

            // The target is set before the first MakeRoutes call and cleared in the finally block.
            // It stays visible for the whole batch and is reset even if making a route throws.
            this.RoutesTransferTarget = GetAddress (newDevice).HostID;
            try
            {
                foreach (AddressedRoutesSpecifier availableRoutesSpecifier in availableRoutesSpecifiers)
                {
                    Result[] results = this.routingContext.RoutingServer.MakeRoutes (availableRoutesSpecifier);

                    // TransferAndRemoteRuleDenied is this version's name for the success result
                    // (Result.Ok in the built copy), so it is tolerated. Any other result is
                    // reported, but only the first such result in the batch is passed on.
                    if (results.Any (result => result != Result.TransferAndRemoteRuleDenied) && (this.conflictsResolver != null))
                    {
                        this.conflictsResolver.HandleFailureToTransferRoute (availableRoutesSpecifier, results.First (result => result != Result.TransferAndRemoteRuleDenied), newDevice);
                    }
                }
            }
            finally
            {
                this.RoutesTransferTarget = null;
            }
        }

        private void ReassignDevice (DanteDeviceDriver initialDevice, DanteDeviceDriver finalDevice)
        {
            // An update with no previous device has nothing to move, so neither settings nor
            // routes are touched.
            if (initialDevice == null)
            {
                return;
            }

            // Stays null when there is no new device, and in that case the old device's routes are
            // only unmade.
            PRIRORA.RoutingEngine.AddressedRoutesSpecifier[] allowedRoutes = null;
            if (finalDevice != null)
            {
                // The specifiers are taken before UnmakeRoutes runs, while the old device's routes
                // still exist.
                allowedRoutes = this.SpecifyTransferredRoutes (initialDevice, finalDevice);
                this.TransferSettings (initialDevice, finalDevice);
            }

            this.UnmakeRoutes (initialDevice);
            if (allowedRoutes == null)
            {
                return;
            }

            // For example, with both devices present the specifiers are captured, the settings
            // applied and the old routes unmade, and then each specifier is made for the new
            // device.
            this.TransferRoutes (allowedRoutes, finalDevice);
        }

        private void TransferSettings (DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert (oldDevice != null);
            PriroraAssert.Assert (newDevice != null);

            PRIRORA.NetworkTypes.IODevice.DeviceSettings settingsCopy = oldDevice.Settings;
            if (settingsCopy == null)
            {
                return;
            }

            // Name is set to null on the settings object before it is applied to the new device. A
            // false return from ApplySettings is reported to the conflicts handler when one
            // exists.
            settingsCopy.Name = null;

            if (!newDevice.ApplySettings (0, settingsCopy) && (this.conflictsResolver != null))
            {
                this.conflictsResolver.HandleFailureToTransferSettings (settingsCopy, newDevice);
            }
        }

        private void UnmakeRoutes (DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert (danteDeviceDriver != null);
            this.localClientRoutesCleanup.UnmakeAllRoutesWithinDomain (GetAddress (danteDeviceDriver));
        }

        private void OnConfigurationUpdated (object sender, ConfigurationChangeEventArgs e)
        {
            this.ReassignDevice (e.OldDevice, e.Device);
        }

        private readonly IRoutingContext routingContext;
        private readonly LocalClientRoutesUnmaker localClientRoutesCleanup;
        private readonly IHandlesAssignmentConflicts conflictsResolver;
        private HostID? routesTransferTarget;
    }
}
