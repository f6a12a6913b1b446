/*
 * A contract with two separate methods, each mapping an integer index to a string.
 */
namespace PRIRORA.IODevice
{
    public interface ActivatorLayoutRegistryTree
    {
        string TestStream(int index);

        string ConnectWindow(int index);
    }
}
