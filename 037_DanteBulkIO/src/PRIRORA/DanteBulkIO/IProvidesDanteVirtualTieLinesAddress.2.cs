/*
 * Declares a read-only Dante virtual tie lines address property.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO
{
    public interface
        IProvidesDanteVirtualTieLinesAddress
    {
        Address
            DanteVirtualTieLinesAddress
        {
            get;
        }
    }
}
