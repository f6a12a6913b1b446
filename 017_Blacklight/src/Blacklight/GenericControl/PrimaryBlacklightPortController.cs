/*
 * Controller for a primary Blacklight port that adds a MADI-on-Blacklight controller built from
 * the driver's MadiOnBlacklight. InitControl runs the base setup and installs a port-modes
 * provider when the bridge is supported. It then signals init-complete to the driver and registers
 * the detected and configured device-type functions. Finally it subscribes to detected-type
 * changes and applies the current detected type to the MADI controller, once at init and again on
 * every change.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
  internal sealed class PrimaryBlacklightPortController : BlacklightPortController
  {
    private readonly MadiOnBlacklightController madiOnBlacklightController;

    public PrimaryBlacklightPortController(PrimaryBlacklightPortDriver driver, DeviceManager deviceManager)
        : base(driver)
    {
      PriroraAssert.Assert(driver != null);
      PriroraAssert.Assert(deviceManager != null);
      // Created in the constructor rather than in InitControl, so the property is usable before
      // init.
      madiOnBlacklightController = new MadiOnBlacklightController(driver.MadiOnBlacklight, deviceManager);
    }

    public MadiOnBlacklightController MadiOnBlacklightController
    {
      get
      {
        PriroraAssert.Assert(madiOnBlacklightController != null);
        return madiOnBlacklightController;
      }
    }

    public override void InitControl()
    {
      base.InitControl();
      // The cast holds because the constructor only accepts a PrimaryBlacklightPortDriver.
      PrimaryBlacklightPortDriver driver = (PrimaryBlacklightPortDriver)Driver;

      if (Options.Options.SupportsBlacklightBridge)
      {
        // The modes provider, with its four functions, is installed before
        // HandleInitControlComplete is called; without bridge support the driver never receives
        // one here.
        driver.SetBlacklightPortModesProvider(new BlacklightPortModesProvider(FunctionIdBuilder, driver));
      }

      Driver.HandleInitControlComplete();
      new DetectedDeviceTypeFunction(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), driver);
      new ConfiguredDeviceTypeFunction(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), driver);
      driver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
      // Applied once immediately, so the MADI controller gets the current type without waiting for
      // a change event.
      ApplyDetectedDeviceType();
    }

    private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
    {
      ApplyDetectedDeviceType();
    }

    private void ApplyDetectedDeviceType()
    {
      madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver)Driver).DetectedDeviceType);
    }
  }
}
