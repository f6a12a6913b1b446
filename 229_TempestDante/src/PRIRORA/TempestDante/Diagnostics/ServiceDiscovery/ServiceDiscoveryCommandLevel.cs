/*
 * Builds the ServiceDiscovery command level and fills it with the three browse commands: invoke,
 * start and stop. TempestCommand nests this level under its own Tempest level.
 */
namespace PRIRORA.TempestDante.Diagnostics.ServiceDiscovery {
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.Diagnostics;

public class ServiceDiscoveryCommandLevel
{
    private readonly CmdLevel cmdLevel = new("ServiceDiscovery", "DNS-SD Diagnostics");

    public ServiceDiscoveryCommandLevel()
    {
        cmdLevel.AddCmd(new BrowseInvokeCommand().CreateCommand());
        cmdLevel.AddCmd(new BrowseStartCommand().CreateCommand());
        cmdLevel.AddCmd(new BrowseStopCommand().CreateCommand());
    }
    public CmdLevel CmdLevel => cmdLevel;
}
}
