/*
 * Declares a contract with two methods, one taking prepare event arguments and one taking value
 * event arguments.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public interface RegistrySettingsServerLayout
    {
        // Methods

        void BatchBuildDirectory(PrepareEventArgs nextPropStore);
        void ClearComponent(ValueEventArgs nextPropStore);
    }
}
