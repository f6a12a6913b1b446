/*
 * Exported through MEF as a server bootstrap component. All its work happens in the constructor,
 * which adds the Cmd of every imported IBlacklightDiagnostic to the command level from
 * IProvidesBlacklightCmdLevel. With no diagnostics imported, nothing is added.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.Blacklight.GenericControl.Diagnostics;

namespace Blacklight.GenericControl
{
  [Export(typeof(IServerBootstrapComponent))]
  internal class BlacklightDiagnosticsBootstrap : IServerBootstrapComponent
  {
    [ImportingConstructor]
    private BlacklightDiagnosticsBootstrap(
        [Import] IProvidesBlacklightCmdLevel cmdLevelProvider,
        [ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics)
    {
      // The command level is read once, and every diagnostic's command goes into that same level.
      CmdLevel cmdLevel = cmdLevelProvider.CmdLevel;

      foreach (IBlacklightDiagnostic diagnostic in diagnostics)
      {
        cmdLevel.AddCmd(diagnostic.Cmd);
      }
    }
  }
}
