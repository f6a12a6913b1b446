/*
 * Wires offline device configurations into grouping, route transfer and driver construction when a
 * configured device is added, updated or deleted. OfflineDeviceDriverFactory builds or reuses
 * drivers by running the builder on the driver operation queue and waiting for it. On an update,
 * ReassignmentRoutesTransferrer moves the old device's settings and routes to the new device.
 * While that transfer runs, RoutesTransferTarget holds the new host, and
 * PluginLoaderPartitionOptions reads it to hold back automatic local ownership for that host.
 * OfflineDeviceConfiguration ties a uid to one linked driver and reports changes in its browsed
 * state.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Holds back automatic local ownership for addresses on the host that routes are currently
    /// being transferred to; the ownership state argument plays no part in the decision.
    /// </summary>
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class PluginLoaderPartitionOptions:IInhibitsAutomaticLocalOwnership
    {
        private readonly ITransfersRoutesUponReassignment routeTransfer;

        [ImportingConstructor]
        private PluginLoaderPartitionOptions(ITransfersRoutesUponReassignment routeTransfer)
        {
            this.routeTransfer = routeTransfer;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
        {
            // The target is only set while ReassignmentRoutesTransferrer.TransferRoutes is making
            // routes, so outside that window this always returns false.
            var transferTarget = this.routeTransfer.RoutesTransferTarget;
            return transferTarget != null && transferTarget.Value == address.HostID;
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class OfflineDeviceGroupAssigner:IOfflineSetupInitComponent
    {
        /// <summary>
        /// Configured offline devices are grouped as loaded, and devices whose configuration is
        /// removed or replaced go back to the detected group.
        /// </summary>
        private const DeviceOrigin OFFLINE_ORIGIN = DeviceOrigin.Loaded;

        private const DeviceOrigin ONLINE_ORIGIN = DeviceOrigin.Detected;

        private readonly DomainsManager domainsManager;

        /// <summary>
        /// Subscribes to the configurator's add, update and delete events for the lifetime of this
        /// shared part; nothing unsubscribes them.
        /// </summary>
        [ImportingConstructor]
        private OfflineDeviceGroupAssigner(IConfiguresOfflineDevices configurator)
        {
            this.domainsManager = CoreComponentsImporter.DomainsManager;
            configurator.ConfigurationAdded += this.OnConfigurationAdded;
            configurator.ConfigurationUpdated += this.OnConfigurationUpdated;
            configurator.ConfigurationDeleted += this.OnConfigurationDeleted;
        }

        private void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
        {
            // Events may carry no device, for example an update with no previous device, and those
            // sides are simply skipped.
            if (device == null)
            {
                return;
            }

            this.domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(origin));
        }

        private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            this.AssignToGroup(e.Device, OFFLINE_ORIGIN);
        }

        /// <summary>
        /// The replaced device is returned to the detected group before the new one is put into the
        /// loaded group, so each address ends in exactly one of the two groups.
        /// </summary>
        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            this.AssignToGroup(e.OldDevice, ONLINE_ORIGIN);
            this.AssignToGroup(e.Device, OFFLINE_ORIGIN);
        }

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            this.AssignToGroup(e.Device, ONLINE_ORIGIN);
        }
    }

    /// <summary>
    /// Creates the drivers that stand for offline devices, either from stored settings or from a
    /// classification with a generated unique name.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDeviceDriverFactory
    {
        private readonly OfflineDeviceDriversBuilder driversBuilder;

        [ImportingConstructor]
        private OfflineDeviceDriverFactory(OfflineDeviceDriversBuilder driversBuilder)
        {
            this.driversBuilder = driversBuilder;
        }

        /// <summary>
        /// Reuses a driver already known to DeviceDriverLookup for these settings and pushes the
        /// settings onto it; only when none is found is a new driver built.
        /// </summary>
        public DanteDeviceDriver GetOrBuildDeviceDriver(DeviceSettings settings)
        {
            PriroraAssert.Assert(settings != null, "deviceSettings != null");

            var existingDriver = DeviceDriverLookup.Instance.GetDeviceDriver(settings);
            if (existingDriver != null)
            {
                existingDriver.ApplySettings(0, settings);
                return existingDriver;
            }

            return this.BuildDriver(settings);
        }

        /// <summary>
        /// Unlike GetOrBuildDeviceDriver, this never looks for an existing driver and always builds
        /// a new one.
        /// </summary>
        public DanteDeviceDriver BuildDeviceDriver(DeviceSettings settings)
        {
            PriroraAssert.Assert(settings != null, "deviceSettings != null");
            return this.BuildDriver(settings);
        }

        /// <summary>
        /// A name is generated first, so a classification whose DefaultName is "Box" with "Box-1"
        /// already in use produces "Box-2".
        /// </summary>
        public DanteDeviceDriver BuildDeviceDriver(Classification classification, Capabilities capabilities = null)
        {
            var name = GenerateUniqueName(classification);

            DeviceSettings settings;
            // The Dante-specific settings type is used only when capabilities are supplied;
            // otherwise plain DeviceSettings carry just the classification and name.
            if (capabilities != null)
            {
                settings = new DanteDeviceSettings
                                         {
                                             Classification = classification,
                                             Name = name,
                                             Capabilities = capabilities
                                         };
            }
            else
            {
                settings = new DeviceSettings
                                         {
                                             Classification = classification,
                                             Name = name
                                         };
            }

            return this.BuildDriver(settings);
        }

        /// <summary>
        /// Runs the builder on the driver operation queue and blocks the caller until it finishes
        /// or 10000 ms pass, then throws TimeoutException in the latter case.
        /// </summary>
        private DanteDeviceDriver BuildDriver(DeviceSettings settings)
        {
            var deviceDriver = default(DanteDeviceDriver);
            var errorMessage = default(string);
            // The lambda captures these locals, so the builder's result and error message reach
            // this thread through them once the event is signalled.
            var builtEvent = new System.Threading.AutoResetEvent(false);
            var waitFinished = false;

            DriverOperationQueue.Instance.EnqueueAction(
                () =>
                {
                    deviceDriver = this.driversBuilder.BuildDeviceDriverFromSettings(settings, out errorMessage);
                    // Taking the same lock as the finally block and checking waitFinished stops a
                    // build that completes after the timeout from calling Set on an event that has
                    // already been disposed.
                    lock (builtEvent)
                    {
                        if (!waitFinished)
                        {
                            builtEvent.Set();
                        }
                    }
                });
            bool built;
            try
            {
                built = builtEvent.WaitOne(10000);
            }
            finally
            {
                // Marking the wait as finished and disposing under the lock makes the two threads
                // agree on whether the event still exists.
                lock (builtEvent)
                {
                    waitFinished = true;
                    builtEvent.Dispose();
                }
            }

            if (!built)
            {
                throw new System.TimeoutException("Timed out building a DanteDeviceDriver from " + settings);
            }

            // A null driver with an empty error message returns null without any status bar
            // message; a builder error is reported with the device name and classification.
            if (deviceDriver == null && !string.IsNullOrEmpty(errorMessage))
            {
                StatusBar.SendErrorMessage(new ErrorMsgEventArgs(string.Format("Unable to build Stagebox Driver '{0}' ({1}): {2}", settings.Name, settings.Classification, errorMessage)));
            }

            return deviceDriver;
        }

        /// <summary>
        /// Tries "&lt;DefaultName&gt;-1", "&lt;DefaultName&gt;-2" and so on, returning the first
        /// name not used by any device in DeviceDriverLookup.
        /// </summary>
        private string GenerateUniqueName(Classification classification)
        {
            PriroraAssert.Assert(classification != null, "danteDeviceClassification != null");

            // Existing names are taken once up front, so a device added while the search runs is
            // not seen.
            var existingNames = DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).ToArray();

            const int FIRST_SUFFIX = 1;
            // Range is lazy, so First stops at the first free suffix; a start of 1 with count
            // int.MaxValue ends exactly at int.MaxValue, which Range allows.
            const int SUFFIX_COUNT = int.MaxValue;

            var prefix = classification.DefaultName + "-";

            string BuildName(int suffix)
            {
                return prefix + suffix;
            }

            bool IsUnused(string candidate)
            {
                return !existingNames.Contains(candidate);
            }

            return Enumerable.Range(FIRST_SUFFIX, SUFFIX_COUNT).Select(BuildName).First(IsUnused);
        }
    }

    /// <summary>
    /// When a configuration is updated, copies the old device's settings to the new device, removes
    /// the old device's routes and recreates them on the new device.
    /// </summary>
    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITransfersRoutesUponReassignment))]
    internal sealed class ReassignmentRoutesTransferrer:IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// With FailurePolicy.Abort and ReplaceMode.None, the templated routes are made under these
        /// fixed rules for every transfer.
        /// </summary>
        private static readonly RoutingBehaviour BEHAVIOUR = new RoutingBehaviour(FailurePolicy.Abort, ReplaceMode.None, false);
        private readonly Router router;
        private readonly LocalClientRoutesUnmaker routesUnmaker;
        private readonly IHandlesAssignmentConflicts conflictHandler;
        /// <summary>
        /// Non-null only while TransferRoutes is running; PluginLoaderPartitionOptions reads it
        /// through RoutesTransferTarget.
        /// </summary>
        private HostID? routesTransferTarget;

        /// <summary>
        /// The conflict handler is an optional import, so it may be null, and then failed route or
        /// settings transfers are passed over silently.
        /// </summary>
        [ImportingConstructor]
        private ReassignmentRoutesTransferrer(IConfiguresOfflineDevices configurator, Router router, LocalClientRoutesUnmaker routesUnmaker, [Import(AllowDefault = true)] IHandlesAssignmentConflicts conflictHandler)
        {
            this.router = router;
            this.routesUnmaker = routesUnmaker;
            this.conflictHandler = conflictHandler;
            configurator.ConfigurationUpdated += this.OnConfigurationUpdated;
        }

        public HostID? RoutesTransferTarget
        {
            get
            {
                return this.routesTransferTarget;
            }

            private set
            {
                // The change event fires only on a real change, so repeated null assignments raise
                // nothing.
                if (this.routesTransferTarget == value)
                {
                    return;
                }

                this.routesTransferTarget = value;
                this.OnRoutesTransferTargetChanged();
            }
        }

        public event EventHandler RoutesTransferTargetChanged;

        private void OnRoutesTransferTargetChanged()
        {
            this.RoutesTransferTargetChanged?.Invoke(this, EventArgs.Empty);
        }

        private static Address GetAddress(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);
            return device.NetHost.Address;
        }

        /// <summary>
        /// Builds route specifiers that take the old device's address as the template and the new
        /// device's address as the destination, both on behalf of the local node.
        /// </summary>
        private AddressedRoutesSpecifier[] SpecifyTransferRoutes(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            return this.router.SpecifyTemplatedRoutes(NetManager.Instance.LocalId, GetAddress(oldDevice), GetAddress(newDevice), BEHAVIOUR, NetManager.Instance.LocalId);
        }

        /// <summary>
        /// Sets the transfer target for the whole loop and clears it in finally, so even if
        /// MakeRoutes throws, automatic ownership is not held back for that host afterwards.
        /// </summary>
        private void TransferRoutes(AddressedRoutesSpecifier[] routesSpecifiers, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(routesSpecifiers != null);
            PriroraAssert.Assert(newDevice != null);

            this.RoutesTransferTarget = GetAddress(newDevice).HostID;
            try
            {
                foreach (var routesSpecifier in routesSpecifiers)
                {
                    var results = this.router.RoutingServer.MakeRoutes(routesSpecifier);
                    // Only the first non-Ok result of a specifier is handed to the conflict
                    // handler, once per specifier.
                    if (results.Any(result => result != Result.Ok) && this.conflictHandler != null)
                    {
                        this.conflictHandler.HandleFailureToTransferRoute(routesSpecifier, results.First(result => result != Result.Ok), newDevice);
                    }
                }
            }
            finally
            {
                this.RoutesTransferTarget = null;
            }
        }

        /// <summary>
        /// The specifiers are computed first, while the old device's routes are still in place, and
        /// applied only after UnmakeRoutes has removed them. With no new device, the old device's
        /// routes are just removed.
        /// </summary>
        private void ReassignDevice(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            if (oldDevice == null)
            {
                return;
            }

            var routesSpecifiers = default(AddressedRoutesSpecifier[]);
            if (newDevice != null)
            {
                routesSpecifiers = this.SpecifyTransferRoutes(oldDevice, newDevice);
                this.TransferSettings(oldDevice, newDevice);
            }

            this.UnmakeRoutes(oldDevice);

            if (routesSpecifiers != null)
            {
                this.TransferRoutes(routesSpecifiers, newDevice);
            }
        }

        /// <summary>
        /// Settings missing on the old device leave the new device untouched.
        /// </summary>
        private void TransferSettings(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            PriroraAssert.Assert(oldDevice != null);
            PriroraAssert.Assert(newDevice != null);

            var deviceSettings = oldDevice.Settings;

            if (deviceSettings == null)
            {
                return;
            }

            // The name is cleared so the old device's name is not passed along with the rest of
            // its settings.
            deviceSettings.Name = null;

            if (!newDevice.ApplySettings(0, deviceSettings) && this.conflictHandler != null)
            {
                this.conflictHandler.HandleFailureToTransferSettings(deviceSettings, newDevice);
            }
        }

        private void UnmakeRoutes(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);
            // Each warning from unmaking the routes goes to the status bar rather than stopping
            // the call.
            this.routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device), message => StatusBar.SendMessage(new WarningMsgEventArgs(message)));
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            this.ReassignDevice(e.OldDevice, e.Device);
        }
    }

    /// <summary>
    /// Both conflict callbacks are implemented as empty methods, so derived handlers that do not
    /// replace them ignore every conflict.
    /// </summary>
    internal abstract class AssignmentConflictHandlerBase:IHandlesAssignmentConflicts
    {
        protected AssignmentConflictHandlerBase()
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routesSpecifier, Result result, DanteDeviceDriver device)
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
        {
        }
    }

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineSetupBootstrapComponent:InitComponentImporter<IOfflineSetupInitComponent>,IServerBootstrapComponent
    {
        /// <summary>
        /// Construction is traced as soon as the composition container creates this shared part.
        /// </summary>
        [ImportingConstructor]
        private OfflineSetupBootstrapComponent()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            ((IServerBootstrapComponent)this).TraceConstructionExtension();
        }
    }

    /// <summary>
    /// Links one offline configuration, identified by a ushort uid, to a live driver, and records
    /// whether any driver it was linked to has ever been browsed on the network.
    /// </summary>
    internal sealed class OfflineDeviceConfiguration:IDisposable, ISpecifiesOfflineDevice
    {
        private readonly ushort uid;
        private readonly DeviceLink deviceLink;
        private DanteDeviceDriver linkedDevice;
        /// <summary>
        /// Once true, this only goes back to false through an explicit value passed to
        /// SetLinkedDevice, as Dispose does.
        /// </summary>
        private bool wasEverNetworked;

        /// <summary>
        /// The DeviceLink is built from the first device and then used to check that device, so a
        /// device the link rejects throws ArgumentException before any event subscription is made.
        /// </summary>
        public OfflineDeviceConfiguration(ushort uid, DanteDeviceDriver device, bool? wasEverNetworked = null)
        {
            this.uid = uid;

            this.deviceLink = new DeviceLink(device);
            if (!this.deviceLink.DeviceIsContractuallyValid(device))
            {
                throw new ArgumentException("Device can not be linked", "device");
            }

            this.SetLinkedDevice(device, wasEverNetworked);
        }

        public ushort Uid
        {
            get
            {
                return this.uid;
            }
        }

        public IDeviceLink DeviceLink
        {
            get
            {
                return this.deviceLink;
            }
        }

        /// <summary>
        /// Builds a new OfflineDeviceSettings object on every read from the linked driver's current
        /// settings.
        /// </summary>
        public OfflineDeviceSettings Settings
        {
            get
            {
                return new OfflineDeviceSettings(this.LinkedDeviceSettings, this.WasEverNetworked);
            }
        }

        private DeviceSettings LinkedDeviceSettings
        {
            get
            {
                return this.LinkedDevice.Settings;
            }
        }

        public DanteDeviceDriver LinkedDevice
        {
            get
            {
                return this.linkedDevice;
            }
        }

        /// <summary>
        /// Networked means a driver is linked and has been browsed; an unlinked configuration is
        /// never networked.
        /// </summary>
        public bool IsNetworked
        {
            get
            {
                var device = this.LinkedDevice;
                return device != null && device.HasBeenBrowsed;
            }
        }

        public bool WasEverNetworked
        {
            get
            {
                return this.wasEverNetworked;
            }
        }

        /// <summary>
        /// Moves the browsed-state subscription from the old driver to the new one and refreshes
        /// the link's resolution data for the new driver.
        /// </summary>
        private void SetLinkedDevice(DanteDeviceDriver device, bool? wasEverNetworked)
        {
            // Relinking the same driver does nothing, which also prevents a second subscription to
            // its event.
            if (this.linkedDevice == device)
            {
                return;
            }

            var wasBrowsed = false;
            bool isBrowsed;

            var oldDriver = this.linkedDevice;
            if (oldDriver != null)
            {
                oldDriver.HasBeenBrowsedChanged -= this.OnHasBeenBrowsedChanged;
                wasBrowsed = oldDriver.HasBeenBrowsed;
            }

            this.linkedDevice = device;

            // An explicit wasEverNetworked value replaces the stored flag; null keeps the stored
            // flag and only ORs in the new driver's browsed state.
            if (wasEverNetworked != null)
            {
                this.wasEverNetworked = wasEverNetworked.Value;
            }

            if (this.linkedDevice != null)
            {
                if (wasEverNetworked == null)
                {
                    this.wasEverNetworked = this.wasEverNetworked || this.linkedDevice.HasBeenBrowsed;
                }

                isBrowsed = this.linkedDevice.HasBeenBrowsed;
                this.linkedDevice.HasBeenBrowsedChanged += this.OnHasBeenBrowsedChanged;
                this.deviceLink.UpdateResolutionData(this.linkedDevice);
            }
            else
            {
                isBrowsed = false;
            }

            // IsNetworkedChanged fires only if the browsed state differs between the old and new
            // driver, for example a browsed driver replaced by an unbrowsed one.
            if (wasBrowsed != isBrowsed)
            {
                this.OnIsNetworkedChanged();
            }
        }

        /// <summary>
        /// Returns false without change when the driver is already linked or fails the link's
        /// contract check; otherwise relinks and returns true.
        /// </summary>
        public bool ChangeCommand(DanteDeviceDriver device, bool? wasEverNetworked = null)
        {
            if (this.LinkedDevice.Equals(device) || !this.deviceLink.DeviceIsContractuallyValid(device))
            {
                return false;
            }

            this.SetLinkedDevice(device, wasEverNetworked);

            return true;
        }

        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        private void OnIsNetworkedChanged()
        {
            var handler = this.IsNetworkedChanged;
            handler?.Invoke(this, new ConfigurationEventArgs(this.Uid, this.LinkedDevice));
        }

        /// <summary>
        /// A browsed change on the linked driver latches wasEverNetworked to true and always
        /// notifies listeners, whichever way the state moved.
        /// </summary>
        private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            var device = sender as DanteDeviceDriver;
            if (device != null)
            {
                this.wasEverNetworked |= device.HasBeenBrowsed;
            }

            this.OnIsNetworkedChanged();
        }

        public override string ToString()
        {
            return string.Format("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", this.Uid, this.LinkedDevice);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Listeners are dropped before unlinking, so unlinking a browsed driver raises no
                // final IsNetworkedChanged, and wasEverNetworked is reset to false.
                this.IsNetworkedChanged = null;
                this.SetLinkedDevice(null, false);
            }
        }
    }
}
