/*
 * Builds the DEVice command level at bootstrap. Every imported CommandBase export, such as CLEAR,
 * PARAM and FORCE, adds its Cmd to that level, which is then attached beneath the level supplied
 * by the bulk I/O provider.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.BulkIO.Diagnostics
{
  [Export(typeof(IServerBootstrapComponent))]
  sealed class ServerLoader : ServerBootstrapComponent
  {
    static readonly CmdLevel generatorCollectionAndwrapperAvailable = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

    [ImportingConstructor]
    ServerLoader([Import] IProvidesBulkIoCmdLevel commandLevelProvider,
      [ImportMany] IEnumerable<CommandBase> cmds)
    {
      foreach (var cmd in cmds)
      {
        generatorCollectionAndwrapperAvailable.AddCmd(cmd.Cmd);
      }
      commandLevelProvider.CmdLevel.AddCmd(generatorCollectionAndwrapperAvailable);
    }
  }
}
