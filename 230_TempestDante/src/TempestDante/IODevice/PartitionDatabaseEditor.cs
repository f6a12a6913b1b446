/*
 * Keeps a ConMon keepalive server in step with the hosted Dante device drivers and copies its
 * results back into them. When a client arrives through DisconnectToolbox, the class first hooks
 * IP-settings events on adapters whose connection name matches a configured interface. It then
 * takes the client's keepalive server, which moves the status handler and reports whether any
 * hooked adapter has IP enabled. Monitoring is started and stopped by device name, so drivers that
 * share a name share one monitored entry. Each status event is written to every driver with the
 * reported name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Manages keepalive monitoring of and keepalive configuration for Dante devices.
	/// </summary>
	internal sealed class PartitionDatabaseEditor : ControlSetDatabaseEditor
	{
		private static readonly TraceSource traceSource = new SeverityTraceSource("TempestDante.DevicesKeepaliveConfig", SourceLevels.Information);
		
		/// <summary>
		/// Keepalive server responsible for managing Dante device keepalive.
		/// </summary>
		private KeepaliveServer KeepaliveServer
		{
			get => keepaliveServer;
			// Moves the status handler from the old server to the new one, so events never arrive
			// from a replaced server, then pushes current network availability to the new server;
			// assigning the same instance does nothing.
			set
			{
				if (ReferenceEquals(keepaliveServer, value))
					return;
				
				if (!(keepaliveServer is null))
					keepaliveServer.DeviceStatusUpdated -= OnDeviceStatusUpdated;

				keepaliveServer = value;

				if (!(keepaliveServer is null))
					keepaliveServer.DeviceStatusUpdated += OnDeviceStatusUpdated;

				UpdateNetworkConnectionAvailability();
			}
		}
		
		private KeepaliveServer keepaliveServer;
		private readonly HashSet<NetAdapterId> registeredAdapters = new HashSet<NetAdapterId>();

		/// <summary>
		/// A new set is built from the lookup on every read, so callers read it once and reuse the
		/// copy, as ReducePlugin does.
		/// </summary>
		private HashSet<string> HostedDeviceNames => new HashSet<string>(
					DeviceDriverLookup.Instance.AllDevices
						.Select(device => device.Name)
						.Distinct()
			);
		
		/// <summary>
		/// Add a Dante device to monitoring.
		/// </summary>
		/// <param name="deviceDriver">The device to add for monitoring.</param>
		public void AddEmulator(DanteDeviceDriver deviceDriver)
		{
			if (deviceDriver == null)
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"Device Driver is null.");

				return;
			}
			
			traceSource.TraceEvent(TraceEventType.Verbose, 0,
				"Starting Keepalive for device ({0})", deviceDriver.Name);

			string deviceName = deviceDriver.Name; 
				
			if(KeepaliveServer == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					"Keepalive Server is null.");
			}
			else 
			if ( KeepaliveServer.IsMonitoringDevice(deviceName) ){
				traceSource.TraceEvent(TraceEventType.Verbose, 0,
					"Keepalive is already started, so finding out the current state of the device.");
				// An already monitored name, for example one shared with another driver, is not
				// started again; its known status is copied instead, and a null status counts as
				// Unavailable.
				deviceDriver.DeviceNetworkStatus = KeepaliveServer.GetDeviceNetworkStatus(deviceName) ?? DeviceNetworkStatus.Unavailable;	
			}
			else{
				// After a successful start the driver's status is left unchanged; updates then
				// come through OnDeviceStatusUpdated.
				if (!KeepaliveServer.StartMonitoringDevice(deviceName))
				{
					traceSource.TraceEvent(
						TraceEventType.Error,
						0,
						"Failed to start keep-alive for Dante device \"{0}\".",
						deviceName);
					deviceDriver.DeviceNetworkStatus = DeviceNetworkStatus.Unavailable;
				}
			}
		
		}

		/// <summary>
		/// Stops keepalive monitoring of the specified device unless another device driver with the same name
		///  remains.
		/// </summary>
		/// <param name="deviceDriver">The device driver object to check.</param>
		public void UpdateMenuItem(DanteDeviceDriver deviceDriver)
		{
			PriroraAssert.Assert(deviceDriver != null);

			var deviceName = deviceDriver.Name;
			// The passed driver is excluded, so any other driver with the same name keeps
			// monitoring running; for example, with two drivers named X, removing one stops
			// nothing.
			if (DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, false).Except(new[] { deviceDriver }).Any())
				return;

			StopMonitoringDevice(deviceName);
		}

		public void ReducePlugin()
		{
			var hostedDeviceNames = HostedDeviceNames;

			// Without a keepalive server nothing is monitored, so there is nothing to stop.
			if (keepaliveServer == null)
				return;

			// Stops every name that the server monitors but that no hosted driver now carries.
			foreach (var deviceName in keepaliveServer.DeviceNames.Where(name => !hostedDeviceNames.Contains(name)))
			{
				StopMonitoringDevice(deviceName);
			}
		}

		private void StopMonitoringDevice(string deviceName)
		{
			PriroraAssert.Assert(deviceName != null);

			if (KeepaliveServer == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					"Keepalive Server is null.");
				return;
			}

			// A false result is only logged as a warning and is not retried.
			if (KeepaliveServer.StopMonitoringDevice(deviceName))
			{
				return;
			}

			traceSource.TraceEvent(
				TraceEventType.Warning,
				0,
				"Failed to stop keep-alive for Dante device \"{0}\".",
				deviceName);
		}

		private void OnDeviceStatusUpdated(object sender, DeviceStatusEventArgs eventArgs)
		{
			PriroraAssert.Assert(eventArgs.DeviceName != null);

			var deviceDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(eventArgs.DeviceName, false);

			if (deviceDrivers.Length == 0)
				return;

			foreach (var deviceDriver in deviceDrivers)
				deviceDriver.DeviceNetworkStatus = eventArgs.Status;

			// The factory is told only after every same-named driver holds the new status, and not
			// at all when no driver has that name.
			ProcessorProvider.Instance.Processor.DeviceFactory?.HandleDeviceStatusUpdated(eventArgs);
		}

		void ControlSetDatabaseEditor.DisconnectToolbox(Client conMonClient)
		{
			// Adapters are registered before the server is assigned because the setter computes
			// availability from registeredAdapters; the other order would report no connection
			// until the next IP change.
			RegisterForIpSettingsChanges();
			// A null client clears the server, which detaches the handler from the old one.
			KeepaliveServer = conMonClient?.KeepaliveServer;
		}

		private void RegisterForIpSettingsChanges()
		{
			if (NicsSelectionInitialiser.Instance.ConfiguredInterfaces == null)
			{
				// Missing interfaces count as an error only on a console; elsewhere they are
				// logged at verbose level.
				var eventType = ProcessUtil.IsOnAConsole ? TraceEventType.Error : TraceEventType.Verbose;

				traceSource.TraceEvent(eventType, 0, "No configured network interfaces on which to register for events.");

				return;
			}
			
			// The lock guards registeredAdapters, which the IP-change path also reads through
			// UpdateNetworkConnectionAvailability.
			lock (registeredAdapters)
			{
				bool registered = false;

				foreach (var netId
							in NicsSelectionInitialiser.Instance.ConfiguredInterfaces)
				{
					string connectionName = netId.Value.Name;
					// Each adapter id is checked against every configured connection name, and ids
					// that are already registered are skipped, so repeated calls never attach the
					// handler twice.
					foreach (NetAdapterId adapterId in Enum.GetValues(typeof(NetAdapterId)))
						if (!registeredAdapters.Contains(adapterId))
						{
							var adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);

							if (adapterConfig == null)
								continue;

							if (!adapterConfig.ConnectionName.Equals(connectionName))
								continue;

							registeredAdapters.Add(adapterId);
							adapterConfig.IpSettingsChanged += OnIpSettingsChanged;

							registered = true;
						}
				}

				// registered also stays false when every matching adapter was already registered
				// by an earlier call.
				if (!registered)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to register for events on any configured network interface.");
				}
			}
		}

		private void UpdateNetworkConnectionAvailability()
		{
			bool connectionAvailable = false;

			lock (registeredAdapters)
			{
				foreach (var adapterId in registeredAdapters)
				{
					// A missing adapter config yields null, which counts as not enabled.
					bool? ipEnabled =
					Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId)?.CurrentIpSettings.IpEnabled;

					if (!ipEnabled.HasValue || ipEnabled != true)
					{
						continue;
					}

					// One enabled adapter is enough, so the loop stops at the first. With no
					// registered adapters the result is false.
					connectionAvailable = true;
					break;
				}
			}

			KeepaliveServer?.InformDanteNetworkConnectionAvailable(connectionAvailable);
		}

		private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs eventArgs)
		{
			UpdateNetworkConnectionAvailability();
		}
	}
}
