/*
 * Declares a directory's online state, whether offline changes are allowed, and reference
 * registration for device components.
 */
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
    internal interface DirectoryProvider
    {
        bool IsOnline { get; }

        bool AllowsOfflineChanges { get; }

        bool RegisterReference(RenraTroDeviceComponent component, object value);
    }
}
