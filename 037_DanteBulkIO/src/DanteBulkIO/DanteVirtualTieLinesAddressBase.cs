/*
 * Base for Dante virtual tie-line address providers; reading the address through the interface
 * always throws NotSupportedException.
 */
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;

namespace DanteBulkIO
{
    abstract class DanteVirtualTieLinesAddressBase : IProvidesDanteVirtualTieLinesAddress
    {
        protected DanteVirtualTieLinesAddressBase()
        {
        }

        Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress => throw new System.NotSupportedException();
    }
}
