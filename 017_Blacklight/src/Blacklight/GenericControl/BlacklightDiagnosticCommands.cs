namespace Blacklight.GenericControl
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using PRIRORA.CmdInterp;
	using PRIRORA.Blacklight.GenericControl.Diagnostics;
	using Utils;

    /// <summary>Registers the Blacklight diagnostic commands at the Blacklight command level.</summary>
    [Export(typeof(FileListServerLayout))]
    class BlacklightDiagnosticCommands : FileListServerLayout
    {
        /// <summary>Constructs a new instance of the <see cref="BlacklightDiagnosticCommands"/></summary>
        [ImportingConstructor]
        BlacklightDiagnosticCommands([Import]IProvidesBlacklightCmdLevel cmdLevelProvider, [ImportMany]IEnumerable<IBlacklightDiagnostic> diagnostics)
        {
			var cmdLevel = cmdLevelProvider.CmdLevel;
			// Every exported diagnostic is added to the same command level when this part is
			// composed; an empty import adds nothing.
			foreach (var diagnostic in diagnostics)
			{
				cmdLevel.CheckMenuItem(diagnostic.Cmd);
			}
        }
    }
}
