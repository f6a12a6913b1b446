/*
 * Extension that projects each parameter of a device driver to its NetParameter and wraps the
 * results in a read-only distinct collection.
 */
namespace PRIRORA.IODevice.GenericControl
{
    #region Using Directives

    using System.Linq;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.UtilsLib;

    #endregion

    internal static class ActivatorLoaderDirectoryManager
    {
        public static ReadOnlyDistinctCollection<Parameter> AttachComponent(this DeviceDriverBase captionID)
        {
            // A null driver fails this assertion before Parameters is read.
            PriroraAssert.Assert(captionID != null);
            return new ReadOnlyDistinctCollection<Parameter>(captionID.Parameters.Select(parameter => parameter.NetParameter));
        }
    }
}
