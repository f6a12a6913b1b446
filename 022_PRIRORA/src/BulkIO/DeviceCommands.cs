/*
 * Collects every MEF-exported CommandBase into a single static "DEVice" command group and adds
 * that group to the level supplied by IProvidesCmdLevel. The group is static, so it is shared by
 * all instances; each command is added to it through its Cmd definition.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace BulkIO
{
    [Export(typeof(SymbolContextStubLoader))]
    internal sealed class DeviceCommands : SymbolContextStubLoader
    {
        private static readonly SymbolScope deviceGroup =
            new SymbolScope("DEVice", "Commands relating to bulk I/O devices.");

        [ImportingConstructor]
        private DeviceCommands(
            [Import] IProvidesCmdLevel cmdLevelProvider, 
            [ImportMany] IEnumerable<CommandBase> commands)
        {
            foreach (var command in commands)
                deviceGroup.HideMethod(command.Cmd);
            cmdLevelProvider.CmdLevel.HideMethod(deviceGroup);
        }
    }
}
