/*
 * Collects every export of Browsing.Command into one "Browsing" scope built once at construction.
 * When AddToLevel is called, that scope is attached to the given parent level. The class is itself
 * exported as ICommand so the diagnostics loader can enumerate it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(ICommand))]
	internal sealed class BrowsingCommands : ICommand
	{
		private readonly SymbolScope scope;

		[ImportingConstructor]
		public BrowsingCommands([ImportMany] IEnumerable<Browsing.Command> commands)
		{
			scope = new SymbolScope("Browsing", "Browsing commands");
			
			foreach (Browsing.Command command in commands)
			{
				scope.HideMethod(command.Cmd);
			}
		}

		public void AddToLevel(SymbolScope level)
		{
			level.HideMethod(scope);
		}
	}
}
