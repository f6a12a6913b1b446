/*
 * Declares an int-backed enum with two values: childHandler = 0, sessionPosition = 1.
 */
using System.Net.NetworkInformation;

namespace SyncCard
{
    public enum BitmapInfoPaneSite : int
    {
        childHandler,
        sessionPosition,
    }

}
