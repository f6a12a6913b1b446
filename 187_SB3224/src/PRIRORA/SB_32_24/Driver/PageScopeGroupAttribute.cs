using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.Driver
{
    internal static class PageScopeGroupAttribute
    {
        /// <summary>
        /// Extension method that registers the signal overload flags of the meterable analogue
        /// ports with the MeterInputsPhysicalOr logical-or parameter, inputs first and then
        /// outputs.
        /// </summary>
        public static void CloseActivator(this TempestDante.IODevice.DanteDeviceDriver<DeviceParameterId> driver)
        {
            PriroraAssert.Assert(driver != null);
            var ioCollection = driver.GetDeviceIOCollection(TempestDante.IODevice.SubHostId.AnalogPorts);
            var deviceParameter = driver.GetDeviceParameter<TempestDante.IODevice.Control.LogicalOrDeviceParameter>(DeviceParameterId.MeterInputsPhysicalOr);
            // OfType drops any port that is not IMeterable, so such a port contributes no flag to
            // the OR.
            deviceParameter.RegisterSwitchParameters(
                ioCollection.Inputs.Concat<DeviceIO>(
                    ioCollection.Outputs).OfType<IMeterable>().Select(_ => _.SignalOverloadFlagParameter).ToArray());
        }
    }
}
