/*
 * Declares one read-only property that hands out a ResourceLayoutPaneSite.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.UtilsLib;

    public interface ResourceHelper
    {
        ResourceLayoutPaneSite Services { get; }
    }
}
