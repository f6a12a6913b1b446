using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Manages two permissions for the device: local host to device, and device to itself.
    /// </summary>
    public sealed class DevicePermissionsConfiguration : DeviceDriverPropertyManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePermissionsConfiguration" /> class.
        /// </summary>
        /// <param name="deviceDriver">The device driver.</param>
        public DevicePermissionsConfiguration(DeviceDriverBase deviceDriver) : base(deviceDriver) { }


        /// <summary>
        ///  Gets the permissions manager.
        /// </summary>
        /// <value>The permissions manager.</value>
        private static PermissionsManager GetPermissionsManager(IEnvironment environment) => environment.Services.Get<NetManager>().Permissions;

        /// <summary>
        /// Gets the local host.
        /// </summary>
        /// <value>The local host.</value>
        private static Host GetLocalHost(IEnvironment environment)
        {
            // The local host is found at the address built from LocalId. The cast yields null if
            // the domain there is not a Host.
            var netManager = environment.Services.Get<NetManager>();
            var localHostAddress = new Address(netManager.LocalId);
            return netManager.Domains.GetDomain(localHostAddress) as Host;
        }

        private TraceSource Tracer => DeviceDriver.Trace;


        /// <summary>
        /// Configure permission for host to communicate to device.
        /// </summary>
        private Permission CreateHostPermission(IEnvironment environment)
        {
            // A null local host makes this line throw.
            var hostAddress = GetLocalHost(environment).Address;

            // When the host may not transmit, the host-device pair is still registered, but as a
            // guest's permission without control.
            return HostCanTransmitToDevice
                ? new Permission(hostAddress, DeviceAddress, OwnerLevel.Owner, Priority.Default,
                    ControlLevel.Limited)
                : new Permission(hostAddress, DeviceAddress, OwnerLevel.Guest, Priority.Default,
                    ControlLevel.None);
        }

        /// <summary>
        /// Configure permission for device to communicate to self;
        /// </summary>
        private Permission CreateSelfPermission()
        {
            return new Permission(DeviceAddress, DeviceAddress, OwnerLevel.Guest,
                Priority.Default, ControlLevel.Limited);
        }

        /// <summary>
        /// Registers the permissions.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns><c>true</c> if permissions registered successfully, <c>false</c> otherwise.</returns>
        public bool RegisterPermissions(IEnvironment environment)
        {
            // The host permission goes first. If it fails, the self permission is never attempted.
            if (!Register(environment, CreateHostPermission(environment)))
                return false;

            return Register(environment, CreateSelfPermission());
        }

        /// <summary>
        /// Refreshes the permissions.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns>bool.</returns>
        public bool RefreshPermissions(IEnvironment environment)
        {
            var permissions = GetPermissionsManager(environment);

            // Unlike Register, only Result.Registered counts as success here.
            var result = permissions.Adjust(CreateHostPermission(environment));
            if (result != Result.Registered)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to adjust local host permission: {0}", result);
                return false;
            }

            // A failed self adjust is only traced, and the method still returns true.
            result = permissions.Adjust(CreateSelfPermission());
            if (result != Result.Registered)
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to adjust self permission: {0}", result);

            return true;
        }

        /// <summary>
        /// Registers the specified permission.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <param name="permission">The permission.</param>
        /// <returns>True if the permission was registered, false if not.</returns>
        private bool Register(IEnvironment environment, Permission permission)
        {
            var result = GetPermissionsManager(environment).Register(permission);
            // Existing permissions count as success. Authority and priority conflicts are traced
            // as errors, InvalidPermission fails without a trace, and any other result throws.
            switch (result)
            {
                case Result.InsufficientAuthority:
                case Result.HigherPriorityPresent:
                    DeviceDriver.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to register permission for {0}: {1}", DeviceDriver, result);
                    return false;
                case Result.Exists:
                case Result.ExistsButAdjusted:
                case Result.ExistsButInvisible:
                    DeviceDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Permission already registered for {0}: {1}", DeviceDriver, result);
                    return true;
                case Result.InvalidPermission:
                    return false;
                case Result.Registered:
                    return true;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
