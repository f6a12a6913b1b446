/*
 * Base class that keeps the set of Dante device drivers that at least one detector reports as
 * configured, moving each into the "DDR" group when added and back to the Pseudo origin's grouping
 * when removed. Detector events pass through private handlers to virtual methods, so a subclass
 * can change the reaction without rehooking events. Every addition also sweeps the set and removes
 * devices that no detector now reports as configured. All set changes happen under a lock on the
 * set itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
	/// <summary>
	/// Assigns Dante devices reported as configured by the given detectors to their own group, and returns them
	/// to the default group once no detector considers them configured.
	/// </summary>
	internal abstract class LiveAudioServerDanteDevicesGroupsManager : ServerBootstrapComponent
	{
		public const string ConfiguredDevicesGroupName = "DDR";

		private readonly DomainsManager domainsManager;
		private readonly ConfiguredDeviceDetector[] configuredDeviceDetectors;
		private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();

		protected LiveAudioServerDanteDevicesGroupsManager(DomainsManager domainsManager, IEnumerable<ConfiguredDeviceDetector> configuredDeviceDetectors)
		{
			this.domainsManager = domainsManager;
			// Copying the detectors to an array fixes the list that IsConfigured checks and that
			// the events below are hooked on.
			this.configuredDeviceDetectors = configuredDeviceDetectors.ToArray();
			foreach (ConfiguredDeviceDetector detector in this.configuredDeviceDetectors)
			{
				detector.DetectedConfiguredDevice += HandleDetectedConfiguredDevice;
				detector.DeviceConfigurationChanged += HandleDeviceConfigurationChanged;
				detector.PreConfiguredDeviceRemoved += HandlePreConfiguredDeviceRemoved;
			}
		}

		protected bool IsConfigured(DanteDeviceDriver device)
		{
			// True when any detector reports the device configured; with no detectors it is always
			// false.
			return configuredDeviceDetectors.Any(c => c.DeviceIsConfigured(device));
		}

		protected virtual void RemoveUnconfiguredDevices()
		{
			lock (groupedDevices)
			{
				// Iterating a copy lets RemoveDevice change the set during the loop; the lock is
				// re-entrant, so calling this from AddDevice while holding it does not block.
				foreach (DanteDeviceDriver device in groupedDevices.ToArray().Where(IsNotConfigured))
					RemoveDevice(device);
			}
		}

		protected void AddDevice(DanteDeviceDriver device)
		{
			lock (groupedDevices)
			{
				// A device already in the set is skipped, so repeated detection or
				// configuration-change events do not reassign its group.
				if (groupedDevices.Contains(device))
					return;

				domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(ConfiguredDevicesGroupName));
				groupedDevices.Add(device);
				// Because the sweep runs after adding, a device added by a configuration change
				// that left it unconfigured is removed again at once.
				RemoveUnconfiguredDevices();
			}
		}

		protected void RemoveDevice(DanteDeviceDriver device)
		{
			lock (groupedDevices)
			{
				if (groupedDevices.Contains(device) == false)
					return;

				groupedDevices.Remove(device);
				domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.Pseudo));  // Mark Dante Device as non-live
			}
		}

		protected virtual void OnDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			AddDevice(e.DanteDevice);
		}

		/// <summary>
		/// A configuration change is handled like a detection; if the change left the device
		/// unconfigured, the sweep in AddDevice returns it to the default group.
		/// </summary>
		protected virtual void OnDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			AddDevice(e.DanteDevice);
		}

		protected virtual void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
		{
			RemoveDevice(e.DanteDevice);
		}

		#region private event handlers
		private void HandleDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			OnDetectedConfiguredDevice(sender, e);
		}

		private void HandleDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			OnDeviceConfigurationChanged(sender, e);
		}

		private void HandlePreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
		{
			OnPreConfiguredDeviceRemoved(sender, e);
		}

		private bool IsNotConfigured(DanteDeviceDriver device)
		{
			return !IsConfigured(device);
		}
		#endregion private event handlers
	}
}
