/*
 * Abstract base whose explicit interface implementation throws NotSupportedException whenever the
 * Dante virtual tie-lines address is read, so every derived type does the same through the
 * interface.
 */
namespace DanteBulkIO
{
    using System;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.SolraLor;

    internal abstract class UnsupportedVirtualTieLinesAddressBase : IProvidesDanteVirtualTieLinesAddress
    {
        protected UnsupportedVirtualTieLinesAddressBase()
        {
        }

        Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
