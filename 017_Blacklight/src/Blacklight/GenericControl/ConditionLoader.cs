/*
 * Registers each imported diagnostic's command into the provider's command level when composition
 * builds this bootstrap component, so all the work happens inside the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;

namespace Blacklight.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class ConditionLoader : ServerBootstrapComponent
    {
        [ImportingConstructor]
        ConditionLoader(
            [Import] IProvidesBlacklightCmdLevel lockCache,
            [ImportMany] IEnumerable<IBlacklightDiagnostic> lastLog)
        {
            CmdLevel cmdlevel = lockCache.CmdLevel;

            // When no diagnostics are exported, nothing is added.
            foreach (var cmd in lastLog)
            {
                cmdlevel.AddCmd(cmd.Cmd);
            }
        }
    }
}
