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
	/// This class monitors the list of Dante devices and manipulates the
	/// offline Dante device configuration list.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IConfiguresOfflineDevices))]
	[Export]
	internal sealed class XmlFileDictionaryToolbarProvider : IConfiguresOfflineDevices
	{
		/// <summary>
		/// The trace source name is kept as shown, separate from the class name, and listeners
		/// configured by that name depend on it.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", SourceLevels.Information);
		private readonly ReaderWriterLockSlim configurationsLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly Dictionary<ushort, MenuItemProviderToolbarProvider> configurations = new Dictionary<ushort, MenuItemProviderToolbarProvider>();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="offlineDeviceFactory">
		/// Creates the offline Dante devices used by the configurations.
		/// </param>
		/// <param name="purger">
		/// Destroys Dante devices that are no longer needed.
		/// </param>
		[ImportingConstructor]
		private XmlFileDictionaryToolbarProvider(RegistryTypeToolbarProvider offlineDeviceFactory, Purger purger)
		{
			this.offlineDeviceFactory = offlineDeviceFactory;
			this.purger = purger;

			((DevicesHost)DanteDevicesHost.Instance).HostedDevices.RemovedDevice += this.OnRemovedDevice;
			((DevicesHost)DanteDevicesHost.Instance).HostedDevices.AddedDevice += this.OnAddedDevice;
		}

		//! <summary>
		//! Creates the offline Dante devices used by the configurations.
		//! </summary>
		private readonly RegistryTypeToolbarProvider offlineDeviceFactory;

		//! <summary>
		//! Destroys Dante devices that are no longer needed.
		//! </summary>
		private readonly Purger purger;

		//! <summary>
		//! The configuration that is being reassigned.
		//! </summary>
		private ISpecifiesOfflineDevice configurationUndergoingReassignment;

		/// <summary>
		/// The configuration that is being reassigned.
		/// </summary>
		private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
		{
			get { return this.configurationUndergoingReassignment; }

			set { this.configurationUndergoingReassignment = value; }
		}

		//! <summary>
		//! Creates an offline configuration for the specified driver.
		//! </summary>
		public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
		{
			ushort config;
			MenuItemProviderToolbarProvider created;
			// The hosted check, the duplicate check and the insert all happen under one write
			// lock, so two callers cannot both create a configuration for the same driver.
			using (this.configurationsLock.Write())
			{
				if (!((DevicesHost)DanteDevicesHost.Instance).HostedDevices.Contains<DeviceDriverBase>(danteDeviceDriver))
					throw new ArgumentException("Dante device is not hosted", nameof(danteDeviceDriver));

				// If the Dante device is already configured then refuse to create
				// a new offline device.
				if (this.FindConfiguration(danteDeviceDriver) != null)
					return null;

				//create new one
				config = this.UnassignedUid;
				// The UID is the lowest value not yet in the dictionary, so deleted UIDs are
				// reused. For example, with 0, 1 and 3 in use the new configuration gets 2. The
				// search covers 0 through 65534, and First throws InvalidOperationException when
				// all of them are taken.
				created = new MenuItemProviderToolbarProvider(config, danteDeviceDriver, overrideHasEverBeenBrowsed);

				// The subscription is removed again in RemoveConfiguration, before the
				// configuration is disposed.
				created.IsNetworkedChanged += this.OnIsNetworkedChanged;
				this.configurations[config] = created;
			}

			// Events are raised only after the write lock is released. The lock uses NoRecursion,
			// so a handler that called back into this class on the same thread while the lock was
			// held would throw LockRecursionException.
			this.OnConfigurationAdded(new ConfigurationEventArgs(config, danteDeviceDriver));
			this.OnConfigurationCollectionChanged();

			return created;
		}

		//! <summary>
		//! Removes offline configuration(s) for the specified Dante device.
		//! </summary>
		public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
		{
			MenuItemProviderToolbarProvider config;
			DanteDeviceDriver similar;

			using (this.configurationsLock.Write())
			{
				config = this.FindConfiguration(danteDeviceDriver);
				if (config == null)
					return false;   // Not tracked => ignore

				// Passing null capabilities asks the factory for a generic device of the same
				// classification.
				similar = this.offlineDeviceFactory.ShowNetwork(danteDeviceDriver.Classification, null);
				if (similar == null)
				{
					// No replacement offline device could be created
					traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.", danteDeviceDriver, config);
					// When no replacement can be created, the configuration is dropped and
					// disposed here, and ConfigurationDeleted is raised for it below.
					config.IsNetworkedChanged -= this.OnIsNetworkedChanged;
					this.configurations.Remove(config.Uid);
					config.Dispose();
				}
				else
				{
					// Replace physical device with similar offline device
					if (!this.AssignDevice(config, similar, false))
						return false;   // Configuration not found => ignore
				}
			}

			if (similar == null)
			{
				this.OnConfigurationDeleted(new ConfigurationEventArgs(config.Uid, danteDeviceDriver));
				this.OnConfigurationCollectionChanged();
				return true;
			}

			// This reads the device linked after the change, next to the device that was removed
			// from the network.
			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(config.Uid, config.LinkedDevice, danteDeviceDriver));

			return true;
		}

		//! <summary>
		//! Creates a new configuration using a new offline Dante device
		//! with the specified classification and capabilities.
		//! It is the responsibility of the caller to ensure the specified capabilities comply with the
		//! device ordering code and device vendor specifications.
		//! @returns
		//! The new configuration or `null` if no offline device could be created.
		//! </summary>
		public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification, Capabilities danteDeviceCapabilities = null)
		{
			// A null result means the factory could not create a device. No configuration is made,
			// and no event is raised.
			DanteDeviceDriver domain = this.offlineDeviceFactory.ShowNetwork(danteDeviceClassification, danteDeviceCapabilities);
			if (domain == null)
				return null;

			return this.AddDanteDevice(domain, null);
		}

		//! <summary>
		//! Reconfigures an existing configuration using the specified Dante device configuration
		//! settings to create an replacement device driver. It is the responsibility
		//! of the caller to ensure the specified capabilities comply with the device ordering code and
		//! device vendor specifications.
		//! </summary>
		/// <param name="configUid">
		/// The configuration instance to change.
		/// </param>
		/// <param name="capabilities">
		/// Override the current device capabilities with the specified set.
		/// </param>
		public bool Reconfigure(ushort configUid, Capabilities capabilities)
		{
			DanteDeviceDriver replacement, original;
			DanteDeviceSettings settings;
			bool assigned;
			using (this.configurationsLock.Write())
			{
				MenuItemProviderToolbarProvider config = this.configurations.TryGetValueOrDefault(configUid);
				if (config == null)
					return false;   // Configuration not found => ignore

				// Check that the device is not networked
				if (config.IsNetworked)
					return false;

				// Create a substitute device driver based on the new settings
				original = config.LinkedDevice;
				// Only offline devices may be reconfigured. A configuration with no linked device
				// is refused as well.
				if (original == null || original.IsOnline)
				{
					traceSource.TraceEvent(TraceEventType.Warning, 0, "Aborting reconfiguration of {0} with [{1}] because the device is online.", original, capabilities);
					return false;
				}
				settings = new DanteDeviceSettings
				{
					Name = original.Name,
					Classification = original.Classification,
					Capabilities = capabilities
				};

				// Rename the physical Dante device to free up the original name
				original.Name = "Unconfigured";

				replacement = this.offlineDeviceFactory.ShowNetwork(settings);
				if (replacement == null)
				{
					original.Name = settings.Name;
					return false;
				}

				// Replace physical device with view device
				assigned = this.AssignDevice(config, replacement, false);
			}

			// The replacement holds the name, so it is purged, outside the lock, before the
			// original takes the name back.
			if (!assigned)
			{
				this.PurgeIfOffline(replacement);
				original.Name = settings.Name;
				return false;   // Configuration not found => ignore
			}

			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, replacement, original));
			// The purge runs after the event, so handlers still see the original device before it
			// is destroyed. An online original is kept.
			this.PurgeIfOffline(original);		// If the replaced device is offline then ensure it is destroyed

			return true;
		}

		//! <summary>
		//! Reassigns an existing configuration to the specified Dante device instance.
		//! </summary>
		/// <param name="configUid">
		/// The configured device to reassign.
		/// </param>
		/// <param name="danteDeviceDriver">
		/// The newly discovered device that will replace the existing offline device.
		/// </param>
		public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
		{
			DanteDeviceDriver cachedObject;
			using (this.configurationsLock.Write())
			{
				MenuItemProviderToolbarProvider config = this.configurations.TryGetValueOrDefault(configUid);
				if (config == null)
					return false;   // Configuration not found => ignore

				// Replace physical device with view device
				cachedObject = config.LinkedDevice;
				// Reassignment passes on the browsed state of the incoming driver. The other paths
				// pass false because their replacement is a fresh offline device.
				if (!this.AssignDevice(config, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
					return false;   // Configuration not found => ignore
			}

			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, cachedObject));
			this.PurgeIfOffline(cachedObject);	// If the replaced device is offline then ensure it is destroyed

			return true;
		}

		//! <summary>
		//! Unassigns the physical Dante device from a configuration by using
		//! a generic configuration with same classification in its place.
		//! </summary>
		/// <param name="configUid">
		/// The configured device to reassign.
		/// </param>
		public bool DeassignConfiguration(ushort configUid)
		{
			DanteDeviceDriver replacement, original;
			using (this.configurationsLock.Write())
			{
				MenuItemProviderToolbarProvider config = this.configurations.TryGetValueOrDefault(configUid);
				if (config == null)
					return false;   // Configuration not found => ignore

				// Replace physical device with view device
				original = config.LinkedDevice;
				replacement = this.offlineDeviceFactory.ShowNetwork(original.Classification, null);
				if (replacement == null)
					return false;   // No generic device available

				if (!this.AssignDevice(config, replacement, false))
					return false;   // Configuration not found => ignore
			}

			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, replacement, original));
			this.PurgeIfOffline(original);		// If the replaced device is offline then ensure it is destroyed

			return true;
		}

		//! <summary>
		//! Deletes the specified configuration.
		//! If the configuration has a Dante device assigned to it that is offline,
		//! then it will be purged.
		//! </summary>
		public bool DeleteConfiguration(ushort configUid)
		{
			DanteDeviceDriver backing;
			using (this.configurationsLock.Write())
			{
				// Find the matching configuration
				if (!this.RemoveConfiguration(configUid, out backing))
					return false;   // Configuration not found => ignore
			}

			// The signal and purge run after the lock is released, because handlers and the purger
			// may call back into this class.
			this.SignalConfigurationDeleted(configUid, backing);
			this.OnConfigurationCollectionChanged();

			return true;
		}

		public void DeleteAllConfigurations()
		{
			Dictionary<ushort, DanteDeviceDriver> values = new Dictionary<ushort, DanteDeviceDriver>();

			using (this.configurationsLock.Write())
			{
				// Keys are copied to an array first, because RemoveConfiguration changes the
				// dictionary and enumerating a live key collection would throw.
				foreach (ushort config in this.configurations.Keys.ToArray())
				{
					DanteDeviceDriver backing;
					if (this.RemoveConfiguration(config, out backing))
						values.Add(config, backing);
				}
			}

			// Nothing was removed, so no events are raised, including the collection-changed
			// event.
			if (values.Count == 0)
				return;

			// Deleted events and purges run outside the lock, one per removed configuration,
			// followed by a single collection-changed event.
			foreach (KeyValuePair<ushort, DanteDeviceDriver> pair in values)
				this.SignalConfigurationDeleted(pair.Key, pair.Value);

			this.OnConfigurationCollectionChanged();
		}

		/// <summary>
		/// Signals that an offline configuration has been added.
		/// </summary>
		public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

		private void OnConfigurationAdded(ConfigurationEventArgs args)
		{
			EventHandler<ConfigurationEventArgs> outgoing = this.ConfigurationAdded;
			outgoing?.Invoke(this, args);
		}

		/// <summary>
		/// Signals that an offline configuration has been deleted.
		/// </summary>
		public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

		private void OnConfigurationDeleted(ConfigurationEventArgs args)
		{
			EventHandler<ConfigurationEventArgs> cancelCommand = this.ConfigurationDeleted;
			cancelCommand?.Invoke(this, args);
		}

		/// <summary>
		/// Signals that a new Dante device is used to configure the indicated Dante configuration.
		/// </summary>
		public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

		private void OnConfigurationUpdated(ConfigurationChangeEventArgs args)
		{
			EventHandler<ConfigurationChangeEventArgs> process = this.ConfigurationUpdated;
			process?.Invoke(this, args);
		}

		/// <summary>
		/// Signals that the state of an existing configuration has changed.
		/// </summary>
		public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

		private void OnConfigurationPropertiesChanged(ConfigurationEventArgs args)
		{
			EventHandler<ConfigurationEventArgs> broadcast = this.ConfigurationPropertiesChanged;
			broadcast?.Invoke(this, args);
		}

		/// <summary>
		/// Signals that the collection of offline configuration has changed.
		/// </summary>
		public event EventHandler ConfigurationCollectionChanged;

		private void OnConfigurationCollectionChanged()
		{
			EventHandler collectionChanged = this.ConfigurationCollectionChanged;
			collectionChanged?.Invoke(this, EventArgs.Empty);	// Signal with EventArgs.Empty to avoid allocating a new instance each time
		}

		/// <summary>
		/// Returns a snapshot of the current offline configuration.
		/// </summary>
		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
				using (this.configurationsLock.Read())
				{
					// This returns a copy taken under the read lock, so callers can enumerate it
					// while other threads change the dictionary.
					return this.configurations.Values.ToArray<ISpecifiesOfflineDevice>();
				}
			}
		}

		/// <summary>
		/// Returns the offline configuration associated with the specified Dante device.
		/// Returns `null` if there is not corresponding offline device.
		/// </summary>
		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			using (this.configurationsLock.Read())
			{
				return this.FindConfiguration(danteDeviceDriver);
			}
		}

		/// <summary>
		/// Returns the offline configuration with the specified UID. The configuration is
		/// identified using a locally unique 16-bit unsigned short.
		/// Returns `null` if there is no such configuration.
		/// </summary>
		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
		{
			using (this.configurationsLock.Read())
			{
				return this.configurations.TryGetValueOrDefault(configUid);
			}
		}

		/// <summary>
		/// Tries to find the configuration for a certain device driver.
		/// Returns the <see cref="MenuItemProviderToolbarProvider"/> instance of the configuration if the device driver is matched.
		/// Otherwise, returns `null` instead.
		/// </summary>
		private MenuItemProviderToolbarProvider FindConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			// The match is by reference on LinkedDevice and returns the first hit. Callers that
			// modify state hold the lock.
			return this.configurations.Values.FirstOrDefault(memory => memory.LinkedDevice == danteDeviceDriver);
		}

		private bool AssignDevice(MenuItemProviderToolbarProvider config, DanteDeviceDriver danteDeviceDriver, bool? hasBeenBrowsed = null)
		{
			// This marks the configuration so that OnIsNetworkedChanged ignores the IsNetworked
			// changes ResolveOutline may raise while swapping devices. Only one configuration can
			// be marked at a time, which is why every caller holds the write lock.
			this.ConfigurationUndergoingReassignment = config;
			try
			{
				return config.ResolveOutline(danteDeviceDriver, hasBeenBrowsed);
			}
			finally
			{
				// The mark is cleared in finally, so a throwing ResolveOutline does not leave
				// later IsNetworked changes of this configuration silenced.
				this.ConfigurationUndergoingReassignment = null;
			}
		}

		//! <summary>
		//! Deletes the configuration with the specified UID.
		//! Retrieves the configured Dante device (if any) in order to possibly purge
		//! it from the device host.
		//! </summary>
		private bool RemoveConfiguration(ushort configUid, out DanteDeviceDriver backing)
		{
			backing = null;

			// Find the matching configuration
			MenuItemProviderToolbarProvider config = this.configurations.TryGetValueOrDefault(configUid);
			if (config == null)
				return false;

			backing = config.LinkedDevice;
			// The handler is detached before Dispose, so disposal cannot raise a
			// properties-changed event for a configuration that is being removed.
			config.IsNetworkedChanged -= this.OnIsNetworkedChanged;
			config.Dispose();
			// The entry is removed last, after its linked device has been captured for a possible
			// purge by the caller.
			this.configurations.Remove(configUid);

			return true;
		}

		private void SignalConfigurationDeleted(ushort configUid, DanteDeviceDriver backing)
		{
			// The configuration has been deleted so signal this
			this.OnConfigurationDeleted(new ConfigurationEventArgs(configUid, backing));

			// If the device "inside" the configuration is offline
			// then destroy it now that it is deleted.
			this.PurgeIfOffline(backing);
		}

		//! <summary>
		//! Destroys the specified device if, and only if, the device is offline.
		//! This is typically called by <see cref="DeleteConfiguration"/>
		//! to ensure that devices that are not yet associated with a configuration are destroyed
		//! when the configuration is deleted.
		//! </summary>
		//! <param name="danteDevice">
		//! The device to destroy if it is offline.
		//! </param>
		private void PurgeIfOffline(DanteDeviceDriver danteDevice)
		{
			// Online devices are never purged here. The only way out of this method for them is
			// this return.
			if (danteDevice.IsOnline)
				return;

			traceSource.TraceEvent(TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", danteDevice);
			this.purger.PurgeDevice(danteDevice);
		}

		/// <summary>
		/// Returns an unassigned UID (Unique Identifier).
		/// </summary>
		private ushort UnassignedUid => Enumerable.Range(0, ushort.MaxValue).Select(pState => (ushort)pState).First(this.IsUidUnassigned);

		/// <summary>
		/// Handles when a Dante device is removed from the hosted devices collection.
		/// </summary>
		private void OnRemovedDevice(object sender, DeviceEventArgs e)
		{
			// Stop managing the rename requests from the device.
			if (e.DeviceDriver is DanteDeviceDriver device)
				device.AttemptedRenameToOfflineDevice -= this.OnAttemptedRenameToOfflineDevice;

			// The cast expects every hosted device to be a DanteDeviceDriver; any other type
			// throws InvalidCastException here. A driver with no configuration makes
			// RemoveDanteDevice return false without raising an event.
			this.RemoveDanteDevice((DanteDeviceDriver)e.DeviceDriver);
		}

		/// <summary>
		/// Handles when a Dante device is added to the hosted devices collection.
		/// </summary>
		private void OnAddedDevice(object sender, DeviceEventArgs e)
		{
			// Manage any rename requests from the device.
			if (e.DeviceDriver is DanteDeviceDriver device)
				device.AttemptedRenameToOfflineDevice += this.OnAttemptedRenameToOfflineDevice;
		}

		/// <summary>
		/// Forwards changes of the networked state of a configuration.
		/// </summary>
		private void OnIsNetworkedChanged(object sender, ConfigurationEventArgs e)
		{
			// Do not respond to IsNetworked changes of the configuration
			// that is undergoing reassignment.
			if (this.ConfigurationUndergoingReassignment == sender)
				return;

			// This forwards only changes that come from outside a reassignment.
			this.OnConfigurationPropertiesChanged(e);
		}

		/// <summary>
		/// Handles requests to rename offline Dante devices.
		/// </summary>
		private void OnAttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
		{
			DanteDeviceDriver target = (DanteDeviceDriver)e.Target;

			MenuItemProviderToolbarProvider config;
			using (this.configurationsLock.Read())
			{
				config = this.FindConfiguration(target);
			}
			if (config != null)
			{
				// Automatically reassign the configuration to the offline Dante
				// device for which it is being renamed to.
				DanteDeviceDriver danteDevice = (DanteDeviceDriver)sender;
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.", danteDevice.Name, target.Name);
				// This takes the write lock, so this handler must not run on a thread that already
				// holds it.
				this.ReassignConfiguration(config.Uid, danteDevice);
			}
			else
			{
				// Rename request to an unconfigured Dante device
				this.PurgeIfOffline(target);	// If this device is offline then it will be destroyed automatically
			}
		}

		/// <summary>
		/// Returns whether the specified UID is not used by any configuration.
		/// </summary>
		private bool IsUidUnassigned(ushort uid)
		{
			// This is called by the UID search while the write lock is held in AddDanteDevice.
			return !configurations.ContainsKey(uid);
		}
	}
}
