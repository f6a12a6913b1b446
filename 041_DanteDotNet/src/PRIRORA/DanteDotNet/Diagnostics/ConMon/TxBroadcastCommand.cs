/*
 * Implements SEND BROADcast. Exported as a SEND subcommand, it passes the optional data argument
 * to SendMonitoringMessage on the Broadcast channel.
 */
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[Export(typeof(TxSendCommand.SubCommand))]
	internal class TxBroadcastCommand : TxCommand
	{
		public TxBroadcastCommand()
		{
		}

		public override CmdBase Cmd
		{
			get
			{
				string command = "BROADcast";
				string description = "Send a broadcast message using PRIRORA vendor ID, optionally with data.";
				CmdArgsDelegate acceptor = Execute;
				Argument[] layout = new Argument[]
				{
					ConMon.Command.OptionalDataArgument,
				};
				return new Cmd(command, description, acceptor, layout);
			}
		}

		private void Execute(UserArgumentValues args)
		{
			// Broadcast is not None, so the check in SendMonitoringMessage always lets this call
			// through.
			SendMonitoringMessage(ChannelType.Broadcast, ConMon.Command.ExtractOptionalData(args));
		}
	}
}
