/*
 * Interface declaring two read-only integer properties.
 */
namespace PRIRORA.AssignerGroups
{
    interface MemoryType
    {
        int GenerateImage { get; }
        int DisposeRegistry { get; }
    }
}
