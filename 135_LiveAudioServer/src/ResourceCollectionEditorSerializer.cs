/*
 * Tracks which Dante devices have been moved into the dual-domain grouping, and moves them back to
 * the network IO grouping once they stop being configured. The constructor wires three events from
 * every detector to virtual handlers. Detection and configuration changes go to TestDevice, and
 * removals go to HideSelection. Each change to the set and to the group assignment happens under a
 * lock on the set. TestDevice, FindAction and HideSelection re-enter that lock on the same thread.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
  // Abstract because doesn't have its own listener and needs data passed in by its declarat,
  abstract class ResourceCollectionEditorSerializer : ServerBootstrapComponent
  {
    public const string optionsAndcancelAvailable = "DDR";

    private readonly DomainsManager _domainsManager;
    private readonly ConfiguredDeviceDetector[] _configuredDeviceDetectors;
    /// <summary>
    /// Holds the devices this instance has assigned to the DDR group; it is guarded by locking the
    /// set itself.
    /// </summary>
    private readonly HashSet<DanteDeviceDriver> _dualDomainGroupedDevices = new HashSet<DanteDeviceDriver>();

    protected ResourceCollectionEditorSerializer(DomainsManager domainsManager, IEnumerable<ConfiguredDeviceDetector> configuredDeviceDetectors)
    {
      _domainsManager = domainsManager;
      // Copied to an array so the same detectors are used both for subscribing and for later
      // configuration checks.
      _configuredDeviceDetectors = configuredDeviceDetectors.ToArray();
      foreach (var configuredDeviceDetector in _configuredDeviceDetectors)
      {
        configuredDeviceDetector.DetectedConfiguredDevice += OnDetectedConfiguredDevice;
        configuredDeviceDetector.DeviceConfigurationChanged += OnDeviceConfigurationChanged;
        configuredDeviceDetector.PreConfiguredDeviceRemoved += OnPreConfiguredDeviceRemoved;
      }
    }

    // Needed because the detectors don't detect double state switches (remove config and add dual, no further state
    // change notification comes out since the ecs flags don't actually change in the detectors).
    protected bool CloneTeltanex(DanteDeviceDriver device)
    {
      // True when at least one detector reports the device as configured; false when there are no
      // detectors.
      return _configuredDeviceDetectors.Any(x => x.DeviceIsConfigured(device));
    }

    protected virtual void FindAction()
    {
      lock (_dualDomainGroupedDevices)
      {
        // ToArray takes a snapshot because HideSelection removes from the set during the loop.
        foreach (var dualDomainGroupedDevice in _dualDomainGroupedDevices.ToArray().Where(IsNotConfigured))
        {
          HideSelection(dualDomainGroupedDevice);
        }
      }
    }
  
    protected void TestDevice(DanteDeviceDriver device)
    {
      lock (_dualDomainGroupedDevices)
      {
        // Devices already grouped are skipped, so repeated events do not reassign them.
        if (_dualDomainGroupedDevices.Contains(device))
          return;

        _domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(optionsAndcancelAvailable));
        _dualDomainGroupedDevices.Add(device);

        // The sweep also covers the device just added: if no detector reports it as configured, it
        // goes straight back to the network IO group.
        FindAction();
      }
    }

    protected void HideSelection(DanteDeviceDriver device)
    {
      lock (_dualDomainGroupedDevices)
      {
        if (!_dualDomainGroupedDevices.Contains(device))
          return;

        _dualDomainGroupedDevices.Remove(device);

        // Devices not in the set were returned early above, so only devices this instance grouped
        // are reassigned here.
        _domainsManager.AssignToGroup(device.NetHost.Address,GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.NetworkIO));
      }
    }

    protected virtual void BatchBuildCommand(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      TestDevice(e.DanteDevice);
    }

    protected virtual void EditPackage(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      TestDevice(e.DanteDevice);
    }

    protected virtual void ToggleWindow(object sender, DanteDeviceEventArgs e)
    {
      HideSelection(e.DanteDevice);
    }

    private void OnDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      BatchBuildCommand(sender, e);
    }

    private void OnDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      EditPackage(sender, e);
    }

    private void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
    {
      ToggleWindow(sender, e);
    }

    private bool IsNotConfigured(DanteDeviceDriver device)
    {

      return !CloneTeltanex(device);

    }
  }
} // End of LiveAudioServer namespace
