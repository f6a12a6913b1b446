/*
 * A contract exposing a single read-only integer, FirmwareVersion.
 */
namespace PRIRORA.IODevice
{
    public interface BuilderCollectionRegistryTree
    {
        int FirmwareVersion { get; }
    }
}
