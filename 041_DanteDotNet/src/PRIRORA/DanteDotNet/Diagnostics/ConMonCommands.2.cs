/*
 * Builds a "Conmon" scope from every export of ConMon.Command, which includes the RXMONitoring and
 * SEND groups. The scope is attached to a parent level through the explicitly implemented
 * ICommand.AddToLevel.
 */
using System.Collections.Generic;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(ICommand))]
	internal class ConMonCommands : ICommand
	{
		private readonly SymbolScope scope;

		[ImportingConstructor]
		public ConMonCommands([ImportMany] IEnumerable<ConMon.Command> commands)
		{
			scope = CreateScope(commands);
		}

		private static SymbolScope CreateScope(IEnumerable<ConMon.Command> commands)
		{
			var handle =  new SymbolScope("Conmon", "ConMon commands");
			
			foreach (ConMon.Command command in commands)
			{
				handle.HideMethod(command.Cmd);
			}

			return handle;
		}

		/// <summary>
		/// Because this is an explicit implementation, it can only be called through an ICommand
		/// reference.
		/// </summary>
		void ICommand.AddToLevel(SymbolScope level)
		{
			level.HideMethod(scope);
		}
	}
}
