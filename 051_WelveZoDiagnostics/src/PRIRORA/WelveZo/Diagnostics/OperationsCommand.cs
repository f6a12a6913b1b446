/*
 * Exports a console command that lists the operations held in the MEF-imported OperationContainer.
 * Building the command binds its name and help text to PrintOperations as the handler, and running
 * it writes a heading plus one line made from each operation's type name.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
	/// <summary>
	/// Command that prints supported operations.
	/// </summary>
	[Export(typeof(Command))]
	internal class OperationsCommand : Command
	{
		private readonly OperationContainer operations;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="operationContainer">Operation container.</param>
		[ImportingConstructor]
		public OperationsCommand([Import] OperationContainer operationContainer) { operations = operationContainer; }

		/// <inheritdoc />
		public override CmdBase BuildCmd
		{
			get { return new Cmd("OPerations", "Print supported PRIRORA vendor operations", PrintOperations); }
		}

		private void PrintOperations()
		{
			// Each name has every "Operation" substring removed, so a type named ResetOperation is
			// listed as Reset, and the shortened names are then formatted by AsString.
			Console.WriteLine("PRIRORA vendor message operations:\n" + operations.Select(operation => operation.GetType().Name.Replace("Operation", string.Empty)).AsString(true, false, " "));
		}
	}
}
