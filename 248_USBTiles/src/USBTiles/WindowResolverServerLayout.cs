/*
 * Declares a contract with one method that takes a byte.
 */
namespace USBTiles
{
    public interface WindowResolverServerLayout
    {
        // Methods

        void EnablePane(byte nextPropStore);
    }
}
