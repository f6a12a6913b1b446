/*
 * Provides the STOp command, which calls BrowseStopTimer on the shared ServiceDiscoveryManager to
 * end the browse loop that STArt began.
 */
namespace PRIRORA.TempestDante.Diagnostics {
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

internal class BrowseStopCommand
{
    public CmdBase CreateCommand()
    {
        return new Cmd("STOp", "Stop a Service Discovery Browse loop", Execute);
    }

    private void Execute()
    {
        ServiceDiscoveryManager.Instance.BrowseStopTimer();
    }
}
}
