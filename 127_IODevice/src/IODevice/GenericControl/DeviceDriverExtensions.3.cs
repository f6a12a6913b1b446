/*
 * Gathers the NetParameter of each of a driver's parameters into a ReadOnlyDistinctCollection,
 * after asserting that the driver is not null.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{
    internal static class DeviceDriverExtensions
    {
        public static ReadOnlyDistinctCollection<Parameter> ExtractNetParameters(this DeviceDriverBase driver)
        {
            PriroraAssert.Assert(driver != null);
            return new ReadOnlyDistinctCollection<Parameter>(driver.Parameters.Select(parameter => parameter.NetParameter));
        }
    }
}
