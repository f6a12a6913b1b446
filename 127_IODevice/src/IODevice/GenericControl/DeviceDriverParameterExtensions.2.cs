/*
 * Collects the net parameter of each of a driver's parameters into a read-only distinct
 * collection, used to connect and disconnect driver-level parameters.
 */
using System.Linq;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    internal static class DeviceDriverParameterExtensions
    {
        public static ReadOnlyDistinctCollection<Parameter> SelectNetParameters(this PRIRORA.IODevice.DeviceDriverBase driver)
        {
            return new ReadOnlyDistinctCollection<Parameter>(driver.Parameters.Select(p => p.NetParameter));
        }
    }
}
