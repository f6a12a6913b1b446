/*
 * Keeps Dante devices that at least one detector reports as configured in a dedicated domain
 * group, and returns them to the automatic-origin group when their configuration goes away. The
 * constructor subscribes to three events on each detector. Private handlers forward each event to
 * a protected virtual hook, so subclasses can override the reaction, and the default hooks add or
 * remove the device. The only shared state is the set of grouped devices, and every membership
 * change runs under a lock on that set. Each new addition also sweeps out grouped devices that no
 * detector still reports as configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	internal abstract class DualDomainDeviceGrouping : ServerBootstrapComponent
	{
		/// <summary>
		/// Grouping name assigned to every device added to the group; being public const, other
		/// classes can refer to the same name.
		/// </summary>
		public const string DualDomainGroupName = "DDR";
		private readonly DomainsManager domainsManager;
		private readonly ConfiguredDeviceDetector[] detectors;
		/// <summary>
		/// Devices this instance has put in the group; also the lock object, so the
		/// check-then-assign steps in add and remove cannot interleave between threads.
		/// </summary>
		private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();

		protected DualDomainDeviceGrouping(
			DomainsManager domainsManager, IEnumerable<ConfiguredDeviceDetector> detectors)
		{
			this.domainsManager = domainsManager;
			// Copied to an array so the sequence is enumerated once and every configuration query
			// sees the same detectors.
			this.detectors = detectors.ToArray();
			foreach (var detector in this.detectors)
			{
				// Each detector event reaches the overridable On... hooks through the private
				// handlers below.
				detector.DetectedConfiguredDevice += HandleDetectedConfiguredDevice;
				detector.DeviceConfigurationChanged += HandleDeviceConfigurationChanged;
				detector.PreConfiguredDeviceRemoved += HandlePreConfiguredDeviceRemoved;
			}
		}

		protected bool IsDeviceConfigured(DanteDeviceDriver device)
		{
			// A device counts as configured if any detector reports it; with no detectors this is
			// always false.
			return detectors.Any(detector => detector.DeviceIsConfigured(device));
		}

		protected virtual void RemoveUnconfiguredDevices()
		{
			lock (groupedDevices)
			{
				// The set is snapshotted because RemoveFromDualDomainGroup removes entries inside
				// the loop, and changing a HashSet while enumerating it throws.
				foreach (var device in groupedDevices.ToArray().Where(IsDeviceNotConfigured))
				{
					RemoveFromDualDomainGroup(device);
				}
			}
		}

		protected void AddToDualDomainGroup(DanteDeviceDriver device)
		{
			lock (groupedDevices)
			{
				// A duplicate add returns here, so neither the group assignment nor the sweep runs
				// again for an already grouped device.
				if (groupedDevices.Contains(device))
				{
					return;
				}
				domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(DualDomainGroupName));
				groupedDevices.Add(device);
				// The lock is re-entrant on the same thread, so the nested lock in the sweep does
				// not block.
				RemoveUnconfiguredDevices();
			}
		}

		protected void RemoveFromDualDomainGroup(DanteDeviceDriver device)
		{
			lock (groupedDevices)
			{
				if (!groupedDevices.Contains(device))
				{
					return;
				}
				groupedDevices.Remove(device);
				// A removed device goes to the grouping ID the provider returns for automatically
				// detected devices.
				domainsManager.AssignToGroup(device.NetHost.Address,
				                                 GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.Auto));
			}
		}

		protected virtual void OnDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			AddToDualDomainGroup(e.DanteDevice);
		}

		protected virtual void OnDeviceConfigurationChanged(
			object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			// A change is treated as an add. For a device that is already grouped nothing happens,
			// so it stays grouped until a later sweep or removal.
			AddToDualDomainGroup(e.DanteDevice);
		}

		protected virtual void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
		{
			RemoveFromDualDomainGroup(e.DanteDevice);
		}

		private void HandleDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			OnDetectedConfiguredDevice(sender, e);
		}

		private void HandleDeviceConfigurationChanged(
			object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			OnDeviceConfigurationChanged(sender, e);
		}

		private void HandlePreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
		{
			OnPreConfiguredDeviceRemoved(sender, e);
		}

		/// <summary>
		/// Used as a method-group predicate by the sweep.
		/// </summary>
		private bool IsDeviceNotConfigured(DanteDeviceDriver device)
		{
			return !IsDeviceConfigured(device);
		}
	}
}
