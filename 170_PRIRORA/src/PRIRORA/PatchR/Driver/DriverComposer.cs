/*
 * Registers a PatchR driver factory, paired with a new classification, with the global Dante
 * device driver factory instance.
 */
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.PatchR.Driver
{
  public static class DriverComposer
  {
    public static void ComposeDriver()
    {
      GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new DeviceDriver.DriveTypeDriveConverter(new DeviceClassification()));
    }
  }
}
