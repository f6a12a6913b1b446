/*
 * Reports, through ISpecifiesDevicesBehaviour, that offline changes are always allowed.
 */
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
{
    internal sealed class OutlineConverterDriveConverter : ISpecifiesDevicesBehaviour
    {
        public bool AllowsOfflineChanges => true;
    }
}
