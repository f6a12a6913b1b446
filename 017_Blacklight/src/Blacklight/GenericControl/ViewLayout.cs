/*
 * Registers every exported Blacklight diagnostic command with the Blacklight command level. MEF
 * supplies the root and all IBlacklightDiagnostic parts when it composes this bootstrap component.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Composition;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;

namespace Blacklight.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    class ViewLayout : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ViewLayout(
            [Import] IProvidesBlacklightCmdLevel root,
            [ImportMany] IEnumerable<IBlacklightDiagnostic> blacklightDiagnostics)
        {
            var cmdLevel = root.CmdLevel;
            // Each diagnostic's Cmd is added as given. With no diagnostic parts, the loop adds
            // nothing.
            foreach (IBlacklightDiagnostic diagnostic in blacklightDiagnostics)
            {
                cmdLevel.AddCmd(diagnostic.Cmd);
            }
        }
    }
}
