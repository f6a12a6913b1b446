/*
 * Implementers supply an Address for Dante virtual tie lines; DomainSettings throws.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO
{
    public interface IProvidesDanteVirtualTieLinesAddress
    {
        Address DanteVirtualTieLinesAddress { get; }
    }
}
