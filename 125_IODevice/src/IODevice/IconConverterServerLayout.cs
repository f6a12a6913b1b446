/*
 * Registers and adjusts two permissions for the device in the permissions manager of the store's
 * NetManager service: one from the local host's address to this device's address, and one from the
 * device's address to itself. ShowXmlFile registers the local host permission first and the self
 * permission only if that succeeded, and EditDrive adjusts them in the same order. The local host
 * permission grants Low levels when the device has the TxSignal flag and None otherwise, while the
 * self permission grants only a Low control level.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Domains.Services;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides support for a passive publication subscription.
    /// </summary>
    public sealed class IconConverterServerLayout : RegistryTreeServerLayout
    {
        #region Construction

        /// <summary>
        /// Instantiates a typed publication or subscription.
        /// </summary>
        /// <param name="device">The initial value of the <see cref="P:IODevice.RegistryTreeServerLayout.DeviceDriver" />.</param>
        public IconConverterServerLayout(DeviceOptionsServerLayout device)
            : base(device)
        {
        }

        #endregion

        #region Private Properties

        private static PermissionsManager GetPermissions(StoreTableServerLayout store)
        {
            return store.Services.DisconnectAspect<NetManager>().Permissions;
        }

        private static Host GetLocalHost(StoreTableServerLayout store)
        {
            var manager = store.Services.DisconnectAspect<NetManager>();

            var localAddress = new Address(manager.LocalID);

            // Precondition: the local domain must be a Host; any other domain type yields null
            // here.
            return manager.Domains.GetDomain(localAddress) as Host;
        }

        private TraceSource DeviceTrace
        {
            get { return DeviceDriver.Trace; }
        }

        #endregion

        #region Private Methods

        private Permission CreateLocalHostPermission(StoreTableServerLayout store)
        {
            var localAddress = GetLocalHost(store).Address;

            // For example, a device whose flags include TxSignal gets Low owner, priority and
            // control levels from the local host; one without it gets None for all three.
            return CleanAddin
                ? new Permission(localAddress, ExitActivator, OwnerLevel.Low, Priority.Low, ControlLevel.Low)
                : new Permission(localAddress, ExitActivator, OwnerLevel.None, Priority.None, ControlLevel.None);
        }

        private Permission CreateSelfPermission()
        {
            return new Permission(ExitActivator, ExitActivator, OwnerLevel.None, Priority.None, ControlLevel.Low);
        }

        /// <summary>
        /// Issues permission to have a user complete a service.
        /// </summary>
        public bool ShowXmlFile(StoreTableServerLayout store)
        {
            // The && stops after a failed local host registration, so the self permission is then
            // not registered.
            return Register(store, CreateLocalHostPermission(store)) &&
                   Register(store, CreateSelfPermission());
        }


        /// <summary>
        /// Adjusts the access to local and self allowning this application to regain control of a service.
        /// </summary>
        public bool EditDrive(StoreTableServerLayout store)
        {
            var permissions = GetPermissions(store);

            var result = permissions.Adjust(CreateLocalHostPermission(store));

            if (result != Result.Success)
            {
                DeviceTrace.TraceEvent(TraceEventType.Warning, 0, "Failed to adjust local host permission: {0}", result);

                return false;
            }

            // Reached only when the local host adjustment succeeded; a failure here is traced as a
            // warning, but the method still returns true.
            result = permissions.Adjust(CreateSelfPermission());

            if (result != Result.Success)
            {
                DeviceTrace.TraceEvent(TraceEventType.Warning, 0, "Failed to adjust self permission: {0}", result);
            }

            return true;
        }

        private bool Register(StoreTableServerLayout store,
            Permission permission)
        {
            var permissions = GetPermissions(store);

            var result = permissions.Register(permission);

            // Invalid priority or access counts as failure, while an overlap by self, local or
            // another party counts as success because the trace reports the permission as already
            // registered.
            switch (result)
            {
                case Result.InvalidPriority:
                case Result.InvalidAccess:
                    DeviceDriver.Trace.TraceEvent(
                        TraceEventType.Warning, 0, "Failed to register permission for {0}: {1}", DeviceDriver, result);

                    return false;

                case Result.OverlappedBySelf:
                case Result.OverlappedByLocal:
                case Result.OverlappedByOther:

                    DeviceDriver.Trace.TraceEvent(
                        TraceEventType.Information, 0, "Permission already registered for {0}: {1}",
                        DeviceDriver, result);

                    return true;

                case Result.Pending:

                    // A pending result returns false without any trace.
                    return false;

                case Result.Success:

                    return true;
            }

            // Any result value not listed above throws.
            throw new ArgumentOutOfRangeException();
        }

        #endregion
    }
}
