/*
 * Declares a contract with one method that takes an integer.
 */
namespace USBTiles
{
    public interface StubTypeServerLayout
    {
        // Methods

        void PrintWindow(int nextPropStore);
    }
}
