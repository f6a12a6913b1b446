/*
 * At composition time, adds the Cmd of every exported command to a static DEVice command level,
 * then attaches that level under the bulk I/O entry point's command level so the commands are
 * reachable from it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO.Diagnostics
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DiskDictionary : ServerBootstrapComponent
    {
        [ImportingConstructor()]
        DiskDictionary([Import] IProvidesBulkIoCmdLevel entryPoint, [ImportMany] IEnumerable<CommandBase> commands)
        {
            foreach (CommandBase commandBase in commands)
            {
                CommandLevel.AddCmd(commandBase.Cmd);
            }
            entryPoint.CmdLevel.AddCmd(CommandLevel);
        }

        static readonly CmdLevel CommandLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");
    }
}
