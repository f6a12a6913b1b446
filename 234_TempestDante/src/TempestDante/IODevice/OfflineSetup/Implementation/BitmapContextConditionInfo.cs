/*
 * Keeps a uid-keyed registry of offline device configurations, each linked to a Dante device
 * driver, and keeps it in step with the host's device collection. Public methods change the
 * dictionary under a write lock and raise Added, Deleted, Updated and CollectionChanged events
 * outside it. After a relink or delete, the previously linked driver is purged if it is not
 * online. When a hosted driver is removed, its configuration is relinked to a fresh offline
 * driver, or deleted if none can be built. A rename clash onto an offline driver that backs a
 * configuration moves that configuration to the renaming driver.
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
	/// Shared creation policy gives one instance per MEF container, exported both as the interface
	/// and as the concrete type.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IConfiguresOfflineDevices))]
	[Export]
	internal sealed class BitmapContextConditionInfo : IConfiguresOfflineDevices
	{
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", SourceLevels.Information);

		private readonly DeviceCollection hostedDevices;
		private readonly ComponentConverterConditionInfo offlineDeviceFactory;
		private readonly Purger purger;
		/// <summary>
		/// NoRecursion means a thread holding this lock cannot take it again, so the private
		/// helpers (FindConfiguration, TryRemoveConfiguration, Reassign, IsUidFree) expect the
		/// caller to hold it already.
		/// </summary>
		private readonly ReaderWriterLockSlim configurationsLock =
			new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		/// <summary>
		/// Values are subscribed through IsNetworkedChanged on insertion, and every removal path
		/// unhooks that handler before dropping the entry.
		/// </summary>
		private readonly Dictionary<ushort, FormContextConditionInfo> configurations =
			new Dictionary< ushort, FormContextConditionInfo>();

		/// <summary>
		/// Set only while Reassign runs; OnIsNetworkedChanged compares the sender against it to
		/// drop events caused by the relink itself.
		/// </summary>
		private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment { get; set; }

		/// <summary>
		/// From construction on, every add or remove in the host's device collection reaches this
		/// instance through the two handlers.
		/// </summary>
		[ImportingConstructor]
		private BitmapContextConditionInfo(PRIRORA.TempestDante.IODevice.DevicesHost devicesHost, ComponentConverterConditionInfo factory, Purger devicePurger)
		{
			this.hostedDevices = devicesHost.HostedDevices;
			this.offlineDeviceFactory = factory;
			this.purger = devicePurger;

			this.hostedDevices.RemovedDevice += this.OnDeviceRemoved;
			this.hostedDevices.AddedDevice += this.OnDeviceAdded;
		}

		/// <summary>
		/// Returns null when the driver already has a configuration and throws ArgumentException if
		/// it is not hosted. The checks, the uid choice and the insert share one write lock, so
		/// concurrent callers cannot give one driver two configurations or two configurations one
		/// uid.
		/// </summary>
		public ISpecifiesOfflineDevice AddDanteDevice(
			DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
		{
			ushort uid;
			FormContextConditionInfo configuration;

			// lock when modifying the collection of offline device configurations
			using (this.configurationsLock.Write())
			{
				// ensure the device is hosted
				if (!this.hostedDevices.Contains(danteDeviceDriver))
				{
					throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver");
				}

				// check for an existing configuration
				if (this.FindConfiguration(danteDeviceDriver) != null)
				{
					return null;
				}

				// create a new configuration
				uid = this.NextFreeUid;
				configuration = new FormContextConditionInfo(uid, danteDeviceDriver, overrideHasEverBeenBrowsed);

				configuration.IsNetworkedChanged += this.OnIsNetworkedChanged;

				this.configurations[uid] = configuration;
			}

			// Raised after the lock is released; a handler that called back into a write method
			// while it was held would get a LockRecursionException.
			this.OnConfigurationAdded(
				new ConfigurationEventArgs(uid, danteDeviceDriver));
			this.OnConfigurationCollectionChanged();

			return configuration;
		}
		/// <summary>
		/// The configuration normally survives by being relinked to a new offline driver of the
		/// same classification; it is removed and disposed only when the factory returns null.
		/// Returns false if no configuration uses the driver or the relink fails.
		/// </summary>
		public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
		{
			FormContextConditionInfo Configuration;
			bool deleted = false;
			using (this.configurationsLock.Write())
			{
				Configuration = this.FindConfiguration(danteDeviceDriver);
				if (Configuration == null)
				{
					return false;
				}

				var offlineDevice = offlineDeviceFactory.LoadCondition(danteDeviceDriver.Classification);
				if (offlineDevice == null)
				{
					BitmapContextConditionInfo.traceSource.TraceEvent(
						TraceEventType.Warning, 0, "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.", danteDeviceDriver, Configuration);

					// Unhooked before removal; ConfigurationDeleted is raised after the lock is released.
					Configuration.IsNetworkedChanged -= this.OnIsNetworkedChanged;
					this.configurations.Remove(Configuration.Uid);
					Configuration.Dispose();
					deleted = true;
				}
				else
				{
					if (!Reassign(Configuration, offlineDevice, isNetworked: false))
					{
						return false;
					}
				}
			}

			if (deleted)
			{
				this.OnConfigurationDeleted(new ConfigurationEventArgs(Configuration.Uid, danteDeviceDriver));
				this.OnConfigurationCollectionChanged();
				return true;
			}

			// Raised only when the configuration was reassigned to a replacement device.
			this.OnConfigurationUpdated(
				new ConfigurationChangeEventArgs(Configuration.Uid, Configuration.LinkedDevice, danteDeviceDriver));
			return true;
		}
		/// <summary>
		/// Returns null when the factory cannot build a driver for the classification, otherwise
		/// whatever AddDanteDevice returns for the new driver.
		/// </summary>
		public ISpecifiesOfflineDevice CreateConfiguration(
			DanteDeviceClassification danteDeviceClassification)
		{
			var offlineDevice = this.offlineDeviceFactory.LoadCondition(danteDeviceClassification);
			if (offlineDevice == null)
			{
				return null;
			}

			return this.AddDanteDevice(offlineDevice, null);
		}
		/// <summary>
		/// Builds a new driver with the old name and classification but the given capabilities,
		/// then links it in place of the old one. Returns false for an unknown uid, a networked
		/// configuration, no linked device, an online device, or a failed load or relink.
		/// </summary>
		public bool Reconfigure(ushort configUid, Capabilities capabilities)
		{
			DanteDeviceDriver danteDeviceDriver, previous;
			using (this.configurationsLock.Write())
			{
				var configuration = this.configurations.TryGetValueOrDefault(configUid, null);
				if (configuration == null)
				{
					return false;
				}
				if (configuration.IsNetworked)
				{
					return false;
				}

				previous = configuration.LinkedDevice;
				if (previous == null ||
					previous.IsOnline)
				{
					BitmapContextConditionInfo.traceSource.TraceEvent(
						TraceEventType.Warning, 
						0, 
						"Aborting reconfiguration of {0} with [{1}] because the device is online.", 
						previous, 
						capabilities);

					return false;
				}

				var settings = new DanteDeviceSettings
				{
					Name = previous.Name,
					Classification = previous.Classification,
					Capabilities = capabilities,
				};

				// The old name is already captured in settings, so renaming here happens before
				// the new driver is created with that name.
				previous.Name = "Unconfigured";
				danteDeviceDriver = this.offlineDeviceFactory.LoadCondition(settings);
				if (danteDeviceDriver == null)
				{
					return false;
				}

				if (!Reassign(configuration, danteDeviceDriver, false))
				{
					return false;
				}
			}

			this.OnConfigurationUpdated(
				new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, previous));
			// The purge check comes after the event, so handlers see the previous driver before it
			// may be purged.
			this.PurgeIfOffline(previous);

			return true;
		}
		/// <summary>
		/// The new driver's HasBeenBrowsed value is passed on as the configuration's networked
		/// state.
		/// </summary>
		public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
		{
			DanteDeviceDriver previous;
			using (this.configurationsLock.Write())
			{
				var configuration = this.configurations.TryGetValueOrDefault(configUid, null);
				if (configuration == null)
				{
					return false;
				}

				previous = configuration.LinkedDevice;
				if (!Reassign(configuration, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
				{
					return false;
				}
			}

			this.OnConfigurationUpdated(
				new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, previous));
			this.PurgeIfOffline(previous);

			return true;
		}
		/// <summary>
		/// Links the configuration to a fresh offline driver of the same classification with
		/// isNetworked false, then purges the old driver if it is offline.
		/// </summary>
		public bool DeassignConfiguration(ushort configUid)
		{
			DanteDeviceDriver offlineDevice, previous;
			using (this.configurationsLock.Write())
			{
				var configuration = this.configurations.TryGetValueOrDefault(configUid, null);
				if (configuration == null)
				{
					return false;
				}

				previous = configuration.LinkedDevice;
				offlineDevice = offlineDeviceFactory.LoadCondition(previous.Classification);
				if (offlineDevice == null)
				{
					return false;
				}

				if (!Reassign(configuration, offlineDevice, isNetworked: false))
				{
					return false;
				}
			}

			this.OnConfigurationUpdated(
				new ConfigurationChangeEventArgs(configUid, offlineDevice, previous));
			this.PurgeIfOffline(previous);

			return true;
		}
		public bool DeleteConfiguration(ushort configUid)
		{
			DanteDeviceDriver danteDeviceDriver;
			using (this.configurationsLock.Write())
			{
				if (!TryRemoveConfiguration(configUid, out danteDeviceDriver))
				{
					return false;
				}
			}

			this.NotifyDeleted(configUid, danteDeviceDriver);
			this.OnConfigurationCollectionChanged();

			return true;
		}
		/// <summary>
		/// Keys are copied with ToArray because TryRemoveConfiguration removes entries, which would
		/// break a live enumeration of the dictionary. One Deleted event is raised per removed uid,
		/// then a single CollectionChanged; nothing is raised when the registry was empty.
		/// </summary>
		public void DeleteAllConfigurations()
		{
			var removed = new Dictionary<ushort, DanteDeviceDriver>();
			using (this.configurationsLock.Write())
			{
				foreach (var configUid in this.configurations.Keys.ToArray())
				{
					DanteDeviceDriver danteDeviceDriver;
					if (TryRemoveConfiguration(configUid, out danteDeviceDriver))
					{
						removed.Add(configUid, danteDeviceDriver);
					}
				}
			}
			if (removed.Count == 0)
			{
				return;
			}

			foreach (var pair in removed)
			{
				NotifyDeleted(pair.Key, pair.Value);
			}
			this.OnConfigurationCollectionChanged();
		}

		public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
		/// <summary>
		/// The delegate is copied to a local so an unsubscribe between the null check and the call
		/// cannot cause a NullReferenceException; the other raisers use the same pattern.
		/// </summary>
		private void OnConfigurationAdded(ConfigurationEventArgs e)
		{
			var handler = this.ConfigurationAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
		private void OnConfigurationDeleted(ConfigurationEventArgs e)
		{
			var handler = this.ConfigurationDeleted;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
		private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
		{
			var handler = this.ConfigurationUpdated;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;
		private void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
		{
			var handler = this.ConfigurationPropertiesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler ConfigurationCollectionChanged;
		private void OnConfigurationCollectionChanged()
		{
			var handler = this.ConfigurationCollectionChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns an array snapshot taken under the read lock; later changes do not alter it.
		/// </summary>
		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
				using (this.configurationsLock.Read())
				{
					return this.configurations.Values.ToArray<ISpecifiesOfflineDevice>();
				}
			}
		}
		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			using (this.configurationsLock.Read())
			{
				return this.FindConfiguration(danteDeviceDriver);
			}
		}
		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
		{
			using (this.configurationsLock.Read())
			{
				return this.configurations.TryGetValueOrDefault(configUid, null);
			}
		}
		/// <summary>
		/// Linear scan comparing LinkedDevice with ==; returns the first match or null. The caller
		/// must hold the lock.
		/// </summary>
		private FormContextConditionInfo FindConfiguration(DanteDeviceDriver device)
		{
			return this.configurations.Values.FirstOrDefault(configuration => configuration.LinkedDevice == device);
		}

		/// <summary>
		/// Returns CheckSelection's result; the finally clears the marker even if CheckSelection
		/// throws, so later IsNetworkedChanged events are not suppressed.
		/// </summary>
		private bool Reassign(FormContextConditionInfo configuration, DanteDeviceDriver device, bool? isNetworked = null)
		{
			this.ConfigurationUndergoingReassignment = configuration;
			try
			{
				return configuration.CheckSelection(device, isNetworked);
			}
			finally
			{
				this.ConfigurationUndergoingReassignment = null;
			}
		}

		/// <summary>
		/// Caller must hold the write lock. On an unknown uid, device stays null and nothing
		/// changes.
		/// </summary>
		bool TryRemoveConfiguration(ushort configUid, out DanteDeviceDriver device)
		{
			device = null;

			var configuration = this.configurations.TryGetValueOrDefault(configUid, null);
			if (configuration == null)
			{
				return false;
			}
			device = configuration.LinkedDevice;
			configuration.IsNetworkedChanged -= this.OnIsNetworkedChanged;
			configuration.Dispose();

			this.configurations.Remove(configUid);
			return true;
		}
		void NotifyDeleted(ushort configUid, DanteDeviceDriver device)
		{
			this.OnConfigurationDeleted(new ConfigurationEventArgs(configUid, device));
			this.PurgeIfOffline(device);
		}
		/// <summary>
		/// Online devices are left alone; only a device reported as not online is handed to the
		/// purger.
		/// </summary>
		void PurgeIfOffline(DanteDeviceDriver device)
		{
			if (device.IsOnline)
			{
				return;
			}

			// purge offline Dante devices that are deassigned/deleted
			BitmapContextConditionInfo.traceSource.TraceEvent(
				TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", device);

			this.purger.PurgeDevice(device);
		}

		/// <summary>
		/// Range(0, ushort.MaxValue) yields 0 to 65534, and First returns the lowest free one: with
		/// uids 0, 1 and 3 taken it returns 2. When all 65535 are taken, First throws
		/// InvalidOperationException.
		/// </summary>
		ushort NextFreeUid
		{
			get { return Enumerable.Range(0, ushort.MaxValue).Select(value => (ushort)value).First(IsUidFree); }
		}

		/// <summary>
		/// Unhooks the rename handler added in OnDeviceAdded before letting RemoveDanteDevice
		/// relink or delete the driver's configuration.
		/// </summary>
		void OnDeviceRemoved(object sender, DeviceEventArgs e)
		{
			var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
			if (danteDeviceDriver != null)
			{
				danteDeviceDriver.AttemptedRenameToOfflineDevice -= this.OnAttemptedRenameToOfflineDevice;

				// Only Dante drivers can back a configuration.
				this.RemoveDanteDevice(danteDeviceDriver);
			}
		}
		void OnDeviceAdded(object sender, DeviceEventArgs e)
		{
			var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
			if (danteDeviceDriver != null)
			{
				danteDeviceDriver.AttemptedRenameToOfflineDevice += this.OnAttemptedRenameToOfflineDevice;
			}
		}
		/// <summary>
		/// Changes raised by the configuration currently being relinked are dropped; any other
		/// sender's change becomes a ConfigurationPropertiesChanged event.
		/// </summary>
		void OnIsNetworkedChanged(object sender, ConfigurationEventArgs e)
		{
			if (this.ConfigurationUndergoingReassignment == sender)
			{
				return;
			}

			this.OnConfigurationPropertiesChanged(e);
		}
		/// <summary>
		/// The sender is the renaming driver and e.Target the offline driver whose name it wanted.
		/// The read lock is released before ReassignConfiguration takes the write lock, since
		/// NoRecursion allows no upgrade; that call also purges the target if it is offline.
		/// </summary>
		void OnAttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
		{
			var offlineDevice = (DanteDeviceDriver)e.Target;
			FormContextConditionInfo Configuration;
			using (this.configurationsLock.Read())
			{
				Configuration = this.FindConfiguration(offlineDevice);
			}
			if (Configuration != null)
			{
				var danteDeviceDriver = (DanteDeviceDriver)sender;
				BitmapContextConditionInfo.traceSource.TraceEvent(
					TraceEventType.Warning,
					0,
					"Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.",
					danteDeviceDriver.Name,
					offlineDevice.Name);

				this.ReassignConfiguration(Configuration.Uid, danteDeviceDriver);
				return;
			}

			// purge offline Dante devices that are replaced via NameClashEvent if they are offline
			// otherwise successful renaming operations can leave offline devices in the device collection
			this.PurgeIfOffline(offlineDevice);
		}
		/// <summary>
		/// True when no configuration holds this uid; NextFreeUid calls it while AddDanteDevice
		/// holds the write lock.
		/// </summary>
		bool IsUidFree(ushort uid)
		{
			return !this.configurations.ContainsKey(uid);
		}
	}
}
