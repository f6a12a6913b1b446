/*
 * Keeps per-device health records and builds a health data snapshot for Dante devices that are
 * both controlled and hosted. The constructor subscribes to the host's integrated and removed
 * events and to the monitor's AllocatedIndicesChanged event. Index changes create one health
 * record per newly controlled index, while host events add and remove IndexOnHost values.
 * ConnectNode reports health data only for hosted indices that already have a record. A single
 * lock guards both collections across the handlers and ConnectNode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.GenericControl.Snmp;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl
{
	internal class DialogStackPartitionOptions
	{
		private readonly OptionsTypePartitionOptions danteDevicesMonitor;
		/// <summary>
		/// Keyed by controlled index. An entry is created once and reused when the index changes
		/// again.
		/// </summary>
		private readonly Dictionary<int, DanteDeviceHealthInfo> healthInfos = new Dictionary<int, DanteDeviceHealthInfo>();
		/// <summary>
		/// Holds IndexOnHost values of hosted Dante drivers and is updated only by the two host
		/// event handlers.
		/// </summary>
		private readonly HashSet<int> hostedIndices = new HashSet<int>();
		private readonly object syncRoot = new object();

		internal DialogStackPartitionOptions(OptionsTypePartitionOptions monitor)
		{
			PriroraAssert.Assert(monitor != null, "danteDevicesMonitor is null");

			danteDevicesMonitor = monitor;
			var hostedDevices = DanteDevicesHost.Instance.HostedDevices;
			hostedDevices.HostedDeviceIntegrated += HostedDeviceEventHandler;
			hostedDevices.RemovedDevice += RemovedDeviceEventHandler;
			danteDevicesMonitor.AllocatedIndicesChanged += AllocatedIndicesChangedHandler;
		}

		private static readonly SeverityTraceSource Trace =
			new SeverityTraceSource("DanteDevicesSnmpHealthMonitor", SourceLevels.Information);

		private void AllocatedIndicesChangedHandler(object sender, System.EventArgs args)
		{
			// Read before taking the lock, and the loop works over this snapshot.
			var controlledIndices = danteDevicesMonitor.ControlledIndices;
			var missingIndices = new List<int>();
			lock (syncRoot)
			{
				foreach (var index in controlledIndices)
				{
					var device = DanteDevicesHost.Instance.HostedDevices.GetDevice(index);
					if (device != null)
					{
						// An existing record is kept, so repeated index changes never reset its
						// health state.
						if (!healthInfos.ContainsKey(index))
						{
							// The PSU count comes from the device's specification attribute and
							// sizes the new health record.
							var psuCount = DeviceSpecificationAttribute.GetValue<ushort>(device, spec => spec.PsuCount);
							healthInfos.Add(index, new DanteDeviceHealthInfo(index, psuCount));
						}
					}
					else
					{
						// Missing indices are only collected here and logged after the lock is
						// released, which keeps tracing out of the locked section.
						missingIndices.Add(index);
					}
				}
			}

			if (missingIndices.Count > 0)
			{
				var builder = new StringBuilder();
				// For missing indices 3 and 7 the builder holds "3 7 ", with a trailing space.
				missingIndices.ForEach(x => builder.Append(x + " "));
				Trace.TraceEvent(TraceEventType.Warning, 0,
					"Unable to find dante drivers for the following controlled indices: " + builder);
			}
		}

		/// <summary>
		/// Each hosted index with a health record contributes one entry. A hosted index without a
		/// record is logged and left out, so the array can be shorter than the hosted set.
		/// </summary>
		public SysHealthDataType ConnectNode()
		{
			var healthData = new List<SysHealthNetworkIoDevice>();
			lock (syncRoot)
			{
				foreach (var index in hostedIndices)
				{
					DanteDeviceHealthInfo info;
					if (healthInfos.TryGetValue(index, out info))
					{
						healthData.Add(info.GetHealthData());
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Warning, 0,
							$"Found hosted device with IndexOnHost {index}, but no associated health data.");
					}
				}
			}

			return new SysHealthNetworkIoDevicesData(healthData.ToArray());
		}

		private void HostedDeviceEventHandler(object sender, DeviceEventArgs args)
		{
			if (args == null)
			{
				Trace.TraceEvent(TraceEventType.Warning, 0,
					"HostedDeviceEventHandler received null DeviceEventArgs.");
				return;
			}

			var driver = args.DeviceDriver as DanteDeviceDriver;

			if (driver != null)
			{
				// The host ID is used only in trace messages.
				var hostId = driver.NetHost.Address.HostID;

				var added = false;
				lock (syncRoot)
				{
					// A duplicate IndexOnHost is not added again and produces a warning instead of
					// the verbose message.
					if (!hostedIndices.Contains(driver.IndexOnHost))
					{
						hostedIndices.Add(driver.IndexOnHost);
						added = true;
					}
				}

				if (added)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0,
						$"Adding '{driver.Name}' with HostID {hostId} to the list of hosted devices that we track.");
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Warning, 0,
						$"Attempted to add '{driver.Name}' with HostID {hostId} to the list of hosted devices that we track, but it already exist. It should've been purged before re-adding.");
				}
			}
			else
			{
				Trace.TraceEvent(TraceEventType.Warning, 0,
					$"{nameof(HostedDeviceEventHandler)} received args with driver of type {args.DeviceDriver.GetType()}, expected: {typeof(DanteDeviceDriver)}.");
			}
		}

		private void RemovedDeviceEventHandler(object sender, DeviceEventArgs args)
		{
			if (args == null)
			{
				Trace.TraceEvent(TraceEventType.Warning, 0,
					$"{nameof(RemovedDeviceEventHandler)} received null args, expected: {typeof(DanteDeviceDriver)}.");
				return;
			}

			var driver = args.DeviceDriver as DanteDeviceDriver;

			if (driver != null)
			{
				var hostId = driver.NetHost.Address.HostID;
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					$"{nameof(RemovedDeviceEventHandler)} received notification of dante device being removed with NetHost.Address.HostID: {hostId}.");

				lock (syncRoot)
				{
					// Removing an index that is not tracked leaves the set unchanged and only logs
					// a warning.
					if (hostedIndices.Contains(driver.IndexOnHost))
					{
						hostedIndices.Remove(driver.IndexOnHost);
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Warning, 0,
							$"{nameof(RemovedDeviceEventHandler)} received args with driver {args.DeviceDriver.Name} with HostID {hostId}, but was not currently being tracked.");
					}
				}
			}
			else
			{
				Trace.TraceEvent(TraceEventType.Warning, 0,
					$"{nameof(RemovedDeviceEventHandler)} received args with driver of type {args.DeviceDriver.GetType()}, expected: {typeof(DanteDeviceDriver)}.");
			}
		}
	}
}
