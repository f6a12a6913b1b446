/*
 * Feeds the overload flags of the driver's analogue channels into the device-wide
 * InputSwitchOvercurrent logical-or parameter.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.SB_32_24.Driver
{
    internal static class InputSwitchOvercurrentExtensions
    {
        public static void RegisterInputSwitchOvercurrent(this DanteDeviceDriver<DeviceParameterId> driver)
        {
            var analogueIO = driver.GetDeviceIOCollection(SubHostIds.Analogue);

            // Inputs and outputs are flattened into one sequence, and channels that are not
            // IMeterable are skipped. ToArray takes a snapshot, so channels added after this call
            // are not registered.
            driver.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.InputSwitchOvercurrent)
                .RegisterSwitchParameters(Enumerables.Flatten(analogueIO.Inputs, analogueIO.Outputs).OfType<IMeterable>()
                    .Select(meterable => meterable.SignalOverloadFlagParameter).ToArray<BoolDeviceParameter<bool>>());
        }
    }
}
