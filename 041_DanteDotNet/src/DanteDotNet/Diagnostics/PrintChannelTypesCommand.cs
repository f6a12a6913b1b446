/*
 * Prints the names of every ChannelType enum member on one space-separated line.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal class PrintChannelTypesCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
{
	public const string CommandName = "PCHannels";

	public PrintChannelTypesCommand()
	{
	}

	public override PRIRORA.CmdInterp.CmdBase Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd(CommandName, "Print valid channel types", PrintChannelTypes);
		}
	}

	/// <summary>
	/// This method is public and static, so it can be called without going through the command.
	/// Enum.GetNames returns names ordered by underlying value.
	/// </summary>
	public static void PrintChannelTypes()
	{
		Console.WriteLine("ConMon channel types: " + PRIRORA.UtilsLib.EnumerableExtensions.AsString<string>((IEnumerable<string>)Enum.GetNames(typeof(SolteRen.ConMon.ChannelType)), false, true, " ", null, null));
	}
}
}
