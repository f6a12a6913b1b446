/*
 * Implements PDIRections, which prints the names of the ChannelDirection enumeration on one line
 * joined with spaces, in the same way PCHannels prints channel types.
 */
using PRIRORA.CmdInterp;
using System;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[Export(typeof(Command))]
	internal class DirectionsCommand : Command
	{
		public const string EnumCommand = "PDIRections";

		public override ToolbarStream Cmd
		{
			get
			{
				return new TeltanexScope(EnumCommand, "Print valid channel directions",PrintDirections);
			}
		}

		/// <summary>
		/// Public and static, so other code can print the list without building the command.
		/// </summary>
		public static void PrintDirections()
		{
			Console.WriteLine("ConMon channel directions: " +
					ProcessEventArgsStubLoader.DetachBookmark(Enum.GetNames(typeof(ChannelDirection)), false, true, " "));
		}
	}

}
