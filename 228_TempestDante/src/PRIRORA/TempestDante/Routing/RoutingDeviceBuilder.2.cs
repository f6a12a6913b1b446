/*
 * Keeps a registry of routing devices in step with the browsing device indices that are currently
 * allocated. Each change to the allocated indices starts a validation, which builds a device for
 * each newly allocated index and disposes the device of each index no longer allocated. Builds run
 * asynchronously through the device factory, and each device is registered against its index only
 * when its build finishes. A set of pending device names stops a second build of the same name
 * while one is still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;


namespace PRIRORA.TempestDante.Routing
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed internal class RoutingDeviceBuilder : IServerBootstrapComponent
	{
		const string ThreadNamePrefix = "TempestDante.RoutingDeviceBuilder";

		/// <summary>
		/// Created once as a shared part; the AllocatedIndicesChanged subscription made here drives
		/// all later building and disposal.
		/// </summary>
		[ImportingConstructor]
		private RoutingDeviceBuilder(ActivatorLoaderConditionInfo browsingSource, IProvidesDeviceFactory deviceFactoryProvider, RoutingDeviceRegistry deviceRegistry)
		{
			deviceFactory = deviceFactoryProvider.DeviceFactory;
			this.browsingSource = browsingSource;
			this.deviceRegistry = deviceRegistry;
			browsingSource.FormatLine.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
			browsingSource.CheckMenu.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
		}

		/// <summary>
		/// Compares the two index sets under validationLock so that change events arriving together
		/// don't interleave. For example, allocated {1, 2, 3} against registered {2, 4} builds 1
		/// and 3 and disposes 4. An index whose build is still running is not yet registered, so a
		/// second validation selects it again, and the pending-name check in BuildRoutingDevice is
		/// what stops a duplicate build.
		/// </summary>
		private void ValidateRoutingDevices()
		{
			trace.TraceEvent(TraceEventType.Start, 0, "ValidateRoutingDevices");
			try {
				lock (validationLock) {
					var allocatedIndices = browsingSource.FormatLine.AllocatedIndices;
					var registeredIndices = new HashSet<int>(deviceRegistry.DevicesById.Keys);
					foreach (var index in allocatedIndices.Where(candidate => !registeredIndices.Contains(candidate))) {
						BuildRoutingDevice(index);
					}

					foreach (var index in registeredIndices.Where(candidate => !allocatedIndices.Contains(candidate))) {
						DisposeRoutingDevice(index);
					}
				}
			} finally {
				trace.TraceEvent(TraceEventType.Stop, 0, "ValidateRoutingDevices");
			}
		}

		private void BuildRoutingDevice(int index)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "BuildRoutingDevice({0})", index);

			try {
				// 1. Get device ID from browser for index
				var deviceId = browsingSource.FormatLine.GetDeviceIdByIndex(index);
				if (deviceId == null) {
					trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}): failed to recover browsed device ID for provided browsing device index.", index);
					return;
				}

				// 2. Get device name (node name) from device ID
				var deviceName = deviceId.ResolveIdToName();
				if (deviceName == null) {
					trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}): failed to recover device name for provided browsing device index (browsed ID: {1}).", index, deviceId);
					return;
				}

				// 3. Build a RoutingDevice for the device with that name and register it against the browsing index.
				lock (pendingDeviceNames) {
					var existingDevice = deviceRegistry.GetDeviceById(index);
					if (existingDevice != null)   // Browsing index is already registered?
					{
						trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}) for {1}: browsing index is already registered against \"{2}\".", index, deviceName, existingDevice.DebugName);
						return;
					}

					// If the name is already pending, a build for it is running, so this call
					// returns without starting another. This index is then tried again only by a
					// later validation.
					if (!pendingDeviceNames.Add(deviceName)) {
						return;
					}

					// Returns a task at once; the continuation runs when the build ends, and the
					// pending name is removed whether the build succeeded, returned null or
					// faulted.
					deviceFactory.BuildRemoteDeviceAsync(
						deviceName,
						new TaskCallbacks {
							BeginTaskCallback = () => ThreadManager.AddAndSetDebugName("TempestDante.RoutingDeviceBuilderbuild \"" + deviceName + "\""),
							EndTaskCallback = () => ThreadManager.ClearDebugName()
						}
						).ContinueWith(
						t =>
						{
							try {
								ThreadManager.AddAndSetDebugName("TempestDante.RoutingDeviceBuilder register \"" + deviceName + "\"");

								// If the build task faulted, t.Result throws, and the catch below logs
								// it and removes the name from pendingDeviceNames, so a later
								// validation can build that name again.
								var device = t.Result;

								// The name is removed and the device registered in one locked
								// step, so a validation never sees the name as no longer pending
								// while its index is still unregistered. A null device is only
								// logged, and its index stays unregistered until a later
								// validation builds it again.
								lock (pendingDeviceNames) {
									pendingDeviceNames.Remove(deviceName);

									if (device == null)
									{
										trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}).Register: failed to build routing device.", index);
									} else if (!deviceRegistry.Register(index, device)) {
										trace.TraceEvent(TraceEventType.Error, 0, "BuildRoutingDevice({0}).Register: built routing device \"{1}\" but failed to register.", index, device.DebugName);
									}
								}
							} catch (Exception x) {
								trace.TraceEvent(TraceEventType.Error, 0, "BuildRoutingDevice({0}).Register: failed with {1}", index, x);
								lock (pendingDeviceNames) {
									pendingDeviceNames.Remove(deviceName);
								}
							} finally {
								ThreadManager.ClearDebugName();
							}
						}
						);
				}
			} finally {
				trace.TraceEvent(TraceEventType.Stop, 0, "BuildRoutingDevice({0})", index);
			}
		}

		/// <summary>
		/// Throws ArgumentException when no device is registered at the index. The device is
		/// deregistered before its asynchronous disposal starts, so the registry no longer lists it
		/// while it is torn down.
		/// </summary>
		private void DisposeRoutingDevice(int index)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "DisposeRoutingDevice({0})", index);
			try {
				var device = deviceRegistry.GetDeviceById(index);

				if (device == null) {
					throw new ArgumentException(string.Format("No known {0} for ID {1}", typeof(RoutingDevice), index));
				}

				deviceRegistry.Deregister(index);
				deviceFactory.DisposeRoutingDeviceAsync(
					device,
					new TaskCallbacks {
						BeginTaskCallback = () => ThreadManager.AddAndSetDebugName("TempestDante.RoutingDeviceBuilderdispose \"" + device.DebugName + "\""),
						EndTaskCallback = () => ThreadManager.ClearDebugName()
					}
					);
			} finally {
				trace.TraceEvent(TraceEventType.Stop, 0, "DisposeRoutingDevice({0})", index);
			}
		}

		void OnAllocatedIndicesChanged(object sender, EventArgs e)
		{
			ValidateRoutingDevices();
		}

		void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
		{
		}

		private static readonly TraceSource trace = DiagnosticResources.Trace;
		private readonly DeviceFactory deviceFactory;

		private readonly ActivatorLoaderConditionInfo browsingSource;
		private readonly RoutingDeviceRegistry deviceRegistry;

		private readonly object validationLock = new object();
		private readonly HashSet<string> pendingDeviceNames = new HashSet<string>();
	}
}
