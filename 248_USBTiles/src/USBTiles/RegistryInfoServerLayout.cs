/*
 * Declares a contract with two methods, one taking a flag and one an integer.
 */
namespace USBTiles
{
    public interface RegistryInfoServerLayout
    {
        // Methods

        void EnablePane(bool nextPropStore);
        void LoadPage(int nextPropStore);
    }
}
