/*
 * States that devices may be changed offline; the answer is constant.
 */
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
{
    internal sealed class QueueAttributeEditorSerializer : ISpecifiesDevicesBehaviour
    {
        public bool AllowsOfflineChanges
        {
            get { return true; }
        }
    }
}
