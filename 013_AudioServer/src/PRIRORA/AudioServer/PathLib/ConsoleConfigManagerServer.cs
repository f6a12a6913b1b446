using PRIRORA.Diagnostics;

namespace PRIRORA.AudioServer.PathLib
{
    using global::AudioServer;
    using UtilsLib;

    /// <summary>
    /// Class to handle tasks relating ConsoleConfig save/load
    /// </summary>
    public class ConsoleConfigManagerServer : Singleton<ConsoleConfigManagerServer>
    {
        /// <summary>
        /// Constructor to set up listeners etc..
        /// </summary>
        public ConsoleConfigManagerServer()
        {
            // hook update assigner function action
            DiskHelper ccipFunc = new DiskHelper();
            // The helper is a local and nothing else keeps it, so this subscription is the only
            // link from it to this manager.
            ccipFunc.ConfigStateChanged += OnConfigStateChanged;
        }

        /// <summary>
        /// Callback from the CCIP assigner function
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Augmented CCIP state.</param>
        private void OnConfigStateChanged(object sender, DiskHelper.WindowProvider e)
        {
            // only finish C&G collection if we just completed config - not if it is about to begin the next config
            if (e.State == DiskHelper.SymbolInfo.Completed)
            {
                // Collection runs only on Completed; a Started event is ignored, so nothing is
                // forced while a configuration change is still under way.
                GarbageTest.ForceGc2("Console Config", true);
            }
        }

        /// <summary>
        /// Initialise the ConsoleConfigManagerServer.
        /// </summary>
        public void Initialise()
        {
        }
    }
}
