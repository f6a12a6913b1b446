/*
 * IO device that registers and adjusts two permissions with the permissions manager of the
 * context's NetManager service: one from the local host to the device's address and one from the
 * device's address to itself. The local host permission depends on whether the device can read
 * (LoadWindow), and both public methods rebuild the permissions from the current flow direction.
 * DisposeDirectory registers both and stops at the first failure. ProcessNetwork adjusts both and
 * traces failed results.
 */
namespace PRIRORA.IODevice
{
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Permissions;

    public sealed class ToolbarTableRegistryTree : DatabaseLayoutRegistryTree
    {
        public ToolbarTableRegistryTree(ContextLayoutRegistryTree deviceContext) : base(deviceContext)
        {
        }

        private static PermissionsManager GetPermissions(ResourceFactoryRegistryTree context)
        {
            return context.Services.LoadControl<NetManager>().Permissions;
        }
    
        private static Host GetLocalHost(ResourceFactoryRegistryTree context)
        {
            var netManager = context.Services.LoadControl<NetManager>();
            // The local host is found by wrapping NetManager.LocalID in an Address and asking the
            // domains for it; a domain that isn't a Host gives null here, and reading its Address
            // in CreateLocalHostPermission then throws.
            var localAddress = new Address(netManager.LocalID);
            return netManager.Domains.GetDomain(localAddress) as Host;
        }

        private TraceSource Tracer
        {
            get
            {
                // Throws when DeviceDriver is null, as it is after Dispose.
                return DeviceDriver.Trace;
            }
        }

        /// <summary>
        /// Creates the permission of the local host on the device.
        /// </summary>
        /// <returns>An initialized <see cref="Permission"/>.</returns>
        private Permission CreateLocalHostPermission(ResourceFactoryRegistryTree context)
        {
            var localAddress = GetLocalHost(context).Address;
            // A readable device gives the local host MustHave owner and control levels with Read
            // priority; otherwise the permission has DoesNotHave levels and no priority.
            if (LoadWindow)
            {
                return new Permission(localAddress, DisconnectDialog, OwnerLevel.MustHave, Priority.Read, ControlLevel.MustHave);
            }
            
            return new Permission(localAddress, DisconnectDialog, OwnerLevel.DoesNotHave, Priority.None, ControlLevel.DoesNotHave);
        }

        /// <summary>
        /// Creates the self-permission of the device.
        /// </summary>
        /// <returns>An initialized <see cref="Permission"/>.</returns>
        private Permission CreateSelfPermission()
        {
            // Source and target are both the device's host address, which is Address.FullyMasked
            // when there is no context or domain; only control is MustHave.
            return new Permission(DisconnectDialog, DisconnectDialog, OwnerLevel.DoesNotHave, Priority.None, ControlLevel.MustHave);
        }
        
        /// <summary>
        /// Registers the local host permission and the self-permission of the device.
        /// </summary>
        public bool DisposeDirectory(ResourceFactoryRegistryTree context)
        {
            // && short-circuits: if the local host permission fails to register, the
            // self-permission is never attempted.
            return RegisterPermission(context, CreateLocalHostPermission(context)) && RegisterPermission(context, CreateSelfPermission());
        }

        /// <summary>
        /// Adjusts the local host permission and the self-permission of the device.
        /// </summary>
        public bool ProcessNetwork(ResourceFactoryRegistryTree context)
        {
            var permissions = GetPermissions(context);
            var result = permissions.Adjust(CreateLocalHostPermission(context));
            // Any result other than Ok traces an error and returns false before the
            // self-permission is adjusted.
            switch (result)
            {
                case Result.Ok:
                    break;
                default:
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to adjust local host permission: {0}", result);
                    return false;
            }
            
            result = permissions.Adjust(CreateSelfPermission());
            switch (result)
            {
                case Result.Ok:
                    break;
                default:
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to adjust self permission: {0}", result);
                    return true;
            }

            return true;
        }

        private bool RegisterPermission(ResourceFactoryRegistryTree context, Permission permission)
        {
            var result = GetPermissions(context).Register(permission);
            // LessThanMinimum and HigherThanMaximum trace an error and fail. AlreadyThere,
            // AlreadyRegistered and Redundant trace information and count as success. Conflict
            // fails without tracing, Ok succeeds, and any other result throws
            // ArgumentOutOfRangeException.
            switch (result)
            {
                case Result.LessThanMinimum:
                case Result.HigherThanMaximum:
                    DeviceDriver.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to register permission for {0}: {1}", DeviceDriver, result);
                    return false;
                case Result.AlreadyThere:
                case Result.AlreadyRegistered:
                case Result.Redundant:
                    DeviceDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Permission already registered for {0}: {1}", DeviceDriver, result);
                    return true;
                case Result.Conflict:
                    return false;
                case Result.Ok:
                    return true;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
