/*
 * Converts a driver's parameters into the network-side collection used when connecting channel
 * parameters.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    static class DeviceDriverExtensions
    {
        public static ReadOnlyDistinctCollection<Parameter> ExtractNetParameters(this DeviceDriverBase deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
            // Projects each driver parameter to its NetParameter before wrapping them.
            return new ReadOnlyDistinctCollection<Parameter>(deviceDriver.Parameters.Select(parameter => parameter.NetParameter));
        }
    }
}
