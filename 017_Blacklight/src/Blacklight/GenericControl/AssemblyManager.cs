/*
 * Builds the generic-control functions for a primary Blacklight port driver.
 * BlacklightPortModesProvider registers four functions from one function-id builder: a peripheral
 * sample-rate function, the requested and configured mode functions, and a mode-conflict function.
 * It keeps only the two mode functions and hands them out through its properties.
 * ConfiguredDeviceTypeFunction and DetectedDeviceTypeFunction publish the driver's device types to
 * displays as ints. Each one subscribes to the driver's change event and also pushes the current
 * value once while it is constructed.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
  #region BlacklightPortModesProvider

  /// <summary>
  /// Constructing an instance registers all four functions; the sample-rate and conflict function
  /// objects are created only for their constructors, and no reference to them is held here.
  /// </summary>
  internal class BlacklightPortModesProvider : IProvidesBlacklightPortModes
  {
    private const string PeripheralSampleRateFunctionName = "BlacklightPortPeripheralSampleRate";
    private const string RequestedModeFunctionName = "RequestedBlacklightPortMode";
    private const string ConfiguredModeFunctionName = "ConfiguredBlacklightPortMode";
    private const string ModeIsInConflictFunctionName = "ModeIsInConflict";
    /// <summary>
    /// Passed as the last argument of BlacklightPortModeFunction. It is the only constructor
    /// argument, besides names, legends, initial values and valid modes, that tells the requested
    /// function (false) from the configured one (true).
    /// </summary>
    private const bool RequestedModeFlag = false;
    private const bool ConfiguredModeFlag = true;
    private readonly IProvidesBlacklightPortMode requestedMode;
    private readonly IProvidesBlacklightPortMode configuredMode;

    internal BlacklightPortModesProvider(BlacklightPortFunctionIdBuilder functionIdBuilder, PrimaryBlacklightPortDriver driver)
    {
      // Each function id comes from the same builder, so all four share the port's id scheme and
      // differ only by the name constant.
      new SampleRateAssignerFunction(functionIdBuilder.BuildFunctionId(PeripheralSampleRateFunctionName),
          driver.PeripheralSampleRateProvider);

      requestedMode =
          CreateModeFunction(functionIdBuilder, RequestedModeFunctionName, BlacklightPortModeFunction.RequestedLegends,
                         BlacklightPortModeFunction.InitRequestedValue, BlacklightPortModeFunction.ValidRequestedModes,
                         RequestedModeFlag);
      configuredMode =
          CreateModeFunction(functionIdBuilder, ConfiguredModeFunctionName, BlacklightPortModeFunction.ConfiguredLegends,
                         BlacklightPortModeFunction.InitConfiguredValue, BlacklightPortModeFunction.ValidConfiguredModes,
                         ConfiguredModeFlag);

      new ModeIsInConflictFunction(functionIdBuilder.BuildFunctionId(ModeIsInConflictFunctionName), driver);
    }

    public IProvidesBlacklightPortMode RequestedBlacklightPortMode
    {
      get
      {
        return requestedMode;
      }
    }

    public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode
    {
      get
      {
        return configuredMode;
      }
    }

    /// <summary>
    /// Turns the name into a function id and passes the other arguments unchanged, so the requested
    /// and configured functions are built the same way apart from their data.
    /// </summary>
    private static IProvidesBlacklightPortMode CreateModeFunction(BlacklightPortFunctionIdBuilder functionIdBuilder, string functionName, string[] legends,
                                          EnumValueEventArgs<BlacklightPortMode> initialValue,
                                          BlacklightPortMode[] validModes, bool flag)
    {
      return new BlacklightPortModeFunction(functionIdBuilder.BuildFunctionId(functionName), legends,
                                        initialValue, validModes, flag);
    }
  }

  #endregion

  #region ConfiguredDeviceTypeFunction

  /// <summary>
  /// Publishes the driver's nullable configured device type; a missing value is shown as invalid
  /// output instead of a number.
  /// </summary>
  internal class ConfiguredDeviceTypeFunction : OutputOnlyAssignerFunction
  {
    private readonly PrimaryBlacklightPortDriver driver;

    public ConfiguredDeviceTypeFunction(FunctionId functionId, PrimaryBlacklightPortDriver driver)
        : base(functionId, DisplayAs.NoChangeSuffixFormatedByControl)
    {
      this.driver = driver;
      this.driver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
      // Pushes the current value during construction, so displays have the state before the first
      // ConfiguredDeviceTypeChanged event arrives.
      UpdateDisplays();
    }

    private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
    {
      UpdateDisplays();
    }

    private void UpdateDisplays()
    {
      BlacklightDeviceType? deviceType = driver.ConfiguredDeviceType;

      // With no configured type, only the validity is changed to DataInvalid and no value is sent.
      if (deviceType.HasValue)
      {
        SetOutputValidity(OutputValidity.DataValid);
        // The enum is sent as its underlying int, and validity is set before the value is sent.
        SendToDisplays(new IntValueEventArgs((int)deviceType.Value));
      }
      else
      {
        SetOutputValidity(OutputValidity.DataInvalid);
      }
    }
  }

  #endregion

  #region DetectedDeviceTypeFunction

  /// <summary>
  /// The detected type is not nullable, so this function always sends a value and never changes
  /// output validity.
  /// </summary>
  internal class DetectedDeviceTypeFunction : OutputOnlyAssignerFunction
  {
    private readonly PrimaryBlacklightPortDriver driver;

    public DetectedDeviceTypeFunction(FunctionId functionId, PrimaryBlacklightPortDriver driver)
        : base(functionId, DisplayAs.NoChangeSuffixFormatedByControl)
    {
      this.driver = driver;
      this.driver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
      // Sends the current detected type at once instead of waiting for the first change event.
      UpdateDisplays();
    }

    private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
    {
      UpdateDisplays();
    }

    private void UpdateDisplays()
    {
      SendToDisplays(new IntValueEventArgs((int)driver.DetectedDeviceType));
    }
  }

  #endregion
}
