/*
 * Drives the DAC gain of one device on a port from a gain function, and mirrors the device's
 * reported gain back when the host is not in charge. On creation and on each collection change it
 * looks up the device's settings by index. Settings with DACs enable the function; anything else
 * clears and resets it. Validity comes from the device's signal flows: Rx grants input control and
 * sets the master flag, and Tx grants output. While the host is master, changes are written to all
 * DACs and device reports are not mirrored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using System.Linq;

namespace RouterCard.GenericControl
{
  internal sealed class PortDacGainFunction : PRIRORA.RouterCard.GenericControl.Functions.MultiDacGainFunction
  {
    private readonly DeviceCollection devices;
    private readonly int deviceIndex;
    private bool hostIsMasterOfManagedDevice;

    public PortDacGainFunction(AssignerRegularity assignerRegularity,
      int functionDeviceIndex,
      int interfaceIndex,
      DeviceCollection devices,
      int deviceIndex)
      : base("PortDacGain" + (deviceIndex + 1), assignerRegularity, functionDeviceIndex, interfaceIndex) 
    {
      this.devices = devices;
      this.deviceIndex = deviceIndex;

      this.devices.CollectionChanged += OnCollectionChanged;
      this.devices.SettingsChanged += OnSettingsChanged;

      RefreshDacSettings();
    }

    private DeviceDriverBase Device
    {
      get
      {
        return devices.GetDevice(deviceIndex);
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

    private void OnCollectionChanged(object sender, System.EventArgs e)
    {
      RefreshDacSettings();
    }

    private void OnSettingsChanged(object sender, SettingsEventArgs e)
    {
      if (e.DeviceIndex != deviceIndex)
      {
        return;
      }

      if (e.Settings is DeviceSettings deviceSettings)
      {
        // Only a change to the host Rx/Tx flags re-evaluates validity, and that also refreshes the
        // master flag checked just below.
        if (deviceSettings.HostHasRx.HasValue || deviceSettings.HostHasTx.HasValue)
        {
          UpdateValidity();
        }
      }

      // When the host is master its own value stands, and incoming gain reports are not mirrored.
      if (HostIsMasterOfManagedDevice)
      {
        return;
      }

      if (e.Settings is DacSettings dacSettings)
      {
        SetValue(new RealValueEventArgs(dacSettings.Gain), false, FunctionNewValueOrigin.Host);
      }
      else if (e.Settings is IHasDacSettings istagebox)
      {
        var dacSettingsArray = istagebox.Dacs;
        // For a multi-DAC report, the first DAC's gain is shown; UpdateHardware likewise writes
        // one gain to each DAC.
        if (dacSettingsArray != null && dacSettingsArray.Length > 0)
        {
          var displayValue = dacSettingsArray[0].Gain;
          SetValue(new RealValueEventArgs(displayValue), false, FunctionNewValueOrigin.Host);
        }
      }
    }

    private void RefreshDacSettings()
    {
      // Takes the first settings entry with this device's index; if none is found, or it has no
      // DACs, the function is cleared.
      var dacSettings = devices.Settings().FirstOrDefault(x => IsManagedDevice(x));
      if (dacSettings is IHasDacSettings istagebox)
      {
        DacsSettings = istagebox.Dacs;
        // This must run before UpdateHardware because it sets HostIsMasterOfManagedDevice, which
        // UpdateHardware checks first.
        UpdateValidity();
        UpdateHardware();
      }
      else
      {
        ClearDacSettings();
      }
    }

    private void UpdateValidity()
    {
      UpdateInputValidity();
      UpdateOutputValidity();
    }

    private void UpdateInputValidity()
    {
      var genericRouterWrapper = Device;
      // Master status follows the Rx flag alone; a device reporting only Tx gets NoControl input
      // but FullControl output.
      HostIsMasterOfManagedDevice = genericRouterWrapper != null && genericRouterWrapper.SignalFlows.HasFlag(PRIRORA.SolraLor.SignalFlows.Rx);

      var genericInputValidity = HostIsMasterOfManagedDevice ? InputValidity.FullControl : InputValidity.NoControl;
      GenericAssignerFunction.SetInputValidity(genericInputValidity, true);
    }

    private void UpdateOutputValidity()
    {
      var genericRouterWrapper = Device;
      var genericOutputValidity = genericRouterWrapper != null && genericRouterWrapper.SignalFlows.HasFlag(PRIRORA.SolraLor.SignalFlows.Tx) 
        ? OutputValidity.FullControl 
        : OutputValidity.NoControl;
      GenericAssignerFunction.SetOutputValidity(genericOutputValidity, true);
    }

    private void ClearDacSettings()
    {
      DacsSettings = null;
      HostIsMasterOfManagedDevice = false;
      // With the master flag already cleared, any UpdateHardware call returns before writing
      // anything.
      GenericAssignerFunction.SetValidity(false);
      Reset();
    }

    protected override void UpdateHardware()
    {
      if (!HostIsMasterOfManagedDevice)
      {
        return;
      }
      var dacSettingsArray = DacsSettings;

      if (dacSettingsArray == null)
      {
        return;
      }

      var genericRouterWrapper = Device;
      if (genericRouterWrapper == null)
      {
        return;
      }

      var dacSettings = new DacSettings()
      {
        Gain = CurrentRealValue.RealValue
      };

      // One gain goes to each DAC index: with four DACs and a value of -3, indices 0 to 3 each
      // receive Gain = -3.
      for (var index = 0; index < dacSettingsArray.Length; index++)
      {
        genericRouterWrapper.ApplySettings(index, dacSettings);
      }
    }

    private bool IsManagedDevice(DeviceSettings settings)
    {
      return settings.Index == deviceIndex;
    }

    [System.ComponentModel.Composition.Export(typeof(PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice))]
    private class IndexedDeviceControl : PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice
    {
      public IndexedDeviceControl()
      {
      }

      void PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice.ProcessDeviceIndexOnPort(PRIRORA.BulkIO.PrimaryMadiPortDriver portDriver,
        PRIRORA.IODevice.DeviceCollection devices,
        int deviceIndex)
      {
        // The assigner arguments come from the port driver, as in ClearRackAttentionLedsControl.
        PRIRORA.BulkIO.GenericControl.Extensions.GetAssignerFunctionArguments(portDriver, out var assignerRegularity, out var functionDeviceIndex, out var interfaceIndex);
        var _ = new PortDacGainFunction(assignerRegularity, functionDeviceIndex, interfaceIndex, devices, deviceIndex);
      }
    }
  }
}
