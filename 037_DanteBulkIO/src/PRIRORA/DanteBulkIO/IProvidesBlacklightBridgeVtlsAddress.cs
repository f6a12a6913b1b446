/*
 * Implementers supply an Address named BlacklightBridgeVtlsAddress for callers to read.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO
{
    public interface IProvidesBlacklightBridgeVtlsAddress
    {
        Address BlacklightBridgeVtlsAddress { get; }
    }
}
