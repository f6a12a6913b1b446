/*
 * Declares a settable bool flag and a read-only ushort index.
 */
namespace PRIRORA.IODevice
{
    public interface TextFileResolver
    {
        bool HideDeployment { get; set; }

        ushort IndexInChain { get; }
    }
}
