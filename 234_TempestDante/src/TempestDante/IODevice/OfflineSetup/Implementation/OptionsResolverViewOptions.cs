namespace TempestDante.IODevice.OfflineSetup.Implementation
{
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

	/// <summary>
	/// Represents the configured set of Dante devices that do not have a network connection.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This type is thread-safe.
	/// </para>
	/// </remarks>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	[Export(typeof(IConfiguresOfflineDevices))]
	internal sealed class OptionsResolverViewOptions : IConfiguresOfflineDevices
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="OptionsResolverViewOptions"/>
		/// class.
		/// </summary>
		/// <param name="factory">
		/// Creates the offline device instances.
		/// </param>
		/// <param name="purger">
		/// Handles the removal of Dante devices from the local host.
		/// </param>
		[ImportingConstructor]
		private OptionsResolverViewOptions(
		    ConditionTokenViewOptions factory, Purger purger)
		{
			deviceFactory = factory;
			devicePurger = purger;

			// These subscriptions to the host singleton are never removed. The shared part
			// therefore stays subscribed for the host's lifetime.
			DanteDevicesHost.Instance.HostedDevices.RemovedDevice +=
			    OnHostedDeviceRemoved;
			DanteDevicesHost.Instance.HostedDevices.AddedDevice +=
			    OnHostedDeviceAdded;
		}



		#region TraceSource

		private static readonly SeverityTraceSource traceSource =
		    new SeverityTraceSource(
		    "TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer",
		    SourceLevels.Information);



		#endregion

		#region ConfigurationUndergoingReassignment

		private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
		{
			get { return configurationUndergoingReassignment; }

			set { configurationUndergoingReassignment = value; }
		}

		#endregion

		#region AddDanteDevice

		/// <summary>
		/// Invoked to create a new offline device configuration.
		/// </summary>
		/// <param name="danteDeviceDriver">
		/// The Dante device that is undergoing the creation to be an offline
		/// device.
		/// </param>
		/// <param name="overrideHasEverBeenBrowsed">
		/// <see langword="true"/>, in order to make the offline device's
		/// <see cref="IOnlineOfflineBrowseable.HasEverBeenBrowsed"/> property
		/// true;
		/// <see langword="null"/>, in order to match the Dante device's value
		/// for that property;
		/// <see langword="false"/>, in order to make the offline device's
		/// <see cref="IOnlineOfflineBrowseable.HasEverBeenBrowsed"/> property
		/// false.
		/// </param>
		/// <returns>
		/// The newly created configuration, or <see langword="null"/> if the
		/// input <paramref name="danteDeviceDriver"/> is already configured
		/// (and in that event, no new configuration is actualy created).
		/// </returns>
		/// <exception cref="ArgumentException">
		/// When the input <paramref name="danteDeviceDriver"/> is not hosted
		/// by the local Dante host.
		/// </exception>
		public ISpecifiesOfflineDevice AddDanteDevice(
		    DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
		{
			ushort uid;
			AssistantLoaderViewOptions configuration;

			// All changes to the dictionary happen under the write lock. The events are raised
			// only after the lock is released, so that handlers can call back into this type. The
			// lock uses NoRecursion, and re-entering it would throw.
			using (configurationLock.Write())
			{
				if (!DanteDevicesHost.Instance.HostedDevices.Contains(
				    danteDeviceDriver))
				{
					throw new ArgumentException("Dante device is not hosted",
					    nameof(danteDeviceDriver));
				}

				// A device is linked to at most one configuration, so adding a second time is a
				// no-op that returns null and raises no events.
				if (this.FindConfiguration(danteDeviceDriver) != null)
				{
					return null;
				}

				uid = NextAvailableUid;
				configuration = new AssistantLoaderViewOptions(uid,
				    danteDeviceDriver, overrideHasEverBeenBrowsed);
				// This subscription is undone in TryRemoveConfiguration. Any path that drops a
				// configuration without going through it would leave the handler attached.
				configuration.IsNetworkedChanged +=
				    OnConfigurationIsNetworkedChanged;
				this.configurations[uid] = configuration;
			}



			this.OnConfigurationAdded(
			    new ConfigurationEventArgs(uid, danteDeviceDriver));

			this.OnConfigurationCollectionChanged();

			return configuration;
		}

		#endregion

		#region RemoveDanteDevice

		/// <summary>
		/// Removes the specified Dante device from this and ultimately the
		/// backing Dante host.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Note that when the
		/// <paramref name="danteDeviceDriver"/>
		/// does not have a configured offline device, the
		/// <paramref name="danteDeviceDriver"/>
		/// will be removed from the local Dante host, but no PropertyChanged
		/// events will be raised (because no properties changed).
		/// </para>
		/// </remarks>
		/// <param name="danteDeviceDriver">
		/// The Dante device driver to remove.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the input
		/// <paramref name="danteDeviceDriver"/>
		/// was removed;
		/// <see langword="false"/> if it was not removed.
		/// </returns>
		public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
		{
			AssistantLoaderViewOptions offlineConfig;
			bool deleted = false;

			using (configurationLock.Write())
			{
				offlineConfig = this.FindConfiguration(danteDeviceDriver);

				if (offlineConfig == null)
				{
					return false;
				}


				// Rather than deleting the configuration, this tries to keep it by binding it to a
				// freshly created, unconfigured device of the same classification. Only when that
				// creation fails is the configuration deleted outright.
				DanteDeviceDriver replacementDevice =
				    deviceFactory.CheckComponent(
				    danteDeviceDriver.Classification, null);
				if (replacementDevice == null)
				{
					traceSource.TraceEvent(TraceEventType.Warning, 0,
					    "Failed to replace Dante device ({0}) " +
					    "undergoing removal from offline setup; deleting " +
					    "{1}.", danteDeviceDriver, offlineConfig);
					// This path deletes the configuration. ConfigurationDeleted and
					// ConfigurationCollectionChanged follow once the lock is released.
					DanteDeviceDriver removedDevice;
					deleted = this.TryRemoveConfiguration(offlineConfig.Uid, out removedDevice);
				}
				else if (!this.ReassignDevice(offlineConfig, replacementDevice, false))
				{
					return false;
				}
			}



			if (deleted)
			{
				this.OnConfigurationDeleted(
				    new ConfigurationEventArgs(offlineConfig.Uid, danteDeviceDriver));
				this.OnConfigurationCollectionChanged();
				return true;
			}

			// Raised when the configuration was rebound above.
			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(
			    offlineConfig.Uid, offlineConfig.LinkedDevice, danteDeviceDriver));



			return true;
		}

		#endregion

		#region AbstractCreateConfiguration

		/// <summary>
		/// Invoked to create a new offline device configuration.
		/// </summary>
		/// <param name="danteDeviceClassification">
		/// The classification of the Dante device that is to be created.
		/// </param>
		/// <param name="danteDeviceCapabilities">
		/// The capabilities of the Dante device that is to be created.
		/// May be <see langword="null"/> to indicate the device has none.
		/// </param>
		/// <returns>
		/// The newly created configuration, or
		/// <see langword="null"/> if the device could not be created.
		/// </returns>
		public ISpecifiesOfflineDevice CreateConfiguration(
		    DanteDeviceClassification danteDeviceClassification,
		    Capabilities danteDeviceCapabilities = null)
		{
			DanteDeviceDriver replacementDevice =
			    deviceFactory.CheckComponent(danteDeviceClassification,
			    danteDeviceCapabilities);
			if (replacementDevice == null)
			{
				return null;
			}

			return this.AddDanteDevice(replacementDevice, null);
		}

		#endregion

		#region Reconfigure

		/// <summary>
		/// Invoked to reconfigure the configuration with the specified
		/// Uid.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This operation is only valid to perform when the
		/// <see cref="IOfflineDevice.LinkedDevice"/> is not online.
		/// </para>
		/// </remarks>
		/// <param name="configUid">
		/// The configuration Uid identifying the configuration to be
		/// reconfigured.
		/// </param>
		/// <param name="capabilities">
		/// The new capabilities to be used while reconfiguring the configuration.
		/// May be <see langword="null"/> to indicate the Dante device has none.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the configuration was reconfigured;
		/// <see langword="false"/> if it was not.
		/// </returns>
		public bool Reconfigure(ushort configUid, Capabilities capabilities)
		{
			DanteDeviceDriver newDevice;
			DanteDeviceDriver oldDevice;
			DanteDeviceSettings newSettings;
			bool reassigned;

			using (configurationLock.Write())
			{
				AssistantLoaderViewOptions config = this.configurations.TryGetValueOrDefault(configUid);
				if (config == null)
				{
					return false;
				}

				// A networked configuration cannot be reconfigured. The same applies when the
				// linked device is missing or online; that case is logged below as "online".
				if (config.IsNetworked)
				{
					return false;
				}

				oldDevice = config.LinkedDevice;
				if (oldDevice == null || oldDevice.IsOnline)
				{
					traceSource.TraceEvent(TraceEventType.Warning, 0,
					    "Aborting reconfiguration of {0} with " +
					    "[{1}] because the device is online.",
					    oldDevice, capabilities);
					return false;
				}

				// Create devices so that this method can double-check the
				// inputs before destructively destroying config.LinkedDevice
				newSettings = new DanteDeviceSettings
				{
					Name = oldDevice.Name,
					Classification = oldDevice.Classification,
					Capabilities = capabilities,
				};
				// The old device is renamed before the new one is created. Presumably this lets
				// the new device take over the original name without a clash. The rename is
				// undone if creation or reassignment then fails.
				oldDevice.Name = "Unconfigured";
				newDevice =
				    deviceFactory.CheckComponent(newSettings);
				if (newDevice == null)
				{
					oldDevice.Name = newSettings.Name;
					return false;
				}

				reassigned = this.ReassignDevice(config, newDevice, false);
			}

			// The new device holds the name, so it is purged, outside the lock, before the old
			// device takes the name back.
			if (!reassigned)
			{
				this.PurgeIfNotOnline(newDevice);
				oldDevice.Name = newSettings.Name;
				return false;
			}



			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(
			    configUid, newDevice, oldDevice));

			// Purging happens outside the lock, after listeners have seen the change. The old
			// device is purged only if it is offline.
			this.PurgeIfNotOnline(oldDevice);

			return true;
		}

		#endregion

		#region ReassignConfiguration

		/// <summary>
		/// Invoked to reassign a Dante device to the configuration with the
		/// specified Uid.
		/// </summary>
		/// <remarks>
		/// <para>
		/// There is no restriction on online state for either the
		/// <paramref name="configUid"/>
		/// or
		/// <paramref name="danteDeviceDriver"/>
		/// whenever this operation is performed.
		/// </para>
		/// </remarks>
		/// <param name="configUid">
		/// The configuration Uid identifying the configuration to be
		/// reconfigured.
		/// </param>
		/// <param name="danteDeviceDriver">
		/// The Dante device driver to which the offline device is to be
		/// bound.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the reassignment succeeded;
		/// <see langword="false"/> if it did not.
		/// </returns>
		public bool ReassignConfiguration(ushort configUid,
		    DanteDeviceDriver danteDeviceDriver)
		{
			DanteDeviceDriver replacementDevice;

			using (configurationLock.Write())
			{
				AssistantLoaderViewOptions config = this.configurations.TryGetValueOrDefault(configUid);
				if (config == null)
				{
					return false;
				}
				replacementDevice = config.LinkedDevice;

				// Passing the driver's HasBeenBrowsed makes the configuration take on the browse
				// state of the device it is now bound to. The other callers pass false.
				if (!this.ReassignDevice(config, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
				{
					return false;
				}
			}



			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(
			    configUid, danteDeviceDriver, replacementDevice));

			// This is the device that was linked before the reassignment, not the new one. It is
			// purged only when it is offline.
			this.PurgeIfNotOnline(replacementDevice);

			return true;
		}

		#endregion

		#region DeassignConfiguration

		/// <summary>
		/// Invoked to deassign the Dante device from the configuration
		/// with the specified Uid.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This operation is only valid to perform when the
		/// <see cref="IOfflineDevice.LinkedDevice"/> is not online.
		/// </para>
		/// <para>
		/// When successful this re-raises the
		/// <see cref="ConfigurationDeleted"/>
		/// and
		/// <see cref="ConfigurationAdded"/>
		/// events.
		/// </para>
		/// <para>
		/// If
		/// <see cref="OnlineOfflineConfig.HasEverBeenBrowsed"/>
		/// is false and the
		/// <see cref="IOfflineDevice.LinkedDevice"/>
		/// is not online then the
		/// corresponding offline device will be automatically purged.
		/// </para>
		/// </remarks>
		/// <param name="configUid">
		/// The configuration Uid identifying the configuration to be
		/// deassigned.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the configuration was deassigned;
		/// <see langword="false"/> if it was not.
		/// </returns>
		public bool DeassignConfiguration(ushort configUid)
		{
			DanteDeviceDriver unconfiguredDevice;
			DanteDeviceDriver oldAssignedDevice;

			using (configurationLock.Write())
			{
				AssistantLoaderViewOptions config = this.configurations.TryGetValueOrDefault(configUid);
				if (config == null)
				{
					return false;
				}

				oldAssignedDevice = config.LinkedDevice;
				// The configuration is kept, but bound to a new unconfigured device of the same
				// classification. This assumes LinkedDevice is not null.
				unconfiguredDevice  =
				    deviceFactory.CheckComponent(oldAssignedDevice.Classification,
				    null);
				if (unconfiguredDevice  == null)
				{
					return false;
				}

				if (!this.ReassignDevice(config, unconfiguredDevice, false))
				{
					return false;
				}
			}



			this.OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid,
			    unconfiguredDevice, oldAssignedDevice));

			this.PurgeIfNotOnline(oldAssignedDevice);

			return true;
		}

		#endregion

		#region DeleteConfiguration

		/// <summary>
		/// Deletes the configuration with the specified Uid from this.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When successful this raises the
		/// <see cref="ConfigurationDeleted"/>
		/// event.
		/// </para>
		/// <para>
		/// If
		/// <see cref="OnlineOfflineConfig.HasEverBeenBrowsed"/>
		/// is false and the
		/// <see cref="OfflineDeviceConfig.LinkedDevice"/>
		/// is not online then the
		/// corresponding offline device will be automatically purged.
		/// </para>
		/// </remarks>
		/// <param name="configUid">
		/// The configuration Uid identifying the configuration to e deleted.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the configuration was removed;
		/// <see langword="false"/> if it was not.
		/// </returns>
		public bool DeleteConfiguration(ushort configUid)
		{
			DanteDeviceDriver device;
			using (configurationLock.Write())
			{
				if (!this.TryRemoveConfiguration(configUid, out device))
				{
					return false;
				}
			}

			// Notifications and any purge run after the lock is released, which avoids re-entering
			// the NoRecursion lock from handlers.
			this.NotifyConfigurationDeleted(configUid, device);

			this.OnConfigurationCollectionChanged();

			return true;
		}

		#endregion

		#region DeleteAllConfigurations

		/// <summary>
		/// Deletes all configurations.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When one or more configuration is deleted, this raises the
		/// <see cref="ConfigurationDeleted"/>
		/// event.
		/// </para>
		/// <para>
		/// If
		/// <see cref="OnlineOfflineConfig.HasEverBeenBrowsed"/>
		/// is false and the
		/// <see cref="OfflineDeviceConfig.LinkedDevice"/>
		/// is not online then the
		/// corresponding offline device will be automatically purged.
		/// </para>
		/// </remarks>
		public void DeleteAllConfigurations()
		{
			Dictionary<ushort, DanteDeviceDriver> deletedConfigs =
			    new Dictionary<ushort, DanteDeviceDriver>();

			// We must use a "copy" of the Keys because this iterator
			// is likely to alter the dictionary.
			using (this.configurationLock.Write())
			{
				// ToArray takes a snapshot of the keys, because TryRemoveConfiguration changes the
				// dictionary during enumeration.
				foreach (ushort configUid in this.configurations.Keys.ToArray())
				{
					DanteDeviceDriver device;
					if (!this.TryRemoveConfiguration(configUid, out device))
					{
						continue;
					}

					deletedConfigs.Add(configUid, device);
				}
			}

			// When nothing was deleted, no events are raised at all, not even
			// ConfigurationCollectionChanged.
			if (deletedConfigs.Count == 0)
			{
				return;
			}


			// Each deleted configuration gets its own ConfigurationDeleted and possible purge. A
			// single ConfigurationCollectionChanged follows, after all of them.
			foreach (var deletedConfig in deletedConfigs)
			{
				this.NotifyConfigurationDeleted(deletedConfig.Key,
				    deletedConfig.Value);
			}

			this.OnConfigurationCollectionChanged();
		}

		#endregion

		#region ConfigurationAdded

		public event EventHandler<ConfigurationEventArgs>
		    ConfigurationAdded
		{
			// Lock-free add. The loop combines the handler with the snapshot it read, then retries
			// if another thread replaced the delegate in the meantime. The same pattern is used
			// for every event below.
			add
			{
				EventHandler<ConfigurationEventArgs> localDelegate2 =
				    this.configurationAdded;
				EventHandler<ConfigurationEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationEventArgs> combinedDelegate2 =
					    (EventHandler<ConfigurationEventArgs>)
					    Delegate.Combine(resultDelegate2, value);
					EventHandler<ConfigurationEventArgs> exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationAdded,
					    combinedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}

			remove
			{
				EventHandler<ConfigurationEventArgs> localDelegate2 =
				    this.configurationAdded;
				EventHandler<ConfigurationEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationEventArgs> removedDelegate2 =
					    (EventHandler<ConfigurationEventArgs>)
					    Delegate.Remove(resultDelegate2, value);
					EventHandler<ConfigurationEventArgs> exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationAdded,
					    removedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}
		}

		private void OnConfigurationAdded(ConfigurationEventArgs e)
		{
			// Reads the field once, so the handler list cannot become null between the check and
			// the call.
			EventHandler<ConfigurationEventArgs> eh =
			    this.configurationAdded;

			if (eh != null)
			{
				eh(this, e);
			}
		}

		public event EventHandler<ConfigurationEventArgs>
		    ConfigurationDeleted
		{
			add
			{
				EventHandler<ConfigurationEventArgs> localDelegate2 =
				    this.configurationDeleted;
				EventHandler<ConfigurationEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationEventArgs> combinedDelegate2 =
					    (EventHandler<ConfigurationEventArgs>)
					    Delegate.Combine(resultDelegate2, value);
					EventHandler<ConfigurationEventArgs> exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationDeleted,
					    combinedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}

			remove
			{
				EventHandler<ConfigurationEventArgs> localDelegate2 =
				    this.configurationDeleted;
				EventHandler<ConfigurationEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationEventArgs> removedDelegate2 =
					    (EventHandler<ConfigurationEventArgs>)
					    Delegate.Remove(resultDelegate2, value);
					EventHandler<ConfigurationEventArgs> exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationDeleted,
					    removedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}
		}

		private void OnConfigurationDeleted(ConfigurationEventArgs e)
		{
			EventHandler<ConfigurationEventArgs> eh =
			    this.configurationDeleted;

			if (eh != null)
			{
				eh(this, e);
			}
		}

		public event EventHandler<ConfigurationChangeEventArgs>
		    ConfigurationUpdated
		{
			add
			{
				EventHandler<ConfigurationChangeEventArgs> localDelegate2 =
				    this.configurationUpdated;
				EventHandler<ConfigurationChangeEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationChangeEventArgs> combinedDelegate2 =
					    (EventHandler<ConfigurationChangeEventArgs>)
					    Delegate.Combine(resultDelegate2, value);
					EventHandler<ConfigurationChangeEventArgs>
					exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationUpdated,
					    combinedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}

			remove
			{
				EventHandler<ConfigurationChangeEventArgs> localDelegate2 =
				    this.configurationUpdated;
				EventHandler<ConfigurationChangeEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationChangeEventArgs> removedDelegate2 =
					    (EventHandler<ConfigurationChangeEventArgs>)
					    Delegate.Remove(resultDelegate2, value);
					EventHandler<ConfigurationChangeEventArgs>
					exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationUpdated,
					    removedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}
		}

		private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
		{
			EventHandler<ConfigurationChangeEventArgs> eh =
			    this.configurationUpdated;

			if (eh != null)
			{
				eh(this, e);
			}
		}

		public event EventHandler<ConfigurationEventArgs>
		    ConfigurationPropertiesChanged
		{
			add
			{
				EventHandler<ConfigurationEventArgs> localDelegate2 =
				    this.configurationPropertiesChanged;
				EventHandler<ConfigurationEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationEventArgs> combinedDelegate2 =
					    (EventHandler<ConfigurationEventArgs>)
					    Delegate.Combine(resultDelegate2, value);
					EventHandler<ConfigurationEventArgs> exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationPropertiesChanged,
					    combinedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}

			remove
			{
				EventHandler<ConfigurationEventArgs> localDelegate2 =
				    this.configurationPropertiesChanged;
				EventHandler<ConfigurationEventArgs> resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler<ConfigurationEventArgs> removedDelegate2 =
					    (EventHandler<ConfigurationEventArgs>)
					    Delegate.Remove(resultDelegate2, value);
					EventHandler<ConfigurationEventArgs> exchangedDelegate2 =
					    Interlocked.CompareExchange(
					    ref this.configurationPropertiesChanged, removedDelegate2,
					    resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				} while (localDelegate2 != resultDelegate2);
			}
		}

		private void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
		{
			EventHandler<ConfigurationEventArgs> eh =
			    this.configurationPropertiesChanged;

			if (eh != null)
			{
				eh(this, e);
			}
		}

		public event EventHandler ConfigurationCollectionChanged
		{
			add
			{
				EventHandler localDelegate2 = this.configurationCollectionChanged;
				EventHandler resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler combinedDelegate2 =
					  (EventHandler) Delegate.Combine(resultDelegate2, value);
					EventHandler exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationCollectionChanged,
					    combinedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				}
				while (localDelegate2 != resultDelegate2);
			}

			remove
			{
				EventHandler localDelegate2 = this.configurationCollectionChanged;
				EventHandler resultDelegate2;
				do
				{
					resultDelegate2 = localDelegate2;
					EventHandler removedDelegate2 =
					    (EventHandler) Delegate.Remove(
					    resultDelegate2, value);
					EventHandler exchangedDelegate2 =
					    Interlocked.CompareExchange(ref this.configurationCollectionChanged,
					    removedDelegate2, resultDelegate2);
					localDelegate2 = exchangedDelegate2;
				}
				while (localDelegate2 != resultDelegate2);
			}
		}

		private void OnConfigurationCollectionChanged()
		{
			EventHandler eh = this.configurationCollectionChanged;

			if (eh != null)
			{
				eh(this, EventArgs.Empty);
			}
		}

		#endregion

		#region AllOfflineDeviceConfigurations

		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
				using (this.configurationLock.Read())
				{
					// Returns a copy, so callers may enumerate it without holding the lock or
					// seeing later changes.
					return this.configurations.Values.ToArray<ISpecifiesOfflineDevice>();
				}
			}
		}

		#endregion

		#region GetOfflineDeviceConfiguration

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(
		    DanteDeviceDriver danteDeviceDriver)
		{
			using (this.configurationLock.Read())
			{
				return this.FindConfiguration(danteDeviceDriver);
			}
		}

		#endregion

		#region GetOfflineDeviceConfiguration

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(
		    ushort configUid)
		{
			using (this.configurationLock.Read())
			{
				return this.configurations.TryGetValueOrDefault(configUid);
			}
		}

		#endregion

		private AssistantLoaderViewOptions FindConfiguration(
		    DanteDeviceDriver device)
		{
			// Linear search by reference equality. Callers must hold at least the read lock.
			return this.configurations.Values.FirstOrDefault(
			    configuration => configuration.LinkedDevice == device);
		}

		private readonly ReaderWriterLockSlim configurationLock =
		    new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

		private readonly
		    Dictionary<ushort, AssistantLoaderViewOptions> configurations =
		    new Dictionary<ushort, AssistantLoaderViewOptions>();

		private readonly ConditionTokenViewOptions deviceFactory;
		private readonly Purger devicePurger;

		private ISpecifiesOfflineDevice configurationUndergoingReassignment;

		private EventHandler<ConfigurationEventArgs> configurationAdded;
		private EventHandler<ConfigurationEventArgs> configurationDeleted;
		private EventHandler<ConfigurationChangeEventArgs> configurationUpdated;
		private EventHandler<ConfigurationEventArgs> configurationPropertiesChanged;
		private EventHandler configurationCollectionChanged;

		private bool ReassignDevice(AssistantLoaderViewOptions configuration,
		    DanteDeviceDriver device, bool? overrideHasEverBeenBrowsed = null)
		{
			// Marks the configuration that is being rebound. That way, any IsNetworkedChanged it
			// raises during DisposeStream is not passed on as ConfigurationPropertiesChanged. The
			// marker is cleared in finally, so a throw cannot leave it set and silence later
			// changes.
			this.ConfigurationUndergoingReassignment = configuration;
			try
			{
				return configuration.
				    DisposeStream(device, overrideHasEverBeenBrowsed);
			}
			finally
			{
				this.ConfigurationUndergoingReassignment = null;
			}
		}

		private bool TryRemoveConfiguration(ushort configUid,
		    out DanteDeviceDriver device)
		{
			device = null;
			AssistantLoaderViewOptions configuration = this.configurations.TryGetValueOrDefault(configUid);
			if (configuration == null)
			{
				return false;
			}
			device = configuration.LinkedDevice;
			// The handler is detached before Dispose, so disposal cannot raise a
			// properties-changed event for a configuration that is being removed. Callers must
			// hold the write lock.
			configuration.IsNetworkedChanged -=
			    OnConfigurationIsNetworkedChanged;
			configuration.Dispose();
			this.configurations.Remove(configUid);

			return true;
		}

		private void NotifyConfigurationDeleted(ushort configUid,
		    DanteDeviceDriver device)
		{
			this.OnConfigurationDeleted(
			    new ConfigurationEventArgs(configUid, device));

			this.PurgeIfNotOnline(device);
		}

		private void PurgeIfNotOnline(DanteDeviceDriver device)
		{
			// Devices that are online are never purged, because only offline leftovers are removed
			// from the host.
			if (device.IsOnline)
			{
				return;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0,
			    "Automatically purging Dante device {0} because it is " +
			    "not online.", device);
			this.devicePurger.
			    PurgeDevice(device);
		}

		/// <summary>
		/// Yields the lowest UID not already in use. With UIDs 0, 1 and 3 taken, the result is 2.
		/// Only 0 to 65534 are tried, because Range(0, 65535) stops short of ushort.MaxValue. When
		/// every one of those is taken, First throws InvalidOperationException. The caller must
		/// hold the write lock, because this reads the configurations dictionary.
		/// </summary>
		private ushort NextAvailableUid =>
		    Enumerable.Range(0, (int)ushort.MaxValue)
		    .Select(value => unchecked((ushort)value))
		    .First(IsUidAvailable);

		private void OnHostedDeviceRemoved(object sender,
		    DeviceEventArgs e)
		{
			DanteDeviceDriver dante =
			    e.DeviceDriver as DanteDeviceDriver;

			// The handler is detached so that a removed driver no longer keeps this instance
			// subscribed.
			if (dante != null)
			{
				dante.AttemptedRenameToOfflineDevice -= this.OnAttemptedRenameToOfflineDevice;
			}
			// This cast throws InvalidCastException when the removed device is not a
			// DanteDeviceDriver, even though the `as` check above allows for that case.
			this.RemoveDanteDevice((DanteDeviceDriver)e.DeviceDriver);
		}

		private void OnHostedDeviceAdded(object sender,
		    DeviceEventArgs e)
		{
			DanteDeviceDriver dante =
			    e.DeviceDriver as DanteDeviceDriver;

			if (dante != null)
			{
				dante.AttemptedRenameToOfflineDevice += this.OnAttemptedRenameToOfflineDevice;
			}
		}

		private void OnConfigurationIsNetworkedChanged(object sender,
		    ConfigurationEventArgs e)
		{
			// Compares references with the configuration that ReassignDevice is currently
			// rebinding. A reassignment already raises ConfigurationUpdated, so a second
			// properties-changed event for it is dropped.
			if (this.ConfigurationUndergoingReassignment == sender)
			{
				return;
			}

			this.OnConfigurationPropertiesChanged(e);
		}

		private void OnAttemptedRenameToOfflineDevice(object sender,
		    NameClashEventArgs e)
		{
			DanteDeviceDriver offlineDevice =
			    (DanteDeviceDriver)e.Target;
			// The lookup takes the read lock, which is released before ReassignConfiguration
			// below takes the write lock itself.
			AssistantLoaderViewOptions cfg;
			using (this.configurationLock.Read())
			{
				cfg = this.FindConfiguration(offlineDevice);
			}

			//
			// Is this an offline device?
			//
			if (cfg != null)
			{
				DanteDeviceDriver oldName = (DanteDeviceDriver)sender;

				traceSource.TraceEvent(TraceEventType.Warning, 0,
				    "Handling attempt to rename Dante device {0} to {1}. " +
				    "Since {1} is offline, it will reconfigured to use " +
				    "{0} as its actual device driver.", oldName.Name,
				    offlineDevice.Name);

				// The configuration is rebound to the device that tried to take the offline
				// device's name. ReassignConfiguration then purges the previous offline device if
				// it is not online.
				this.ReassignConfiguration(cfg.Uid, oldName);
				return;
			}

			// The target has no configuration, so it is purged when it is offline. This clears the
			// way for the rename.
			this.PurgeIfNotOnline(offlineDevice);
		}

		private bool IsUidAvailable(ushort uid)
		{
			return !this.configurations.ContainsKey(uid);
		}
	}
}
