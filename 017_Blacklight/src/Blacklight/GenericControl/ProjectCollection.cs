using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Adds any <see cref="IBlacklightDiagnostic"/> found in the composition container to the command line.
    /// </summary>
    [Export(typeof(SymbolContextStubLoader))]
    internal class ProjectCollection : SymbolContextStubLoader
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectCollection" /> class.
        /// </summary>
        /// <param name="cmdLevelProvider">Provides access to the command line interpreter's dialog.</param>
        /// <param name="diagnostics">The diagnostics to add to the command line.</param>
        [ImportingConstructor]
        private ProjectCollection
        (
            [Import] IProvidesBlacklightCmdLevel cmdLevelProvider,
            [ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics)
        {
            // Every diagnostic found in the container is added to the same Blacklight command
            // level.
            SymbolScope asDialog = cmdLevelProvider.CmdLevel;

            // An empty set of diagnostics leaves the command level unchanged.
            foreach (IBlacklightDiagnostic diag in diagnostics)
            {
                // Each diagnostic hands over its own command object through its Cmd property.
                asDialog.HideMethod(diag.Cmd);
            }
        }

        #endregion
    }
}
