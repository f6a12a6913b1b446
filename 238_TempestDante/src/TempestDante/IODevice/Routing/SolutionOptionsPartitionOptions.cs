/*
 * Keeps one routing source object per transmit channel and one routing destination object per
 * receive channel of each RoutingDevice that has valid channels, and answers lookups for them.
 * Once DisposeFunction has subscribed to device creation and destruction, objects are built when a
 * device is created or its channels become valid. They are torn down when the device is destroyed
 * or its channels become invalid. A single lock guards the device set and both channel maps, so
 * lookups and rebuilds started from event handlers do not interleave.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	using PRIRORA.DanteDotNet.Routing;

	using PRIRORA.DanteRouting;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	sealed class SolutionOptionsPartitionOptions
	{
	    static readonly SeverityTraceSource _trace = new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");

        readonly object _routingObjectCreationLock = new object();

		/// <summary>
		/// Devices whose channel objects are currently registered. Membership makes a second build
		/// a no-op and is what lets a teardown do any work.
		/// </summary>
		readonly HashSet<RoutingDevice> _devicesWithRoutingObjectsCreated = new HashSet<RoutingDevice>();

		readonly Dictionary<TxChannel, DirectorySerializerPartitionOptions> _txChannels = new Dictionary<TxChannel, DirectorySerializerPartitionOptions>();

		readonly Dictionary<RxChannel, TreeNodeConverterPartitionOptions> _rxChannels = new Dictionary<RxChannel, TreeNodeConverterPartitionOptions>();

        /// <summary>
        /// Nothing is registered until this runs, because the per-device HasValidChannelsChanged
        /// subscription is made only in OnDeviceCreated.
        /// </summary>
        public void DisposeFunction()
        {
            Devices.DeviceCreated += OnDeviceCreated;
            Devices.DeviceDestroyed += OnDeviceDestroyed;
        }

        public bool ConnectNode(RoutingDevice device)
		{
			PriroraAssert.Assert(device != null);
			lock (_routingObjectCreationLock)
			{
				return _devicesWithRoutingObjectsCreated.Contains(device);
			}
		}

		public bool ChangeCommand(RoutingDevice device, out Dictionary<TxChannel, IDanteAudioSource> sources, out Dictionary<RxChannel, IDanteAudioDest> dests)
		{			
			// The lock is held across the check and both dictionary builds, so a teardown cannot
			// run between them. ConnectNode and the lookups take the same lock again, which the
			// reentrant Monitor lock allows.
			lock (_routingObjectCreationLock)
			{
				if (ConnectNode(device))
				{
					sources =
						device.DeviceTxChannels.AllChannels.ToDictionary(c => c, UncheckAssembly);
					dests =
						device.DeviceRxChannels.AllChannels.ToDictionary(c => c, IncreaseSolution);

					return true;
				}
			}

			// The out parameters are null, not empty, when the device has no registered objects.
			sources = null;
			dests = null;
			return false;
		}

		public IDanteAudioSource UncheckAssembly(TxChannel channel)
		{
			PriroraAssert.Assert(channel != null);
			lock (_routingObjectCreationLock)
			{
				return _txChannels.TryGetValueOrDefault(channel);
			}
		}

		public IDanteAudioDest IncreaseSolution(RxChannel channel)
		{
			PriroraAssert.Assert(channel != null);
			lock (_routingObjectCreationLock)
			{
				return _rxChannels.TryGetValueOrDefault(channel);
			}
		}

		#region Private Functions
		void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
		{
			e.RoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
			UnregisterXmlFile(e.RoutingDevice);
		}

		void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
		{
			// Teardown runs before unsubscribing, and a device that was never registered is
			// skipped.
			TearDownDeviceRoutingObjects(e.RoutingDevice);
			e.RoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
		}

		void OnHasValidChannelsChanged(object sender, EventArgs e)
		{
			// Events from any sender that is not a RoutingDevice are ignored.
			if (sender is RoutingDevice dev)
			{
				if (dev.HasValidChannels)
				{
					UnregisterXmlFile(dev);
				}
				else
				{
					TearDownDeviceRoutingObjects(dev);
				}
            }
		}
		#endregion
		
		public bool UnregisterXmlFile(RoutingDevice device)
		{
			PriroraAssert.Assert(device != null);

			_trace.TraceEvent(TraceEventType.Information, default (int), $"{(object)"TryBuildRoutingObjects"} called for {device}.");

			// Checked before the lock is taken. A device without valid channels stays
			// unregistered, and false is returned.
			if (!device.HasValidChannels)
				return false;

			lock (_routingObjectCreationLock)
			{
				if (_devicesWithRoutingObjectsCreated.Contains(device))
				{
					_trace.TraceEvent(TraceEventType.Information, default(int),
						$"Routables have already been registered against {device}.");
					return false;
				}

				_trace.TraceEvent(TraceEventType.Information, default(int), $"Registering routables against {device}.");

				// Indexer assignment replaces any existing object for a channel instead of
				// throwing on a duplicate key.
				foreach (var c in device.DeviceTxChannels.AllChannels)
					_txChannels[c] = new DirectorySerializerPartitionOptions(c);

				foreach (var c in device.DeviceRxChannels.AllChannels)
					_rxChannels[c] = new TreeNodeConverterPartitionOptions(c);

				_devicesWithRoutingObjectsCreated.Add(device);
			}

			return true;
		}

		void TearDownDeviceRoutingObjects(RoutingDevice device)
		{
			PriroraAssert.Assert(device != null);

			_trace.TraceEvent(TraceEventType.Information, default(int), $"{(object) "TearDownDeviceRoutingObjects"} called for {device}");

			lock (_routingObjectCreationLock)
			{
				if (!_devicesWithRoutingObjectsCreated.Contains(device))
					return;

				// The device leaves the set even when some channel entries stay below, so a later
				// build recreates those entries and replaces them.
				_devicesWithRoutingObjectsCreated.Remove(device);

				foreach (var c in device.DeviceTxChannels.AllChannels)
				{
					var channel = _txChannels.TryGetValueOrDefault(c);

					// An entry is removed only when FindActivity(channel, null) returns true;
					// otherwise it stays in the map.
					if (DirectorySerializerPartitionOptions.FindActivity(channel, null))
						_txChannels.Remove(c);
				}

				foreach (var c in device.DeviceRxChannels.AllChannels)
				{
					var channel = _rxChannels.TryGetValueOrDefault(c);

					if (TreeNodeConverterPartitionOptions.FindActivity(channel, null))
						_rxChannels.Remove(c);
				}
			}
		}
	}
}
