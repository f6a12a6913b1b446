/*
 * Numbers four device identifiers, 0 through 3, as int-backed values.
 */
namespace SyncCard
{
    public enum SyncCardDeviceId : int
    {
        Device0 = 0,
        Device1 = 1,
        Device2 = 2,
        Device3 = 3,
    }
}
