using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
	// ReSharper disable once InconsistentNaming
	internal class ConnectionAttribute : SelectionSerializer
	{
		/// <summary>
		/// An input device gets Reject priority, Output owner level and Connect control; any other
		/// device gets Notify, Input and Disabled.
		/// </summary>
		private Priority PermissionPriority { get { return base.FindDockingPane ? Priority.Reject : Priority.Notify; } }
		private OwnerLevel PermissionOwnerLevel { get { return base.FindDockingPane ? OwnerLevel.Output : OwnerLevel.Input; } }
		private ControlLevel PermissionControlLevel { get { return base.FindDockingPane ? ControlLevel.Connect : ControlLevel.Disabled; } }

		private Host GetLocalHost(ResourceHelper resources) { return resources.Services.RebuildStore<Host>("LocalHost"); }

		public ConnectionAttribute(TeltanexToken deviceDriver)
			: base(deviceDriver)
		{ }

		/// <summary>
		/// Permit the host to access this device in consistency with the device's properties
		/// </summary>
		/// <param name="resources">a ResourceHandle instance to access global services</param>
		/// <returns>true if the host is permitted using this device</returns>
		public bool IncreasePane(ResourceHelper resources)
		{
			var device = DeviceDriver;
			// A disposed instance has no driver and grants nothing.
			if (device == null) return false;
			var self = resources.Services.RebuildStore<IManagesNetwork>();
			// Adjust changes an existing permission for this host and node, while
			// DisconnectBookmark registers a new one.
			var result = self.Permissions.Adjust(BuildPermission(resources));
			if (result != Result.Succeed)
			{
				device.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to adjust permission: {0}", result);
				return false;
			}
			else { return true; }
		}

		/// <summary>
		/// Register the permission of the host to access this device
		/// </summary>
		/// <param name="resources">a ResourceHandle instance to access global services</param>
		/// <returns>true if the permission is registered</returns>
		public bool DisconnectBookmark(ResourceHelper resources)
		{
			var device = DeviceDriver;
			if (device == null) return false;
			var permission = BuildPermission(resources);
			// BuildPermission always constructs a new object, so this branch only logs if that
			// result is null.
			if (permission == null) { device.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to build permission for {0}", device); return false; }
			var networkClient = resources.Services.RebuildStore<IManagesNetwork>();
			var result = networkClient.Permissions.Register(permission);
			if (result != Result.Succeed)
			{
				device.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to register permission: {0}", result);
				return false;
			}
			else { return true; }
		}

		/// <summary>
		/// Remove any permission concerning this device and for the host
		/// </summary>
		/// <param name="resources">a ResourceHandle instance to access global services</param>
		/// <returns>true if the permission is removed</returns>
		public bool ExtractToolbar(ResourceHelper resources)
		{
			// Deregistration does not check the driver; after disposal DisableNode yields the
			// fully masked address.
			var host = GetLocalHost(resources).Address;
			var node = DisableNode;
			var managesPermissions = resources.Services.RebuildStore<IManagesPermissions>();
			return managesPermissions.Deregister(host, node) == Result.Succeed;
		}

		private Permission BuildPermission(ResourceHelper resources) 
		{
			var host = GetLocalHost(resources).Address;
			var node = DisableNode;
			return new Permission(host, node, PermissionOwnerLevel, PermissionPriority, PermissionControlLevel);
		}
	}
}
