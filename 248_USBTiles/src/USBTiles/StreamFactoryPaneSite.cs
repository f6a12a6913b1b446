/*
 * Declares an interface with a single method that takes an int and returns nothing.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Project;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;

namespace USBTiles
{
    /// <summary>
    /// Contains abstract methods.
    /// </summary>
    public interface StreamFactoryPaneSite
    {
        void EnableComponent(int childHandler);
    }
}
