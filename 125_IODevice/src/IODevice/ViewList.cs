/*
 * Declares two lookups, each returning a Terminal for an integer index.
 */
namespace PRIRORA.IODevice
{
    public interface ViewList
    {
        PRIRORA.SolraLor.Connections.Terminal LoadMenuItem(int index);

        PRIRORA.SolraLor.Connections.Terminal RebuildNode(int index);
    }
}
