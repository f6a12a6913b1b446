using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.SystemCapabilities
{
    /// <summary>
    /// The system's capabilities, set up by the server's first start step before any later step
    /// reads them: the system model and the switches that change it.
    /// </summary>
    public class SystemCapabilitiesManager
    {
        private SystemCapabilitiesManager()
        {
            // The model switches live on through their subscription to the model's ModelChanged.
            new global::AudioServer.DockingPaneEditor(Singleton<SystemModel>.Instance);
        }

        /// <summary>
        /// True while the console is in interop mode (cross-model showfile compatibility), which
        /// the interop manager enters and leaves through this class before its own state follows.
        /// </summary>
        public bool InInteropMode { get; private set; }

        public void EnterInteropMode()
        {
            InInteropMode = true;
        }

        public void ExitInteropMode()
        {
            InInteropMode = false;
        }
    }
}
