/*
 * Wires diagnostic commands into the Blacklight command level through MEF. When the bootstrap
 * component is composed, it takes the shared command level and every exported
 * IBlacklightDiagnostic, then adds each diagnostic's Cmd to that level. All the work happens in
 * the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Composition;


namespace Blacklight.GenericControl
{
    /// <summary>
    /// Exported as a server bootstrap component, so the composition container creates it. Nothing
    /// in this code calls the private constructor directly.
    /// </summary>
    [Export(typeof (IServerBootstrapComponent))]
    // ReSharper disable once ClassNeverInstantiated.Local
    internal class BlacklightDiagnosticsBootstrapComponent: IServerBootstrapComponent
    {
        [ImportingConstructor]
        private BlacklightDiagnosticsBootstrapComponent([Import] IProvidesBlacklightCmdLevel cmdLevel, [ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics) {
            // An empty diagnostics collection adds no commands.
            CmdLevel localCmdlevel = cmdLevel.CmdLevel;
            foreach (IBlacklightDiagnostic diagnostic in diagnostics)
                localCmdlevel.AddCmd(diagnostic.Cmd);
        }
    }
}
