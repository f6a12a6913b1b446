/*
 * Builds the Tempest command level and hooks it into the command tree. MEF exports it as a shared
 * ICommand. The constructor receives EnvironmentCommand and adds ENVironment and the
 * ServiceDiscovery sublevel. AddToLevel then nests the finished level inside a caller's level.
 */
namespace PRIRORA.TempestDante.Diagnostics {
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;

[Export(typeof(ICommand))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class TempestCommand : ICommand
{
    [ImportingConstructor]
    private TempestCommand(EnvironmentCommand environmentCommand)
    {
        cmdLevel.AddCmd(environmentCommand.CreateCommand());
        cmdLevel.AddCmd(new ServiceDiscoveryCommandLevel().CmdLevel);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this level already exists when the
    /// constructor adds commands to it.
    /// </summary>
    private readonly CmdLevel cmdLevel = new("Tempest", "Tempest-based Dante diagnostics.");

    public CmdLevel CmdLevel
    {
        get
        {
            PriroraAssert.Assert(cmdLevel is not null);
            return cmdLevel;
        }
    }

    void ICommand.AddToLevel(CmdLevel level)
    {
        level.AddCmd(cmdLevel);
    }
}
}
