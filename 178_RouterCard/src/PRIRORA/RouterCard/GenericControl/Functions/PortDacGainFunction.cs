using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.AssignerLib;

namespace PRIRORA.RouterCard.GenericControl.Functions
{
  /// <summary>
  /// Function that sets the DAC gain
  /// </summary>
  class PortDacGainFunction : MultiDacGainFunction
  {
    #region Private Members

    /// <summary>
    /// Holds the device collection
    /// </summary>
    private readonly DeviceCollection deviceCollection;

    /// <summary>
    /// Holds the device index that this function is for
    /// </summary>
    private readonly int deviceIndex;

    /// <summary>
    /// Whether the host has master rights
    /// </summary>
    private bool hostIsMasterOfManagedDevice;

    #endregion
    
    #region Constructors

    /// <summary>
    /// Modified constructor
    /// </summary>
    /// <param name="portRegularity">Port Regularity of the port driver managing the device</param>
    /// <param name="portInputs">Number of inputs on the device</param>
    /// <param name="portOutputs">Number of outputs on the device managed by the port driver</param>
    /// <param name="managerCollection">Devices managed by the port driver</param>
    /// <param name="valuesPosition">Index of the device within the collection</param>
    public PortDacGainFunction(AssignerRegularity portRegularity, int portInputs, int portOutputs, DeviceCollection managerCollection, int valuesPosition)
      : base(string.Concat("PortDacGain", (valuesPosition + 1).ToString()), portRegularity, portInputs, portOutputs)
    {
      deviceCollection = managerCollection;
      deviceIndex = valuesPosition;

      deviceCollection.CollectionChanged += OnCollectionChanged;

      deviceCollection.SettingsChanged += OnSettingsChanged;

      Initialise();
    }

    #endregion

    #region Protected Properties

    /// <summary>
    /// Gets the device
    /// </summary>
    private DeviceDriverBase Device
    {
      get { return deviceCollection.GetDevice(deviceIndex); }
    }

    /// <summary>
    /// Is the host the master of the managed device
    /// </summary>
    private bool HostIsMasterOfManagedDevice
    {
      get { return hostIsMasterOfManagedDevice; }
      set { hostIsMasterOfManagedDevice = value; }
    }

    #endregion

    #region Initialisation

    /// <summary>
    /// Handler for updated device collection changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCollectionChanged(object sender, EventArgs e)
    {
      Initialise();
    }

    /// <summary>
    /// Handler for device collection settings changes
    /// </summary>
    /// <param name="sender">Device Collection that raised the event</param>
    /// <param name="e">Description of the change made to the collection</param>
    private void OnSettingsChanged(object sender, SettingsEventArgs e)
    {
      if (e.DeviceIndex != deviceIndex)
        return;

      // Conditionally enable the Rx and Tx ports
      var deviceSettings = e.Settings as DeviceSettings;

      // Validity is refreshed only when the settings carry at least one of the Rx or Tx rights.
      if (deviceSettings != null)
        if (deviceSettings.HostHasRx.HasValue || deviceSettings.HostHasTx.HasValue)
          UpdateValidity();

      // Update the gain if necessary
      if (HostIsMasterOfManagedDevice)
        return;

      var dacSettings = e.Settings as DacSettings;

      if (dacSettings != null)
      {
        // The value is set without echoing to the hardware, which prevents a feedback loop back to
        // the device.
        SetValue(new RealValueEventArgs(dacSettings.Gain), false, FunctionNewValueOrigin.Unknown);
        return;
      }

      var hasDacSettings = e.Settings as IHasDacSettings;

      if (hasDacSettings != null)
      {
        DacSettings[] dacs = hasDacSettings.Dacs;

        if (dacs != null && dacs.Length > 0)
        {
          // Only the first DAC's gain is mirrored, since the one control drives all DACs with the
          // same gain.
          DacSettings dacSetting = dacs[0];

          double gain = dacSetting.Gain;

          SetValue(new RealValueEventArgs(gain), false, FunctionNewValueOrigin.Unknown);
        }
      }
    }

    /// <summary>
    /// Initialise the function from the current settings of the device
    /// </summary>
    private void Initialise()
    {
      // Get the current settings
      DeviceSettings settings = deviceCollection.Settings().FirstOrDefault(IsManagedDevice);

      if (settings != null)
      {
        var dacDevice = settings as IHasDacSettings;

        if (dacDevice != null)
        {
          // Grab them as the default and update the gain if necessary
          DacsSettings = dacDevice.Dacs;
          // Validity is updated before UpdateHardware because that method checks master status,
          // which is set here.
          UpdateValidity();
          UpdateHardware();
          return;
        }
      }

      Disable();
    }

    private void UpdateValidity()
    {
      UpdateInputValidity();
      UpdateOutputValidity();
    }

    private void UpdateInputValidity()
    {
      var dvc = Device;

      // Master status follows the device's Rx flow, and UpdateHardware depends on it. Input
      // validity must be refreshed before any hardware write.
      HostIsMasterOfManagedDevice = dvc != null && dvc.SignalFlows.HasFlag(SignalFlows.Rx);

      var val = HostIsMasterOfManagedDevice ? InputValidity.InputValid : InputValidity.InputInvalid;

      GenericAssignerFunction.SetInputValidity(val, true);
    }

    private void UpdateOutputValidity()
    {
      var dvc = Device;

      var val = dvc != null && dvc.SignalFlows.HasFlag(SignalFlows.Tx) ? OutputValidity.OutputValid : OutputValidity.OutputInvalid;
     
      GenericAssignerFunction.SetOutputValidity(val, true);
    }

    /// <summary>
    /// Disable and set the default calibration settings
    /// </summary>
    private void Disable()
    {
      // With DacsSettings cleared and master status false, UpdateHardware does nothing until
      // Initialise finds the device again.
      DacsSettings = null;

      HostIsMasterOfManagedDevice = false;

      GenericAssignerFunction.SetValidity(false);

      Reset();
    }

    /// <summary>
    /// Change the device gain setting
    /// </summary>
    protected override void UpdateHardware()
    {
      if (!HostIsMasterOfManagedDevice)
        return;

      DacSettings[] dacsSettings = DacsSettings;

      if (dacsSettings == null)
        return;

      DeviceDriverBase dvc = Device;

      // Sanity check
      if (dvc == null)
        return;

      var newSettings = new DacSettings {Gain = CurrentRealValue.RealValue};

      // Every DAC receives the same gain, and the DAC count is taken from the cached settings
      // rather than from the device.
      for (int loop = 0; loop < dacsSettings.Length; loop++)
        dvc.ApplySettings(loop, newSettings);
    }

    // Helper function for choosing the matching device
    private bool IsManagedDevice(DeviceSettings settings)
    {
      return settings.Index == deviceIndex;
    }

    #endregion

    #region Hosting Class

    [Export(typeof(IControlsIndexedDevice))]
    private class Host : IControlsIndexedDevice
    {
      public void ProcessDeviceIndexOnPort(PrimaryMadiPortDriver portDriver, DeviceCollection managerCollection, int valuesPosition)
      {
        AssignerRegularity regularity;
        int inputs;
        int outputs;

        portDriver.GetAssignerFunctionArguments(out regularity, out inputs, out outputs);

        new PortDacGainFunction(regularity, inputs, outputs, managerCollection, valuesPosition);
      }
    }

    #endregion
  }
}
