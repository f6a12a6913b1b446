/*
 * Prints the names of every ChannelDirection enum member on one space-separated console line.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal class PrintDirectionsCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
{
	public const string CommandName = "PDIRections";

	public PrintDirectionsCommand()
	{
	}

	public override PRIRORA.CmdInterp.CmdBase Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd(CommandName, "Print valid channel directions", PrintDirections);
		}
	}

	/// <summary>
	/// This method is public and static, so it can be called directly. The names come from
	/// Enum.GetNames, ordered by underlying value.
	/// </summary>
	public static void PrintDirections()
	{
		Console.WriteLine("ConMon channel directions: " + PRIRORA.UtilsLib.EnumerableExtensions.AsString<string>((IEnumerable<string>)Enum.GetNames(typeof(SolteRen.ConMon.ChannelDirection)), false, true, " ", null, null));
	}
}
}
