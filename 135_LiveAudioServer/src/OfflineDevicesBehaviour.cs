/*
 * Declares a stateless device behaviour whose AllowsOfflineChanges is always true.
 */
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
{
    internal sealed class OfflineDevicesBehaviour : ISpecifiesDevicesBehaviour
    {
        public OfflineDevicesBehaviour()
        {
        }

        public bool
            AllowsOfflineChanges
        {
            get
            {
                return true;
            }
        }
    }
}
