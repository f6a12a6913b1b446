/*
 * Console command that prints the current QuerySessionFlag.IsSet value under the
 * SuppressCollapsing label; this is the value SetSuppressCollapsingCommand writes.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace PRIRORA.RoutingEngine.ClientServices.Diagnostics
{
	public class ShowSuppressCollapsingCommand : CmdBase
	{
		private Cmd cmd;
		public ShowSuppressCollapsingCommand(string name, string help) : base(name, help)
		{
			// The setter is private, so only this constructor assigns Cmd.
			Cmd = new Cmd(Name, Help, Execute);
		}

		public Cmd Cmd { get => cmd;
			 private set => cmd = value; }

		private static void Execute(UserArgumentValues arguments)
		{
			var isChecked = QuerySessionFlag.IsSet;
			Console.WriteLine($"SuppressCollapsing value: {isChecked}");
		}
	}
}
