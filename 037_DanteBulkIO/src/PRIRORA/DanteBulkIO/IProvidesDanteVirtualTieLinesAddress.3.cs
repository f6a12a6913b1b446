using System;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO
{
    /// <summary>
    /// Exposes the public <see cref="Address"/> of the Dante Virtual Tie Lines device.
    /// </summary>
    internal interface IProvidesDanteVirtualTieLinesAddress
    {
        /// <summary>
        /// <see cref="Address"/> of the Dante Virtual Tie Lines device.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// Thrown where the address is not available.
        /// </exception>
        Address DanteVirtualTieLinesAddress { get; }
    }
}
