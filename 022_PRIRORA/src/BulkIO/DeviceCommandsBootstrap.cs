/*
 * Builds the DEVice command level at startup. MEF supplies every exported CommandBase, each
 * command's Cmd is added to that level, and the level is then attached under the bulk I/O command
 * level.
 */
namespace BulkIO;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;

[Export(typeof(IServerBootstrapComponent))]
internal sealed class DeviceCommandsBootstrap : ServerBootstrapComponent
{
  private static readonly CmdLevel DeviceCmdLevel = new("DEVice", "Commands relating to bulk I/O devices.");

  [ImportingConstructor]
  private DeviceCommandsBootstrap([Import] IProvidesBulkIoCmdLevel bulkIoCmdLevel, [ImportMany] IEnumerable<CommandBase> commands)
  {
    foreach (var command in commands)
    {
      DeviceCmdLevel.AddCmd(command.Cmd);
    }

    bulkIoCmdLevel.CmdLevel.AddCmd(DeviceCmdLevel);
  }
}
