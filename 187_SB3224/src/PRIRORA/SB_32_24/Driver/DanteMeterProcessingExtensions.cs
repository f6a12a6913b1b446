/*
 * Connects the driver's device-wide SignalOverloadFlag logical-OR parameter to the overload flag
 * of each audio-processing input and output that is meterable. Inputs are registered before
 * outputs, and any IO that does not implement IMeterable is skipped. The set is captured once as
 * an array when this method runs.
 */
namespace PRIRORA.SB_32_24.Driver {
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.IODevice;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.UtilsLib;

  internal static class DanteMeterProcessingExtensions {
    public static void InitialiseSignalOverloadFlag(
      this DanteDeviceDriver<DeviceParameterId> driver) {
      DeviceIOCollection collection = driver.GetDeviceIOCollection(SubHostId.AudioProcessing);
      LogicalOrDeviceParameter parameter =
        driver.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.SignalOverloadFlag);

      var meters = Enumerables.Flatten(
        new IEnumerable<DeviceIO>[] { collection.Inputs, collection.Outputs }).OfType<IMeterable>();

      parameter.RegisterSwitchParameters(
        meters.Select(meter => meter.SignalOverloadFlagParameter)
          .ToArray());
    }
  }
}
