/*
 * Declares a contract with one readable and writable string property, ConnectWindow.
 */
namespace PRIRORA.SerialFramework
{
    public interface FormInvokerRegistryTree
    {
        string ConnectWindow { get; set; }
    }
}
