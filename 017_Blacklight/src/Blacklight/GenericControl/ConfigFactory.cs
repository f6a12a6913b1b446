/*
 * Bootstrap component whose constructor does all its work: it takes the command level and every
 * imported diagnostic, then adds each diagnostic's command to that level.
 */
namespace Blacklight.GenericControl
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.Blacklight.GenericControl.Diagnostics;
    using PRIRORA.UtilsLib.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    internal class ConfigFactory : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ConfigFactory([Import]IProvidesBlacklightCmdLevel providesBlacklightCmdLevel, [ImportMany]IEnumerable<IBlacklightDiagnostic> blacklightDiagnostics)
        {
            var ourCmdLevel = providesBlacklightCmdLevel.CmdLevel;

            foreach (IBlacklightDiagnostic diagnostic in blacklightDiagnostics)
            {
                // With no diagnostics imported, the loop adds nothing and the command level is
                // left unchanged.
                ourCmdLevel.AddCmd(diagnostic.Cmd);
            }
        }
    }
}
