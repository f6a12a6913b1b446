/*
 * MEF-exported server bootstrap component. Its constructor adds the command of every imported
 * Blacklight diagnostic to the shared Blacklight command level.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Component bootstrapper that adds command cmdLevel entries for Blacklight debugging.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class BlacklightDiagnosticsBootstrapComponent : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private BlacklightDiagnosticsBootstrapComponent([Import] IProvidesBlacklightCmdLevel cmdLevelProvider,
            [ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics)
        {
            var cmdLevel = cmdLevelProvider.CmdLevel;

            // The commands are added once, when the container creates this part. An empty
            // diagnostics set adds nothing.
            foreach (var diagnostic in diagnostics)
            {
                cmdLevel.AddCmd(diagnostic.Cmd);
            }
        }
    }
}
