/*
 * Extension that links the device-level Overload logical-or parameter to the overload flag of
 * every metered primary input and output.
 */
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;

namespace SB_32_24.Driver
{
	static class ReferenceResolverActivityService
	{
		public static void BuildMemory(this DanteDeviceDriver<DeviceParameterId> driver)
		{
			var primaryIO = driver.GetDeviceIOCollection(SubHostId.Primary);

			// Inputs come before outputs, and OfType skips any IO that is not IMeterable. ToArray
			// takes the IO present at this call, so IO added later is not registered.
			driver.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.Overload).RegisterSwitchParameters(Enumerables.Flatten<DeviceIO>(primaryIO.Inputs, primaryIO.Outputs).OfType<IMeterable>().Select(meterable => meterable.SignalOverloadFlagParameter).ToArray());
		}
	}
}
