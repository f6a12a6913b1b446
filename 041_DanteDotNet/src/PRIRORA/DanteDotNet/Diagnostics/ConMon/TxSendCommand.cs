/*
 * Groups the SEND subcommands. Classes exported as the nested SubCommand type, such as BROADcast,
 * are imported by CommandGroup and listed under SEND.
 */
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[Export(typeof(Command))]
	internal class TxSendCommand : CommandGroup<TxSendCommand.SubCommand>
	{
		public TxSendCommand()
		{
		}

		public override CmdLevel Level
		{
			get
			{
				return new CmdLevel("SEND",
					"Commands that send ConMon messages.");
			}
		}

		public abstract class SubCommand : ConMon.Command
		{
		}
	}

}
