/*
 * Keeps the offline device configurations, each stored under a 16-bit uid and linked to one Dante
 * device driver, and lets callers add, relink, rebuild and delete them. Every access to the
 * dictionary happens under one non-recursive reader/writer lock. Mutating methods change state
 * under the write lock, then raise their events outside it, so handlers can call back into the
 * container; several of them then purge the old driver if it is offline. Unlinking a configuration
 * from a device means building a fresh driver of the same classification with the device factory
 * and assigning that instead. The container also watches the hosted device list: adding a Dante
 * driver hooks its rename-clash event, and removing one relinks or deletes its configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	/// <summary>
	/// A shared MEF part, so one instance serves every import, whether it is imported through the
	/// interface or the concrete type.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IConfiguresOfflineDevices))]
	[Export]
	sealed class ConfigurationContainer : IConfiguresOfflineDevices
	{
		/// <summary>
		/// With NoRecursion, a thread that holds the read lock cannot also take the write lock; the
		/// attempt throws LockRecursionException.
		/// </summary>
		readonly ReaderWriterLockSlim configurationsLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		/// <summary>
		/// Keyed by the uid each configuration was built with, so a configuration's Uid always
		/// matches its key.
		/// </summary>
		readonly Dictionary<ushort, ImageTreeMethodTree> configurations = new Dictionary<ushort, ImageTreeMethodTree>();
		readonly WindowSerializerMethodTree deviceFactory;
		readonly Purger purger;
		/// <summary>
		/// Non-null only while AssignConfiguration runs OrderToolbar, and always under the write
		/// lock.
		/// </summary>
		ISpecifiesOfflineDevice configurationUndergoingReassignment;

		/// <summary>
		///     Initialize a new instance of the ConfigurationContainer class.
		/// </summary>
		[ImportingConstructor]
		ConfigurationContainer(WindowSerializerMethodTree deviceFactory, Purger purger)
		{
			this.deviceFactory = deviceFactory;
			this.purger = purger;
			// Both handlers are attached to the singleton host for the container's lifetime.
			PRIRORA.TempestDante.IODevice.DevicesHost.Instance.HostedDevices.RemovedDevice += OnHostedDeviceRemoved;
			PRIRORA.TempestDante.IODevice.DevicesHost.Instance.HostedDevices.AddedDevice += OnHostedDeviceAdded;
		}



		static readonly SeverityTraceSource Log =
			new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", SourceLevels.Information);

		ISpecifiesOfflineDevice ConfigurationUndergoingReassignment { set => configurationUndergoingReassignment = value; get => configurationUndergoingReassignment; }

		#region IConfiguresOfflineDevices Members

		public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver,
			bool? overrideHasEverBeenBrowsed)
		{
			ushort uid;
			ImageTreeMethodTree addition;
			using (configurationsLock.Write())
			{
				// An unhosted driver throws. A driver that is already linked returns null and
				// raises no event, which keeps at most one added configuration per driver.
				if (!PRIRORA.TempestDante.IODevice.DevicesHost.Instance.HostedDevices.Contains(danteDeviceDriver))
					throw new ArgumentException("Dante device is not hosted", nameof(danteDeviceDriver));
				if (FindConfiguration(danteDeviceDriver) != null)
					return null; // already configured
				// The uid is picked under the write lock, so two concurrent adds cannot take the
				// same uid.
				uid = NextFreeUid;
				addition = new ImageTreeMethodTree(uid, danteDeviceDriver, overrideHasEverBeenBrowsed);
				// The handler is detached again in TryRemoveConfiguration and in the delete branch
				// below.
				addition.IsNetworkedChanged += OnConfigurationIsNetworkedChanged;
				configurations[uid] = addition;
			}

			// ConfigurationAdded is raised before ConfigurationCollectionChanged, and both are
			// raised after the lock is released.
			OnConfigurationAdded(new ConfigurationEventArgs(uid, danteDeviceDriver));
			OnConfigurationCollectionChanged();
			return addition;
		}

		#endregion


		/// <summary>
		///     Remove a Dante device from offline setup.
		/// </summary>
		/// <param name="danteDeviceDriver">The Dante device to remove.</param>
		/// <returns><see langword="true" /> if removed; <see langword="false" /> otherwise.</returns>
		public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
		{
			ImageTreeMethodTree configuration;
			DanteDeviceDriver replacement;
			using (configurationsLock.Write())
			{
				configuration = FindConfiguration(danteDeviceDriver);
				if (configuration == null)
					return false; // unknown device
				// The configuration survives the device leaving the host, because it is relinked
				// to a new, unbrowsed driver of the same classification.
				replacement =
					deviceFactory.RebuildServer(danteDeviceDriver.Classification);
				if (replacement == null)
				{
					// This really shouldn't happen
					Log.TraceEvent(TraceEventType.Warning, 0,
						"Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.",
						danteDeviceDriver, configuration);
					// The removed driver is not purged on this path; only the configuration is
					// dropped and disposed.
					configuration.IsNetworkedChanged -= OnConfigurationIsNetworkedChanged;
					configurations.Remove(configuration.Uid);
					configuration.Dispose();
				}
				else
				{
					// If the assignment fails, the configuration stays linked to the removed
					// driver and no event is raised.
					bool success = AssignConfiguration(configuration, replacement, false);
					if (!success)
						return false;
				}
			}
			// A deleted configuration raises ConfigurationDeleted and ConfigurationCollectionChanged;
			// a relinked one raises ConfigurationUpdated.
			if (replacement == null)
			{
				OnConfigurationDeleted(new ConfigurationEventArgs(configuration.Uid, danteDeviceDriver));
				OnConfigurationCollectionChanged();
				return true;
			}
			OnConfigurationUpdated(new ConfigurationChangeEventArgs(configuration.Uid,
				configuration.LinkedDevice, danteDeviceDriver));
			return true;
		}


		public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
		{
			// The factory's driver must already be hosted, or AddDanteDevice throws. The result is
			// null if the factory returns null or the driver is already configured.
			var dd = deviceFactory.RebuildServer(danteDeviceClassification);
			if (dd == null)
				return null;
			return AddDanteDevice(dd, null);
		}
		public bool Reconfigure(ushort configUid, Capabilities capabilities)
		{
			DanteDeviceDriver assignmentDd, oldAssignmentDd;
			DanteDeviceSettings settings;
			bool success;
			using (configurationsLock.Write())
			{
				var c = configurations.TryGetValueOrDefault(configUid);
				if (c == null)
					return false; // unknown configuration
				// Only a configuration that is not networked, and whose linked driver exists and
				// is offline, can be rebuilt with new capabilities.
				if (c.IsNetworked)
					return false; // configuration is still networked
				oldAssignmentDd = c.LinkedDevice;
				if (oldAssignmentDd == null || oldAssignmentDd.IsOnline)
				{
					Log.TraceEvent(TraceEventType.Warning, 0,
						"Aborting reconfiguration of {0} with [{1}] because the device is online.", oldAssignmentDd,
						capabilities);
					return false;
				}

				// The name and classification are kept; only the capabilities change.
				settings = new DanteDeviceSettings
				{
					Name = oldAssignmentDd.Name,
					Classification = oldAssignmentDd.Classification,
					Capabilities = capabilities
				};
				// Frees the name before RebuildServer builds the new driver. If the rebuild or
				// assignment fails, the old driver gets its original name back.
				oldAssignmentDd.Name = "Unconfigured";
				assignmentDd = deviceFactory.RebuildServer(settings);
				if (assignmentDd == null)
				{
					oldAssignmentDd.Name = settings.Name;
					return false; // something went wrong reconfiguring, no replacement found
				}
				success = AssignConfiguration(c, assignmentDd, false);
			}
			// The new driver holds the name, so it is purged, outside the lock, before the old
			// driver takes the name back.
			if (!success)
			{
				// The newly built driver is discarded, if offline, so that the old driver can take
				// its name back.
				PurgeIfOffline(assignmentDd);
				oldAssignmentDd.Name = settings.Name;
				return false;
			}
			// fire event after releasing lock

			OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, assignmentDd, oldAssignmentDd));
			// The old driver is purged only after the update event, so handlers still see it in
			// the event arguments.
			PurgeIfOffline(oldAssignmentDd);
			return true;
		}


		public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
		{
			DanteDeviceDriver oldAssignmentDd;
			using (configurationsLock.Write())
			{
				var c = configurations.TryGetValueOrDefault(configUid);
				if (c == null)
					return false; // unknown configuration
				oldAssignmentDd = c.LinkedDevice;
				// The incoming driver's own browsed state is passed on; the other relinking paths
				// pass false.
				bool success = AssignConfiguration(c, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed);
				if (!success)
					return false;
			}
			// fire event after releasing lock

			OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, oldAssignmentDd));
			PurgeIfOffline(oldAssignmentDd);
			return true;
		}


		public bool DeassignConfiguration(ushort configUid)
		{
			DanteDeviceDriver replacementDd, oldAssignmentDd;
			using (configurationsLock.Write())
			{
				var c = configurations.TryGetValueOrDefault(configUid);
				if (c == null)
					return false; // unknown configuration
				oldAssignmentDd = c.LinkedDevice;
				// The configuration is detached from its device by linking a fresh, unbrowsed
				// driver of the same classification.
				replacementDd = deviceFactory.RebuildServer(oldAssignmentDd.Classification);
				if (replacementDd == null)
					return false; // something went wrong replacing, no replacement found
				bool success = AssignConfiguration(c, replacementDd, false);
				if (!success)
					return false;
			}
			// fire event after releasing lock

			OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, replacementDd, oldAssignmentDd));
			PurgeIfOffline(oldAssignmentDd);
			return true;
		}


		public bool DeleteConfiguration(ushort configUid)
		{
			DanteDeviceDriver dd;
			using (configurationsLock.Write())
			{
				// TryRemoveConfiguration disposes and removes the entry under the lock; the event
				// and the purge follow outside it.
				if (!TryRemoveConfiguration(configUid, out dd))
					return false;
			}
			// fire off this event outside of the lock

			NotifyConfigurationDeleted(configUid, dd);
			OnConfigurationCollectionChanged();
			return true;
		}

		public void DeleteAllConfigurations()
		{
			var configs = new Dictionary<ushort, DanteDeviceDriver>();
			using (configurationsLock.Write())
			{
				// Iterates over a copy of the keys, because TryRemoveConfiguration removes
				// entries, and removing while enumerating the live Keys collection would throw
				// InvalidOperationException.
				foreach (var uid in configurations.Keys.ToArray())
					if (TryRemoveConfiguration(uid, out var dd))
						configs.Add(uid, dd);
			}
			// Raises no events if nothing was deleted; otherwise raises one ConfigurationDeleted
			// per entry and a single ConfigurationCollectionChanged for the whole batch.
			if (configs.Count == 0)
				return;
			// fire off this event outside of the lock
			foreach (var kvp in configs)
				NotifyConfigurationDeleted(kvp.Key, kvp.Value);
			OnConfigurationCollectionChanged();
		}

		#region IConfiguresOfflineDevices Members

		public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

		#endregion

		void OnConfigurationAdded(ConfigurationEventArgs e)
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the check and the call cannot cause a null invocation.
			var m = ConfigurationAdded;
			m?.Invoke(this, e);
		}

		#region IConfiguresOfflineDevices Members

		public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

		#endregion

		void OnConfigurationDeleted(ConfigurationEventArgs e)
		{
			var m = ConfigurationDeleted;
			m?.Invoke(this, e);
		}

		#region IConfiguresOfflineDevices Members

		public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

		#endregion

		void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
		{
			var m = ConfigurationUpdated;
			m?.Invoke(this, e);
		}

		#region IConfiguresOfflineDevices Members

		public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

		#endregion

		void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
		{
			var m = ConfigurationPropertiesChanged;
			m?.Invoke(this, e);
		}

		#region IConfiguresOfflineDevices Members

		public event EventHandler ConfigurationCollectionChanged;

		#endregion

		void OnConfigurationCollectionChanged()
		{
			var m = ConfigurationCollectionChanged;
			m?.Invoke(this, EventArgs.Empty);
		}

		#region IConfiguresOfflineDevices Members

		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
				using (configurationsLock.Read())
				{
					// Returns a snapshot array, so callers can enumerate it without the lock;
					// later additions or deletions are not reflected in it.
					return configurations.Values.ToArray();
				}
			}
		}

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			using (configurationsLock.Read())
			{
				return FindConfiguration(danteDeviceDriver);
			}
		}

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
		{
			using (configurationsLock.Read())
			{
				return configurations.TryGetValueOrDefault(configUid);
			}
		}

		#endregion

		/// <summary>
		/// Matches by reference, not by Equals, and scans linearly. It returns the first match, or
		/// null when there is none.
		/// </summary>
		ImageTreeMethodTree FindConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			// this method is expected to be called while a lock is held, don't handle locks here
			return configurations.Values.FirstOrDefault(c => ReferenceEquals(c.LinkedDevice, danteDeviceDriver));
		}

		/// <summary>
		/// Marks the configuration as undergoing reassignment, so OnConfigurationIsNetworkedChanged
		/// does not forward its change events while OrderToolbar runs. The finally block clears the
		/// mark even if OrderToolbar throws.
		/// </summary>
		bool AssignConfiguration(ImageTreeMethodTree configuration, DanteDeviceDriver danteDeviceDriver, bool? hasBeenBrowsed = null)
		{
			ConfigurationUndergoingReassignment = configuration;
			try
			{
				return configuration.OrderToolbar(danteDeviceDriver, hasBeenBrowsed);
			}
			finally
			{
				ConfigurationUndergoingReassignment = null;
			}
		}

		bool TryRemoveConfiguration(ushort configUid, out DanteDeviceDriver danteDeviceDriver)
		{
			// On a miss, the out value is null and the method returns false.
			danteDeviceDriver = null;
			// this method is expected to be called while a lock is held, don't handle locks here
			var c = configurations.TryGetValueOrDefault(configUid);
			if (c == null)
				return false; // unknown configuration
			danteDeviceDriver = c.LinkedDevice;
			// The handler is detached before disposal, so the container stops forwarding this
			// configuration's changes.
			c.IsNetworkedChanged -= OnConfigurationIsNetworkedChanged;
			c.Dispose();
			configurations.Remove(configUid);
			return true;
		}

		void NotifyConfigurationDeleted(ushort configUid, DanteDeviceDriver danteDeviceDriver)
		{
			// fire off this event outside of the lock
			OnConfigurationDeleted(new ConfigurationEventArgs(configUid, danteDeviceDriver));
			// ConfigurationDeleted is raised before the purge, so handlers receive the driver
			// while it is still unpurged.
			PurgeIfOffline(danteDeviceDriver);
		}

		void PurgeIfOffline(DanteDeviceDriver danteDeviceDriver)
		{
			// An online driver is always kept; only an offline one is handed to the purger.
			if (danteDeviceDriver.IsOnline)
				return;
			Log.TraceEvent(TraceEventType.Information, 0,
				"Automatically purging Dante device {0} because it is not online.", danteDeviceDriver);
			purger.PurgeDevice(danteDeviceDriver);
		}

		/// <summary>
		/// Picks the lowest free uid, so uids of deleted configurations are reused. For example,
		/// with keys {0, 1, 3} the result is 2. Range(0, ushort.MaxValue) yields 0 to 65534, so
		/// 65535 is never chosen, and First throws InvalidOperationException once all 65535 are
		/// taken.
		/// </summary>
		ushort NextFreeUid => Enumerable.Range(0, ushort.MaxValue).Select(i => (ushort)i)
			.First(IsUidFree);

		void OnHostedDeviceRemoved(object sender, DeviceEventArgs e)
		{
			// The rename handler attached in OnHostedDeviceAdded is detached. RemoveDanteDevice
			// then returns false, without effect, for a driver with no configuration.
			var dd = e.DeviceDriver as DanteDeviceDriver;
			if (dd != null)
				dd.AttemptedRenameToOfflineDevice -= OnAttemptedRenameToOfflineDevice;
			// A non-Dante driver is skipped here, as it is by the soft cast above.
			if (dd != null)
				RemoveDanteDevice(dd);
		}

		void OnHostedDeviceAdded(object sender, DeviceEventArgs e)
		{
			var dd = e.DeviceDriver as DanteDeviceDriver;
			if (dd != null)
				dd.AttemptedRenameToOfflineDevice += OnAttemptedRenameToOfflineDevice;
		}

		void OnConfigurationIsNetworkedChanged(object sender, ConfigurationEventArgs e)
		{
			// Change events from the configuration being reassigned are suppressed; all others are
			// forwarded as ConfigurationPropertiesChanged.
			if (ReferenceEquals(ConfigurationUndergoingReassignment, sender))
				return;
			OnConfigurationPropertiesChanged(e);
		}

		void OnAttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
		{
			// e.Target is the offline driver whose name is being claimed, and sender is the driver
			// trying to take it. Both direct casts throw InvalidCastException if either is not a
			// DanteDeviceDriver.
			var dd = (DanteDeviceDriver)e.Target;
			// Reads the configurations under the read lock, like the public lookups.
			ImageTreeMethodTree c;
			// The read lock must be released before ReassignConfiguration takes the write lock,
			// because the lock does not allow recursion.
			using (configurationsLock.Read())
				c = FindConfiguration(dd);
			if (c != null)
			{
				var assignmentDd = (DanteDeviceDriver)sender;
				Log.TraceEvent(TraceEventType.Warning, 0,
					"Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.",
					assignmentDd.Name, dd.Name);
				ReassignConfiguration(c.Uid, assignmentDd);
			}
			else
			{
				// A target with no configuration is purged if it is offline.
				PurgeIfOffline(dd);
			}
		}

		bool IsUidFree(ushort uid)
		{
			// Reads the dictionary without locking; its only caller, NextFreeUid, runs under the
			// write lock in AddDanteDevice.
			return !configurations.ContainsKey(uid);
		}



	}
}
