/*
 * Links the merged overload flag to the analogue ports: RegisterOverloadedFlagParameters asserts a
 * driver, takes its AnaloguePorts collection and registers the overload flags of its inputs and
 * outputs with the OverloadFlagMerged logical-or parameter.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace SB_32_24.Driver
{
    internal static class ExtensionMethodsPrirora
    {
        public static void RegisterOverloadedFlagParameters(this DanteDeviceDriver<DeviceParameterId> driver)
        {
            PriroraAssert.Assert(driver != null);
            var io = driver.GetDeviceIOCollection(SubHostId.AnaloguePorts);
            var logicalOr = driver.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.OverloadFlagMerged);
            // Inputs come before outputs in the array; members that are not IMeterable are
            // dropped.
            logicalOr.RegisterSwitchParameters(Enumerables.Flatten<DeviceIO>(new IEnumerable<DeviceIO>[] { io.Inputs, io.Outputs }).OfType<IMeterable>().Select(meterable => meterable.SignalOverloadFlagParameter).ToArray<BoolDeviceParameter<bool>>());
        }
    }
}
