/*
 * Exposes a read-only sequence of PartitionStream values through NavigateDialog.
 */
namespace PRIRORA.GenericFunctionLib
{
    public interface DirectorySettings
    {
        System.Collections.Generic.IEnumerable<PartitionStream> NavigateDialog { get; }
    }
}
