/*
 * Provides the "STArt" console command, which calls BrowseStartTimer on the shared
 * ServiceDiscoveryManager instance to begin a repeating browse loop.
 */
using PRIRORA.TempestDante;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class StartCommand
    {
        public StartCommand()
        {
        }

        internal CmdBase GetCommand()
        {
            return new Cmd("STArt", "Start a Service Discovery Browse loop", Execute);
        }

        private void Execute()
        {
            ServiceDiscoveryManager.Instance.BrowseStartTimer();
        }
    }
}
