/*
 * Keeps a table of offline device configurations, each numbered by a ushort and linked to a Dante
 * device driver, which is either a hosted device or a placeholder copied from the offline device
 * factory. A reader/writer lock guards the table, and every public operation changes it under that
 * lock, then raises its events and purges offline drivers after the lock is released. The class
 * also listens to the hosted device collection: removed Dante devices are swapped for
 * placeholders, and a rename that clashes with an offline device moves that device's configuration
 * onto the renamed driver. Reassignments mark the configuration in flight so that its
 * networked-state change is not reported as a property change.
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
  [Export(typeof(IConfiguresOfflineDevices))]
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class NetworkLoaderMemoryResolver : IConfiguresOfflineDevices
  {
    private static readonly SeverityTraceSource Log = new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer",
                                                                              SourceLevels.Information);

    /// <summary>
    /// Hosted device collection taken from the devices host; only membership checks and its
    /// added/removed events are used here.
    /// </summary>
    private readonly DeviceCollection _hostedDevices;

    /// <summary>
    /// Produces placeholder drivers, either from a classification or from a full settings object; a
    /// null result counts as failure everywhere in this class.
    /// </summary>
    private readonly MenuManagerMemoryResolver _offlineDeviceFactory;

    /// <summary>
    /// Configurations keyed by their uid; read or changed only while _lock is held.
    /// </summary>
    private readonly Dictionary<ushort, VectorSettingsMemoryResolver> _configurations = new Dictionary<ushort, VectorSettingsMemoryResolver>();

    /// <summary>
    /// NoRecursion means a method that already holds the lock must not call a public member that
    /// takes it again; the private helpers below assume the caller already holds it.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

    private readonly Purger _purger;

    /// <summary>
    /// Set only for the duration of Reassign so OnConfigurationIsNetworkedChanged can ignore the
    /// change that JoinVector itself causes.
    /// </summary>
    private ISpecifiesOfflineDevice _configurationUndergoingReassignment;

    [ImportingConstructor]
    private NetworkLoaderMemoryResolver(PRIRORA.TempestDante.IODevice.DevicesHost devicesHost, MenuManagerMemoryResolver offlineDeviceFactory, Purger purger)
    {
      // Handlers are attached here and never detached, so this shared instance stays subscribed
      // for the life of the host's collection.
      _hostedDevices = devicesHost.HostedDevices;
      _offlineDeviceFactory = offlineDeviceFactory;
      _purger = purger;
      _hostedDevices.RemovedDevice += OnDeviceRemoved;
      _hostedDevices.AddedDevice += OnDeviceAdded;
    }

    private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
    {
      get { return _configurationUndergoingReassignment; }
      set { _configurationUndergoingReassignment = value; }
    }

    #region IConfiguresOfflineDevices Members

    /// <summary>
    /// Creates a configuration for a hosted driver, or returns null if one already links to it;
    /// throws ArgumentException for a driver that is not hosted.
    /// </summary>
    public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
    {
      ushort uid;
      VectorSettingsMemoryResolver configuration;
      using (_lock.Write())
      {
        if (!_hostedDevices.Contains(danteDeviceDriver))
          throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver");

        if (FindConfiguration(danteDeviceDriver) != null)
          return null;

        // Lowest unused uid; for example, with uids 0, 1 and 3 in use the new one is 2.
        uid = NextFreeUid;
        configuration = new VectorSettingsMemoryResolver(uid, danteDeviceDriver, overrideHasEverBeenBrowsed);
        configuration.IsNetworkedChanged += OnConfigurationIsNetworkedChanged;
        _configurations[uid] = configuration;
      }

      // Events are raised after the write lock is released so handlers can call back into this
      // class without breaking the no-recursion rule.
      OnConfigurationAdded(new ConfigurationEventArgs(uid, danteDeviceDriver));
      OnConfigurationCollectionChanged();

      return configuration;
    }

    /// <summary>
    /// Detaches a driver from its configuration by relinking it to a fresh placeholder of the same
    /// classification; the configuration is only deleted if no placeholder can be made. Returns
    /// false if the driver had no configuration or relinking failed.
    /// </summary>
    public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
    {
      VectorSettingsMemoryResolver configuration;
      bool deleted = false;

      using (_lock.Write())
      {
        configuration = FindConfiguration(danteDeviceDriver);
        if (configuration == null)
          return false;

        DanteDeviceDriver offlineDevice = _offlineDeviceFactory.CopyResource(danteDeviceDriver.Classification);
        if (offlineDevice == null)
        {
          Log.TraceEvent(TraceEventType.Warning, 0,
                         "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.",
                         danteDeviceDriver, configuration);

          // As in TryRemoveConfiguration, IsNetworkedChanged is unhooked before disposing.
          _configurations.Remove(configuration.Uid);

          configuration.IsNetworkedChanged -= OnConfigurationIsNetworkedChanged;
          configuration.Dispose();
          deleted = true;
        }
        else if (!Reassign(configuration, offlineDevice, false))
          return false;
      }

      if (deleted)
      {
        // The deleted branch raises Deleted and CollectionChanged, while the relinked branch
        // raises only Updated, because the set of uids did not change.
        OnConfigurationDeleted(new ConfigurationEventArgs(configuration.Uid, danteDeviceDriver));
        OnConfigurationCollectionChanged();
        return true;
      }

      // Sent only when the configuration was relinked to a placeholder.
      OnConfigurationUpdated(new ConfigurationChangeEventArgs(configuration.Uid, configuration.LinkedDevice,
                                                              danteDeviceDriver));
      return true;
    }

    public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
    {
      DanteDeviceDriver danteDeviceDriver = _offlineDeviceFactory.CopyResource(danteDeviceClassification);
      if (danteDeviceDriver == null)
        return null;

      // Goes through the interface so the same hosting and duplicate checks apply to the freshly
      // copied placeholder.
      return ((IConfiguresOfflineDevices) this).AddDanteDevice(danteDeviceDriver, null);
    }

    /// <summary>
    /// Replaces an offline configuration's placeholder with one built with new capabilities but the
    /// same name and classification. Networked configurations and online or missing linked devices
    /// are refused.
    /// </summary>
    public bool Reconfigure(ushort configUid, Capabilities capabilities)
    {
      DanteDeviceDriver newOfflineDevice;
      DanteDeviceDriver oldOfflineDevice;
      DanteDeviceSettings configurationUpdate;
      bool reassigned;

      using (_lock.Write())
      {
        VectorSettingsMemoryResolver configuration = _configurations.TryGetValueOrDefault(configUid);
        if (configuration == null)
          return false;

        if (configuration.IsNetworked)
          return false;

        oldOfflineDevice = configuration.LinkedDevice;

        if (oldOfflineDevice == null || oldOfflineDevice.IsOnline)
        {
          Log.TraceEvent(TraceEventType.Warning, 0,
                         "Aborting reconfiguration of {0} with [{1}] because the device is online.",
                         oldOfflineDevice, capabilities);

          return false;
        }

        configurationUpdate = new DanteDeviceSettings
        {
          Name = oldOfflineDevice.Name,
          Classification = oldOfflineDevice.Classification,
          Capabilities = capabilities
        };

        //  rename the old device so the new one can reuse its name
        oldOfflineDevice.Name = "Unconfigured";

        newOfflineDevice = _offlineDeviceFactory.CopyResource(configurationUpdate);
        if (newOfflineDevice == null)
        {
          // Restores the name taken away above, since no new device now holds it.
          oldOfflineDevice.Name = configurationUpdate.Name;
          return false;
        }

        // The new placeholder is made before Reassign, so on failure it must be discarded outside
        // the lock.
        reassigned = Reassign(configuration, newOfflineDevice, false);
      }

      // The new placeholder holds the name, so it is purged, outside the lock, before the old
      // one takes the name back.
      if (!reassigned)
      {
        PurgeIfOffline(newOfflineDevice);
        oldOfflineDevice.Name = configurationUpdate.Name;
        return false;
      }

      // Old device is purged only after handlers have seen the update, so they still get a usable
      // old reference.
      OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, newOfflineDevice,
                                                              oldOfflineDevice));

      PurgeIfOffline(oldOfflineDevice);
      return true;
    }

    public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
    {
      DanteDeviceDriver oldOfflineDevice;

      using (_lock.Write())
      {
        VectorSettingsMemoryResolver configuration = _configurations.TryGetValueOrDefault(configUid);
        if (configuration == null)
          return false;

        oldOfflineDevice = configuration.LinkedDevice;

        // The driver's own HasBeenBrowsed value is passed on, unlike the placeholder paths, which
        // pass false.
        if (!Reassign(configuration, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
          return false;
      }

      OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver,
                                                              oldOfflineDevice));

      PurgeIfOffline(oldOfflineDevice);
      return true;
    }

    /// <summary>
    /// Swaps the linked device for a fresh placeholder of the same classification, leaving the
    /// configuration uid unchanged.
    /// </summary>
    public bool DeassignConfiguration(ushort configUid)
    {
      DanteDeviceDriver oldOfflineDevice;
      DanteDeviceDriver newOfflineDevice;

      using (_lock.Write())
      {
        VectorSettingsMemoryResolver configuration = _configurations.TryGetValueOrDefault(configUid);
        if (configuration == null)
          return false;

        oldOfflineDevice = configuration.LinkedDevice;
        newOfflineDevice = _offlineDeviceFactory.CopyResource(oldOfflineDevice.Classification);
        if (newOfflineDevice == null)
          return false;

        if (!Reassign(configuration, newOfflineDevice, false))
          return false;
      }

      OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, newOfflineDevice,
                                                              oldOfflineDevice));

      PurgeIfOffline(oldOfflineDevice);
      return true;
    }

    /// <summary>
    /// Removal happens under the lock, while the Deleted event and the purge run after it.
    /// </summary>
    public bool DeleteConfiguration(ushort configUid)
    {
      DanteDeviceDriver offlineDevice;

      using (_lock.Write())
      {
        if (!TryRemoveConfiguration(configUid, out offlineDevice))
          return false;
      }

      NotifyDeletedAndPurge(configUid, offlineDevice);
      OnConfigurationCollectionChanged();

      return true;
    }

    public void DeleteAllConfigurations()
    {
      // Collects removed uids and drivers so notifications can be sent once the lock is released.
      Dictionary<ushort, DanteDeviceDriver> danteDevices = new Dictionary<ushort, DanteDeviceDriver>();

      using (_lock.Write())
      {
        // Keys are copied with ToArray because removing from a Dictionary while enumerating it
        // throws InvalidOperationException.
        foreach (ushort configUid in _configurations.Keys.ToArray())
        {
          DanteDeviceDriver offlineDevice;
          if (TryRemoveConfiguration(configUid, out offlineDevice))
            danteDevices.Add(configUid, offlineDevice);
        }
      }

      if (danteDevices.Count == 0)
        return;

      foreach (KeyValuePair<ushort, DanteDeviceDriver> danteDevice in danteDevices)
        NotifyDeletedAndPurge(danteDevice.Key, danteDevice.Value);
      // Raised once for the whole batch rather than per configuration.
      OnConfigurationCollectionChanged();
    }

    public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

    private void OnConfigurationAdded(ConfigurationEventArgs e)
    {
      // Copying the delegate first keeps a concurrent unsubscribe from turning it null between the
      // check and the call; the same pattern is used in the raisers below.
      EventHandler<ConfigurationEventArgs> handler = ConfigurationAdded;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

    private void OnConfigurationDeleted(ConfigurationEventArgs e)
    {
      EventHandler<ConfigurationEventArgs> handler = ConfigurationDeleted;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

    private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
    {
      EventHandler<ConfigurationChangeEventArgs> handler = ConfigurationUpdated;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

    private void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
    {
      EventHandler<ConfigurationEventArgs> handler = ConfigurationPropertiesChanged;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler ConfigurationCollectionChanged;

    private void OnConfigurationCollectionChanged()
    {
      EventHandler handler = ConfigurationCollectionChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
    {
      get
      {
        // Returns a snapshot array, so callers can iterate it without holding the lock.
        using (_lock.Read())
          return _configurations.Values.ToArray<ISpecifiesOfflineDevice>();
      }
    }

    public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
    {
      using (_lock.Read())
        return FindConfiguration(danteDeviceDriver);
    }

    public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
    {
      using (_lock.Read())
        return _configurations.TryGetValueOrDefault(configUid);
    }

    #endregion

    /// <summary>
    /// Linear scan returning the first configuration whose LinkedDevice compares equal with ==;
    /// callers must hold the lock.
    /// </summary>
    private VectorSettingsMemoryResolver FindConfiguration(DanteDeviceDriver danteDeviceDriver)
    {
      return _configurations.Values.FirstOrDefault(previousConfiguration => previousConfiguration.LinkedDevice == danteDeviceDriver);
    }

    /// <summary>
    /// JoinVector does the relinking; the finally block clears the marker even if it throws, so
    /// later IsNetworkedChanged events are not silently dropped.
    /// </summary>
    private bool Reassign(VectorSettingsMemoryResolver configuration, DanteDeviceDriver danteDeviceDriver,
                          bool? hasEverBeenBrowsed = null)
    {
      ConfigurationUndergoingReassignment = configuration;
      try
      {
        return configuration.JoinVector(danteDeviceDriver, hasEverBeenBrowsed);
      }
      finally
      {
        ConfigurationUndergoingReassignment = null;
      }
    }

    private bool TryRemoveConfiguration(ushort configUid, out DanteDeviceDriver offlineDevice)
    {
      offlineDevice = null;
      VectorSettingsMemoryResolver config = _configurations.TryGetValueOrDefault(configUid);
      if (config == null)
        return false;

      offlineDevice = config.LinkedDevice;

      // The handler is detached before Dispose so anything raised during disposal is not
      // forwarded.
      config.IsNetworkedChanged -= OnConfigurationIsNetworkedChanged;
      config.Dispose();

      _configurations.Remove(configUid);

      return true;
    }

    private void NotifyDeletedAndPurge(ushort configUid, DanteDeviceDriver danteDevice)
    {
      OnConfigurationDeleted(new ConfigurationEventArgs(configUid, danteDevice));
      PurgeIfOffline(danteDevice);
    }

    /// <summary>
    /// Online drivers are left alone; only offline ones are handed to the purger.
    /// </summary>
    private void PurgeIfOffline(DanteDeviceDriver danteDeviceDriver)
    {
      if (danteDeviceDriver.IsOnline)
        return;

      Log.TraceEvent(TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", danteDeviceDriver);
      _purger.PurgeDevice(danteDeviceDriver);
    }

    private ushort NextFreeUid
    {
      get
      {
        // Range(0, UInt16.MaxValue) yields 0 to 65534, so uid 65535 is never issued, and First
        // throws InvalidOperationException when all of those are taken.
        return Enumerable.Range(0, UInt16.MaxValue)
                         .Select(i => (ushort) i)
                         .First(IsUidFree);
      }
    }

    private void OnDeviceRemoved(object sender, DeviceEventArgs e)
    {
      // The rename handler attached in OnDeviceAdded is detached first so the departing driver no
      // longer calls back.
      DanteDeviceDriver danteDevice = e.DeviceDriver as DanteDeviceDriver;
      if (danteDevice != null)
        danteDevice.AttemptedRenameToOfflineDevice -= OnAttemptedRenameToOfflineDevice;

      // Devices that are not Dante devices have no configuration to update.
      if (danteDevice != null)
        RemoveDanteDevice(danteDevice);
    }

    private void OnDeviceAdded(object sender, DeviceEventArgs e)
    {
      DanteDeviceDriver danteDevice = e.DeviceDriver as DanteDeviceDriver;
      if (danteDevice != null)
        danteDevice.AttemptedRenameToOfflineDevice += OnAttemptedRenameToOfflineDevice;
    }

    /// <summary>
    /// A change raised by the configuration currently being reassigned is part of that reassignment
    /// and is reported by its own Updated event instead.
    /// </summary>
    private void OnConfigurationIsNetworkedChanged(object sender, ConfigurationEventArgs e)
    {
      if (ConfigurationUndergoingReassignment == sender)
        return;

      OnConfigurationPropertiesChanged(e);
    }

    private void OnAttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
    {
      // Target is the driver whose name the sender tried to take.
      DanteDeviceDriver danteDeviceDriver = (DanteDeviceDriver) e.Target;
      // Read under the read lock.
      VectorSettingsMemoryResolver configuration;
      // Only a read lock is held here and it is released before ReassignConfiguration takes the
      // write lock, since the lock cannot be upgraded or re-entered.
      using (_lock.Read())
        configuration = FindConfiguration(danteDeviceDriver);

      if (configuration != null)
      {
        DanteDeviceDriver danteDevice = (DanteDeviceDriver) sender;

        Log.TraceEvent(TraceEventType.Warning, 0,
                       "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.",
                       danteDevice.Name, danteDeviceDriver.Name);

        // Moves the clashing configuration onto the sender, after which ReassignConfiguration
        // purges the old target if it is offline.
        ReassignConfiguration(configuration.Uid, danteDevice);
      }
      else
      {
        // With no configuration on the target, an offline target is just purged.
        PurgeIfOffline(danteDeviceDriver);
      }
    }

    private bool IsUidFree(ushort uid)
    {
      return !_configurations.ContainsKey(uid);
    }
  }
}
