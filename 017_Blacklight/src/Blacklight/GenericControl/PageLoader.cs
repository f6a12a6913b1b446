/*
 * Composed through MEF as a bootstrap component, it imports the command-level provider and every
 * exported IBlacklightDiagnostic.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace Blacklight.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class PageLoader : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private PageLoader
        (
            [Import] IProvidesBlacklightCmdLevel providesBlacklightCmdLevel,
            [ImportMany] IEnumerable<IBlacklightDiagnostic> blacklightDiagnostics
        )
        {
            var cmdLevel = providesBlacklightCmdLevel.CmdLevel;

            // Adds each diagnostic's Cmd to the one shared level, in import order, with no
            // duplicate check.
            foreach (var blacklightDiagnostic in blacklightDiagnostics)
            {
                cmdLevel.AddCmd(blacklightDiagnostic.Cmd);
            }
        }
    }
}
