/*
 * Abstract base that implements IProvidesDanteVirtualTieLinesAddress explicitly, so the address is
 * reachable only through that interface.
 */
using System;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;

namespace DanteBulkIO
{
    abstract class PluginAttribute : IProvidesDanteVirtualTieLinesAddress
    {
        #region IProvidesDanteVirtualTieLinesAddress Members

        Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress
        {
            // Every read of the address throws NotSupportedException.
            get => throw new NotSupportedException();
        }

        #endregion
    }
}
