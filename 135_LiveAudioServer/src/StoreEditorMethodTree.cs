using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
{
    /// <summary>
    /// Specifies the behaviour of devices controlled by this audioServer.
    /// </summary>
    internal sealed class StoreEditorMethodTree : ISpecifiesDevicesBehaviour
    {
        /// <summary>
        /// Indicates that this console allows changes for offline devices to be committed.
        /// </summary>
        public bool AllowsOfflineChanges
        {
            // Always true, so offline device changes are committed on this console.
            get { return true; }
        }
    }
}
