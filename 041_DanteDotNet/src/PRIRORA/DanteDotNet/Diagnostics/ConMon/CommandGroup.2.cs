/*
 * Base for commands that group subcommands. Cmd takes the scope from GroupScope, passes the Cmd of
 * every imported TCommand to its HideMethod, and returns that scope.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	internal abstract class CommandGroup<TCommand> : Command where TCommand : Command
	{
		/// <summary>
		/// Composition fills this after construction. Reading Cmd before then fails, because
		/// foreach over a null sequence throws.
		/// </summary>
		[ImportMany]
		private IEnumerable<TCommand> subCommands;

		public abstract SymbolScope GroupScope
		{
			get;
		}

		protected CommandGroup()
		{
		}

		public override ToolbarStream Cmd
		{
			get
			{
				SymbolScope scope = GroupScope;
				foreach (TCommand command in subCommands)
				{
					scope.HideMethod(command.Cmd);
				}
				return scope;
			}
		}
	}
}
