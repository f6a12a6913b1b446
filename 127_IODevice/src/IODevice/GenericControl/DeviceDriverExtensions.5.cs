/*
 * Builds a new ReadOnlyDistinctCollection from the NetParameter of each of the driver's parameters
 * on every call. The loader calls it separately to connect and to disconnect a driver's
 * device-level parameters.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{
    internal static class DeviceDriverExtensions
    {
        public static ReadOnlyDistinctCollection<Parameter> SelectNetParameters(this DeviceDriverBase driver)
        {
            return new ReadOnlyDistinctCollection<Parameter>(driver.Parameters.Select(o => o.NetParameter));
        }
    }
}
