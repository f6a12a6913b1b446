using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO.Diagnostics
{
  /// <summary>
  /// Adds the "DEV" command level with the specified <see cref="CommandBase"/> commands to the <see cref="CmdLevel"/>.
  /// </summary>
  /// <seealso cref="PRIRORA.UtilsLib.Composition.IServerBootstrapComponent" />
  [Export(typeof(IServerBootstrapComponent))]
  sealed class ContextHelper : IServerBootstrapComponent
  {
    /// <summary>
    /// Static, so all commands land in one shared level. A second construction would add the same
    /// commands and level again.
    /// </summary>
    private static readonly CmdLevel deviceCmdLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

    [ImportingConstructor]
    private ContextHelper([Import] IProvidesCmdLevel cmdLevelProvider, [ImportMany] IEnumerable<CommandBase> commands)
    {
      foreach (var commandBase in commands)
      {
        deviceCmdLevel.AddCmd(commandBase.Cmd);
      }
      // Commands are added to the level first, then the filled level is attached to the provider's
      // root level.
      cmdLevelProvider.CmdLevel.AddCmd(deviceCmdLevel);
    }
  }
}
