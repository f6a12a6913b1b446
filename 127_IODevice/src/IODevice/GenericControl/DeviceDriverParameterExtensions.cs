/*
 * Turns a driver's parameters into a distinct, read-only collection of their net parameters, after
 * asserting that the driver is not null.
 */
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{

    internal static class DeviceDriverParameterExtensions
    {

        public static ReadOnlyDistinctCollection<Parameter> GetNetParameters(this DeviceDriverBase driver)
        {

            PriroraAssert.Assert(driver != null);

            return new ReadOnlyDistinctCollection<Parameter>(
                   driver.Parameters.Select(parameter => parameter.NetParameter));

        }

    }

}
