/*
 * Names two serialization schemes by declaration order: DataContractLz4 = 0 and ProtocolBuffers =
 * 1.
 */
namespace PRIRORA.NetworkTypes
{
    public enum MementoSerializationScheme
    {
        DataContractLz4,
        ProtocolBuffers,
    }
}
