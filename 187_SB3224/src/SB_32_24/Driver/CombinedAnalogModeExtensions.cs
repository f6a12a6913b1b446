/*
 * Extension that feeds the combined analogue mode parameter with the signal overload flag of each
 * meterable analogue input and output.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using System.Linq;

namespace SB_32_24.Driver
{
    static class CombinedAnalogModeExtensions
    {
        public static void RegisterOverloadSwitches(this DanteDeviceDriver<DeviceParameterId> driver)
        {
            PriroraAssert.Assert(driver != null);
            var deviceIO = driver.GetDeviceIOCollection(SubHostId.AUDIO);
            // Inputs and outputs of the AUDIO collection are flattened into one sequence. OfType
            // skips IO that does not implement IMeterable, and ToArray hands a fixed snapshot to
            // RegisterSwitchParameters. Only drivers keyed by DeviceParameterId can call this.
            driver.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.COMBINED_ANALOG_MODE_ID)
                            .RegisterSwitchParameters(Enumerables.Flatten(new IEnumerable<DeviceIO>[] {deviceIO.Inputs, deviceIO.Outputs})
                                                          .OfType<IMeterable>()
                                                          .Select(meterable => meterable.SignalOverloadFlagParameter)
                                                          .ToArray());
        }
    }
}
