/*
 * Defines the exported OPerations command, which prints every registered operation's type name
 * with "Operation" removed. The names are passed to AsString with a space argument.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics {
	[Export(typeof(Command))]
	internal class ComponentHelper : Command
	{
		public ComponentHelper()
		{
		}

		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("OPerations", "Print supported PRIRORA vendor operations", PublishEditor);
			}
		}

		private void PublishEditor() {
			// Replace removes every occurrence, so a type named "ReadOperationStateOperation"
			// would be listed as "ReadState".
			Console.WriteLine("PRIRORA vendor message operations:\n" + OperationContainer.Instance.Select(outputID => outputID.GetType().Name.Replace("Operation", string.Empty)).AsString(true, false, " "));
		}
	}
}
