/*
 * Archive direction; MemoryStackRegistryTree zips only for Compress (0) and otherwise extracts.
 */
namespace Project
{
    public enum ServerEventArgsRegistryTree
    {
        Compress = 0,
        Decompress
    }
}
