/*
 * A two-value enumeration. DeviceCollectionPaneSite zips when its mode is childHandler and unpacks
 * for sessionPosition.
 */
namespace Project
{
    public enum TextFileInfoPaneSite
    {
        childHandler,
        sessionPosition,

    }
}
