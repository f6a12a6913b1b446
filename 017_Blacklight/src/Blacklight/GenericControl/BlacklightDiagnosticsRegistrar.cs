/*
 * Collects every exported diagnostic through composition and, while this bootstrap component is
 * being constructed, adds each diagnostic's command to the Blacklight command level, in the order
 * the diagnostics are supplied.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight.GenericControl
{
	/// <summary>
	/// Announces the diagnostics commands
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal class BlacklightDiagnosticsRegistrar : ServerBootstrapComponent
	{
		#region definition
		[ImportingConstructor]
		private BlacklightDiagnosticsRegistrar(
			[Import] IProvidesBlacklightCmdLevel cmdLevelProvider,
			[ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics)
		{
			var cmdLevel = cmdLevelProvider.CmdLevel;
			// An empty diagnostics sequence adds nothing, and duplicate commands are passed to
			// AddCmd as given.
			foreach (IBlacklightDiagnostic diagnostic in diagnostics)
				cmdLevel.AddCmd(diagnostic.Cmd);
		}
		#endregion
	}
}
