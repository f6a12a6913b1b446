/*
 * Device connection categories numbered from zero; MaxDeviceConnections is 4, the count of members
 * before it.
 */
namespace Project
{
    public enum ActivatorEventArgsRegistryTree
    {
        CDEV_BOARDS = 0,
        BANANA_PI_EMULATORS,
        BANANA_PI_VMs,
        REMOTE_DEVICES,
        MaxDeviceConnections
    }
}
