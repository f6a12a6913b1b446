/*
 * Moves Dante devices that the detectors report as configured into the shared "DDR" grouping of
 * the domains manager. When such devices are removed or no longer configured, they go back to this
 * server's grouping. Detector events pass through private handlers to overridable hooks, which
 * call AddToGroup or RemoveFromGroup. The groupedDevices set records which devices this component
 * has moved and is locked on itself.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
  internal abstract class DualDomainDeviceGroupingComponent : ServerBootstrapComponent
  {
    public const string DualDomainGroupName = "DDR";
    private readonly DomainsManager domainsManager;
    private readonly ConfiguredDeviceDetector[] detectors;
    private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();

    /// <summary>Constructor.</summary>
    /// <param name="domainsManager">DomainsManager.</param>
    /// <param name="detectors">
    ///   The <see cref="ConfiguredDeviceDetector"/>
    ///   that are using this.
    /// </param>
    protected DualDomainDeviceGroupingComponent(DomainsManager domainsManager, IEnumerable<ConfiguredDeviceDetector> detectors)
    {
      this.domainsManager = domainsManager;
      this.detectors = detectors.ToArray();
      foreach (ConfiguredDeviceDetector next in this.detectors)
      {
        next.DetectedConfiguredDevice += HandleDetectedConfiguredDevice;
        next.DeviceConfigurationChanged += HandleDeviceConfigurationChanged;
        next.PreConfiguredDeviceRemoved += HandlePreConfiguredDeviceRemoved;
      }
    }

    protected bool IsConfigured(DanteDeviceDriver device)
    {
      // A device counts as configured if any detector says so, so with no detectors no device is
      // configured.
      return detectors.Any(detector => detector.DeviceIsConfigured(device));
    }

    protected virtual void UngroupUnconfiguredDevices()
    {
      lock (groupedDevices)
      {
        // ToArray takes a copy because RemoveFromGroup removes from the set during the loop. The
        // lock is re-entrant, so the nested lock in RemoveFromGroup does not block.
        foreach (DanteDeviceDriver namesDevice in groupedDevices.ToArray().Where(device => !IsConfigured(device)))
        {
          RemoveFromGroup(namesDevice);
        }
      }
    }

    protected void AddToGroup(DanteDeviceDriver device)
    {
      lock (groupedDevices)
      {
        // A device that is already grouped is skipped, so repeated detection or change events do
        // not reassign it.
        if (groupedDevices.Contains(device))
        {
          return;
        }
        domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(DualDomainGroupName));
        groupedDevices.Add(device);
        // Each new add also ungroups any earlier device that no detector now reports as
        // configured.
        UngroupUnconfiguredDevices();
      }
    }

    protected void RemoveFromGroup(DanteDeviceDriver device)
    {
      lock (groupedDevices)
      {
        // A removal event for a device this component never grouped leaves that device's grouping
        // alone.
        if (!groupedDevices.Contains(device))
        {
          return;
        }
        groupedDevices.Remove(device);
        domainsManager.AssignToGroup(device.NetHost.Address,
          GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.ThisServer));
      }
    }

    protected virtual void OnDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      AddToGroup(e.DanteDevice);
    }

    /// <summary>
    /// A configuration change is handled like a new detection, and AddToGroup ignores devices that
    /// are already grouped.
    /// </summary>
    protected virtual void OnDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      AddToGroup(e.DanteDevice);
    }

    protected virtual void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
    {
      RemoveFromGroup(e.DanteDevice);
    }

    // ReSharper disable once UnusedParameter.Local
    private void HandleDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      OnDetectedConfiguredDevice(sender, e);
    }

    // ReSharper disable once UnusedParameter.Local
    private void HandleDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      OnDeviceConfigurationChanged(sender, e);
    }

    // ReSharper disable once UnusedParameter.Local
    private void HandlePreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
    {
      OnPreConfiguredDeviceRemoved(sender, e);
    }
  }
}
