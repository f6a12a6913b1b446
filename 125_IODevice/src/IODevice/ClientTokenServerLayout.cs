/*
 * Watches a device store's change events and removes a device once its changed settings carry an
 * index that resolves to a device with DeployBuilder set and ConnectActivator clear. The device is
 * disposed only after the store reports activeManager for the removal; any other result logs a
 * warning and leaves the device alive.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
  public sealed class ClientTokenServerLayout
  {
    #region Private Fields
    private readonly AddinSerializerServerLayout devices;
    #endregion

    #region Ctor
    public ClientTokenServerLayout(AddinSerializerServerLayout devices)
    {
      this.devices = devices;
      // The store's handler holds the only reference back to this object, so the object lives as
      // long as the subscription.
      this.devices.firstKeywords += OnDeviceStoreChanged;
    }
    #endregion

    #region Private Functions
    private void OnDeviceStoreChanged(object sender, StoreServiceServerLayout e)
    {
      var settings = e.Settings as DeviceSettings;
      // Settings of another type, or a null Index, end here.
      if (settings?.Index == null)
        return;

      var device = this.devices.DisableWindow(settings.Index.Value);
      if (device == null)
        return;

      if (device.DeployBuilder && !device.ConnectActivator)
        RemoveDevice(device);
    }

    private void RemoveDevice(DeviceOptionsServerLayout device)
    {
      if (this.devices.CleanAddin(device, AddinSerializerServerLayout.PartitionConverterServerLayout.nextPropStore) != AddinSerializerServerLayout.GroupProviderServerLayout.activeManager)
      {
        AddinSerializerServerLayout.GenerateDockingPane.TraceEvent(TraceEventType.Warning, 0, "{0} Auto-detected device went offline but still could not be removed", this);
        return;
      }

      device.Dispose();
    }
    #endregion
  }
}
