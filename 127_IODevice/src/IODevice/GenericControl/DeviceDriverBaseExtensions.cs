using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Extensions methods for types publicly used within this namespace, which are output net parameter related.
    /// </summary>
    internal static class DeviceDriverBaseExtensions
    {
        /// <summary>
        /// Extracts NetParameters from a device driver base instance.
        /// </summary>
        public static ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter> GetNetParameters(this DeviceDriverBase driver)
        {
            PriroraAssert.Assert(driver != null);
            // Takes each parameter's NetParameter, collected into a read-only distinct collection.
            return new ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter>(driver.Parameters.Select(parameter => parameter.NetParameter));
        }
    }
}
