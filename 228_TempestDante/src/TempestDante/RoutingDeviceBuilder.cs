using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Shared class which builds Routing devices for browsed Dante devices.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class RoutingDeviceBuilder : ServerBootstrapComponent
	{
		/// <summary>
		/// The prefix of the debug names given to worker threads.
		/// </summary>
		private const string DebugNamePrefix =
			"TempestDante.RoutingDeviceBuilder";

		/// <summary>
		/// The device factory.
		/// </summary>
		private readonly DeviceFactory deviceFactory;

		/// <summary>
		/// The lock guarding validation of the routing devices.
		/// </summary>
		private readonly object validationLock = new object();

		/// <summary>
		/// The names of the devices currently being built.
		/// </summary>
		private readonly HashSet<string> devicesBeingBuilt =
			new HashSet<string>();

		/// <summary>
		/// Initialises a new instance of the <see cref="RoutingDeviceBuilder"/> class.
		/// </summary>
		private RoutingDeviceBuilder()
		{
			deviceFactory = LineSettingsConditionSet.AttachDialog.DeviceFactory;
			Device.SetTrace(trace);

			SymbolListConditionSet.AttachDialog.OpenIcon.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
			SymbolListConditionSet.AttachDialog.GenerateToolbar.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
		}

		private static readonly TraceSource trace = DiagnosticResources.Trace;

		/// <summary>
		/// Builds routing devices for newly allocated indices and disposes those whose index is no longer allocated.
		/// </summary>
		/// <remarks>Invoked when the allocated browsing indices change.</remarks>
		private void ValidateRoutingDevices()
		{
			trace.TraceEvent(TraceEventType.Start, 0, "ValidateRoutingDevices");

			try
			{
				// Serialises whole passes so two index-change events cannot both decide to build
				// or dispose the same index.
				lock(validationLock)
				{
					var indices = SymbolListConditionSet.AttachDialog.OpenIcon.AllocatedIndices;
					// Snapshot of registered ids taken before building; builds complete
					// asynchronously, so an index being built is not yet in this set and is
					// guarded by devicesBeingBuilt instead.
					var indexSet = new HashSet<int>(RoutingDeviceRegistry.Instance.DevicesById.Keys);

					foreach (var index in indices.Where(index => !indexSet.Contains(index)))
					{
						BuildRoutingDevice(index);
					}

					// Every registered index no longer allocated is disposed; DisposeRoutingDevice
					// throws if the registry has already lost it.
					foreach (var index in indexSet.Where(index => !indices.Contains(index)))
					{
						DisposeRoutingDevice(index);
					}
				}
			}
			finally
			{
				trace.TraceEvent(TraceEventType.Stop, 0, "ValidateRoutingDevices");
			}
		}

		/// <summary>
		/// Builds the Routing device for the <see cref="DeviceInfo"/> ID at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		private void BuildRoutingDevice(int index)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "BuildRoutingDevice({0})", index);

			try
			{
				var deviceId = SymbolListConditionSet.AttachDialog.OpenIcon.GetDeviceIdByIndex(index);
				if (deviceId == null)
				{
					trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}): failed to recover browsed device ID for provided browsing device index.", index);
					return;
				}

				var name = deviceId.ResolveIdToName();
				if (name == null)
				{
					trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}): failed to recover device name for provided browsing device index (browsed ID: {1}).", index, deviceId);
					return;
				}

				// Guards both the duplicate-name set and registration, so the registry check and
				// the Add happen as one step against the continuation below.
				lock (devicesBeingBuilt)
				{
					var existing = RoutingDeviceRegistry.Instance.GetDeviceById(index);
					if (existing != null)
					{
						trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}) for {1}: browsing index is already registered against \"{2}\".", index, name, existing.DebugName);
						return;
					}
					// Keyed by name, not index: a second index resolving to the same name while a
					// build is pending is skipped, not queued.
					if (!devicesBeingBuilt.Add(name))
					{
						// Already in the process of building one.
						return;
					}

					deviceFactory.BuildRemoteDeviceAsync(name, new TaskCallbacks
					{
						BeginTaskCallback = () => ThreadManager.AddAndSetDebugName($"{DebugNamePrefix}build \"{name}\""),
						EndTaskCallback = () => ThreadManager.ClearDebugName()
					}).ContinueWith(register);

					// Runs on the continuation thread after this method has returned; the name
					// must be removed on every path or later builds of it are skipped forever.
					void register(Task<RoutingDevice> task)
					{
						try
						{
							ThreadManager.AddAndSetDebugName($"{DebugNamePrefix} register \"{name}\"");

							// Result rethrows a faulted build as AggregateException, caught below;
							// the catch then removes the name from devicesBeingBuilt.
							var device = task.Result;
							lock (devicesBeingBuilt)
							{
								devicesBeingBuilt.Remove(name);

								if (device is null)
								{
									trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}).Register: failed to build routing device.", index);
									return;
								}

								if (!RoutingDeviceRegistry.Instance.Register(index, device))
								{
									trace.TraceEvent(TraceEventType.Error, 0, "BuildRoutingDevice({0}).Register: built routing device \"{1}\" but failed to register.", index, device.DebugName);
								}
							}
						}
						catch (Exception e)
						{
							trace.TraceEvent(TraceEventType.Error, 0, "BuildRoutingDevice({0}).Register: failed with {1}", index, e);
							lock (devicesBeingBuilt)
							{
								devicesBeingBuilt.Remove(name);
							}
						}
						finally
						{
							ThreadManager.ClearDebugName();
						}
					}
				}
			}
			finally
			{
				trace.TraceEvent(TraceEventType.Stop, 0, "BuildRoutingDevice({0})", index);
			}
		}

		/// <summary>
		/// Disposes the routing device for the DAPI device ID at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		private void DisposeRoutingDevice(int index)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "DisposeRoutingDevice({0})", index);

			try
			{
				var routingDevice = RoutingDeviceRegistry.Instance.GetDeviceById(index);
				if (routingDevice == null)
				{
					throw new ArgumentException($"No known {typeof(RoutingDevice)} for ID {index}");
				}

				// Deregistered before the asynchronous dispose so a following validation pass sees
				// the index as free and may rebuild it.
				RoutingDeviceRegistry.Instance.Deregister(index);

				deviceFactory.DisposeRoutingDeviceAsync(routingDevice, new TaskCallbacks
				{
					BeginTaskCallback = () => ThreadManager.AddAndSetDebugName($"{DebugNamePrefix}dispose \"{routingDevice.DebugName}\""),
					EndTaskCallback = () => ThreadManager.ClearDebugName()
				});
			}
			finally
			{
				trace.TraceEvent(TraceEventType.Stop, 0, "DisposeRoutingDevice({0})", index);
			}
		}

		/// <summary>
		/// Handles the event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event.</param>
		private void OnAllocatedIndicesChanged(object sender, EventArgs e)
		{
			ValidateRoutingDevices();
		}

		/// <summary>
		/// Handles the event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event.</param>
		private void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
		{
		}
	}
}
