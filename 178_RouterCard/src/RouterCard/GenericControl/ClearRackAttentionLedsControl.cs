/*
 * Exposes a per-device boolean parameter that clears the attention LEDs on a rack's router card,
 * and keeps it attached to that card's clear-all network parameter. An exported
 * IndexedDeviceControl creates one instance per device index on a port. Collection changes, and
 * settings changes for its own device, re-run UpdateAttachment. The constructor also registers the
 * function with the global clear-all function.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard.GenericControl.Functions;
using System.ComponentModel.Composition;

namespace RouterCard.GenericControl
{
  internal sealed class ClearRackAttentionLedsControl
  {
    private readonly DeviceCollection devices;
    private readonly int deviceIndex;
    private readonly ParameterController<bool> clearAttentionLedsController;
    private bool hostIsMasterOfManagedDevice;

    public ClearRackAttentionLedsControl(MadiPortDriver portDriver,
      DeviceCollection devices,
      int deviceIndex)
    {
      PRIRORA.BulkIO.GenericControl.Extensions.GetAssignerFunctionArguments(portDriver, out AssignerRegularity assignerRegularity, out int functionDeviceIndex, out int interfaceIndex);
      this.devices = devices;
      this.deviceIndex = deviceIndex;

      // Names are one-based: device index 0 gives "ClearRackAttentionLeds1".
      this.clearAttentionLedsController = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (deviceIndex+1), assignerRegularity, functionDeviceIndex, interfaceIndex);
      this.devices.CollectionChanged += OnCollectionChanged;

      this.devices.SettingsChanged += OnSettingsChanged;

      // Initial attachment; later changes arrive through the two handlers subscribed above.
      UpdateAttachment();

      var function = this.clearAttentionLedsController.GenericFunction as BoolGenericFunction;
      GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(function);
    }

    private DeviceDriverBase Device
    {
      get
      {
        return devices.GetDevice(deviceIndex);
      }
    }

    public IControlsParameter<bool> ClearAttentionLedsParameter
    {
      get
      {
        return clearAttentionLedsController;
      }
    }

    private bool HostIsMasterOfManagedDevice
    {
      get
      {
        return hostIsMasterOfManagedDevice;
      }
      set
      {
        hostIsMasterOfManagedDevice = value;
      }
    }

    [Export(typeof(IControlsIndexedDevice))]
    private class IndexedDeviceControl : IControlsIndexedDevice
    {
      public IndexedDeviceControl()
      {
      }

      void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver portDriver,
        DeviceCollection devices,
        int deviceIndex)
      {
        // The object is not stored; its handlers on the device collection are what reference it.
        var _ = new ClearRackAttentionLedsControl(portDriver, devices, deviceIndex);
      }
    }

    private void OnCollectionChanged(object sender, System.EventArgs e)
    {
      UpdateAttachment();
    }

    private void OnSettingsChanged(object sender, SettingsEventArgs e)
    {
      if (e.DeviceIndex != this.deviceIndex)
      {
        return;
      }

      // Other settings types for this device do not trigger reattachment.
      if (e.Settings is DeviceSettings)
      {
        UpdateAttachment();
      }
    }

    private void UpdateAttachment()
    {
      var genericRouterWrapper = Device;

      if (genericRouterWrapper is PRIRORA.RouterCard.IHostsRouterCard genericHostingRouterWrapper)
      {
        var routerCard = genericHostingRouterWrapper.RouterCard;
        if (routerCard != null)
        {
          // HostHasTx is compared with true, so an unset value counts as not master and the
          // parameter is attached with NoControl.
          HostIsMasterOfManagedDevice = genericRouterWrapper.Settings.HostHasTx == true;
          routerCard.AttentionClearAll.NetParameter.Attach(ClearAttentionLedsParameter, HostIsMasterOfManagedDevice ? ControlLevel.FullControl : ControlLevel.NoControl);
          return;
        }
      }
      // With no router card on this device, detach from whatever parameter it is currently
      // attached to, if any.
      ClearAttentionLedsParameter.Parameter?.Detach(ClearAttentionLedsParameter);
    }
  }
}
