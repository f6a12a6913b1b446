/*
 * Declares a contract with one method that takes an integer.
 */
namespace USBTiles
{
    public interface DirectoryConverterServerLayout
    {
        // Methods

        void HideAspect(int nextPropStore);
    }
}
