using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
	/// <summary>
	/// Responsible for managing all the devices on the system.
	/// </summary>
	public abstract class ConnectionSettings : PaneTable
	{
		#region FIELDS
		/// <summary>
		/// Trace source of the devices host.
		/// </summary>
		protected static readonly SeverityTraceSource containerInstance = new SeverityTraceSource("IODevice.DevicesHost", true);
		#endregion

		#region EVENTHANDLER
		/// <summary>
		/// Occurs when the list of supported classifications changes.
		/// </summary>
		public event EventHandler<DeviceClassificationsEventArgs> idMap;

		/// <summary>
		/// Fires the <see cref="idMap"/> event
		/// </summary>
		protected void ExtractFunction()
		{
			// The handler is copied to a local so an unsubscribe between the check and the call
			// cannot cause a null call.
			var handler = this.idMap;
			if (handler != null)
				handler(this, new DeviceClassificationsEventArgs(this.SupportedClassifications.ToArray()));
		}

		/// <summary>
		/// Occurs when the network status changes.
		/// </summary>
		public event EventHandler dataMap;

		/// <summary>
		/// Fires the <see cref="dataMap"/> event
		/// </summary>
		private void SortContext()
		{
			var handler = this.dataMap;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		#endregion
		#region PROPERTIES
		/// <summary>
		/// Value to indicate that we are neither on a console nor pretending to be on a console.
		/// </summary>
		public static bool ClearTextFile { get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole; } }

		/// <summary>
		/// Returns a read-only reference to the ConsoleActivityMonitor.
		/// </summary>
		public ResourceLayoutPaneSite FindDockingPane { get { return activityMonitor; } }

		/// <summary>
		/// The current status of the network. 
		/// </summary>
		public NetworkStatus CleanTextFile { get { return networkStatus; } protected set { if (networkStatus == value) return; networkStatus = value; SortContext(); } }
		/// <summary>
		/// The setter raises dataMap only when the value actually changes.
		/// </summary>
		private NetworkStatus networkStatus;

		/// <summary>
		/// Devices are allowed to be attached.
		/// </summary>
		public bool ResolveConfig { get { return acceptAttachments; } set { if (acceptAttachments == value) return; acceptAttachments = value; RefreshAttachedDevices(); } }
		private bool acceptAttachments;
		#endregion
		#region IODEVICE.SOURCE
		/// <summary>
		/// Provides access to the list of supported classifications of this Source object. 
		/// </summary>
		public virtual IEnumerable<Classification> SupportedClassifications
		{
			get { return supportedClassifications; }
			set
			{
				// No equality check is made, so every assignment raises idMap, even when the same
				// set is assigned again.
				supportedClassifications = value;
				ExtractFunction();
			}
		}
		private IEnumerable<Classification> supportedClassifications = Enumerable.Empty<Classification>();
		#endregion

		#region FIELDS (PRIVATE)
		private readonly DeviceLoader hostedDevices = new DeviceLoader();
		private readonly DeviceLoader conflictingDevices = new DeviceLoader();
		private readonly ResourceLayoutPaneSite activityMonitor = new ResourceLayoutPaneSite();
		#endregion

		#region DEVICELISTS
		/// <summary>
		/// Provides access to the list of hosted devices.
		/// </summary>
		public DeviceLoader UnregisterProcess { get { return this.hostedDevices; } }

		/// <summary>
		/// Provides access to the list of conflicting devices.
		/// </summary>
		public DeviceLoader Exit { get { return this.conflictingDevices; } }

		/// <summary>
		/// Provides access to one of the devices owned by this object.
		/// </summary>
		/// <param name="index">The index of the device.</param>
		/// <returns>The hosted device at the index.</returns>
		public TeltanexToken ToggleConnection(int index) { return this.hostedDevices.DisableNode(index); }
		#endregion

		#region CONSTRUCTORS
		/// <summary>
		/// Creates a new devices host.
		/// </summary>
		protected ConnectionSettings() { new StoreList(this.Exit); }
		#endregion

		/// <summary>
		/// Attach a device.
		/// </summary>
		/// <param name="device">The device to attach.</param>
		/// <returns>true if the device is attached.</returns>
		public bool UncheckAddin(TeltanexToken device)
		{
			containerInstance.TraceEvent(TraceEventType.Start, 0, "{0} AttachDevice({1})", this, device);
			// When attachments are refused, the method returns before the finally block, so no
			// Stop event is traced for this call.
			if (!ResolveConfig) { containerInstance.TraceEvent(TraceEventType.Information, 0, "{0} AttachDevice({1}) not accepting attachments", this, device); return false; }
			
			if (!DeviceMayBeAttached(device)) { PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, @"Device ""{0}"" is not permitted to be attached", device); return false; }
			try
			{
				// The hosted list is tried first, and the conflicting list is only tried when that
				// fails.
				if (this.hostedDevices.FindDockingPane(device))
					return true;
				if (this.conflictingDevices.FindDockingPane(device))
				{
					PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, @"Attached conflicting device ""{0}""", device);
					return true;
				}
				containerInstance.TraceEvent(TraceEventType.Error, 0, "{0} AttachDevice(\"{1}\") detected a problem attaching device", this, device);
				return false;
			}
			finally
			{
				// Runs on every path past the acceptance and permission checks, so each traced
				// Start there has a matching Stop.
				containerInstance.TraceEvent(TraceEventType.Stop, 0, "{0} AttachDevice({1})", this, device);
			}
		}

		/// <summary>
		/// Determine if a device may be attached. If not return false and do not attach it.
		/// </summary>
		/// <param name="device">The device to attach.</param>
		/// <returns>true if the device may be attached.</returns>
		protected virtual bool DeviceMayBeAttached(TeltanexToken device)
		{
			return true;
		}

		/// <summary>
		/// Refreshes the attached devices.
		/// </summary>
		public virtual void RefreshAttachedDevices()
		{
		}

		/// <summary>
		/// Removes all devices but not the classifications.
		/// </summary>
		public void ShowStub(DeviceLoader.RegistryFactory policy = DeviceLoader.RegistryFactory.childHandler)
		{
			// Conflicting devices are purged before hosted ones.
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} purging all devices (policy: {1})", this, policy);
			// Remove conflicting devices
			foreach (var conflictingDevice in this.Exit.Exit(policy))
			{
				PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, @"Purging conflicting device ""{0}""", conflictingDevice);
				conflictingDevice.Dispose();
			}
			// Remove hosted devices
			foreach (var hostedDevice in this.UnregisterProcess.Exit(policy))
			{
				PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, @"Purging hosted device ""{0}""", hostedDevice);
				hostedDevice.Dispose();
			}
			// Conflict resolution runs only for the zero policy value.
			if (policy != 0) return;
			DeployMenuItem();
		}

		private void DeployMenuItem()
		{
			// The list is copied into an array because resolving a conflict can remove devices
			// from it while the loop runs.
			foreach (var device in this.Exit.ToArray())
			{
				using (var resolver = new BitmapInvoker(this, device.AllocatePath))
					switch (resolver.AttachContext())
					{
						// Absolute, Remove and Reassign are the only accepted outcomes; any other
						// status throws.
						case Conflict.Status.Absolute:
						case Conflict.Status.Remove:
						case Conflict.Status.Reassign:
							continue;
						default: throw new ArgumentOutOfRangeException();
					}
			}
		}

		/// <summary>
		/// Gets the device id.
		/// </summary>
		/// <value>The device id.</value>
		public abstract int Id { get; }

		/// <summary>
		/// Builds the name of the device.
		/// </summary>
		/// <param name="deviceDriver">The device driver.</param>
		/// <returns>The name of the device.</returns>
		public abstract string BuildDeviceName(TeltanexToken deviceDriver);
	}
}
