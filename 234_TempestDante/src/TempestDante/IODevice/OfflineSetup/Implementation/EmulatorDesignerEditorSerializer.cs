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
  /// A <see cref="IConfiguresOfflineDevices"/>, realised as a MEF singleton service, which exposes
  /// methods by which offline setups can be modified. This class manages a list of the extant offline
  /// setups, and is responsible for configuring all Dante devices for offline use.
  /// </summary>
  [Export(typeof (IConfiguresOfflineDevices)), Export, PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class EmulatorDesignerEditorSerializer : IConfiguresOfflineDevices
  {
    #region Construction and Initialisation

    /// <summary>
    /// Creates a new configuration container.
    /// </summary>
    /// <param name="deviceDriverLookupService">Provides new Dante device drivers.</param>
    /// <param name="danteDevicePurger">Purges Dante device drivers which are no longer needed.</param>
    [ImportingConstructor]
    EmulatorDesignerEditorSerializer(VectorEditorSerializer deviceDriverLookupService,
                                     Purger danteDevicePurger)
    {
      m_DeviceDriverLookupService = deviceDriverLookupService;
      m_DanteDevicePurger = danteDevicePurger;

      // Subscribing here means every removal from the host, whether or not it has a configuration,
      // runs through RemoveDanteDevice, which keeps no configuration linked to a driver the host
      // no longer holds.
      DanteDevicesHost.Instance.HostedDevices.RemovedDevice += OnRemovedDevice;
      DanteDevicesHost.Instance.HostedDevices.AddedDevice += OnAddedDevice;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Provides a source of device drivers to produce new offline setups under various circumstances,
    /// such as when one is requested.
    /// </summary>
    readonly VectorEditorSerializer m_DeviceDriverLookupService;
    /// <summary>
    /// Removes device drivers when configurations are deleted.
    /// </summary>
    readonly Purger m_DanteDevicePurger;
    /// <summary>
    /// Protects access to the data in this class. We use a read/write lock to allow for multithreaded
    /// reads and serialized writes.
    /// </summary>
    readonly ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
    /// <summary>
    /// Stores all the extant offline setups.
    /// </summary>
    readonly Dictionary<ushort, NodeQueueEditorSerializer> m_Configurations =
      new Dictionary<ushort, NodeQueueEditorSerializer>();

    #endregion

    #region Logging

    static readonly SeverityTraceSource s_Log =
      new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer",
                              SourceLevels.Information);

    #endregion

    #region Properties

    /// <summary>
    /// The configuration which is to be reassigned to a new device driver.
    /// </summary>
    ISpecifiesOfflineDevice ConfigurationUndergoingReassignment { get; set; }

    #endregion

    #region Implementation of IConfiguresOfflineDevices

    /// <summary>
    /// Adds a Dante device driver to this configuration container, thereby configuring that
    /// Dante device for offline use. The device driver is implicitly reconfigured according
    /// to the driver's <see cref="DeviceDriverBase.Classification"/>.
    /// </summary>
    /// <param name="danteDeviceDriver">A Dante device driver.</param>
    /// <param name="overrideHasEverBeenBrowsed">An optional override of whether the device
    /// has ever been browsed.</param>
    /// <returns>An <see cref="ISpecifiesOfflineDevice"/>, which contains all the offline setup
    /// configuration for <paramref name="danteDeviceDriver"/>; or <c>null</c>, if the
    /// device driver has already been added to this container.</returns>
    public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
    {
      ushort configUid;
      NodeQueueEditorSerializer configuration;

      using(m_Lock.Write())
      {
        // Only hosted drivers may be configured, so each configuration stays linked to a driver
        // that the host can later report as removed.
        if(!DanteDevicesHost.Instance.HostedDevices.Contains(danteDeviceDriver))
          throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver");

        //If the driver provided has already been configured, abort the operation.
        if(TryGetConfigurationForDevice(danteDeviceDriver) != null)
          return null;

        //Produce model unique identifier.
        configUid = this.FreeContext;

        configuration = new NodeQueueEditorSerializer(configUid, danteDeviceDriver, overrideHasEverBeenBrowsed);
        // Subscribed only after construction, so IsNetworked changes raised while the
        // configuration is being built are not reported.
        configuration.IsNetworkedChanged += UpdateConfiguration;
        m_Configurations[configUid] = configuration;
      }

      // Events are raised after the lock is released so handlers may call back into this container
      // without breaking the non-recursive lock.
      OnConfigurationAdded(new ConfigurationEventArgs(configUid, danteDeviceDriver));

      OnCollectionChanged();

      return configuration;
    }

    public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
    {
      NodeQueueEditorSerializer configuration;
      bool deleted = false;

      using(m_Lock.Write())
      {
        configuration = TryGetConfigurationForDevice(danteDeviceDriver);

        if(configuration == null)
          return false;

        //Produce new driver.
        DanteDeviceDriver replacement =
          m_DeviceDriverLookupService.PublishSelection(danteDeviceDriver.Classification);

        if(replacement == null)
        {
          s_Log.TraceEvent(TraceEventType.Warning, 0,
                           "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.",
                           danteDeviceDriver, configuration);

          // With no replacement available the configuration is dropped. The IsNetworkedChanged
          // handler is detached here, as in detachAndRemove.
          configuration.IsNetworkedChanged -= UpdateConfiguration;
          m_Configurations.Remove(configuration.Uid);
          configuration.Dispose();
          deleted = true;
        }
        else
        {
          // The reassignment is forced to count as never browsed, since the replacement has not
          // been seen on the network.
          if(!reassign(configuration, replacement, false))
            return false;
        }

      }

      // A deleted configuration is announced as a deletion and a collection change; a reassigned
      // one as an update.
      if(deleted)
      {
        OnConfigurationDeleted(new ConfigurationEventArgs(configuration.Uid, danteDeviceDriver));
        OnCollectionChanged();
        return true;
      }

      OnConfigurationChanged(new ConfigurationChangeEventArgs(configuration.Uid, configuration.LinkedDevice, danteDeviceDriver));

      return true;
    }

    #endregion

    #region Offline Device Configuration Management

    /// <summary>
    /// Creates a new configuration for a Dante device driver with the same settings as that
    /// provided in <paramref name="danteDeviceClassification"/>. It is necessary to configure
    /// Dante devices for offline use before they can be used offline, and it is what this
    /// method accomplishes.
    /// <para/>
    /// The type of Dante device driver allocated for this purpose is controlled by
    /// <paramref name="danteDeviceClassification"/>.
    /// <para/>
    /// Once a device driver has become configured, it cannot be reconfigured again. The
    /// device will remain configured until it is either explicitly deconfigured or removed.
    /// </summary>
    /// <param name="danteDeviceClassification">A Dante device classification.</param>
    /// <returns>A new <see cref="ISpecifiesOfflineDevice"/>, or <c>null</c>, if any errors
    /// prevented the creation of the new configuration.</returns>
    public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
    {
      //Ask lookup service for a new device driver which uses these settings.
      //This will never return a device driver which is already hosted.
      DanteDeviceDriver danteDeviceDriver =
        m_DeviceDriverLookupService.PublishSelection(danteDeviceClassification);

      // No driver could be supplied for this classification, so nothing is created and no events
      // are raised.
      if(danteDeviceDriver == null)
        return null;

      // Called through the interface to the same AddDanteDevice, which takes the write lock; this
      // method must therefore not be called while the lock is held.
      return ((IConfiguresOfflineDevices)this).AddDanteDevice(danteDeviceDriver, null);
    }

    /// <summary>
    /// Reconfigures an existing configuration in this container, and also the device driver
    /// associated with that configuration. The configuration with a UID equal to
    /// <paramref name="configUid"/> will be reconfigured to a Dante device of the type
    /// specified in <paramref name="capabilities"/>. The device name and classification
    /// of the pre-existing device driver is retained. The device driver to which the
    /// configuration was linked is purged if it is offline, and the new device driver is
    /// linked to the configuration. Accordingly, the new Dante device driver has the same
    /// name as the original device driver, and is therefore, to all intents and purposes,
    /// identical to it.
    /// </summary>
    /// <remarks>This method will fail and return <c>false</c> if the configuration in
    /// question is networked, or if its device driver is missing or online.</remarks>
    /// <param name="configUid">The UID of the configuration to reconfigure. This
    /// must already exist.</param>
    /// <param name="capabilities">The type of Dante device driver capabilities
    /// to which the configuration should be reconfigured.</param>
    /// <returns><c>true</c> if <paramref name="configUid"/> specifies the UID of an existing
    /// configuration and <paramref name="capabilities"/> was valid; otherwise <c>false</c>.</returns>
    public bool Reconfigure(ushort configUid, Capabilities capabilities)
    {
      DanteDeviceDriver oldDanteDeviceDriver;
      DanteDeviceDriver newDanteDeviceDriver;
      DanteDeviceSettings configData;
      bool reassigned;

      using(m_Lock.Write())
      {
        NodeQueueEditorSerializer configuration =
          m_Configurations.TryGetValueOrDefault(configUid, null);

        if(configuration == null)
          return false;

        //If device is networked, supporting must not change; abort.
        if(configuration.IsNetworked)
          return false;

        oldDanteDeviceDriver = configuration.LinkedDevice;

        if(oldDanteDeviceDriver == null ||
           oldDanteDeviceDriver.IsOnline)
        {
          s_Log.TraceEvent(TraceEventType.Warning, 0,
                           "Aborting reconfiguration of {0} with [{1}] because the device is online.",
                           oldDanteDeviceDriver, capabilities);
          return false;
        }

        configData = new DanteDeviceSettings
        {
          Name = oldDanteDeviceDriver.Name,
          Classification = oldDanteDeviceDriver.Classification,
          Capabilities = capabilities
        };

        //Rename old device driver to prevent name clashing.
        oldDanteDeviceDriver.Name = "Unconfigured";

        //Ask lookup service for a new device driver which uses these settings.
        //This will never return a device driver which is already hosted.
        newDanteDeviceDriver =
          m_DeviceDriverLookupService.PublishSelection(configData);

        // The old driver has already been renamed, so on failure its original name is restored.
        if(newDanteDeviceDriver == null)
        {
          oldDanteDeviceDriver.Name = configData.Name;
          return false;
        }

        reassigned = reassign(configuration, newDanteDeviceDriver, false);

      }

      // The new driver holds the name, so it is purged, outside the lock, before the old driver
      // takes the name back.
      if(!reassigned)
      {
        purgeIfOffline(newDanteDeviceDriver);
        oldDanteDeviceDriver.Name = configData.Name;
        return false;
      }

      OnConfigurationChanged(new ConfigurationChangeEventArgs(configUid, newDanteDeviceDriver, oldDanteDeviceDriver));

      // Purging happens after the change event so handlers still see the old driver before it is
      // removed from the host; an online old driver is kept.
      purgeIfOffline(oldDanteDeviceDriver);

      return true;
    }

    /// <summary>
    /// Reassigns the configuration with the specified <paramref name="configUid"/> to
    /// the <paramref name="danteDeviceDriver"/> specified. Only devices known to have
    /// been browsed are allowed, as pre-existing Dante devices can only be reconfigured
    /// for offline use iff they are known to have been browsed.
    /// </summary>
    /// <param name="configUid">The configuration UID.</param>
    /// <param name="danteDeviceDriver">A Dante device driver.</param>
    /// <returns><c>true</c> if <paramref name="configUid"/> refers to an existing
    /// configuration and that configuration was eligible for reassignment,
    /// <i>viz.</i> <paramref name="danteDeviceDriver"/> was known to have been
    /// browsed; otherwise <c>false</c>.</returns>
    public bool ReassignConfiguration(ushort configUid,
                                      DanteDeviceDriver danteDeviceDriver)
    {
      DanteDeviceDriver oldDanteDeviceDriver;

      using(m_Lock.Write())
      {
        NodeQueueEditorSerializer configuration =
          m_Configurations.TryGetValueOrDefault(configUid, null);

        if(configuration == null)
          return false;

        // Captured before reassign, because afterwards LinkedDevice points at the new driver.
        oldDanteDeviceDriver = configuration.LinkedDevice;

        // The driver's own HasBeenBrowsed is passed as the override, so the configuration records
        // the true browsed state of the device it now uses.
        if(!reassign(configuration, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
          return false;
      }

      OnConfigurationChanged(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, oldDanteDeviceDriver));

      purgeIfOffline(oldDanteDeviceDriver);

      return true;
    }

    /// <summary>
    /// Deassigns the configuration with the specified <paramref name="configUid"/>. To
    /// deassign means to deconfigure the Dante device driver and replace it with a new
    /// one of the same Dante device type (ie both devices will have the same
    /// <see cref="DeviceDriverBase.Classification"/>).
    /// </summary>
    /// <param name="configUid">The UID of an existing configuration.</param>
    /// <returns><c>true</c> if <paramref name="configUid"/> refers to an existing
    /// configuration; otherwise <c>false</c>.</returns>
    public bool DeassignConfiguration(ushort configUid)
    {
      DanteDeviceDriver oldDanteDeviceDriver;
      DanteDeviceDriver newDanteDeviceDriver;

      using(m_Lock.Write())
      {
        NodeQueueEditorSerializer configuration =
          m_Configurations.TryGetValueOrDefault(configUid, null);

        if(configuration == null)
          return false;

        oldDanteDeviceDriver = configuration.LinkedDevice;

        //Produce new driver.
        newDanteDeviceDriver =
          m_DeviceDriverLookupService.PublishSelection(oldDanteDeviceDriver.Classification);

        if(newDanteDeviceDriver == null)
          return false;

        if(!reassign(configuration, newDanteDeviceDriver, false))
          return false;

      }

      OnConfigurationChanged(new ConfigurationChangeEventArgs(configUid, newDanteDeviceDriver, oldDanteDeviceDriver));

      purgeIfOffline(oldDanteDeviceDriver);

      return true;
    }

    /// <summary>
    /// Deletes the existing configuration specified by <paramref name="configUid"/> from this
    /// container and reconfigures the device driver (thereby removing it from offline mode).
    /// </summary>
    /// <param name="configUid">The UID of an existing configuration.</param>
    /// <returns><c>true</c> if <paramref name="configUid"/> refers to an existing
    /// configuration; otherwise <c>false</c>.</returns>
    public bool DeleteConfiguration(ushort configUid)
    {
      DanteDeviceDriver danteDeviceDriver;

      using(m_Lock.Write())
      {
        // Detaching under the lock and raising events and purging afterwards keeps callbacks and
        // the purger outside the lock.
        if(!detachAndRemove(configUid, out danteDeviceDriver))
          return false;
      }

      reloadAndPostRemove(configUid, danteDeviceDriver);

      OnCollectionChanged();

      return true;
    }

    /// <summary>
    /// Deletes all existing configurations managed by this container. All the Dante device drivers
    /// managed by this container are consequently deconfigured.
    /// </summary>
    public void DeleteAllConfigurations()
    {
      var unlinkedConfigs = new Dictionary<ushort, DanteDeviceDriver>();

      using(m_Lock.Write())
      {
        // Keys are copied because detachAndRemove removes entries, and removing while enumerating
        // the live key collection would throw.
        foreach(ushort configUid in m_Configurations.Keys.ToArray())
        {
          DanteDeviceDriver danteDeviceDriver;

          if(detachAndRemove(configUid, out danteDeviceDriver))
            unlinkedConfigs.Add(configUid, danteDeviceDriver);
        }
      }

      // Nothing removed means nothing to announce, so ConfigurationCollectionChanged is raised
      // only on a real change.
      if(unlinkedConfigs.Count == 0)
        return;

      foreach(KeyValuePair<ushort, DanteDeviceDriver> unlinkedConfig in unlinkedConfigs)
      {
        // Each deletion is announced separately, then one collection change follows the whole
        // batch.
        reloadAndPostRemove(unlinkedConfig.Key, unlinkedConfig.Value);
      }

      OnCollectionChanged();
    }

    #endregion

    #region Events

    /// <summary>
    /// Signalled when a Dante device has been configured for offline use,
    /// <i>viz.</i> when a Dante device driver has been allocated wherein
    /// <see cref="ISpecifiesOfflineDevice.IsNetworked"/> is <c>false</c>.
    /// </summary>
    public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
    /// <summary>
    /// Raises the <see cref="ConfigurationAdded"/> event.
    /// </summary>
    /// <param name="e">Event data.</param>
    void OnConfigurationAdded(ConfigurationEventArgs e)
    {
      EventHandler<ConfigurationEventArgs> handler = ConfigurationAdded;
      if(handler != null)
        handler(this, e);
    }

    /// <summary>
    /// Signalled when a configuration has been deleted from this container.
    /// </summary>
    public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
    /// <summary>
    /// Raises the <see cref="ConfigurationDeleted"/> event.
    /// </summary>
    /// <param name="e">Event data.</param>
    void OnConfigurationDeleted(ConfigurationEventArgs e)
    {
      EventHandler<ConfigurationEventArgs> handler = ConfigurationDeleted;
      if(handler != null)
        handler(this, e);
    }

    /// <summary>
    /// Signalled when a configuration changes to refer to a different device driver,
    /// such as when an offline device driver is subsequently linked to an online device driver.
    /// </summary>
    public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
    /// <summary>
    /// Raises the <see cref="ConfigurationUpdated"/> event.
    /// </summary>
    /// <param name="e">Event data.</param>
    void OnConfigurationChanged(ConfigurationChangeEventArgs e)
    {
      EventHandler<ConfigurationChangeEventArgs> handler = ConfigurationUpdated;
      if(handler != null)
        handler(this, e);
    }

    /// <summary>
    /// Signalled when the properties of a Dante device's offline setup changes, <i>viz.</i>
    /// when <see cref="ISpecifiesOfflineDevice.IsNetworked"/> has been modified.
    /// </summary>
    public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;
    /// <summary>
    /// Raises the <see cref="ConfigurationPropertiesChanged"/> event.
    /// </summary>
    /// <param name="e">Event data.</param>
    void OnPropertiesChanged(ConfigurationEventArgs e)
    {
      EventHandler<ConfigurationEventArgs> handler = ConfigurationPropertiesChanged;
      if(handler != null)
        handler(this, e);
    }

    /// <summary>
    /// Signalled when the set of configurations changes, especially
    /// <see cref="AllOfflineDeviceConfigurations"/>.
    /// <para/>
    /// This event is for UI bindings.
    /// </summary>
    public event EventHandler ConfigurationCollectionChanged;
    /// <summary>
    /// Raises the <see cref="ConfigurationCollectionChanged"/> event.
    /// </summary>
    void OnCollectionChanged()
    {
      EventHandler handler = ConfigurationCollectionChanged;
      if(handler != null)
        handler(this, EventArgs.Empty);
    }

    #endregion

    #region IConfiguresOfflineDevices Members

    /// <summary>
    /// All the offline device configurations currently managed by this container.
    /// </summary>
    /// <value>
    /// A set of <see cref="ISpecifiesOfflineDevice"/>, initially empty, which
    /// contains a snapshot of all the offline device configurations extant in
    /// this container when the property was read.<br/>
    /// This value will never be <c>null</c>.
    /// </value>
    public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
    {
      get
      {
        using(m_Lock.Read())
        {
          // Returns a copy taken under the read lock, so callers may enumerate it while other
          // threads change the container; the result is empty, never null, when nothing is
          // configured.
          return m_Configurations.Values.ToArray<ISpecifiesOfflineDevice>();
        }
      }
    }

    /// <summary>
    /// Returns an <see cref="ISpecifiesOfflineDevice"/>, which contains the configuration
    /// for the device driver specified, provided it has been configured with this container.
    /// </summary>
    /// <param name="danteDeviceDriver">A Dante device driver.</param>
    /// <returns>An <see cref="ISpecifiesOfflineDevice"/>; or <c>null</c> if <paramref
    /// name="danteDeviceDriver"/> is not configured for offline use with this container.</returns>
    public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
    {
      using(m_Lock.Read())
      {
        return TryGetConfigurationForDevice(danteDeviceDriver);
      }
    }

    /// <summary>
    /// Returns an <see cref="ISpecifiesOfflineDevice"/>, which contains the configuration
    /// for the configuration UID specified, provided it has been configured with this container.
    /// </summary>
    /// <param name="configUid">A configuration UID.</param>
    /// <returns>An <see cref="ISpecifiesOfflineDevice"/>; or <c>null</c> if <paramref
    /// name="configUid"/> does not identify an existing configuration in this container.</returns>
    public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
    {
      using(m_Lock.Read())
      {
        return m_Configurations.TryGetValueOrDefault(configUid, null);
      }
    }

    #endregion

    #region Utility

    /// <summary>
    /// Obtains the configuration which refers to the Dante device driver specified.
    /// This method is O(N) on the number of configurations in this container.
    /// </summary>
    /// <param name="danteDeviceDriver">A Dante device driver.</param>
    /// <returns>A configuration, or <c>null</c> if
    /// <paramref name="danteDeviceDriver"/> is not a device driver which has
    /// been configured using this container.</returns>
    NodeQueueEditorSerializer TryGetConfigurationForDevice(DanteDeviceDriver danteDeviceDriver)
    {
      // Compares references through an object cast, so an operator overload on the driver type
      // cannot make two distinct drivers match. Callers must hold the lock, read or write, because
      // this walks the dictionary values.
      return m_Configurations.Values.FirstOrDefault(c => (object)c.LinkedDevice == danteDeviceDriver);
    }

    /// <summary>
    /// Assigns the specified Dante device driver to the specified configuration.
    /// </summary>
    /// <param name="configuration">The configuration to re-assign.</param>
    /// <param name="danteDeviceDriver">The new Dante device to which the
    /// configuration will be reassigned.</param>
    /// <param name="overrideHasEverBeenBrowsed">An optional override of whether the device
    /// has ever been browsed.</param>
    /// <returns><c>true</c> if the reassignment succeeded; otherwise <c>false</c>.</returns>
    bool reassign(NodeQueueEditorSerializer configuration,
              DanteDeviceDriver danteDeviceDriver,
              bool? overrideHasEverBeenBrowsed = null)
    {
      // Marking the configuration first lets UpdateConfiguration drop the IsNetworkedChanged
      // raised by ViewServer, so a reassignment is reported only as ConfigurationUpdated and not
      // also as a property change.
      this.ConfigurationUndergoingReassignment = configuration;
      try
      {
        return configuration.ViewServer(danteDeviceDriver, overrideHasEverBeenBrowsed);
      }
      finally
      {
        // Cleared in finally so that a throw from ViewServer cannot leave later IsNetworked
        // changes for this configuration silently suppressed.
        this.ConfigurationUndergoingReassignment = null;
      }
    }

    /// <summary>
    /// Removes the specified configuration from this container and disposes it. The Dante
    /// device driver linked to the configuration is returned within <paramref name="danteDeviceDriver"/>.
    /// </summary>
    /// <param name="configUid">The UID of the configuration.</param>
    /// <param name="danteDeviceDriver">The Dante device driver which was previously
    /// linked to the configuration; <c>null</c>, if <paramref name="configUid"/> does
    /// not refer to a valid configuration.</param>
    /// <returns><c>true</c> if <paramref name="configUid"/> refers to a valid configuration
    /// in this container; otherwise <c>false</c>.</returns>
    bool detachAndRemove(ushort configUid, out DanteDeviceDriver danteDeviceDriver)
    {
      danteDeviceDriver = null;

      NodeQueueEditorSerializer configuration =
        m_Configurations.TryGetValueOrDefault(configUid, null);

      if(configuration == null)
        return false;

      danteDeviceDriver = configuration.LinkedDevice;
      // The handler is detached before Dispose so that disposal cannot raise property-change
      // events for a configuration that is being deleted.
      configuration.IsNetworkedChanged -= UpdateConfiguration;
      configuration.Dispose();
      m_Configurations.Remove(configUid);

      return true;
    }

    /// <summary>
    /// Signal deletion of the configuration specified by <paramref name="configUid"/>
    /// and purge the specified Dante device driver iff it is offline.
    /// </summary>
    /// <param name="configUid">The UID of a configuration.</param>
    /// <param name="danteDeviceDriver">A Dante device driver.</param>
    void reloadAndPostRemove(ushort configUid, DanteDeviceDriver danteDeviceDriver)
    {
      OnConfigurationDeleted(new ConfigurationEventArgs(configUid, danteDeviceDriver));

      //If device isn't online, purge it.
      purgeIfOffline(danteDeviceDriver);
    }

    /// <summary>
    /// If the device driver specified is not online, remove it from the
    /// underlying layer.
    /// </summary>
    /// <param name="danteDeviceDriver">A Dante device driver.</param>
    void purgeIfOffline(DanteDeviceDriver danteDeviceDriver)
    {
      // Requires a non-null driver; IsOnline is read without a null check.
      if(!danteDeviceDriver.IsOnline)
      {
        s_Log.TraceEvent(TraceEventType.Information, 0,
                         "Automatically purging Dante device {0} because it is not online.",
                         danteDeviceDriver);
        m_DanteDevicePurger.PurgeDevice(danteDeviceDriver);
      }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Produces a free UID value. UID values will be produced in the range 0 - 65,534.
    /// </summary>
    ushort FreeContext { get { return Enumerable.Range(0, 65535).Select(i => (ushort)i).First(IsUidFree); } }

    #endregion

    #region Event handlers

    void OnRemovedDevice(object sender, DeviceEventArgs e)
    {
      DanteDeviceDriver danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
      if(danteDeviceDriver != null)
        danteDeviceDriver.AttemptedRenameToOfflineDevice -= OnAttemptedRename;

      // The direct cast throws InvalidCastException for a non-null driver of another type; a null
      // driver gives no match and returns false.
      RemoveDanteDevice((DanteDeviceDriver)e.DeviceDriver);
    }

    void OnAddedDevice(object sender, DeviceEventArgs e)
    {
      DanteDeviceDriver danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
      if(danteDeviceDriver != null)
        danteDeviceDriver.AttemptedRenameToOfflineDevice += OnAttemptedRename;
    }

    void UpdateConfiguration(object sender, ConfigurationEventArgs e)
    {
      // Reference comparison against the configuration currently being reassigned; only changes
      // raised from outside reassign reach ConfigurationPropertiesChanged.
      if(ConfigurationUndergoingReassignment == sender)
        return;

      OnPropertiesChanged(e);
    }

    void OnAttemptedRename(object sender, NameClashEventArgs e)
    {
      // The event target is the driver already holding the clashing name, and the sender is the
      // driver asking for it. When the target carries a configuration, that configuration is moved
      // onto the sender; otherwise the target is purged if it is offline.
      DanteDeviceDriver source = (DanteDeviceDriver)e.Target;

      // Read under the read lock, released before any reassignment below.
      NodeQueueEditorSerializer config;
      using(m_Lock.Read())
        config = TryGetConfigurationForDevice(source);

      if(config != null)
      {
        DanteDeviceDriver target = (DanteDeviceDriver)sender;
        s_Log.TraceEvent(TraceEventType.Warning, 0,
                         "Handling attempt to rename Dante device {0} to {1}. "
                         + "Since {1} is offline, it will reconfigured to use {0} as "
                         + "its actual device driver.",
                         target.Name, source.Name);
        // Called without holding the lock; ReassignConfiguration takes the write lock itself, and
        // the lock policy is NoRecursion, so this handler must not run under a held write lock.
        ReassignConfiguration(config.Uid, target);
      }
      else
        purgeIfOffline(source);
    }

    #endregion

    /// <summary>
    /// A UID is free exactly when no configuration is stored under it; FreeContext relies on this
    /// and must be called under the write lock so the chosen UID is still free when it is stored.
    /// </summary>
    bool IsUidFree(ushort configUid) { return !m_Configurations.ContainsKey(configUid); }
  }
}
