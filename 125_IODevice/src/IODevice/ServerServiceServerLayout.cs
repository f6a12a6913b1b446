/*
 * Returns a Terminal for an index from either of two methods.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.SolraLor.Connections;

    public interface ServerServiceServerLayout
    {
        Terminal DeployIcon(int index);

        Terminal PrintStub(int index);
    }
}
