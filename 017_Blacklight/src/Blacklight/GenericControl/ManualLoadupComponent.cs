/*
 * MEF exports this bootstrap component. Its importing constructor receives the command level
 * provider and every exported IBlacklightDiagnostic, then adds each one's Cmd to that level, so
 * the commands exist once composition has built this component.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight.GenericControl
{
    [Export(typeof (IServerBootstrapComponent))]
    class ManualLoadupComponent : ServerBootstrapComponent
    {
        #region Construction

        [ImportingConstructor]
        private ManualLoadupComponent([Import] IProvidesBlacklightCmdLevel cmdLevelProvider,
                                [ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics)
        {
            var cmdLevel = cmdLevelProvider.CmdLevel;
            foreach (IBlacklightDiagnostic diagnostic in diagnostics)
                cmdLevel.AddCmd(diagnostic.Cmd);
        }

        #endregion //Construction
    }
}
