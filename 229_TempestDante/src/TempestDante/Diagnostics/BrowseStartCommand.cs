/*
 * Provides the STArt command, which calls BrowseStartTimer on the shared ServiceDiscoveryManager
 * to begin the browse loop that STOp stops.
 */
namespace PRIRORA.TempestDante.Diagnostics {
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

internal class BrowseStartCommand
{
    internal CmdBase CreateCommand()
    {
        return new Cmd("STArt", "Start a Service Discovery Browse loop", Execute);
    }

    private void Execute()
    {
        ServiceDiscoveryManager.Instance.BrowseStartTimer();
    }
}
}
