/*
 * Console command that takes one mandatory true/false argument and writes it to the static
 * QuerySessionFlag.IsSet, which ShowSuppressCollapsingCommand reads back.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace PRIRORA.RoutingEngine.ClientServices.Diagnostics
{
	public class SetSuppressCollapsingCommand : CmdBase
	{
		private const string ArgumentName = "SuppressCollapsing";
		private readonly Cmd cmd;
		public SetSuppressCollapsingCommand(string name, string help) : base(name, help)
		{
			cmd = new Cmd(Name, Help, Execute, new MandatoryArgument(ArgumentName, "Usage: Set true|false (t|f)."));
		}

		public Cmd Cmd => cmd;

		private static void Execute(UserArgumentValues arguments)
		{
			try
			{
				// When GetBoolValueForArgument returns false, the flag keeps its previous value
				// and nothing is printed.
				if (arguments.GetBoolValueForArgument(ArgumentName, out bool value))
				{
					// The console calls this SuppressCollapsing, but the value is written to
					// QuerySessionFlag.IsSet with no inversion.
					QuerySessionFlag.IsSet = value;
				}
			}

			catch (ApplicationException e)
			{
				// An ApplicationException thrown inside the try is printed rather than propagated
				// out of the command.
				Console.WriteLine(e.Message);
			}
		}
	}
}
