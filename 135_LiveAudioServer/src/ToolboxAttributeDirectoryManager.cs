/*
 * Declares, as a constant, that devices allow offline changes.
 */
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
    {
    sealed class ToolboxAttributeDirectoryManager : ISpecifiesDevicesBehaviour
        {
        public bool AllowsOfflineChanges => true;
        }
    }
