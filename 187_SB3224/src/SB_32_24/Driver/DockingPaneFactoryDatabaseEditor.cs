/*
 * Registers every signal overload flag of the driver's analogue IO with the EnableMeters
 * logical-or parameter.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using System.Linq;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal static class DockingPaneFactoryDatabaseEditor
    {
        public static void RegisterTreeNode(this DanteDeviceDriver<DeviceParameterId> driver)
        {
            PriroraAssert.Assert(driver != null);
            var analogueIO = driver.GetDeviceIOCollection(SubHostId.AnalogueAudio);
            // Inputs come before outputs in the flag array. IO that does not implement IMeterable
            // is skipped rather than cast.
            driver.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.EnableMeters).RegisterSwitchParameters(Enumerables.Flatten<DeviceIO>(analogueIO.Inputs, analogueIO.Outputs).OfType<IMeterable>().Select(meterable => meterable.SignalOverloadFlagParameter).ToArray<BoolDeviceParameter<bool>>());
        }
    }
}
