/*
 * Keeps the offline-device configurations, each keyed by a 16-bit UID and linked to one Dante
 * device driver, and adds, swaps, rebuilds or deletes them on request. One reader-writer lock
 * guards the dictionary: every change to it runs under the write lock, and the added, deleted and
 * updated events that report a change are raised after that lock is released. The host's
 * device-added and device-removed events feed in: an added driver gets a rename-clash handler, and
 * a removed driver is unlinked from its configuration. Reconfigure, reassign, deassign and delete
 * pass the driver that left a configuration to the purge helper, which purges it only if it is
 * offline.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	[Export(typeof(IConfiguresOfflineDevices))]
	sealed class AddinSerializerToolboxSite : IConfiguresOfflineDevices
	{
		#region Logging

		static readonly SeverityTraceSource _instanceLogger = new SeverityTraceSource(
				"TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", SourceLevels.Information);

		#endregion Logging

		#region Fields

		/// <summary>
		/// Created with the default constructor, so it allows no recursion: taking it again on the
		/// same thread throws, which is why events and re-entrant calls are made after the lock is
		/// released.
		/// </summary>
		readonly ReaderWriterLockSlim _configurationLock = new ReaderWriterLockSlim();
		/// <summary>
		/// UIDs are unique keys chosen by _nextFreeConfigUid; a driver may appear in at most one
		/// configuration, which AddDanteDevice checks through _findDante.
		/// </summary>
		readonly Dictionary<UInt16, BitmapLayoutToolboxSite> _danteDeviceByConfigUid =
			new Dictionary<UInt16, BitmapLayoutToolboxSite>();
		readonly StubScopeToolboxSite _instantiator;
		readonly Purger _deviceRemover;

		#endregion Fields

		#region Constructors

		[ImportingConstructor]
		AddinSerializerToolboxSite(StubScopeToolboxSite instantiator,
				Purger deviceRemover)
		{
			this._instantiator = instantiator;
			this._deviceRemover = deviceRemover;

			DanteDevicesHost.Instance.HostedDevices.RemovedDevice += RemoveConfiguration;
			DanteDevicesHost.Instance.HostedDevices.AddedDevice += AddConfiguration;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Non-null only while _swapEmbeddedDevice runs, so that SyncServer_IsNetworkedChanged can
		/// ignore the change notice raised by the configuration being swapped.
		/// </summary>
		ISpecifiesOfflineDevice _suppressedConfiguration;
		ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
		{
			get { return this._suppressedConfiguration; }
			set { this._suppressedConfiguration = value; }
		}

		#endregion

		#region Methods

		#region IConfiguresOfflineDevices Members

		/// <summary>
		/// Throws if the driver is not hosted and returns null if a configuration already links it;
		/// otherwise it wraps the driver under the lowest free UID.
		/// </summary>
		public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver,
				Boolean? overrideHasEverBeenBrowsed)
		{
			UInt16 configUid;
			BitmapLayoutToolboxSite configuration;
			using(this._configurationLock.Write())
			{
				if(!DanteDevicesHost.Instance.HostedDevices.Contains(danteDeviceDriver))
					{ throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver"); }

				if(_findDante(danteDeviceDriver) != null)
					{ return null; }

				configUid = this._nextFreeConfigUid;
				configuration = new BitmapLayoutToolboxSite(configUid, danteDeviceDriver, overrideHasEverBeenBrowsed);
				// Unsubscribed again in _removeConfiguration.
				configuration.IsNetworkedChanged += SyncServer_IsNetworkedChanged;
				this._danteDeviceByConfigUid[configUid] = configuration;
			}
			// Raised outside the lock so that handlers can call back into this object without
			// hitting the no-recursion lock.
			_raiseConfigurationAdded(new ConfigurationEventArgs(configUid, danteDeviceDriver));
			_raiseConfigurationCollectionChanged();

			return configuration;
		}

		/// <summary>
		/// Unlinks a driver by swapping a new blank driver of the same classification into its
		/// configuration, so the configuration survives. Only if no replacement can be built is the
		/// configuration disposed and deleted. Returns false if nothing links the driver or the
		/// swap fails.
		/// </summary>
		public Boolean RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
		{
			BitmapLayoutToolboxSite configuration;
			Boolean deleted = false;
			using(this._configurationLock.Write())
			{
				configuration = _findDante(danteDeviceDriver);
				if(configuration == null)
					{ return false; }

				DanteDeviceDriver replacement = _instantiator.BuildAssistant(danteDeviceDriver.Classification, null);
				if(replacement == null)
				{
					_instanceLogger.TraceEvent(TraceEventType.Warning, 0, "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.",
							danteDeviceDriver, configuration);
					this._danteDeviceByConfigUid.Remove(configuration.Uid);
					configuration.Dispose();
					deleted = true;
				}
				else if(!this._swapEmbeddedDevice(configuration, replacement, false))
					{ return false; }
			}

			if(deleted)
			{
				_raiseConfigurationDeleted(new ConfigurationEventArgs(configuration.Uid, danteDeviceDriver));
				_raiseConfigurationCollectionChanged();
				return true;
			}

			// Arguments are the new linked driver, then the driver that was removed.
			_configurationChanged(new ConfigurationChangeEventArgs(configuration.Uid, configuration.LinkedDevice, danteDeviceDriver));

			return true;
		}

		/// <summary>
		/// Returns null if no driver can be built; otherwise the result of AddDanteDevice, which is
		/// also null if the new driver is already configured.
		/// </summary>
		public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification, Capabilities danteDeviceCapabilities = null)
		{
			DanteDeviceDriver deviceDriver = _instantiator.BuildAssistant(danteDeviceClassification,
					danteDeviceCapabilities);
			if(deviceDriver == null)
				{ return null; }

			return ((IConfiguresOfflineDevices)this).AddDanteDevice(deviceDriver, null);
		}

		/// <summary>
		/// Rebuilds the linked driver with new capabilities while keeping its name and
		/// classification. Refuses networked configurations and null or online drivers. On success
		/// the old driver is purged if offline.
		/// </summary>
		public bool Reconfigure(ushort configUid, Capabilities capabilities)
		{
			DanteDeviceDriver replacement;
			BitmapLayoutToolboxSite configuration;
			DanteDeviceDriver danteDeviceDriver;
			DanteDeviceSettings danteDeviceSettings;
			Boolean swapped;
			using(this._configurationLock.Write())
			{
				configuration = this._danteDeviceByConfigUid.TryGetValueOrDefault(configUid, null);
				if(configuration == null)
					{ return false; }

				if(configuration.IsNetworked)
					{ return false; }

				danteDeviceDriver = configuration.LinkedDevice;

				if((danteDeviceDriver == null) || danteDeviceDriver.IsOnline)
				{
					_instanceLogger.TraceEvent(TraceEventType.Warning, 0, "Aborting reconfiguration of {0} with [{1}] because the device is online.",
							danteDeviceDriver, capabilities);
					return false;
				}

				danteDeviceSettings = new DanteDeviceSettings()
				{
					Name = danteDeviceDriver.Name,
					Classification = danteDeviceDriver.Classification,
					Capabilities = capabilities
				};

				// The old driver gives up its name first so the replacement, built from settings
				// that carry that name, can take it; every failure path below restores the name.
				danteDeviceDriver.Name = "Unconfigured";

				replacement = _instantiator.BuildAssistant(danteDeviceSettings);
				if(replacement == null)
				{
					danteDeviceDriver.Name = danteDeviceSettings.Name;
					return false;
				}

				swapped = this._swapEmbeddedDevice(configuration, replacement, false);
			}

			// The replacement holds the name, so it is purged, outside the lock, before the old
			// driver takes the name back.
			if(!swapped)
			{
				this._tryInternalRemove(replacement);
				danteDeviceDriver.Name = danteDeviceSettings.Name;
				return false;
			}

			_configurationChanged(new ConfigurationChangeEventArgs(configUid, replacement, danteDeviceDriver));

			// Runs after the update event so handlers still see the old driver before it is
			// purged.
			this._tryInternalRemove(danteDeviceDriver);

			return true;
		}

		/// <summary>
		/// Links an existing driver to the configuration and passes that driver's browsed flag on
		/// to the swap. The displaced driver is purged afterwards if it is offline.
		/// </summary>
		public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
		{
			DanteDeviceDriver oldDevice;
			using(this._configurationLock.Write())
			{
				BitmapLayoutToolboxSite configuration = this._danteDeviceByConfigUid.TryGetValueOrDefault(configUid, null);
				if(configuration == null)
					{ return false; }

				oldDevice = configuration.LinkedDevice;

				if(!this._swapEmbeddedDevice(configuration, danteDeviceDriver,
						overrideHasEverBeenBrowsed: danteDeviceDriver.HasBeenBrowsed))
					{ return false; }
			}

			_configurationChanged(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, oldDevice));

			this._tryInternalRemove(oldDevice);

			return true;
		}

		/// <summary>
		/// Replaces the linked driver with a new blank one of the same classification, keeping the
		/// configuration and its UID; the old driver is then purged if offline.
		/// </summary>
		public bool DeassignConfiguration(ushort configUid)
		{
			DanteDeviceDriver replacement;
			DanteDeviceDriver oldDevice;
			using(this._configurationLock.Write())
			{
				BitmapLayoutToolboxSite configuration = this._danteDeviceByConfigUid.TryGetValueOrDefault(configUid, null);
				if(configuration == null)
					{ return false; }

				oldDevice = configuration.LinkedDevice;

				replacement = _instantiator.BuildAssistant(oldDevice.Classification, null);
				if(replacement == null)
					{ return false; }

				if(!this._swapEmbeddedDevice(configuration, replacement, false))
					{ return false; }
			}

			_configurationChanged(new ConfigurationChangeEventArgs(configUid, replacement, oldDevice));

			this._tryInternalRemove(oldDevice);

			return true;
		}

		/// <summary>
		/// Removal happens under the lock; the deleted event, the purge of an offline driver and
		/// the collection event follow after it is released.
		/// </summary>
		public bool DeleteConfiguration(ushort configUid)
		{
			DanteDeviceDriver danteDeviceDriver;
			using(this._configurationLock.Write())
			{
				if(!this._removeConfiguration(configUid, out danteDeviceDriver))
					{ return false; }
			}

			_configurationRemoved(configUid, danteDeviceDriver);
			_raiseConfigurationCollectionChanged();

			return true;
		}

		public void DeleteAllConfigurations()
		{
			Dictionary<UInt16, DanteDeviceDriver> removals = new Dictionary<UInt16, DanteDeviceDriver>();
			using(this._configurationLock.Write())
			{
				// Keys are copied to an array because _removeConfiguration removes entries, and
				// changing a dictionary while enumerating its key collection throws.
				foreach(UInt16 configUid in this._danteDeviceByConfigUid.Keys.ToArray())
				{
					DanteDeviceDriver danteDeviceDriver;
					if(this._removeConfiguration(configUid, out danteDeviceDriver))
						{ removals.Add(configUid, danteDeviceDriver); }
				}
			}

			if(removals.Count == 0)
				{ return; }

			// One deleted event per removed configuration, then a single collection event for the
			// whole batch.
			foreach(KeyValuePair<UInt16, DanteDeviceDriver> kvp in removals)
				{ _configurationRemoved(kvp.Key, kvp.Value); }
			_raiseConfigurationCollectionChanged();
		}

		public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
		void _raiseConfigurationAdded(ConfigurationEventArgs e)
		{
			// The handler is copied to a local so a subscriber leaving between the null check and
			// the call cannot cause a null invocation.
			EventHandler<ConfigurationEventArgs> handler = ConfigurationAdded;
			if(handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
		void _raiseConfigurationDeleted(ConfigurationEventArgs e)
		{
			EventHandler<ConfigurationEventArgs> handler = ConfigurationDeleted;
			if(handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
		void _configurationChanged(ConfigurationChangeEventArgs e)
		{
			EventHandler<ConfigurationChangeEventArgs> handler = ConfigurationUpdated;
			if(handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;
		void _raiseConfigurationPropertiesChanged(ConfigurationEventArgs e)
		{
			EventHandler<ConfigurationEventArgs> handler = ConfigurationPropertiesChanged;
			if(handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler ConfigurationCollectionChanged;
		void _raiseConfigurationCollectionChanged()
		{
			EventHandler handler = ConfigurationCollectionChanged;
			if(handler != null)
			{
				handler.Invoke(this, EventArgs.Empty);
			}
		}

		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
				// Returns an array copy, so callers may enumerate it after the read lock is
				// released.
				using(this._configurationLock.Read())
					{ return this._danteDeviceByConfigUid.Values.ToArray<ISpecifiesOfflineDevice>(); }
			}
		}

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			using(this._configurationLock.Read())
				{ return _findDante(danteDeviceDriver); }
		}

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(UInt16 configUid)
		{
			using(this._configurationLock.Read())
				{ return this._danteDeviceByConfigUid.TryGetValueOrDefault(configUid, null); }
		}

		#endregion IConfiguresOfflineDevices Members

		#region Helper Methods

		/// <summary>
		/// Linear scan comparing each configuration's linked driver with the given one; callers
		/// must hold the lock.
		/// </summary>
		BitmapLayoutToolboxSite _findDante(DanteDeviceDriver danteDeviceDriver)
		{
			return this._danteDeviceByConfigUid.Values.FirstOrDefault(config => config.LinkedDevice == danteDeviceDriver);
		}

		/// <summary>
		/// Marks the configuration as being reassigned for the whole DeleteStub call, and the
		/// finally block clears the mark even if DeleteStub throws; the result of DeleteStub is the
		/// swap's result.
		/// </summary>
		bool _swapEmbeddedDevice(BitmapLayoutToolboxSite configuration, DanteDeviceDriver danteDeviceDriver, Boolean? overrideHasEverBeenBrowsed = null)
		{
			this.ConfigurationUndergoingReassignment = configuration;
			try
			{
				return configuration.DeleteStub(danteDeviceDriver, overrideHasEverBeenBrowsed);
			}
			finally
			{
				this.ConfigurationUndergoingReassignment = null;
			}
		}

		/// <summary>
		/// Caller must hold the write lock; the handler is detached before Dispose so a disposed
		/// configuration raises no more property events here.
		/// </summary>
		Boolean _removeConfiguration(UInt16 configUid, out DanteDeviceDriver danteDeviceDriver)
		{
			danteDeviceDriver = null;

			BitmapLayoutToolboxSite configuration = this._danteDeviceByConfigUid.TryGetValueOrDefault(configUid, null);
			if(configuration == null)
				{ return false; }
			danteDeviceDriver = configuration.LinkedDevice;

			configuration.IsNetworkedChanged -= this.SyncServer_IsNetworkedChanged;
			configuration.Dispose();
			this._danteDeviceByConfigUid.Remove(configUid);
			return true;
		}
		void _configurationRemoved(UInt16 configUid, DanteDeviceDriver danteDeviceDriver)
		{
			_raiseConfigurationDeleted(new ConfigurationEventArgs(configUid, danteDeviceDriver));
			this._tryInternalRemove(danteDeviceDriver);
		}
		/// <summary>
		/// Online drivers are left in place; only offline ones are handed to the remover.
		/// </summary>
		void _tryInternalRemove(DanteDeviceDriver danteDeviceDriver)
		{
			//Automatically remove it from the system if it isn't connected
			if(danteDeviceDriver.IsOnline)
				{ return; }

			_instanceLogger.TraceEvent(TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", danteDeviceDriver);
			this._deviceRemover.PurgeDevice(danteDeviceDriver);
		}

		UInt16 _nextFreeConfigUid
		{
			get
			{
				// Range starts at 0 with a count of 65535, so it covers 0 to 65534 and picks the
				// lowest unused value; with keys {0, 1, 3} it yields 2. If all those values are in
				// use, First throws InvalidOperationException.
				return Enumerable.Range(UInt16.MinValue, UInt16.MaxValue).Select(num => (UInt16)num)
						.First(this._isUnusedConfigUid);
			}
		}

		#endregion Helper Methods

		#region DanteDevicesHost Events

		/// <summary>
		/// Detaches the rename-clash handler that AddConfiguration attached, then unlinks the
		/// driver from any configuration.
		/// </summary>
		void RemoveConfiguration(object sender, DeviceEventArgs e)
		{
			DanteDeviceDriver danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
			if(danteDeviceDriver != null)
			{
				danteDeviceDriver.AttemptedRenameToOfflineDevice -= this.DanteDevice_AttemptedRenameToOfflineDevice;
			}

			this.RemoveDanteDevice((DanteDeviceDriver)e.DeviceDriver);
		}

		/// <summary>
		/// Only subscribes to rename clashes; no configuration is created for a newly hosted
		/// driver.
		/// </summary>
		void AddConfiguration(object sender, DeviceEventArgs e)
		{
			DanteDeviceDriver danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
			if(danteDeviceDriver != null)
			{
				danteDeviceDriver.AttemptedRenameToOfflineDevice += this.DanteDevice_AttemptedRenameToOfflineDevice;
			}
		}

		#endregion DanteDevicesHost Events

		#region Name Clash Handling

		/// <summary>
		/// When a driver tries to take the name of an offline driver, a configuration linked to
		/// that offline driver is handed over to the renaming driver; with no such configuration,
		/// the offline driver is purged if it is offline.
		/// </summary>
		void DanteDevice_AttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
		{
			DanteDeviceDriver offlineDevice = (DanteDeviceDriver)e.Target;

			BitmapLayoutToolboxSite config;
			// The read lock is released before ReassignConfiguration takes the write lock, since
			// the no-recursion lock cannot be upgraded while held.
			using(this._configurationLock.Read())
				{ config = this._findDante(offlineDevice); }
			if(config != null)
			{
				DanteDeviceDriver actualDevice = (DanteDeviceDriver)sender;

				_instanceLogger.TraceEvent(
					TraceEventType.Warning, 0,
					"Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will "+
							"reconfigured to use {0} as its actual device driver.",
					actualDevice.Name, offlineDevice.Name);

				((IConfiguresOfflineDevices)this).ReassignConfiguration(config.Uid, actualDevice);
			}
			else
			{
				this._tryInternalRemove(offlineDevice);
			}
		}

		#endregion Name Clash Handling

		#region Model Changing

		/// <summary>
		/// Forwards property-change notices from configurations, except from the one being swapped
		/// right now.
		/// </summary>
		void SyncServer_IsNetworkedChanged(object sender, ConfigurationEventArgs e)
		{
			if(this.ConfigurationUndergoingReassignment == sender)
				{ return; }

			_raiseConfigurationPropertiesChanged(e);
		}

		#endregion Model Changing

		#region Helpers

		/// <summary>
		/// Used by _nextFreeConfigUid; callers hold the write lock.
		/// </summary>
		bool _isUnusedConfigUid(ushort configUid)
		{
			return !this._danteDeviceByConfigUid.ContainsKey(configUid);
		}

		#endregion Helpers

		#endregion Methods
	}
}
